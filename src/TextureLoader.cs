/*
 * Loads PNG files into texture caches and swaps game textures for custom ones that share a texture
 * name. LoadTextures fills CustomTextureCache from a folder whose path contains "CustomTextures"
 * and TextureCache from any other folder. Swaps happen in two ways: ApplyCustomTextures rewrites
 * race texture fields and every tracked NPC in one pass, while the hook entry points swap
 * renderers and animation frames as objects spawn. Each first swap stores the replaced texture in
 * OriginalTextures under its name, and later passes use it to restore a slot whose custom texture
 * is gone. Filtering mode for custom textures depends on the game's current settings profile.
 */
using AppearancePlus.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace AppearancePlus {
    public static class TextureLoader {
        #region Init & Load Textures
        // Non-Custom Texture Paths (textures expected to be replaced)
        private static Dictionary<string, Dictionary<string, Texture2D>> TextureCache = new();
        // Custom Texture Paths (CustomTextures, textures that will replace internal ones)
        private static Dictionary<string, Texture2D> CustomTextureCache = new();
        /// <summary>
        /// Rebuilt by SwapCustomTextures as a copy of CustomTextureCache. Every successful
        /// replacement removes its name, so the entries left over are the ones reported as
        /// unmatched.
        /// </summary>
        internal static Dictionary<string, Texture2D> NonReplacedTextures = new(); // No match found in ingame resources (internal ones)

        /// <summary>
        /// Filled with TryAdd, so only the first texture seen under a name is kept. Because a
        /// custom texture carries the same name as the one it replaced, later lookups still find
        /// the true original even after repeated swaps.
        /// </summary>
        private static Dictionary<string, Texture> OriginalTextures = new(); // textureName, texture to be replaced with custom textures

        public static void LoadTextures(string texturefolder) {
            int fails = 0;
            int success = 0;
            // The mode is chosen by a substring of the whole path. Any folder nested under a
            // "CustomTextures" directory also counts as custom.
            bool isCustom = texturefolder.Contains("CustomTextures");

            // Each non-custom folder gets its own inner dictionary keyed by texture name.
            // ReloadAllTextures depends on this key already existing so it can reload the folder
            // without changing TextureCache's keys.
            if (!isCustom && !TextureCache.ContainsKey(texturefolder)) {
                TextureCache.Add(texturefolder, new());
            }

            try {
                // Subfolders are searched too, and any path containing "IgnoredFiles" anywhere is
                // skipped. A missing folder throws here and is caught by the outer catch, so both
                // counters stay 0 and no summary is printed.
                var files = Directory.GetFiles(texturefolder, "*.png", SearchOption.AllDirectories);
                foreach (var file in files) {
                    try {
                        if (file.Contains("IgnoredFiles")) {
                            continue;
                        }

                        var fileData = File.ReadAllBytes(file);
                        // The 4x4 size is only a placeholder, since LoadImage resizes the texture
                        // to the decoded image.
                        var texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                        texture.anisoLevel = 16;
                        if (texture.LoadImage(fileData)) {
                            // The file name without its extension becomes the lookup key. For
                            // example, ".../Sub/Foo.png" is keyed "Foo", so it replaces any game
                            // texture named "Foo" regardless of subfolder.
                            texture.name = Path.GetFileNameWithoutExtension(file);
                            if (isCustom) {
                                SetSingleTextureFilteringMode(texture);
                                // Duplicate names across subfolders overwrite each other silently
                                // here, and the last file enumerated wins.
                                CustomTextureCache[texture.name] = texture;
                            }
                            else {
                                if (TextureCache[texturefolder].ContainsKey(texture.name)) {
                                    Console.Warning($"{texture.name} is already in use. Swapping.", LogLocation.Console);
                                }
                                TextureCache[texturefolder][texture.name] = texture;
                            }
                            ++success;
                        }
                        else {
                            Console.Error($"Failed to load texture: {file}", LogLocation.Console);
                            ++fails;
                        }
                    }
                    catch (Exception ex) {
                        Console.Error($"Error loading texture file '{file}': {ex.Message}", LogLocation.Console);
                        ++fails;
                    }
                }
            }
            catch (Exception ex) {
                Console.Error($"Error loading textures: {ex.Message}", LogLocation.Console);
            }

            // Custom folders report only when something loaded. Other folders report only when at
            // least one file failed.
            if (isCustom && success > 0) {
                Console.Info($"Loaded {success} custom textures successfully!", LogLocation.ConsoleAndIngame);
            }
            else if (fails > 0) {
                Console.Info($"Loaded {success} textures successfully!", LogLocation.ConsoleAndIngame);
            }
        }
        #endregion

        #region Setup Texures
        /// <summary>
        /// Re-applies filtering to every cached custom texture so a changed game setting takes
        /// effect on reload.
        /// </summary>
        private static void SetCustomTexturesFilteringMode() {
            if (CustomTextureCache.Count == 0) {
                return;
            }

            foreach (var texture in CustomTextureCache.Values) {
                if (texture != null) {
                    SetSingleTextureFilteringMode(texture);
                }
                else {
                    Console.Warning("Null texture found in PreloadedTextures.", LogLocation.Console);
                }
            }
        }

        private static void SetSingleTextureFilteringMode(Texture2D texture) {
            // LoadImage keeps the texture readable by default, so this skip only hits textures
            // made non-readable elsewhere.
            if (!texture.isReadable) {
                Console.Warning($"Texture '{texture.name}' is not readable. Skipping.", LogLocation.Console);
                return;
            }
            // Filtering follows the game's live settings profile. Without one loaded, the texture
            // keeps the anisoLevel 16 and default filter it got when loaded.
            if (SettingsManager._current == null || SettingsManager._current._settingsProfile == null) {
                Console.Error("SettingsManager or its profile is null. Cannot set texture filtering mode.", LogLocation.Console);
                return;
            }

            // 0 gives bilinear filtering with anisoLevel 16. 1 and any other value give point
            // filtering, which keeps pixel edges sharp.
            switch (SettingsManager._current._settingsProfile._textureFilterSetting) {
                case 0: // High Quality
                    texture.anisoLevel = 16;
                    texture.filterMode = FilterMode.Bilinear;
                    break;

                case 1: // Crisp
                    texture.filterMode = FilterMode.Point;
                    break;

                default:
                    Console.Warning("Unsupported texture filter setting. Defaulting to Point.", LogLocation.Console);
                    texture.filterMode = FilterMode.Point;
                    break;
            }
        }

        private static void SwapCustomTextures() {
            if (CustomTextureCache.Count == 0) {
                return;
            }

            // Init NonReplacedTextures & Swap custom textures with original textures
            NonReplacedTextures = new(CustomTextureCache);

            int totalNumSwapped = 0;

            foreach (ScriptablePlayerRace race in AppearancePlus.ScriptablePlayerRaces) {
                if (race == null) {
                    Console.Error("Race is null. This shouldn't happen.", LogLocation.Console);
                    continue;
                }
                string raceName = race._raceName;

                // Race Texture Groups
                foreach (var skinGroup in race._skinTextureGroups) {
                    // Each slot is passed by ref, so a match overwrites the race asset's field
                    // directly. The keywords only label the error message if the slot is null.
                    if (ReplaceTexture(ref skinGroup._headTexture, "Head", raceName)) ++totalNumSwapped;
                    if (ReplaceTexture(ref skinGroup._bodyTexture, "Body", raceName)) ++totalNumSwapped;
                    if (ReplaceTexture(ref skinGroup._legTexture, "Leg", raceName)) ++totalNumSwapped;
                    if (ReplaceTexture(ref skinGroup._tailTexture, "Tail", raceName)) ++totalNumSwapped;
                    if (ReplaceTexture(ref skinGroup._earTexture, "Ear", raceName)) ++totalNumSwapped;
                    if (ReplaceTexture(ref skinGroup._hairTexture, "Hair", raceName)) ++totalNumSwapped;
                }
                foreach (var mouthGroup in race._mouthTextures) {
                    if (ReplaceTexture(ref mouthGroup._open, "Open", "Mouth", raceName)) ++totalNumSwapped;
                    if (ReplaceTexture(ref mouthGroup._closed, "Closed", "Mouth", raceName)) ++totalNumSwapped;
                }
                foreach (var eyeGroup in race._eyeTextures) {
                    if (ReplaceTexture(ref eyeGroup._center, "Center", "Eye", raceName)) ++totalNumSwapped;
                    if (ReplaceTexture(ref eyeGroup._pissed, "Pissed", "Eye", raceName)) ++totalNumSwapped;
                    if (ReplaceTexture(ref eyeGroup._hurt, "Hurt", "Eye", raceName)) ++totalNumSwapped;
                    if (ReplaceTexture(ref eyeGroup._left, "Left", "Eye", raceName)) ++totalNumSwapped;
                    if (ReplaceTexture(ref eyeGroup._right, "Right", "Eye", raceName)) ++totalNumSwapped;
                    if (ReplaceTexture(ref eyeGroup._up, "Up", "Eye", raceName)) ++totalNumSwapped;
                    if (ReplaceTexture(ref eyeGroup._down, "Down", "Eye", raceName)) ++totalNumSwapped;
                    if (ReplaceTexture(ref eyeGroup._closed, "Closed", "Eye", raceName)) ++totalNumSwapped;
                }
            }

            // Drops destroyed NPCs first, so the list stops growing with dead entries across
            // reloads.
            AppearancePlus.NetNPCs.RemoveAll(npc => npc == null);
            var npcs = new List<NetNPC>(AppearancePlus.NetNPCs); // Create snapshot
            for (int i = 0; i < npcs.Count; ++i) { // Use for since enumerator fails if npc state changes whilst replacing.
                // Adds the number of renderers swapped per NPC, so one custom texture shared by
                // several NPCs is counted several times.
                totalNumSwapped += ReplaceNPCTextures(npcs[i]);
            }

            // With leftovers, a success line prints only when something swapped, followed by the
            // unmatched list. With none left, the "all" message prints only when at least one swap
            // happened.
            if (NonReplacedTextures.Count > 0) {
                if (totalNumSwapped > 0) {
                    Console.Info($"Replaced {totalNumSwapped} textures successfully!", LogLocation.ConsoleAndIngame);
                }
                Console.Warning($"Didn't find a match (in active entities) for {NonReplacedTextures.Count} textures.", LogLocation.ConsoleAndIngame);
                Console.Warning($"(This is normal for NPCs & Enemies)", LogLocation.ConsoleAndIngame);
                Console.Warning("Check BepInEx console for more details.", LogLocation.Ingame);
                var sb = new StringBuilder();
                sb.AppendLine($"{NonReplacedTextures.Count} Non-Replaced Textures:");
                foreach (var tex in NonReplacedTextures) {
                    sb.AppendLine($"- {tex.Key}");
                }
                Console.Info(sb.ToString(), LogLocation.Console);
            }
            else if (totalNumSwapped > 0) {
                Console.Info($"Replaced all textures in {totalNumSwapped} instances successfully!", LogLocation.ConsoleAndIngame);
            }
        }

        /// <summary>
        /// Lists every stored original with its filter mode, graphics format and anisoLevel, for
        /// comparison with the custom textures.
        /// </summary>
        public static void DumpInfo() {
            StringBuilder sb = new();
            sb.AppendLine("Texture Info Dump:");

            foreach (var tex in OriginalTextures) {
                sb.AppendLine($"\n {tex.Key}: {tex.Value.filterMode}|{tex.Value.graphicsFormat}|{tex.Value.anisoLevel}");
            }

            Console.Info(sb.ToString(), LogLocation.Console);
        }
        #endregion

        #region Replacing Functions
        /// <summary>
        /// Swaps the referenced texture for a custom one of the same name, or restores a stored
        /// original. For example, a slot holding a texture "Foo" with a "Foo" custom entry stores
        /// the original, takes the custom texture and returns true. On a later pass with "Foo" gone
        /// from the custom cache, the slot's current texture is still named "Foo", so the original
        /// is put back and false is returned.
        /// </summary>
        public static bool ReplaceTexture(ref Texture texture, params string[] keywords) {
            if (texture == null) {
                StringBuilder sb = new();
                sb.Append("A texture target is null. Texture Info:");
                foreach (string keyword in keywords) {
                    sb.Append(" " + keyword + " |");
                }
                Console.Error(sb.ToString(), LogLocation.Console);
                return false;
            }

            if (CustomTextureCache.TryGetValue(texture.name, out Texture2D customTexture)) {
                OriginalTextures.TryAdd(texture.name, texture);
                texture = customTexture;
                // texture now points to the custom texture, whose name equals its cache key and
                // therefore the replaced texture's name, so the right entry is removed.
                NonReplacedTextures.Remove(texture.name);
                return true;
            }
            else {
                // If there was a previous swap remove it and reset the texture to original.
                if (OriginalTextures.TryGetValue(texture.name, out Texture tex)) {
                    texture = tex;
                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Replaces the main texture of the given renderer using the specified custom texture.
        /// </summary>
        public static bool ReplaceRendererTexture(Renderer renderer, Texture2D customTexture = null) {
            if (renderer == null) {
                return false;
            }

            // Reading Unity's Renderer.material gives this renderer its own material instance, so
            // the swap affects only this renderer and not others sharing the material.
            if (renderer.material == null) {
                return false;
            }

            // Ensure the material has a main texture
            if (!renderer.material.HasTexture("_MainTex") || renderer.material.mainTexture == null) {
                return false;
            }

            // Store the original texture
            Texture originalTexture = renderer.material.mainTexture;

            // A given customTexture skips the lookup and is applied regardless of names. Otherwise
            // the current main texture's name picks the custom texture, or restores the stored
            // original when there is none.
            if (customTexture == null) {
                if (!CustomTextureCache.TryGetValue(originalTexture.name, out customTexture)) {
                    if (OriginalTextures.TryGetValue(originalTexture.name, out Texture tex)) {
                        renderer.material.mainTexture = tex;
                    }
                    return false;
                }
            }

            OriginalTextures.TryAdd(originalTexture.name, originalTexture);
            renderer.material.mainTexture = customTexture;
            NonReplacedTextures.Remove(originalTexture.name);
            return true;
        }

        /// <summary>
        /// Iterates through the given creep's renderers and replaces the texture if there's a custom texture.
        /// </summary>
        public static int ReplaceCreepTextures(CreepBehavior creep) {
            // Returns 0 without touching anything when no custom textures are loaded, which also
            // means originals are not restored then.
            if (CustomTextureCache.Count == 0) {
                return 0;
            }

            int numSwapped = 0;
            try {
                if (creep == null) {
                    Console.Warning("Creep instance is null.", LogLocation.Console);
                }
                else {
                    // Covers every Renderer under the creep, including its children, and the count
                    // is how many were swapped.
                    Renderer[] renderers = creep.GetComponentsInChildren<Renderer>();
                    foreach (Renderer renderer in renderers) {
                        if (ReplaceRendererTexture(renderer)) {
                            ++numSwapped;
                        }
                    }
                }
            }
            catch (Exception ex) {
                Console.Error("Error in OnNpcStart: " + ex.Message, LogLocation.Console);
            }
            return numSwapped;
        }

        /// <summary>
        /// Iterates through the given NPC's renderers and replaces the texture if there's a custom texture.
        /// </summary>
        public static int ReplaceNPCTextures(NetNPC npc) {
            if (CustomTextureCache.Count == 0) {
                return 0;
            }

            int numSwapped = 0;

            try {
                if (npc == null) {
                    Console.Warning("NetNPC instance is null.", LogLocation.Console);
                }
                else {
                    // Same scan as for creeps: every child renderer is tried, and the count feeds
                    // SwapCustomTextures' total.
                    Renderer[] renderers = npc.GetComponentsInChildren<Renderer>();
                    foreach (Renderer renderer in renderers) {
                        if (ReplaceRendererTexture(renderer)) {
                            ++numSwapped;
                        }
                    }
                }
            }
            catch (Exception ex) {
                Console.Error($"Error in OnNpcStart: " + ex.Message, LogLocation.Console);
            }
            return numSwapped;
        }

        /// <summary>
        /// Given a TextureChangeAnimEvent, replaces all matching textures.
        /// Uses OriginalTextures/CustomTextureCache & reverts textures that no longer have a custom texture.
        /// </summary>
        public static void ReplaceTextureAnim(TextureChangeAnimEvent textureAnim) {
            if (CustomTextureCache.Count == 0) {
                return;
            }

            int numSwapped = 0;
            try {
                if (textureAnim == null) {
                    Console.Warning("Texture Anim instance is null.", LogLocation.Console);
                }
                else {
                    // Works on a copy, edits its elements, then assigns the whole array back.
                    // Elements are replaced or restored by texture name, the same way as
                    // ReplaceTexture. An element with a null texture throws here and the error is
                    // caught below, leaving the original array in place.
                    TextureChangeAnimStruct[] textureAnimStructs = (TextureChangeAnimStruct[])textureAnim._textureStructs.Clone();
                    for (int i = 0; i < textureAnimStructs.Length; ++i) {
                        if (CustomTextureCache.TryGetValue(textureAnimStructs[i]._texture.name, out Texture2D customTexture)) {
                            OriginalTextures.TryAdd(textureAnimStructs[i]._texture.name, textureAnimStructs[i]._texture);
                            textureAnimStructs[i]._texture = customTexture;
                            ++numSwapped;
                        }
                        else {
                            if (OriginalTextures.TryGetValue(textureAnimStructs[i]._texture.name, out Texture texture)) {
                                textureAnimStructs[i]._texture = texture;
                            }
                        }
                    }
                    textureAnim._textureStructs = textureAnimStructs;
                }
            }
            catch (Exception ex) {
                Console.Error("Error in CreepBehaviour Start: " + ex.Message, LogLocation.Console);
            }
        }
        #endregion

        #region Utils
        public static void ApplyCustomTextures() {
            // Filtering runs before swapping so textures already have their final settings when
            // they are put on objects.
            SetCustomTexturesFilteringMode();
            SwapCustomTextures();
        }

        // Reload all textures, does NOT revert to textures that got removed from the files.
        public static void ReloadAllTextures() {
            // Clearing first makes the reload rebuild the custom set only from files present now.
            CustomTextureCache.Clear();
            // Enumerating the keys is not disturbed, because LoadTextures only writes into each
            // folder's existing inner dictionary and adds no keys.
            foreach (var texturefolder in TextureCache.Keys) {
                LoadTextures(texturefolder);
            }
            // When the CustomTextures folder can't be found, the cache stays empty and no swap
            // pass runs.
            if (PathUtils.GetDirectory(AppearancePlus.DllPath, "CustomTextures", out string customTexturesPath)) {
                LoadTextures(customTexturesPath);
                ApplyCustomTextures();
            }
        }
        #endregion
    }
}
