/*
 * Writes a text dump of a Unity component's public instance fields and readable properties,
 * gathered by reflection. DumpComponentToFile builds the output path under the plugin folder's
 * Logs directory from the component's object name, cleaned of invalid file-name characters. It
 * then writes the string built by DumpComponent. Each call overwrites any earlier dump of a
 * component with the same name.
 */
using BepInEx;
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Component = UnityEngine.Component;

namespace AppearancePlus.Utils {
    internal class ComponentDump {
        public static void DumpComponentToFile(Component targetComponent) {
            // The comparison uses Unity's null check, so destroyed components are also rejected
            // here.
            if (targetComponent == null) {
                Debug.LogWarning("Target component is not set.");
                return;
            }

            // Define the path where the file will be saved
            string directoryPath = Path.Combine(Paths.PluginPath, "Logs");
            // ".txt" is appended before cleaning, so only invalid characters from the name are
            // replaced. For example, a name "a/b" becomes "a_b.txt".
            string sanitizedFileName = SanitizeFileName(targetComponent.name + ".txt");
            string filePath = Path.Combine(directoryPath, sanitizedFileName);

            // Ensure the directory exists
            if (!Directory.Exists(directoryPath)) {
                Directory.CreateDirectory(directoryPath);
            }

            // Dump the component's information
            try {
                // Write errors are logged and not rethrown.
                File.WriteAllText(filePath, DumpComponent(targetComponent));
                Debug.Log($"Component data dumped to {filePath}");
            }
            catch (Exception ex) {
                Debug.LogError($"Failed to dump component data: {ex.Message}");
            }
        }

        private static string SanitizeFileName(string fileName) {
            foreach (char c in Path.GetInvalidFileNameChars()) {
                fileName = fileName.Replace(c, '_');
            }
            return fileName;
        }

        // Reflection-based method to dump component fields and properties
        private static string DumpComponent(Component component) {
            Type type = component.GetType();
            string dump = "Component Type: " + type.Name + "\n\n";

            // Dump fields
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance)) {
                dump += $"{field.Name}: {field.GetValue(component)}\n";
            }

            // Dump properties
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
                if (property.CanRead) {
                    try {
                        // Values are formatted with ToString. A getter that throws, or an indexed
                        // property read without an index, is written as [Error] and the dump
                        // continues.
                        dump += $"{property.Name}: {property.GetValue(component)}\n";
                    }
                    catch {
                        dump += $"{property.Name}: [Error]\n";
                    }
                }
            }

            return dump;
        }
    }
}
