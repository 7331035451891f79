/*
 * Registers the plugin's chat commands and emotes with Commands. Each command gets a name, a
 * description, a message string that is empty for some commands, and a handler returning bool.
 * Handlers either take no argument or take one string parameter. The reload commands differ in how
 * much they reload: config values only, or config values plus re-applying sliders, dynamic bones
 * and textures. Emotes are plain data records, each pairing a chat command with an animation tag,
 * a message and a non-looping flag. Both methods only add entries, so calling one twice would
 * register the same names twice.
 */
using AppearancePlus.Utils;
using System;
using Random = UnityEngine.Random;

namespace AppearancePlus.Utils {
    public class CommandList {
        #region Init
        public static void InitCommands() {
            Commands.Add(new CommandInfo(
                "help",
                "Print every command and their description.",
                "",
                () => {
                    Commands.PrintCommands();
                    return true;
                }));
            Commands.Add(new CommandInfo(
                "console",
                $"<true/false> Enable/Disable the in-game console.",
                "",
                Console.ToggleConsole));

            Commands.Add(new CommandInfo(
                "size",
                $"<float> Set the size value for this character.",
                "Applied character's size value successfully.",
                SliderLoader.SizeCommand));
            Commands.Add(new CommandInfo(
                "zoom",
                $"<float> Set the max zoom.",
                $"Applied max zoom value successfully.",
                (string p1) => {
                    // Parses the argument straight into Zoom.y, the upper bound the camera patch
                    // clamps distance to. The bool result comes from CmdParseFloat.
                    return Commands.CmdParseFloat(p1, out Configuration.Zoom.y);
                }));

            Commands.Add(new CommandInfo(
                "reload all",
                "Reloads the config values & textures and applies everything.",
                $"Reloaded everything.",
                () => {
                    // Config values are loaded before anything is applied, so sliders, dynamic
                    // bones and textures all use the fresh values.
                    Configuration.LoadValues(ConfigType.Any);
                    SliderLoader.SetValues();
                    DBonesLoader.SetAll();
                    TextureLoader.ReloadAllTextures();
                    return true;
                }));

            Commands.Add(new CommandInfo(
                "reload config",
                "Reloads all the config values.",
                $"Reloaded config values. This doesn't apply sliders, dbones or textures! Use /reload all instead.",
                () => {
                    // Only reads the values. Nothing already applied changes until one of the
                    // other reload commands runs.
                    Configuration.LoadValues(ConfigType.Any);
                    return true;
                }));
            Commands.Add(new CommandInfo(
                "reload sliders",
                "Reloads the config values for sliders and applies them.",
                $"Applied Slider Values",
                () => {
                    // Loads only slider config values, then applies them.
                    Configuration.LoadValues(ConfigType.Slider);
                    SliderLoader.SetValues();
                    return true;
                }));
            Commands.Add(new CommandInfo(
                "reload dbones",
                "Reloads the config values and applies new values to dynamic bones.",
                $"Refreshed Dynamic Bones",
                () => {
                    // Loads only dynamic-bone config values, then applies them.
                    Configuration.LoadValues(ConfigType.DynamicBone);
                    DBonesLoader.SetAll();
                    return true;
                }));
            Commands.Add(new CommandInfo(
                "reload textures",
                "Reloads Textures in CustomTextures and applies new ones. Does not revert missing ones to default.",
                $"Applied Custom Textures",
                () => {
                    // Reloads every texture folder, but swaps only when the CustomTextures folder
                    // is found.
                    TextureLoader.ReloadAllTextures();
                    return true;
                }));
            Commands.Add(new CommandInfo(
                "print dbones",
                "Prints the current dynamic bone values.",
                "",
                DBonesLoader.PrintCurrentValues));
            Commands.Add(new CommandInfo(
                "print sliders",
                "Prints the current slider values for this character.",
                "",
                SliderLoader.PrintCurrentValues));
        }

        public static void InitEmotes() {
            // Every emote here sets Loop to false. The chat command is the tag with a leading
            // slash.
            Commands.AddEmote(new EmoteInfo {
                Name = "Salute",
                ChatCommand = "/salute",
                AnimationTag = "salute",
                Message = $"Salutes",
                Loop = false
            });

            Commands.AddEmote(new EmoteInfo {
                Name = "Victory",
                ChatCommand = "/victory",
                AnimationTag = "victory",
                Message = "Celebrates victory",
                Loop = false
            });

            Commands.AddEmote(new EmoteInfo {
                Name = "OG Taunt",
                ChatCommand = "/ogtaunt",
                AnimationTag = "ogtaunt",
                Message = $"Taunts",
                Loop = false
            });

            Commands.AddEmote(new EmoteInfo {
                Name = "Present",
                ChatCommand = "/present",
                AnimationTag = "present",
                Message = $"Presents themself",
                Loop = false
            });
        }
        #endregion
    }
}
