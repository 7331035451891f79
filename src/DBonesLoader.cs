/*
 * Applies dynamic bone settings from configuration to the DynamicBone components under player race
 * models. SetValues maps each bone's name to a config key and copies the known properties onto the
 * bone. SetAll does this for every tracked model and drops destroyed ones. PrintCurrentValues
 * posts the configured values to chat.
 */
using System;
using System.Linq;
using System.Text;
using HarmonyLib;
using UnityEngine;
using static AppearancePlus.Commands;

namespace AppearancePlus
{   
    public static class DBonesLoader {
        /// <summary>
        /// Returns the number of bones that matched a config entry, counted even when all of their
        /// properties were unknown. A left bone and a right bone count separately.
        /// </summary>
        public static int SetValues(PlayerRaceModel model, bool showInConsole = false)
        {
            int validPartsCounter = 0;
            int validPropertiesCounter = 0;
            int invalidPropertiesCounter = 0;

            var allDynamicBones = model.GetComponentsInChildren<DynamicBone>().ToList();
            foreach (DynamicBone dynamicBone in allDynamicBones)
            {
                
                // Lowercases the name and removes "base", spaces, ".l" and ".r". For example,
                // "Tail Base.L" becomes "tail", so both sides of a pair share one config entry.
                var boneName = new StringBuilder(dynamicBone.name.ToLower());
                boneName.Replace("base", "");
                boneName.Replace(" ", "");
                boneName.Replace(".l", "");
                boneName.Replace(".r", "");
                string partName = boneName.ToString();
                
                // see if part name matches config
                if (Configuration.DynamicBoneValues.ContainsKey(partName))
                {
                    
                    // sets its value to the one defined in config
                    foreach ( var (property, value) in Configuration.DynamicBoneValues[partName] )
					{
                        switch (property)
                        {
                            case "damping":
                                dynamicBone.m_Damping = value;
                                break;
                            case "elasticity":
                                dynamicBone.m_Elasticity = value;
                                break;
                            case "stiffness":
                                dynamicBone.m_Stiffness = value;
                                break;
                            case "inert":
                                dynamicBone.m_Inert = value;
                                break;
                            default:
                                // Only damping, elasticity, stiffness and inert are recognized. An
                                // unknown name is logged, counted as invalid, and skipped before
                                // the valid counter.
                                Console.Error("Could not apply property " + property + " to " + partName + ".", LogLocation.ConsoleAndIngame);
                                invalidPropertiesCounter++;
                                continue;
                        }
                        validPropertiesCounter++;
                    }
                        
                    validPartsCounter++;
                }
            }

            // Every bone is refreshed, matched or not, so values written above take effect.
            allDynamicBones.ForEach((d) => { d.UpdateParameters(); });

            // By default nothing is logged here. SetAll reports one combined total instead.
            if (showInConsole)
            {
                if (invalidPropertiesCounter > 0)
                {
                    Console.Info($"DBones: Loaded {validPropertiesCounter} properties in {validPartsCounter} parts.", LogLocation.ConsoleAndIngame);
                    Console.Info($"Failed to load {invalidPropertiesCounter} properties.", LogLocation.ConsoleAndIngame);
                    Console.Warning($"Check BepInEx console for more details.", LogLocation.Ingame);
                } else
                    Console.Info($"DBones: Loaded all {validPropertiesCounter} properties in {validPartsCounter} parts.", LogLocation.ConsoleAndIngame);
            }

            return validPartsCounter;
        }

        public static void SetAll()
        {
            int validPartsCounter = 0;
            for (int i = 0; i < AppearancePlus.PlayerModels.Count;)
            {
                PlayerRaceModel model = AppearancePlus.PlayerModels[i];
                // Unity objects that have been destroyed compare equal to null, so their entries
                // are removed from PlayerModels. The index only advances past kept models.
                if (model != null)
                {
                    validPartsCounter += SetValues(model);
                    i++;
                }
				else
				{
                    AppearancePlus.PlayerModels.RemoveAt(i);
                }
                
            }
            // Nothing is logged when no model had a matching bone.
            if (validPartsCounter > 0)
                Console.Info($"DBones: Loaded properties in {validPartsCounter} parts.", LogLocation.ConsoleAndIngame);
        }

        /// <summary>
        /// Lists the values held in Configuration.DynamicBoneValues, not values read back from the
        /// bones. Any exception stops the listing and returns false without sending anything.
        /// </summary>
        public static bool PrintCurrentValues()
        {
            StringBuilder sb = new();
            sb.AppendLine("Printing current dynamic bone values:");
            foreach (var part in Configuration.DynamicBoneValues)
			{
                try
                {
                    sb.AppendLine("\n" + part.Key + ":");
                    foreach (var (property, value) in part.Value)
                        sb.AppendLine($" {property}:{value}");
                }
				catch (Exception ex)
				{
                    Console.Error(ex.ToString(), LogLocation.ConsoleAndIngame);
                    return false;
                }
                
            }
            SendMessage(sb.ToString());
            return true;
        }
    }
}
