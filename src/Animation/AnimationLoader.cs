using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BepInEx.Logging;
using AppearancePlus.AssetBundles;

namespace AppearancePlus.Animation
{
    internal class AnimationLoader
    {
        /// <summary>
        /// The log source name differs from the namespace, so log lines from this class show under
        /// that name.
        /// </summary>
        private static readonly ManualLogSource Logger = BepInEx.Logging.Logger.CreateLogSource("AtlyssAnimationManager");
        /// <summary>
        /// Shared registry that every bundle adds to. Clip names are unique within it, and the
        /// first bundle to supply a name wins.
        /// </summary>
        public static readonly List<AnimationClip> LoadedAnimationClips = new List<AnimationClip>();


        /// <summary>
        /// Loads all AnimationClips from AssetBundles loaded by AssetBundleLoader.
        /// </summary>
        public static void LoadAllAnimationClips()
        {
            // With no bundles loaded nothing is scanned, and any clips already in the registry
            // stay as they are.
            if (AssetBundleLoader.LoadedBundles.Count == 0)
            {
                Logger.LogWarning("No AssetBundles are currently loaded. Ensure bundles are loaded before calling this method.");
                return;
            }

            Logger.LogInfo($"Attempting to load AnimationClips from {AssetBundleLoader.LoadedBundles.Count} AssetBundles.");

            foreach (var bundle in AssetBundleLoader.LoadedBundles)
            {
                // The per-bundle return value is ignored here; only the shared registry matters to
                // callers of this method.
                GetAllAnimationsFromBundle(bundle);
            }

            Logger.LogInfo($"Total loaded AnimationClips: {LoadedAnimationClips.Count}");
        }

        /// <summary>
        /// Retrieves all AnimationClips from a given AssetBundle.
        /// </summary>
        /// <param name="bundle">The AssetBundle to extract AnimationClips from.</param>
        /// <returns>A list of AnimationClips extracted from the AssetBundle.</returns>
        public static List<AnimationClip> GetAllAnimationsFromBundle(AssetBundle bundle)
        {
            // Holds only the clips newly added from this bundle, so skipped duplicates are not
            // returned.
            var animationClips = new List<AnimationClip>();

            try
            {
                // Iterate over all assets in the bundle
                string[] assetNames = bundle.GetAllAssetNames();

                foreach (var assetName in assetNames)
                {
                    // Load the asset and check if it's an AnimationClip
                    UnityEngine.Object asset = bundle.LoadAsset(assetName);

                    // Assets of every other type are loaded and then ignored.
                    if (asset is AnimationClip clip)
                    {
                        // Avoid duplicate entries in the LoadedAnimationClips list
                        if (!LoadedAnimationClips.Exists(c => c.name == clip.name))
                        {
                            LoadedAnimationClips.Add(clip);
                            animationClips.Add(clip);
                            Logger.LogInfo($"Loaded AnimationClip: {clip.name} from AssetBundle: {bundle.name}");
                        }
                        else
                        {
                            Logger.LogDebug($"Duplicate AnimationClip skipped: {clip.name}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure partway through keeps the clips added before it, and the partial list
                // is returned.
                Logger.LogError($"Error extracting AnimationClips from AssetBundle {bundle.name}: {ex.Message}\n{ex.StackTrace}");
            }

            return animationClips;
        }

        /// <summary>
        /// Retrieves a list of all loaded AnimationClips.
        /// </summary>
        /// <returns>A list of AnimationClips currently loaded in memory.</returns>
        public static List<AnimationClip> GetLoadedAnimationClips()
        {
            // The copy guards the registry's membership only; the clip objects themselves are
            // still shared.
            return new List<AnimationClip>(LoadedAnimationClips); // Return a copy to prevent modifications
        }
    }
}
