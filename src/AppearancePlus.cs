/*
 * Plugin entry point holding static state shared across the mod: the local player, its visual and
 * race model, every visual by network id, every race model seen, and the plugin folder. Awake
 * applies all Harmony patches and hooks scene loads. Start then reads the config, loads custom
 * textures and animation asset bundles from folders beside the dll, wires chat command setup to
 * OnChatInitialized and raises OnInitialized. On each scene load it drops destroyed race models
 * and, when the main player's visual has changed, reapplies sliders and copies body values from
 * the saved character profile onto the networked appearance.
 */
using System;
using System.Collections.Generic;
using AppearancePlus.Animation;
using AppearancePlus.AssetBundles;
using AppearancePlus.Utils;
using BepInEx;
using Mirror;
using BepInEx.Bootstrap;
using HarmonyLib;
using Mirror.RemoteCalls;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace AppearancePlus
{
    [BepInPlugin("Priveren.AppearancePlus", "Appearance+", "3.8.1")]
    internal class AppearancePlus : BaseUnityPlugin
    {
        /// <summary>
        /// Keyed by Mirror netId and filled by the PlayerVisual.Start patch; a later visual with
        /// the same id replaces the earlier entry.
        /// </summary>
        public static Dictionary<uint, PlayerVisual> PlayerVisuals = new();
        /// <summary>
        /// Every PlayerRaceModel that wakes is added here; destroyed ones are removed on each scene
        /// load.
        /// </summary>
        public static List<PlayerRaceModel> PlayerModels = new();
        public static Dictionary<string, NetNPC> NamedNPCs = new();
        public static List<NetNPC> NetNPCs = new();
        public static string DllPath;
        public static ScriptablePlayerRace[] ScriptablePlayerRaces;
        public static UnityEvent OnInitialized = new();
        public static UnityEvent OnChatInitialized = new();

        //Player
        public static Player Player;
        public static Appearance PlayerAppearance;
        public static PlayerVisual PlayerVisual;

        /// <summary>
        /// Looked up lazily under PlayerVisual and then reused; Unity's overloaded == makes a
        /// destroyed model compare equal to null, so the next read searches again.
        /// </summary>
        private static PlayerRaceModel _playerModel;
        /// <summary>
        /// The visual last handled by OnSceneLoaded, so the profile sync below runs only when a
        /// different PlayerVisual appears.
        /// </summary>
        private static PlayerVisual _lastPVisual;
        /// <summary>
        /// Currently active player model
        /// </summary>
        public static PlayerRaceModel PlayerModel
        {
            get
            {
                if (_playerModel == null)
                {
                    _playerModel = PlayerVisual.GetComponentInChildren<PlayerRaceModel>();
                }
                return _playerModel;
            }
            set => _playerModel = value;
        }

        //Camera
        public static CameraFunction Camera;
        public static ChatBehaviour Chat;


        private void Awake()
        {
            // Removing the dll name leaves the plugin's folder with its trailing separator, e.g.
            // ".../plugins/AppearancePlus/AppearancePlus.dll" becomes
            // ".../plugins/AppearancePlus/"; config, textures and bundles are searched from there.
            DllPath = Info.Location.Replace("AppearancePlus.dll", "");

            var harmony = new Harmony("AppearancePlus");

            try
            {
                harmony.PatchAll();
            }
            catch (Exception e)
            {
                // The mod's Console is not initialized yet, so the exception goes to standard
                // output before being rethrown, which ends Awake without hooking scene loads.
                System.Console.WriteLine(e);
                throw;
            }
            Console.Initialize(this.Logger);
            
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void Start()
        {
            
            Console.Info($"A* Location: " + DllPath, LogLocation.ConsoleAndIngame);
            
            //Load Configs
            Configuration.LoadValues();

            //Load Custom textures
            if (PathUtils.GetDirectory(DllPath, "CustomTextures", out string customTexturesPath))
            {
                Console.Info("CustomTextures folder found at: " + customTexturesPath, LogLocation.ConsoleAndIngame);
                TextureLoader.LoadTextures(customTexturesPath);
            }
            else
            {
                Console.Info("Couldn't find a CustomTextures folder at: " + DllPath, LogLocation.ConsoleAndIngame);
            }

            //Load Asset Bundles
            if (PathUtils.GetDirectory(DllPath, "AssetBundles", out string assetBundlesPath))
            {
                Console.Info("AssetBundles folder found at: " + assetBundlesPath, LogLocation.ConsoleAndIngame);
                AssetBundleLoader.LoadAssetBundles(assetBundlesPath, "animations");
                // Animation clips are read only when the loader kept at least one bundle.
                if (AssetBundleLoader.LoadedBundles.Count > 0)
                {
                    AnimationLoader.LoadAllAnimationClips();   
                }
            }
            else
            {
                Console.Info("Couldn't find an AssetBundles folder at: " + DllPath, LogLocation.ConsoleAndIngame);
            }
            // UnityEvent listeners added here respond only to invocations made after Start.
            OnChatInitialized.AddListener(CommandList.InitCommands);
            OnChatInitialized.AddListener(CommandList.InitEmotes);
            // Raised at the end of Start, after config, textures and animations are loaded.
            OnInitialized?.Invoke();
        }

        /// <summary>
        /// Handle scene change events.
        /// </summary>
        /// <param name="scene"></param>
        /// <param name="mode"></param>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            //Cleanup invalid player models
            PlayerModels.RemoveAll(prm => prm == null);
            //fixed bug where sometimes profile is changed between scene change but wasn't picked up
            //so clothes are applied to wrong race.
            if (PlayerVisual != null && _lastPVisual != PlayerVisual)
            {
                // Recorded first, so a given PlayerVisual instance gets this block once, on the
                // first scene load after it appears.
                _lastPVisual = PlayerVisual;
                
                // Slider ranges are reapplied before the race model redraws its display.
                SliderLoader.SetValues();
                if(PlayerModel != null)
                    PlayerModel.Apply_CharacterDisplay();
                
                //Slider values fix
                PlayerAppearanceStruct playerAppearance = PlayerVisual._playerAppearanceStruct;
                // The current character's saved profile supplies the nine body values copied
                // below.
                PlayerAppearance_Profile characterFile = ProfileDataManager._current._characterFile._appearanceProfile;

                playerAppearance._bellyWeight = characterFile._bellyWeight;
                playerAppearance._boobWeight = characterFile._boobWeight;
                playerAppearance._bottomWeight = characterFile._bottomWeight;
                playerAppearance._armWeight = characterFile._armWeight;
                playerAppearance._heightWeight = characterFile._heightWeight;
                playerAppearance._widthWeight = characterFile._widthWeight;
                playerAppearance._muzzleWeight = characterFile._muzzleWeight;
                playerAppearance._torsoWeight = characterFile._torsoWeight;
                playerAppearance._voicePitch = characterFile._voicePitch;
                
                // The edited appearance is stored in both the local field and the networked
                // property, then passed to the Cmd_ call and redrawn, so what is shown and what is
                // synced both match the profile.
                PlayerVisual._playerAppearanceStruct = PlayerVisual.Network_playerAppearanceStruct = playerAppearance;
                
                PlayerVisual.Cmd_SendNew_PlayerAppearanceStruct(playerAppearance);
                PlayerVisual.Apply_NetworkedCharacterDisplay();
            }
        }

        private void Update()
        {
            // Pumps the mod's Console once per frame.
            Console.Update();
        }
    }
}
