/*
 * Parses AppearancePlus_Config.txt into static settings: in-game console on or off, camera zoom
 * limits with an always-show-player flag, per-race slider min/max ranges, and per-part dynamic
 * bone values. LoadValues finds the file under the plugin folder, clears only the tables selected
 * by ConfigType, then reads line by line until end of file or a line starting with "end". Each
 * line is split on spaces and its first word picks the handler; console and zoom lines are
 * honoured only for ConfigType.Any. Bad entries are logged and skipped, and the counts of saved
 * values are reported at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using AppearancePlus.Utils;
using BepInEx;
using UnityEngine;


namespace AppearancePlus {
    public static class Configuration {
        /// <summary>
        /// Maps a bone part name, case kept, to its properties and values in file order; a repeated
        /// property is appended, not replaced.
        /// </summary>
        public static Dictionary<string, List<(string property, float value)>> DynamicBoneValues = new Dictionary<string, List<(string property, float value)>>();
        /// <summary>
        /// Maps a lowercase race name to (property, (min, max)) slider ranges in file order.
        /// </summary>
        public static Dictionary<string, List<(string property, (float min, float max) range)>> RaceDisplayValues = new Dictionary<string, List<(string property, (float min, float max) range)>>();
        public static bool IngameConsole = true;
        /// <summary>
        /// x holds the minimum and y the maximum zoom; a zoom line sets both together.
        /// </summary>
        public static Vector2 Zoom = new Vector2(-2, 60);
        public static bool ShowPlayerAlways = false;
        /// <summary>
        /// Stays true only when every line of the file is blank or whitespace, in which case the
        /// in-game console is turned off.
        /// </summary>
        public static bool ConfigEmpty = true;
        /// <summary>
        /// A character line's race is lowercased and must match one of these exactly.
        /// </summary>
        public static List<string> races = new List<string>() { "imp", "poon", "chang", "kubold", "byrdle" };
        /// <summary>
        /// Slider property names are matched against this list case-sensitively.
        /// </summary>
        public static List<string> raceProperties = new List<string>() { "height", "width", "torso", "chest", "arms", "belly", "bottom", "head", "muzzle", "voice" };
        /// <summary>
        /// Bone property names are lowercased before being matched against this list.
        /// </summary>
        public static List<string> dbProperties = new List<string>() { "damping", "elasticity", "stiffness", "inert" };

        /// <summary>
        /// Loads Values from config file
        /// </summary>
        public static void LoadValues(ConfigType configType = ConfigType.Any) {
            // Searches all subfolders of the plugin folder; with several hits, the first path
            // returned wins.
            string[] configPaths = Directory.GetFiles(AppearancePlus.DllPath, "AppearancePlus_Config.txt", SearchOption.AllDirectories);
            // Returns before any table is cleared, so a missing file keeps the values already
            // loaded.
            if (configPaths.Length == 0) {
                Console.Error("Could not find config file! \nMake sure AppearancePlus_Config.txt exists in ATLYSS/BepInEx/plugins/AppearancePlus", LogLocation.Console);
                return;
            }
            if (configPaths.Length > 1) {
                Console.Warning("Found multiple AppearancePlus_Config.txt. Only first one will be used!", LogLocation.Console);
            }
            string configPath = configPaths.First();
            Console.Info("Found config file at: " + configPath, LogLocation.Console);
            
            // A partial reload such as ConfigType.Slider clears and refills only the race ranges
            // and leaves bone values untouched.
            if (configType is ConfigType.Any or ConfigType.DynamicBone) DynamicBoneValues.Clear();
            if (configType is ConfigType.Any or ConfigType.Slider) RaceDisplayValues.Clear();

            using StreamReader file = new StreamReader(configPath);
            string line = file.ReadLine();

            string bonePart;

            int savedDBValueCount = 0;
            int savedRdValueCount = 0;
            
            
            StringBuilder savedValues = new StringBuilder();
            Console.Info("Reading Config...", LogLocation.Console);
            ConfigEmpty = true;

            for (; line != null; line = file.ReadLine()) {
                if (BepInEx.Utility.IsNullOrWhiteSpace(line)) continue;
                // Any line that is not whitespace, comment lines included, marks the file as
                // non-empty.
                if (ConfigEmpty) ConfigEmpty = false;

                List<string> split = line.Split(new[] { ' ' },
                    StringSplitOptions.RemoveEmptyEntries).ToList();
                
                // Lines starting with "//" are comments.
                if (line.StartsWith("//") || line == String.Empty || split.Count == 0) continue;
                // Everything after a line starting with "end" is ignored.
                if (line.StartsWith("end")) {
                    break;
                }
                // On a partial reload these lines fall through to the switch, where no case
                // matches them, so they are ignored.
                if (configType is ConfigType.Any) {
                
                    if (line.StartsWith("disable console")) {
                        IngameConsole = false;
                        continue;
                    }

                    if (line.StartsWith("enable console")) {
                        IngameConsole = true;
                        continue;
                    }

                    // Expected form is "zoom true:-2/60": the part before ':' sets
                    // ShowPlayerAlways and "min/max" set Zoom.x and Zoom.y; "zoom false:1/40"
                    // gives ShowPlayerAlways false and Zoom (1, 40).
                    if (line.StartsWith("zoom")) {
                        if (split.Count != 2) {
                            if (split.Count < 2) {
                                Console.Error("zoom property needs a value.", LogLocation.ConsoleAndIngame);
                            }
                            else {
                                Console.Error("Don't write any other values after zoom <true/false>:<min>/<max>.",
                                    LogLocation.ConsoleAndIngame);
                            }
                        }
                        
                        // The value parsed is the last space-separated word on the line.
                        string[] splits = split.Last().Split(':');
                        if (splits.Length != 2) {
                            Console.Error("Incorrect syntax for zoom.", LogLocation.ConsoleAndIngame);
                            Console.Warning("Should be <true/false>:<min>/<max>", LogLocation.ConsoleAndIngame);
                            continue;
                        }

                        if (!bool.TryParse(splits[0], out bool parseBoolResult)) {
                            Console.Error("Incorrect syntax for zoom.", LogLocation.ConsoleAndIngame);
                            Console.Warning("Should be <true/false>:<min>/<max>", LogLocation.ConsoleAndIngame);
                            continue;
                        }


                        string[] valuePair = splits.Last().Split('/');
                        if (valuePair.Length != 2) {
                            Console.Error("Incorrect syntax for value " + splits[1] + " of " + splits[0] + ".",
                                LogLocation.ConsoleAndIngame);
                            Console.Warning("Should be <min>/<max>", LogLocation.ConsoleAndIngame);
                            if (line.Contains(" / ")) {
                                Console.Warning("Do not use spaces on either sides of '/' symbol.",
                                    LogLocation.ConsoleAndIngame);
                            }

                            continue;
                        }

                        // Parsing uses the invariant culture, so "0.5" reads the same in every
                        // locale and "0,5" fails.
                        if (!float.TryParse(valuePair[0], NumberStyles.Float, CultureInfo.InvariantCulture,
                                out float minValue) ||
                            !float.TryParse(valuePair[1], NumberStyles.Float, CultureInfo.InvariantCulture,
                                out float maxValue)) {
                            Console.Error(
                                "Cannot parse min/max value " + splits[1] + " of " + splits[0] + ".",
                                LogLocation.ConsoleAndIngame);
                            Console.Warning("Value should be written like: 0.12, no comma.",
                                LogLocation.ConsoleAndIngame);
                            continue;
                        }

                        // Nothing is assigned until all three parts parse, so a bad zoom line
                        // keeps the previous settings.
                        ShowPlayerAlways = parseBoolResult;
                        Zoom.x = minValue;
                        Zoom.y = maxValue;
                        continue;
                    }
                }

                // A continue in a case moves to the next line; a case whose when clause is false,
                // or an unknown first word, leaves the line unused.
                switch (split.First())
                {
                    // e.g. "character Imp height:0.8/1.2 chest:0/2" stores ("height", (0.8, 1.2))
                    // and ("chest", (0, 2)) under "imp".
                    case "character" when configType is ConfigType.Any or ConfigType.Slider:
                        if (split.Count < 3) {
                            Console.Error("Invalid syntax for a character edit.", LogLocation.ConsoleAndIngame);
                            Console.Warning("Should be: character <race> <property>:<min>/<max>",
                                LogLocation.ConsoleAndIngame);
                            continue;
                        }
                        
                        {
                            split.RemoveAt(0);
                            string race = split.First().ToLower();
                            if (races.All(r => r != race)) {
                                Console.Error(race + " isn't a valid race. Skipping.", LogLocation.ConsoleAndIngame);
                                continue;
                            }

                            split.RemoveAt(0);
                            // A race on several lines of one file gathers the properties of all
                            // of them.
                            RaceDisplayValues.TryAdd(race,
                                new List<(string property, (float min, float max) range)>());
                            savedValues.Append("\n-> (" + race + ") Saving Properties:");
                            // A bad entry ends the rest of the line through break; entries before
                            // it on the same line stay saved.
                            foreach (string element in split) {
                                string[] splits = element.Split(':');
                                if (splits.Length != 2) {
                                    Console.Error("Incorrect syntax for " + element + ".",
                                        LogLocation.ConsoleAndIngame);
                                    Console.Warning("Should be <property>:<min>/<max>", LogLocation.ConsoleAndIngame);
                                    break;
                                }

                                if (raceProperties.All(p => p != splits[0])) {
                                    Console.Error("No matching race slider properties found for " + splits[0] + ".",
                                        LogLocation.ConsoleAndIngame);
                                    break;
                                }

                                string[] valuePair = splits.Last().Split('/');
                                if (valuePair.Length != 2) {
                                    Console.Error("Incorrect syntax for value " + splits[1] + " of " + splits[0] + ".",
                                        LogLocation.ConsoleAndIngame);
                                    Console.Warning("Should be <min>/<max>", LogLocation.Console);
                                    if (line.Contains(" / ")) {
                                        Console.Warning("Do not use spaces on either sides of '/' symbol.",
                                            LogLocation.Console);
                                    }

                                    break;
                                }

                                if (!float.TryParse(valuePair[0], NumberStyles.Float, CultureInfo.InvariantCulture,
                                        out float minValue) ||
                                    !float.TryParse(valuePair[1], NumberStyles.Float, CultureInfo.InvariantCulture,
                                        out float maxValue)) {
                                    Console.Error(
                                        "Cannot parse min/max value " + splits[1] + " of " + splits[0] + ".",
                                        LogLocation.Console);
                                    Console.Warning("Value should be written like: 0.12, no comma.",
                                        LogLocation.ConsoleAndIngame);
                                    break;
                                }

                                // Only entries that passed every check reach this point and are
                                // counted.
                                RaceDisplayValues[race].Add((splits[0], (minValue, maxValue)));
                                savedValues.Append($"{splits[0]}:{minValue}/{maxValue} ✔ | ");
                                savedRdValueCount++;
                            }

                            // Moves to the next line whether the loop finished or stopped at a bad
                            // entry.
                            continue;
                        }

                    // e.g. "bone Tail Damping:0.3 stiffness:0.9" stores ("damping", 0.3) and
                    // ("stiffness", 0.9) under "Tail".
                    case "bone" when configType is ConfigType.Any or ConfigType.DynamicBone:
                        if (split.Count < 3) {
                            Console.Error("Invalid syntax for a bone edit.", LogLocation.ConsoleAndIngame);
                            Console.Warning("Should be <bone>:<bodypart> <property>:<value>",
                                LogLocation.ConsoleAndIngame);
                            continue;
                        }

                        split.RemoveAt(0);
                        // The second word is the part name, stored exactly as written.
                        bonePart = split.First();
                        split.RemoveAt(0);
                        // A part on several lines gathers the properties of all of them; the part
                        // name keeps its original case.
                        DynamicBoneValues.TryAdd(bonePart, new List<(string property, float value)>());
                        savedValues.Append("\n-> (" + bonePart + ") Saving Properties:");

                        foreach (string element in split) {
                            string[] splits = element.Split(':');
                            if (splits.Length != 2) {
                                Console.Error("Invalid syntax for " + splits[0] + ".", LogLocation.ConsoleAndIngame);
                                Console.Warning("Should be <property>:<value>.", LogLocation.ConsoleAndIngame);
                                if (line.Contains(" : ")) {
                                    Console.Warning("Do not use spaces on either sides of ':' symbol.",
                                        LogLocation.ConsoleAndIngame);
                                }

                                break;
                            }

                            // Lowercasing lets "Damping" match "damping" in dbProperties.
                            splits[0] = splits[0].ToLower();
                            splits[1] = splits[1].ToLower();
                            if (!dbProperties.Any(p => p == splits[0])) {
                                Console.Warning("No matching dynamic bone properties found for " + splits[0] + ".",
                                    LogLocation.ConsoleAndIngame);
                                break;
                            }

                            if (!float.TryParse(splits[1], NumberStyles.Float, CultureInfo.InvariantCulture,
                                    out float propertyValue)) {
                                Console.Error(
                                    "Cannot parse value " + splits[1] + " of " + splits[0] +
                                    ". Value should be written like: 0.12, no comma.",
                                    LogLocation.ConsoleAndIngame);
                                break;
                            }

                            // The accepted range is 0 to 1 inclusive; 1.5 or -0.1 stop the rest of
                            // the line.
                            if (propertyValue is > 1f or < 0f) {
                                Console.Error("Invalid value " + splits[1] + " of " + splits[0] +
                                              ". Value should be between 0 and 1.", LogLocation.ConsoleAndIngame);
                                break;
                            }

                            DynamicBoneValues[bonePart].Add((splits[0], propertyValue));
                            savedValues.Append(splits[0] + ":" + splits[1] + " ✔ | ");
                            savedDBValueCount++;
                        }

                        // Leaves the switch, after which the for loop reads the next line.
                        break;
                }
            }

            // Race and part counts include keys whose lines saved nothing, because TryAdd runs
            // before their entries are parsed.
            if (ConfigEmpty == false) {
                if (configType is ConfigType.Any or ConfigType.Slider) {
                    Console.Info(
                        $"Saved {savedRdValueCount} slider values for {RaceDisplayValues.Keys.Count} races",
                        LogLocation.ConsoleAndIngame);
                }

                if (configType is ConfigType.Any or ConfigType.DynamicBone) {
                    Console.Info(
                        $"Saved {savedDBValueCount} dbone values for {DynamicBoneValues.Keys.Count} parts",
                        LogLocation.ConsoleAndIngame);
                }
            }
            else {
                // A config with only blank lines forces the in-game console off.
                Console.Info("Config is empty, disabling console.", LogLocation.ConsoleAndIngame);
                if (IngameConsole) {
                    IngameConsole = false;
                }
            }
        }
    }
}
