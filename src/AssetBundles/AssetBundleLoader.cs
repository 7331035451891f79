/*
 * Loads Unity AssetBundles from a folder into a shared static list and unloads them all on
 * request. Bundles load synchronously from files whose extension matches, each successful load is
 * kept in LoadedBundles, and per-file failures are logged without stopping the loop.
 * UnloadAllAssetBundles walks the same list and empties it, so calls are expected in
 * load-then-unload order.
 */
using BepInEx.Logging;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Logger = BepInEx.Logging.Logger;

namespace AppearancePlus.AssetBundles {
    internal class AssetBundleLoader {
        private static readonly ManualLogSource Logger;

        /// <summary>
        /// Grows across LoadAssetBundles calls and is emptied only by UnloadAllAssetBundles.
        /// </summary>
        public static readonly List<AssetBundle> LoadedBundles;

        static AssetBundleLoader() {
            LoadedBundles = new List<AssetBundle>();
            Logger = BepInEx.Logging.Logger.CreateLogSource("AtlyssAnimationManager");
        }

        public static void LoadAssetBundles(string assetBundlesFolder, string extension) {
            try {
                // The extension is given without its dot, e.g. "bundle" gives the pattern
                // "*.bundle". A missing folder throws here and lands in the catch below, so
                // nothing is loaded.
                var bundleFiles = Directory.GetFiles(assetBundlesFolder, "*." + extension);
                Logger.LogInfo($"Found {bundleFiles.Length} AssetBundle(s) in {assetBundlesFolder}");

                foreach (var bundleFile in bundleFiles) {
                    var bundle = AssetBundle.LoadFromFile(bundleFile);

                    if (bundle != null) {
                        LoadedBundles.Add(bundle);
                        Console.Warning($"Successfully loaded AssetBundle: {Path.GetFileName(bundleFile)}", LogLocation.Console);
                    }
                    else {
                        Logger.LogError($"Failed to load AssetBundle: {Path.GetFileName(bundleFile)}");
                    }
                }

                // Reports the list's total, which includes bundles from earlier calls, not just
                // this folder.
                Console.Info($"Loaded {LoadedBundles.Count} AssetBundles", LogLocation.Console);
            }
            catch (System.Exception ex) {
                Logger.LogError($"Error loading AssetBundles: {ex.Message}\n{ex.StackTrace}");
            }
        }

        public static void UnloadAllAssetBundles(bool unloadAllLoadedObjects = false) {
            foreach (var bundle in LoadedBundles) {
                Logger.LogInfo($"Unloading AssetBundle: {bundle.name}, UnloadAllObjects={unloadAllLoadedObjects}");
                // The flag goes straight to AssetBundle.Unload; true also destroys objects already
                // loaded from the bundle.
                bundle.Unload(unloadAllLoadedObjects);
            }

            // Cleared after the loop, not inside it, because removing items while iterating the
            // list would throw.
            LoadedBundles.Clear();
        }
    }
}
