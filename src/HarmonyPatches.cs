/*
 * Harmony postfixes that feed the mod's static state as game objects start. The main menu version
 * text gets a suffix, the main player and its visual are recorded when it gains authority, and
 * every PlayerVisual is indexed by netId. Every PlayerRaceModel is collected and given dynamic
 * bone values, and the character creation screen triggers bones, sliders and custom textures.
 */
using System;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace AppearancePlus
{
    [HarmonyPatch(typeof(MainMenuManager), "Start")]
    public static class MenuPatch
    {
        [HarmonyPostfix]
        private static void StartPatch(MainMenuManager __instance)
        {
            __instance._versionDisplayText.text = Application.version +" w/ A+";
            Console.Info("Loaded AppearancePlus!", LogLocation.Console);
        }
    }

    [HarmonyPatch(typeof(Player), "OnStartAuthority")]
    public static class PlayerStartHook
    {
        [HarmonyPostfix]
        public static void OnStartAuthority_Postfix(Player __instance)
        {
            // Only the local player's active object becomes AppearancePlus.Player and
            // PlayerVisual.
            if (__instance == Player._mainPlayer && __instance.gameObject.activeInHierarchy)
            {
                AppearancePlus.Player = __instance;
                AppearancePlus.PlayerVisual = __instance._pVisual;
            }
        }
    }
    
    [HarmonyPatch(typeof(PlayerVisual),"Start")]
    public static class PlayerVisualStartHook
    {
        [HarmonyPostfix]
        public static void Start_Postfix(PlayerVisual __instance)
        {
            AppearancePlus.PlayerVisuals[__instance.netId] = __instance;
        }
    }
    
    [HarmonyPatch(typeof(PlayerRaceModel), "Awake")]
    public static class PlayerRaceModelAwakePatch
    {
        [HarmonyPostfix]
        static void AwakePostfix(PlayerRaceModel __instance)
        {
            //Attempt to detect whether this is gameobject is part of the player
            bool isPlayerModel = AppearancePlus.PlayerVisual != null && __instance.transform.IsChildOf(AppearancePlus.PlayerVisual.transform);
            AppearancePlus.PlayerModels.Add(__instance);
            DBonesLoader.SetValues(__instance, isPlayerModel);
        }
    }
    
    [HarmonyPatch(typeof(CharacterCreationManager), "Awake")]
    public static class CharacterCreationManagerPatch
    {
        [HarmonyPostfix]
        static void AwakePostfix(CharacterCreationManager __instance)
        {
            // Runs each time the creation screen wakes, so bone, slider and texture settings are
            // reapplied to its models.
            AppearancePlus.ScriptablePlayerRaces = __instance._scriptablePlayerRaces;
            DBonesLoader.SetAll();
            SliderLoader.SetValues();
            TextureLoader.ApplyCustomTextures();
        }
    }
}
