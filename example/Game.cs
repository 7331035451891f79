// The host's part, standing in for the game around the plug-in with the stand-ins from stubs/:
// it creates what the game holds before plug-ins load, loads the plug-ins folder through the
// Chainloader, then brings the game up frame by frame: the main menu, character creation, the
// local player, an NPC, a creep, the camera and a scene load.
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// Holds the game objects that Start creates as static fields, so tests and later calls reach
    /// the same player, races, menu, NPC, creep and camera.
    /// </summary>
    public static class Game
    {
        /// <summary>
        /// Races[i] is built from RaceNames[i], so index 0 is Imp and index 1 is Poon, and every
        /// model from SpawnPlayer gets Races[0].
        /// </summary>
        public static readonly string[] RaceNames = ["Imp", "Poon", "Chang", "Kubold", "Byrdle"];
        public static ScriptablePlayerRace[] Races;
        public static Player Player;
        public static MainMenuManager Menu;
        public static NetNPC Npc;
        public static CreepBehavior Creep;
        public static CameraCollision Camera;

        /// <summary>The plug-in's build output, which holds the DLL, its config and AssetBundles/.</summary>
        public static string DefaultPluginFolder =>
            typeof(Game).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "PluginFolder").Value;

        /// <summary>
        /// Order matters here: the managers exist before the plug-ins load, so a plug-in's Awake
        /// can find them, and the menu, races and player come after the plug-ins, so the plug-ins
        /// are already awake when each of them is created or wakes. Start is meant to run once,
        /// because PluginInfos and the static fields keep the first run's values.
        /// </summary>
        public static void Start(string pluginFolder)
        {
            // The version is set before the plug-ins and the menu exist, so anything that reads it
            // while they start sees this value.
            Application.version = "1.4.2";
            var managers = new GameObject("Managers");
            managers.AddComponent<SettingsManager>();
            managers.AddComponent<ProfileDataManager>()._characterFile = new CharacterFile
            {
                _appearanceProfile = new PlayerAppearance_Profile
                {
                    _heightWeight = 1.1f, _widthWeight = 0.9f, _torsoWeight = 0.5f, _boobWeight = 0.4f, _armWeight = 0.6f,
                    _bellyWeight = 0.3f, _bottomWeight = 0.7f, _muzzleWeight = 0.2f, _voicePitch = 1.05f
                }
            };
            managers.AddComponent<AtlyssNetworkManager>().isNetworkActive = true;
            // Each plug-in class is added to a new active GameObject, so its Awake runs inside
            // this call, before the menu below is made.
            Chainloader.Start(pluginFolder);

            Menu = new GameObject("Main Menu").AddComponent<MainMenuManager>();
            Menu._versionDisplayText = Menu.gameObject.AddComponent<TMP_Text>();
            // One frame passes before the text is read, so whatever that frame runs on the menu
            // has had a chance to set the version display.
            Frames(1);
            System.Console.WriteLine("[Menu] " + Menu._versionDisplayText.text);

            var creation = new GameObject("Character Creation");
            // The object stays inactive while its component is added, so CharacterCreationManager
            // does not wake until SetActive(true) below, when _scriptablePlayerRaces is already
            // filled.
            creation.SetActive(false);
            // The same array goes to the manager and to Races, so a change to a race through
            // either one is seen by both.
            creation.AddComponent<CharacterCreationManager>()._scriptablePlayerRaces = Races = RaceNames.Select(Race).ToArray();
            creation.SetActive(true);

            // This call needs Races to be filled already, because SpawnPlayer reads Races[0].
            Player = SpawnPlayer("Alice", true);
            Npc = WithTexture(new GameObject("Angela"), "npcAngela").AddComponent<NetNPC>();
            var creep = WithTexture(new GameObject("Slime"), "slimeSkin");
            // The slime gets two texture entries in this order: the same skin name its renderer
            // already shows, then the hurt texture.
            creep.AddComponent<TextureChangeAnimEvent>()._textureStructs = [new() { _texture = Texture("slimeSkin") }, new() { _texture = Texture("slimeHurt") }];
            Creep = creep.AddComponent<CreepBehavior>();
            var camera = new GameObject("Camera");
            camera.transform.localPosition = new Vector3(0, 0, -5);
            camera.AddComponent<CameraFunction>();
            Camera = camera.AddComponent<CameraCollision>();
            Camera.dollyDir = new Vector3(0, 0, -1);
            SceneManager.LoadScene("Outer Sanctum");
            // Ten frames pass after the scene load request, so what runs on the following frames
            // has done so before Start returns.
            Frames(10);
        }

        /// <summary>
        /// A player with its visual and chat; a local one starts authority. Its race model then wakes
        /// under it, with dynamic bones on both sides.
        /// </summary>
        public static Player SpawnPlayer(string nickname, bool local)
        {
            var gameObject = new GameObject(nickname);
            // The object starts inactive so that Player, PlayerVisual and ChatBehaviour wake
            // together on SetActive(true), after the chat text, input and emote list are set.
            gameObject.SetActive(false);
            var player = gameObject.AddComponent<Player>();
            player._nickname = nickname;
            gameObject.AddComponent<PlayerVisual>();
            var chat = gameObject.AddComponent<ChatBehaviour>();
            chat._chatText = new GameObject("Chat Text").AddComponent<TMP_Text>();
            chat._chatInput = new GameObject("Chat Input").AddComponent<TMP_InputField>();
            chat._scriptableEmoteList = new ScriptableEmoteList { _emoteCommandList = [new() { _emoteChatCommand = "/wave" }, new() { _emoteChatCommand = "/sit" }] };
            gameObject.SetActive(true);
            // Only a local player gets OnStartAuthority, called here by hand on the player and
            // then on its chat, so a remote player such as a second spawn with local false never
            // runs it.
            if (local)
            {
                player.OnStartAuthority();
                chat.OnStartAuthority();
            }

            // The model is parented under the already active player, so adding components to it
            // wakes them at once.
            var model = WithTexture(new GameObject(nickname + "'s Imp"), "impBody");
            model.transform.parent = gameObject.transform;
            model.AddComponent<Animator>();
            // The bones and the Animator are added before PlayerRaceModel, so they already exist
            // under the model when that component wakes on being added.
            foreach (var bone in new[] { "Breast.L Base", "Breast.R Base", "Tail Base", "Ear.L", "Ear.R" })
            {
                var boneObject = new GameObject(bone);
                boneObject.transform.parent = model.transform;
                boneObject.AddComponent<DynamicBone>();
            }
            model.AddComponent<PlayerRaceModel>()._scriptablePlayerRace = Races[0];
            return player;
        }

        /// <summary>Types a line into the local player's chat and runs frames long enough for an emote to play out.</summary>
        public static void Type(string line)
        {
            var chat = Player.GetComponent<ChatBehaviour>();
            chat._chatInput.text = line;
            // The input field holds the line before Send_ChatMessage runs, and 250 frames follow
            // so an emote started by the line can finish.
            chat.Send_ChatMessage(line);
            Frames(250);
        }

        /// <summary>
        /// Runs count frames one after another; a count of zero or less runs none.
        /// </summary>
        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                EngineLoop.RunFrame();
        }

        /// <summary>
        /// Texture names use the lowercased race name, so "Kubold" gives "kuboldHead", "kuboldBody"
        /// and so on. Every display range starts at (0.5, 1.5), and there is one skin, mouth and
        /// eye set per race.
        /// </summary>
        private static ScriptablePlayerRace Race(string name)
        {
            string n = name.ToLower();
            var range = new Vector2(0.5f, 1.5f);
            return new ScriptablePlayerRace
            {
                _raceName = name,
                _raceDisplayParams = new CharacterParamsGroup
                {
                    _heightRange = range, _widthRange = range, _torsoRange = range, _boobRange = range, _armRange = range,
                    _bellyRange = range, _bottomRange = range, _headWidthRange = range, _headModRange = range, _pitchRange = range
                },
                _skinTextureGroups = [new() { _headTexture = Texture(n + "Head"), _bodyTexture = Texture(n + "Body"), _legTexture = Texture(n + "Leg"), _tailTexture = Texture(n + "Tail"), _earTexture = Texture(n + "Ear"), _hairTexture = Texture(n + "Hair") }],
                _mouthTextures = [new() { _open = Texture(n + "MouthOpen"), _closed = Texture(n + "MouthClosed") }],
                _eyeTextures = [new() { _center = Texture(n + "EyeCenter"), _pissed = Texture(n + "EyePissed"), _hurt = Texture(n + "EyeHurt"), _left = Texture(n + "EyeLeft"), _right = Texture(n + "EyeRight"), _up = Texture(n + "EyeUp"), _down = Texture(n + "EyeDown"), _closed = Texture(n + "EyeClosed") }]
            };
        }

        private static GameObject WithTexture(GameObject gameObject, string textureName)
        {
            gameObject.AddComponent<Renderer>().material = new Material { mainTexture = Texture(textureName) };
            return gameObject;
        }

        /// <summary>
        /// Each call makes a new 64 by 64 texture, so two calls with the same name give two
        /// different objects.
        /// </summary>
        private static Texture Texture(string name) => new Texture2D(64, 64, TextureFormat.RGBA32, false) { name = name };
    }
}
