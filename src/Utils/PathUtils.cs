/*
 * Finds a directory by name under a base path. An exact child match comes first, otherwise any
 * match found by a recursive search.
 */
using System.IO;
using System.Linq;

namespace AppearancePlus.Utils {
    public class PathUtils {
        /// <summary>
        /// searchPattern is used as both a child name and a wildcard pattern. Errors from a missing
        /// base path are not caught here.
        /// </summary>
        public static bool GetDirectory(string path, string searchPattern, out string result) {
            result = Path.Combine(path, searchPattern);
            if (Directory.Exists(result)) {
                return true;
            }

            result = "";
            string[] dirs = Directory.GetDirectories(path, searchPattern, SearchOption.AllDirectories);
            if (dirs.Length == 0) {
                Console.Warning(searchPattern + " folder at " + path + " not found.", LogLocation.ConsoleAndIngame);
                return false;
            }
            else if (dirs.Length > 1) {
                // When several folders match, a top-level one is preferred over deeper ones.
                string[] topLevelDirs = Directory.GetDirectories(path, searchPattern, SearchOption.TopDirectoryOnly);
                if (topLevelDirs.Length == 0) {
                    result = dirs.First();
                }
                else {
                    result = topLevelDirs.First();
                }
                Console.Warning("Multiple " + searchPattern + " folder folders found. Using " + result + ".", LogLocation.ConsoleAndIngame);
            }
            // Reached with result still empty only when exactly one match was found, which is then
            // taken.
            if (BepInEx.Utility.IsNullOrWhiteSpace(result)) {
                result = dirs.First();
            }

            return true;
        }
    }
}
