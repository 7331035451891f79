/*
 * Routes log messages to the BepInEx log source, to an on-screen list, or to both, and draws that
 * list over the game through a postfix on SettingsManager.OnGUI. Log adds on-screen entries only
 * while the in-game console setting is on, and keeps the newest ten. Update has to be called
 * regularly to drop entries whose per-level display time has passed. Initialize has to run before
 * the first message sent to the BepInEx console.
 */
using System;
using System.Collections.Generic;
using AppearancePlus.Utils;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using static AppearancePlus.Commands;

namespace AppearancePlus
{
    public static class Console
    {
        public struct LogInfo
        {
            public LogLevel Type;
            public string Text;
            public float Timestamp;

            public LogInfo(LogLevel level, string message)
            {
                // realtimeSinceStartup ignores Time.timeScale, so fading and expiry keep running
                // while the game is paused or slowed.
                Timestamp = Time.realtimeSinceStartup;
                Type = level;
                Text = message;
            }
        }

        private static List<LogInfo> _logs = [];
        /// <summary>
        /// Every level shown in game needs an entry here and in _timeout, because both are indexed
        /// directly when drawing and expiring.
        /// </summary>
        private static Dictionary<LogLevel, Color> _logColors = new()
        {
            { LogLevel.Debug, new Color(0.929f, 0.929f, 0.929f) },
            { LogLevel.Info, new Color(1.000f, 0.606f, 0.094f) },
            { LogLevel.Warning, new Color(0.961f, 0.859f, 0.208f) },
            { LogLevel.Error, new Color(0.969f, 0.298f, 0.035f) },
        };

        // how long each log will stay on the screen, in seconds
        private static Dictionary<LogLevel, float> _timeout = new()
        {
            { LogLevel.Debug, 10 },
            { LogLevel.Info, 15 },
            { LogLevel.Warning, 15 },
            { LogLevel.Error, 20 },
        };

        /// <summary>
        /// When an eleventh entry arrives, the oldest one is dropped.
        /// </summary>
        private const int MaxLogs = 10;
        private static ManualLogSource _logger;
        private static float _lastLogTimestamp = 0;

        [HarmonyPatch(typeof(SettingsManager), nameof(SettingsManager.OnGUI))]
        public static class SettingsManagerPatch
        {
            [HarmonyPostfix]
            private static void OnGUIPatch(SettingsManager __instance)
            {
                if (_logs.Count == 0)
                    return;

                // Rich text lets messages carry their own color tags.
                var style = GUI.skin.label;
                style.richText = true;
                style.fontSize = 30;

                float width = 800;
                float height = 45;
                int logsCount = _logs.Count;

                // The anchor is 1% from the left and halfway down the screen. The newest entry
                // sits there and older ones stack upward.
                Vector2 position = new(Screen.width * 0.01f, Screen.height * 0.5f);
                Color currentColor = GUI.color;

                // With 3 entries, the box top is 2 × 45 + 20 = 110 above the anchor and its height
                // is 3 × 45 + 40 = 175, leaving 20 pixels of padding around the rows.
                GUI.Box(new Rect(position.x - 20, position.y - (logsCount - 1) * height - 20, width + 40, height * _logs.Count + 40), "");

                // displays logs from bottom up
                for (int i = _logs.Count - 1; i >= 0; i--)
                {
                    var color = _logColors[_logs[i].Type];
                    var timePassed = Time.realtimeSinceStartup - _logs[i].Timestamp;
                    var maxTime = _timeout[_logs[i].Type];

                    // fade in during the first third of a second
                    if (timePassed <= 0.33f)
                        color.a = timePassed * 3;
                    // fade out during the last third of a second
                    else
                        color.a = Mathf.Clamp(maxTime - timePassed, 0, 0.33f) * 3;

                    GUI.color = color;
                    GUI.Label(new Rect(position.x, position.y - (logsCount - i - 1) * height, width, height), _logs[i].Text, style);
                }
                // Restores the previous tint so later GUI drawing is not colored by the last log.
                GUI.color = currentColor;
            }
        }

        private static bool IngameConsole => Configuration.IngameConsole;

        public static void Initialize(ManualLogSource logger) => _logger = logger;

        public static void Update()
        {
            // The index only advances when nothing was removed, so the entry that shifts into the
            // freed slot is still checked.
            for (int i = 0; i < _logs.Count;)
            {
                LogInfo log = _logs[i];

                // remove log once its display time has run out
                if (Time.realtimeSinceStartup - log.Timestamp > _timeout[log.Type])
                    _logs.RemoveAt(i);
                else
                    i++;
            }
        }

        /// <summary>
        /// Action for a one-argument chat command. It takes "true" or "false", stores the setting
        /// and confirms in chat; a bad value is logged to the BepInEx console only.
        /// </summary>
        public static bool ToggleConsole(string text)
        {
            bool enabled;
            if (!bool.TryParse(text, out enabled))
            {
                Console.Error("Couldn't parse parameter. Use true or false.", LogLocation.Console);
                return false;
            }

            Configuration.IngameConsole = enabled;
            SendMessage((enabled ? "Enabled" : "Disabled") + " ingame console.");
            return true;
        }

        public static void Log(LogLevel level, string message, LogLocation location = LogLocation.Console)
        {
            // Null messages are written as empty text to the BepInEx log.
            if (location == LogLocation.Console || location == LogLocation.ConsoleAndIngame)
                _logger.Log(level, message ?? "");
            if (location == LogLocation.Ingame || location == LogLocation.ConsoleAndIngame)
            {
                if (IngameConsole)
                {
                    LogInfo log = new(level, message);
                    _logs.Add(log);
                    _lastLogTimestamp = log.Timestamp;
                    if (_logs.Count > MaxLogs)
                        _logs.RemoveAt(0);
                }
            }

        }

        public static void Debug(string message, LogLocation location = LogLocation.Console) =>
            Log(LogLevel.Debug, message, location);

        public static void Info(string message, LogLocation location = LogLocation.Console) =>
            Log(LogLevel.Info, message, location);

        public static void Warning(string message, LogLocation location = LogLocation.Console) =>
            Log(LogLevel.Warning, message, location);

        public static void Error(string message, LogLocation location = LogLocation.Console) =>
            Log(LogLevel.Error, message, location);
    }
}
