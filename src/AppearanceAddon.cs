/*
 * Attaches an Appearance component to every Player as it wakes, through a Harmony prefix on
 * Player.Awake, and lets the main player's component publish itself as
 * AppearancePlus.PlayerAppearance. The first such component also registers a Mirror client handler
 * for EmoteInfo messages, which logs the fields it receives.
 */
using System;
using AppearancePlus.AssetBundles;
using BepInEx;
using HarmonyLib;
using Mirror;
using UnityEngine;
using Object = System.Object;

namespace AppearancePlus
{
    public class Appearance : MonoBehaviour
    {
        public Player player;

        public static bool initialized = false;

        [HarmonyPatch(typeof(Player), "Awake")]
        private static class PlayerPatch
        {
            [HarmonyPrefix]
            static void Awake_Prefix(Player __instance)
            {
                Console.Warning("Player Awake... Adding Appearance to player", LogLocation.ConsoleAndIngame);
                // As a prefix, this adds the component before Player.Awake itself runs.
                __instance.gameObject.AddComponent<Appearance>().player = __instance;
            }
        }
        
        public bool isMainPlayer => player == Player._mainPlayer;

        public void Awake()
        {
            if(!isMainPlayer) return;
            // The static slot is taken when it is empty, or when the current holder's object is
            // active in the hierarchy.
            if (AppearancePlus.PlayerAppearance == null || AppearancePlus.PlayerAppearance.gameObject.activeInHierarchy)
            {
                AppearancePlus.PlayerAppearance = this;
                Console.Warning("Main Player Appearance added!", LogLocation.ConsoleAndIngame);
            }
            // The static flag keeps registration to once per process, so later main-player
            // components reuse the handler bound to the first instance.
            if (!initialized)
            {
                NetworkClient.RegisterHandler<EmoteInfo>(OnEmote);
                Console.Warning("Registered Emote Handler!", LogLocation.ConsoleAndIngame);
                initialized = true;
            }
        }

        public void PlayEmote(string netCommand)
        {
            
        }

        public void OnEmote(EmoteInfo emote)
        {
            Console.Warning("Emote:" + emote.Name + "|" + emote.AnimationTag + "|" + emote.ChatCommand, LogLocation.ConsoleAndIngame);
        }
    }

    /// <summary>
    /// Mirror network message; its public fields form the payload.
    /// </summary>
    public struct EmoteInfo : NetworkMessage
    {
        public string Name;
        public string ChatCommand;
        public string AnimationTag;
        public string Message;
        public bool Loop;

        public EmoteInfo(string name, string chatCommand, string animationTag, string message, bool loop)
        {
            Name = name;
            ChatCommand = chatCommand;
            AnimationTag = animationTag;
            Message = message;
            Loop = loop;
        }
    }
}
