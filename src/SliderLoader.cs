/*
 * Replaces per-race slider ranges with configured ones, reports the local player's current slider
 * weights, and rescales the local player through the size command. A prefix on
 * ScriptablePlayerRace.Init_ParamsCheck makes that method return the appearance profile exactly as
 * it receives it. SizeCommand widens the race ranges itself so its new values fall inside them.
 */
using System;
using System.Text;
using HarmonyLib;
using UnityEngine;
using static AppearancePlus.Commands;

namespace AppearancePlus
{
    public static class SliderLoader
    {
        public static void SetValues()
        {
            int validPartsCounter = 0;
            int validPropertiesCounter = 0;
            int invalidPropertiesCounter = 0;

            foreach (var race in AppearancePlus.ScriptablePlayerRaces)
            {

                // Race names are lowercased to match configuration keys.
                string raceName = race._raceName.ToLower();

                if (Configuration.RaceDisplayValues.ContainsKey(raceName))
                {
                    validPartsCounter++;
                    // Passing the field by ref means the writes land in the race's own display
                    // params even if CharacterParamsGroup is a value type.
                    int validProperties = ModifyCharacterParams(ref race._raceDisplayParams, raceName);
                    validPropertiesCounter += validProperties;
                    // The failure count is configured entries minus recognized ones. Five entries
                    // with four known keys count one failure.
                    invalidPropertiesCounter += Configuration.RaceDisplayValues[raceName].Count - validProperties;
                }
            }
            if (invalidPropertiesCounter > 0)
            {
                Console.Info($"Sliders: Loaded {validPropertiesCounter} properties in {validPartsCounter} races.", LogLocation.ConsoleAndIngame);
                Console.Error($"Failed to load {invalidPropertiesCounter} properties.", LogLocation.ConsoleAndIngame);
                Console.Warning($"Check BepInEx console for more details.", LogLocation.Ingame);
            } else
                Console.Info($"Sliders: Loaded all {validPropertiesCounter} properties in {validPartsCounter} races.", LogLocation.ConsoleAndIngame);
        }

        /// <summary>
        /// Writes each configured pair as a range whose first value is the lower bound and second
        /// the upper, as SizeCommand compares them. Some config keys differ from field names:
        /// chest, head, muzzle and voice map to the boob, head width, head mod and pitch ranges.
        /// </summary>
        public static int ModifyCharacterParams(ref CharacterParamsGroup currentProperties, string raceName)
        {
            int validPropertiesCount = 0;
            foreach (var (property, (value1, value2)) in Configuration.RaceDisplayValues[raceName])
			{
                switch(property)
                {
                    case "height":
                        currentProperties._heightRange = new Vector2(value1, value2);
                        break;
                    case "width":
                        currentProperties._widthRange = new Vector2(value1, value2);
                        break;
                    case "chest":
                        currentProperties._boobRange = new Vector2(value1, value2);
                        break;
                    case "arms":
                        currentProperties._armRange = new Vector2(value1, value2);
                        break;
                    case "belly":
                        currentProperties._bellyRange = new Vector2(value1, value2);
                        break;
                    case "bottom":
                        currentProperties._bottomRange = new Vector2(value1, value2);
                        break;
                    case "torso":
                        currentProperties._torsoRange = new Vector2(value1, value2);
                        break;
                    case "head":
                        currentProperties._headWidthRange = new Vector2(value1, value2);
                        break;
                    case "muzzle":
                        currentProperties._headModRange = new Vector2(value1, value2);
                        break;
                    case "voice":
                        currentProperties._pitchRange = new Vector2(value1, value2);
                        break;
                    default:
                        // Unknown keys are skipped here and counted as failed by SetValues.
                        continue;
                }
                validPropertiesCount++;
            }
            return validPropertiesCount;
        }


        /// <summary>
        /// Reads the weights from the local race model and the voice pitch from the visual's
        /// appearance struct. Fails only when the race model is missing.
        /// </summary>
        public static bool PrintCurrentValues()
        {
            StringBuilder sb = new();
            var race = AppearancePlus.PlayerModel;
            if (race == null)
			{
                SendMessage("Couldn't find player!");
                return false;
            }
            sb.AppendLine("Printing current slider values:");
            sb.AppendLine($"\nVoice: {AppearancePlus.PlayerVisual._playerAppearanceStruct._voicePitch}");
            sb.AppendLine($"\nHead: {race._headWidth}");
            sb.AppendLine($"\nMuzzle: {race._muzzleWeight}");
            sb.AppendLine($"\nArms: {race._armWeight}");
            sb.AppendLine($"\nChest: {race._boobWeight}");
            sb.AppendLine($"\nTorso: {race._torsoWeight}");
            sb.AppendLine($"\nBelly: {race._bellyWeight}");
            sb.AppendLine($"\nBottom: {race._bottomWeight}");
            sb.AppendLine($"\nHeight: {race._heightWeight}");
            sb.AppendLine($"\nWidth: {race._widthWeight}");


            SendMessage(sb.ToString());
            return true;
        }

		/// <summary>
		/// Action for a one-argument chat command. It sets the height and scales the width by the
		/// same factor so proportions are kept, then sends the new appearance over the network and
		/// redraws the character.
		/// </summary>
		public static bool SizeCommand(string parameter)
		{
            if (!float.TryParse(parameter, out var inputSize))
            {
                Console.Warning("Couldn't parse parameter. Use float value like 3 or 3.6", LogLocation.ConsoleAndIngame);
                return false;
            }

            var visual = AppearancePlus.PlayerVisual;
            if (visual == null)
            {
                Console.Warning("Couldn't find player's visual.", LogLocation.ConsoleAndIngame);
                return false;
            }

            var race = AppearancePlus.PlayerModel;
            if (race == null)
            {
                Console.Warning("Couldn't find player's race model.", LogLocation.ConsoleAndIngame);
                return false;
            }

            // With current height 1.0, width 0.8 and input 1.5, the factor is 1.5 and the new
            // width is 1.2.
            float scaleFactor = inputSize / race._heightWeight;
            float newWidth = race._widthWeight * scaleFactor;

            CharacterParamsGroup displayParams = race._scriptablePlayerRace._raceDisplayParams;
            PlayerAppearanceStruct appearance = visual._playerAppearanceStruct;

            appearance._heightWeight = inputSize;
            // A value past either end of the race's range moves that end out to the value, so the
            // new weight lies inside the range.
            if (appearance._heightWeight > displayParams._heightRange.y)
            {
                displayParams._heightRange.y = appearance._heightWeight;
            }
            else if (appearance._heightWeight < displayParams._heightRange.x)
            {
                displayParams._heightRange.x = appearance._heightWeight;
            }

            appearance._widthWeight = newWidth;
            if (appearance._widthWeight > displayParams._widthRange.y)
            {
                displayParams._widthRange.y = appearance._widthWeight;
            }
            else if (appearance._widthWeight < displayParams._widthRange.x)
            {
                displayParams._widthRange.x = appearance._widthWeight;
            }

            race._heightWeight = inputSize;
            race._widthWeight = newWidth;

            // The appearance was edited as a local, so it is written back before being sent and
            // applied.
            visual._playerAppearanceStruct = appearance;
            // The command call sends the new appearance over the network, and
            // Apply_NetworkedCharacterDisplay then redraws the local character.
            visual.Cmd_SendNew_PlayerAppearanceStruct(appearance);
            visual.Apply_NetworkedCharacterDisplay();

            SendMessage($"Updated height to {race._heightWeight} and width to {race._widthWeight} for main player.");
            return true;
        }
		[HarmonyPatch(typeof(ScriptablePlayerRace), nameof(ScriptablePlayerRace.Init_ParamsCheck))]
        public static class ScriptablePlayerRaceInitPatch
		{
            // makes weighting method return unchanged
            [HarmonyPrefix]
            public static bool Init_ParamsCheck_Prefix(ScriptablePlayerRace __instance, ref PlayerAppearance_Profile __result, PlayerAppearance_Profile _aP)
            {
                // Returning false skips the game's method, and the profile passed in is returned
                // as the result unchanged.
                __result = _aP;
                return false;
            }
        }
    }
}
