/*
 * Keeps a registry of chat commands and custom emotes, and hooks the game's chat so that messages
 * starting with a slash run those commands instead of being sent. OnStartAuthorityPatch clears
 * every registry when the local player's chat starts and then fires
 * AppearancePlus.OnChatInitialized, so Add and AddEmote only take effect after that point. When a
 * custom emote succeeds online, its response is sent as a normal chat message with a hidden
 * package holding the emote command and the sender's network id. SneakPackagePatch attaches that
 * package on send and ExtractPackagePatch strips it on receipt, so other clients can play the same
 * animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppearancePlus.Utils;
using AppearancePlus.Animation;
using BepInEx;
using HarmonyLib;
using System.Text;
using System.Text.RegularExpressions;

namespace AppearancePlus
{
    // class to store command info easier
    public struct CommandInfo
    {
        public string Name;
        public string Description;
        /// <summary>
        /// Each constructor sets at most one of Action, Action1 and Action2. The chat patch takes
        /// the first non-null one in that order and requires exactly 0, 1 or 2 space-separated
        /// arguments to match.
        /// </summary>
        public Func<bool> Action;
        public Func<string, bool> Action1;
        public Func<string, string, bool> Action2;
        /// <summary>
        /// Shown after a successful run; null or empty means nothing is shown. For a custom emote
        /// it is broadcast after the player's nickname instead of being shown locally.
        /// </summary>
        public string Response;

        /// <summary>
        /// Leaves all three actions null, so a command built only with this constructor is reported
        /// as not configured when it is called.
        /// </summary>
        public CommandInfo(string chatCommand, string description, string response)
        {
            Action = null;
            Action1 = null;
            Action2 = null;
            Name = chatCommand;
            Description = description;
            Response = response;
        }

        public CommandInfo(string chatCommand, string description, string response, Func<bool> action) : this(chatCommand, description, response)
        {
            Action = action;
        }

        public CommandInfo(string chatCommand, string description, string response, Func<string, bool> action) : this(chatCommand, description, response)
        {
            Action1 = action;
            Response = response;
        }

        public CommandInfo(string chatCommand, string description, string response, Func<string, string, bool> action) : this(chatCommand, description, response)
        {
            Action2 = action;
            Response = response;
        }
    }

    public static class Commands
    {
        /// <summary>
        /// Keyed by the normalized command name: lowercase, with no leading slash and no
        /// surrounding spaces.
        /// </summary>
        private static Dictionary<string, CommandInfo> commands = [];
        /// <summary>
        /// Keyed by the game's own emote chat command strings. CommandExists looks these up with a
        /// leading slash.
        /// </summary>
        private static Dictionary<string, EmoteCommand> baseEmotes = [];
        /// <summary>
        /// Shares its keys with commands. Whether a command is in here decides if its response is
        /// broadcast or only shown locally.
        /// </summary>
        public static Dictionary<string, EmoteInfo> customEmotes = [];

        /// <summary>
        /// The local player's ChatBehaviour, captured by OnStartAuthorityPatch. SendMessage and the
        /// chat prefix both depend on it having been set.
        /// </summary>
        private static ChatBehaviour chat;


        // patches

        // loads emotes dict and makes sure commands are initiated
        [HarmonyPatch(typeof(ChatBehaviour), nameof(ChatBehaviour.OnStartAuthority))]
        public static class OnStartAuthorityPatch
        {
            [HarmonyPostfix]
            public static void OnStartAuthority_Postfix(ChatBehaviour __instance)
            {
                // Other players' chat behaviours are ignored, so the registries and the captured
                // chat always belong to the local player.
                if (__instance._player != Player._mainPlayer)
                    return;
                chat = __instance;

                // set up default commands
                baseEmotes = [];
                // Clearing before OnChatInitialized fires lets subscribers register again each
                // session without being refused by the duplicate check in Add.
                commands = [];
                customEmotes = [];
                __instance._chatText.gameObject.AddComponent<LinkHandler>();

                // Returning here skips OnChatInitialized, so no commands are registered for this
                // session when the game's emote list is missing.
                if (__instance._scriptableEmoteList == null || __instance._scriptableEmoteList._emoteCommandList == null)
				{
                    Console.Error("Couldn't read Atlyss' emote list.", LogLocation.Console);
                    return;
                }

                __instance._scriptableEmoteList._emoteCommandList.ToList().ForEach(e => 
                {
                    baseEmotes.Add(e._emoteChatCommand, e);
                });

                AppearancePlus.OnChatInitialized.Invoke();
            }
        }

        // patches command input into ingame chat system
        [HarmonyPatch(typeof(ChatBehaviour), nameof(ChatBehaviour.Send_ChatMessage))]
        public static class AddCommandsPatch
        {
            [HarmonyPrefix]
            public static bool Send_ChatMessage_Prefix(ChatBehaviour __instance, ref string _message)
            {
                // Messages from any chat other than the captured one go through the game's normal
                // send untouched.
                if (__instance != chat)
                    return true;

                // Lowercasing makes command names case-insensitive. It also lowercases the
                // arguments passed to the actions.
                var message = _message.ToLower();
                var isCommand = message.StartsWith("/");

                // Replaces the words true and false, signed integers and decimals, and every
                // character that is neither a word character nor whitespace (including the slash)
                // with spaces. For "/Size 3.5" this gives " size  " and then "size". An argument
                // that is not a number or boolean stays in the key, the lookup misses, and the
                // message is sent as normal chat.
                const string mathPattern = @"(?i)\b(true|false)\b|[-+]?\b\d+(\.\d+)?\b|[^\w\s]";
                var noMathExpression = Regex.Replace(message, mathPattern, " ");
                noMathExpression = Regex.Replace(noMathExpression, @"\s+", " ").Trim();

                if (isCommand && commands.TryGetValue(noMathExpression, out var commandInfo))
                {
                    // Removing "/size" from "/size 3.5" leaves " 3.5", which splits into the
                    // single argument "3.5". Empty entries are dropped, so extra spaces never
                    // count as arguments.
                    var parameters = message.Replace("/" + commandInfo.Name, "").Split(" ", StringSplitOptions.RemoveEmptyEntries);
                    var parameterCount = commandInfo.Action != null ? 0
                        : commandInfo.Action1 != null ? 1
                        : commandInfo.Action2 != null ? 2
                        : -1;

                    if (parameterCount == -1)
                    {
                        Console.Error("Command " + commandInfo.Name + " has not been configured correctly.", LogLocation.ConsoleAndIngame);
                        return false;
                    }

                    // A wrong argument count still returns false, so the typed command is
                    // swallowed rather than sent to chat.
                    if (parameterCount != parameters.Length)
                    {
                        Console.Error($"Command {commandInfo.Name} was called with {parameters.Length} parameter(s) instead of {parameterCount}.", LogLocation.ConsoleAndIngame);
                        return false;
                    }


                    bool success = false;
                    switch (parameterCount)
                    {
                        case 0:
                            success = commandInfo.Action();
                            break;
                        case 1:
                            success = commandInfo.Action1(parameters[0]);
                            break;
                        case 2:
                            success = commandInfo.Action2(parameters[0], parameters[1]);
                            break;
                    }
 

                    // Only the bare command is stored, without its arguments. The input field is
                    // cleared here because returning false skips the game's own send.
                    __instance._lastMessage = "/" + noMathExpression;
                    __instance._chatInput.text = "";
                    if (success && !string.IsNullOrEmpty(commandInfo.Response))
                    {
                        // Custom emotes go to everyone through chat. Any other command's response
                        // is printed only for the local player.
                        if (customEmotes.ContainsKey(noMathExpression))
                        {
                            string playerMessage = __instance._player._nickname + " " + commandInfo.Response;
                            // When the network is not active, a custom emote's response is not
                            // shown anywhere.
                            if (AtlyssNetworkManager._current.isNetworkActive)
								{
                                // The package has to be set immediately before
                                // Cmd_SendChatMessage, because SneakPackagePatch prepends it to
                                // the next sent message and then clears it.
                                uint id = AppearancePlus.Player.netId;
                                package = $"{PACKAGE_PREFIX}{noMathExpression}_{id};";
                                __instance.Cmd_SendChatMessage(playerMessage, __instance._setChatChannel);
                            }
                        }
						else
                        {
                            SendMessage(commandInfo.Response);
                        }
                    }
                    // Every matched command ends here, even one that failed, so it never reaches
                    // other players as plain text.
                    return false;
                }

                return true;
            }

        }

        /// <summary>
        /// Normalizes the name first, so "/Size " is stored as "size". Returns false without adding
        /// anything when the name is already a command or a base emote.
        /// </summary>
        public static bool Add(CommandInfo command)
        {
            command.Name = command.Name.ToLower().TrimStart('/').Trim();
            if (CommandExists(command.Name))
            {
                Console.Error("Cannot add /" + command.Name + " as it already exists or an error has occured..", LogLocation.Console);
                return false;
            }

            commands.Add(command.Name, command);
            return true;
        }

        /// <summary>
        /// Registers the emote as a zero-argument command that plays its animation, with the
        /// emote's Message as the broadcast response. Any exception from uninitialized fields is
        /// caught and reported, and the method returns false.
        /// </summary>
        public static bool AddEmote(EmoteInfo emote)
        {
            try
            {
                if (emote.ChatCommand == null)
                {
                    Console.Error("Emote has been added without a chat command.", LogLocation.Console);
                }
                emote.ChatCommand = emote.ChatCommand.ToLower().TrimStart('/').Trim();
                if (CommandExists(emote.ChatCommand))
                {
                    Console.Error("Cannot add /" + emote.ChatCommand + " as it already exists or an error has occured.", LogLocation.Console);
                    return false;
                }
            

                // Both dictionaries get the same normalized key. PlayEmote and the receive patch
                // use that key to find the emote again.
                commands.Add(emote.ChatCommand, new CommandInfo(emote.ChatCommand, "Emote command to play " + emote.Name, emote.Message, () => { return PlayEmote(emote.ChatCommand); }));
                customEmotes.Add(emote.ChatCommand, emote);

                return true;
            }
			catch (Exception ex)
            {
				Console.Error("Cannot add emote: " + ex.Message + ". Check that you have initialized all fields.", LogLocation.Console);
				return false;
            }
            
        }

        /// <summary>
        /// Plays a registered custom emote on the local player and returns the animation call's
        /// result. A false result also stops the chat patch from sending the emote's response.
        /// </summary>
        public static bool PlayEmote(string emoteCommand)
        {
            if (AppearancePlus.PlayerVisual == null)
            {
                Console.Error("Main Player Visual has not been found.", LogLocation.Console);
                return false;
            }

            if (AppearancePlus.PlayerModel == null)
            {
                Console.Error("Main Player Race Model has not been found.", LogLocation.Console);
                return false;
            }

            if (!customEmotes.ContainsKey(emoteCommand))
            {
                Console.Error("Could not find custom emote " + emoteCommand + ".", LogLocation.Console);
                return false;
            }
            var emote = customEmotes[emoteCommand];
            // The race model is searched for under AppearancePlus.Player at call time rather than
            // taken from AppearancePlus.PlayerModel, which is only checked for null above.
            if (PlayableGraphManager.PlayAnimationClip(AppearancePlus.Player.GetComponentInChildren<PlayerRaceModel>(), emote.AnimationTag, emote.Loop))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when either registry is null, so Add and AddEmote refuse new names before
        /// chat has initialized.
        /// </summary>
        public static bool CommandExists(string commandName)
        {
            if (commands == null)
            {
                Console.Error("Commands not initialized.", LogLocation.Console);
                return true;
            }

            if (baseEmotes == null)
			{
                Console.Error("Base emotes not initialized", LogLocation.Console);
                return true;
            }
            // Custom names are stored without a slash, but base emote keys are checked with one,
            // so a new command cannot shadow a game emote.
            return commands.ContainsKey(commandName) || baseEmotes.ContainsKey("/" + commandName);
        }

        /// <summary>
        /// Shown only in the local chat window, in orange with an [A+] tag. It relies on chat
        /// having been captured.
        /// </summary>
        public static void SendMessage(string message)
        {
            chat.New_ChatMessage("<color=#ea8e09>[A+] " + message + "</color>");
        }

        /// <summary>
        /// Lists every registered command, custom emotes included, with its description. Each entry
        /// is preceded by a blank line.
        /// </summary>
        public static void PrintCommands()
        {
            StringBuilder sb = new();
            sb.AppendLine("Commands:");
            foreach (var command in commands)
			{
                sb.AppendLine("\n" + command.Key + ": " + command.Value.Description);
            }
            SendMessage(sb.ToString());
        }


		/// <summary>
		/// Meant for command actions. On failure it warns both in the BepInEx console and in game,
		/// and value is left at 0.
		/// </summary>
		public static bool CmdParseFloat(string input, out float value)
		{
			if (!float.TryParse(input, out value))
			{
				Console.Warning("Couldn't parse " + input + ". Use float value like 3 or 3.6", LogLocation.ConsoleAndIngame);
				return false;
			}
			return true;
		}

        public static bool CmdParseBool(string input, out bool value)
        {
            if (!bool.TryParse(input, out value))
            {
                Console.Warning("Couldn't parse " + input + ". Use bool value like true or false.", LogLocation.ConsoleAndIngame);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Marks a chat message as carrying a package in the form prefix, emote command,
        /// underscore, sender net id, semicolon.
        /// </summary>
        private const string PACKAGE_PREFIX = "AppearancePlus.Command:";
        /// <summary>
        /// Holds at most one pending package. It is filled by the chat prefix and emptied by
        /// SneakPackagePatch after one send.
        /// </summary>
        private static string package = "";
        [HarmonyPatch(typeof(ChatBehaviour), nameof(ChatBehaviour.Cmd_SendChatMessage))]
        public static class SneakPackagePatch
        {
            // adds package to sent messages
            [HarmonyPrefix]
            public static void Cmd_SendChatMessage_Prefix(ref string _message)
            {
                // Without a pending package, outgoing messages are left untouched.
                if (package.IsNullOrWhiteSpace())
                    return;

                // The package goes at the very front with no separator; ExtractPackage later
                // removes it up to its semicolon.
                _message = _message.Insert(0, package);
                package = string.Empty;
            }
        }

        // removes packages from received messages
        [HarmonyPatch(typeof(ChatBehaviour), nameof(ChatBehaviour.UserCode_Rpc_RecieveChatMessage__String__Boolean__ChatChannel))]
        public static class ExtractPackagePatch
        {
            [HarmonyPrefix]
            public static bool ExtractOnReceive(ChatBehaviour __instance, ref string message, ref bool _isEmoteMessage)
            {
                // Messages without the prefix reach the game's normal receive handling.
                if (!message.Contains(PACKAGE_PREFIX))
                    return true;

                // The message is replaced with its package removed, and the emote command and
                // sender id are read out of the package.
                message = ExtractPackage(message, out var emote, out uint id);

                Console.Info("Package Received: " + emote, LogLocation.Console);
                // The cleaned text is printed locally through SendMessage. Returning false below
                // keeps the game from also showing the raw message.
                SendMessage(message);

                // check if message package has emote to trigger for others
                if (id != AppearancePlus.Player.netId && customEmotes.TryGetValue(emote, out var customEmote))
                {
                    // The sender's own client is excluded by the id check, because PlayEmote
                    // already ran there when the command was typed.
                    Console.Info($"Emote: {customEmote.Name} on Player({id}).", LogLocation.Console);
                    // Senders with no entry in PlayerVisuals, or a null one, get an error instead
                    // of an animation.
                    if (AppearancePlus.PlayerVisuals.TryGetValue(id, out var playerVisual) && playerVisual != null)
                    {
                        PlayableGraphManager.PlayAnimationClip(playerVisual.GetComponentInChildren<PlayerRaceModel>(), customEmote.AnimationTag, customEmote.Loop);
                    }
                    else
                        Console.Error($"Couldn't find Player with ID {id}", LogLocation.ConsoleAndIngame);
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the message without the package text and outputs the emote command and sender
        /// id. With no package, the message comes back unchanged with an empty command and id 0.
        /// </summary>
        private static string ExtractPackage(string message, out string extractedPackage, out uint id)
        {
            // The lazy group stops at the first semicolon, so emote commands cannot contain one.
            string pattern = Regex.Escape(PACKAGE_PREFIX) + "(.*?);";
            id = 0;

            Match match = Regex.Match(message, pattern);
            if (match.Success)
            {
                extractedPackage = match.Groups[1].Value;
                // A package with no underscore keeps id 0 and uses the whole group as the emote
                // command.
                if (extractedPackage.Contains('_'))
                {
                    var objects = extractedPackage.Split('_', StringSplitOptions.RemoveEmptyEntries);
                    // The id follows the last '_', so an emote name may hold underscores itself.
                    extractedPackage = extractedPackage.Substring(0, extractedPackage.LastIndexOf('_'));
                    // For "wave_12", the split gives two parts, so id becomes 12 and the command
                    // is "wave". If the last part is not a valid number, id stays 0.
                    if (objects.Count() > 1)
                        uint.TryParse(objects.Last(), out id);
                }
                // Trim removes the space between the nickname and the response as well as any
                // leftover space from the removed package.
                return Regex.Replace(message, pattern, "").Trim();
            }
            else
            {
                extractedPackage = string.Empty;
                return message; 
            }
        }
    }
}
