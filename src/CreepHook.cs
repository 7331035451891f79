/*
 * A Harmony prefix on CreepBehavior.Awake swaps in matching custom textures on the creep's
 * renderers, then on its texture-animation frames when present.
 */
using HarmonyLib;
using UnityEngine;

namespace AppearancePlus {
    [HarmonyPatch(typeof(CreepBehavior), "Awake")]
    public static class CreepHook {
        [HarmonyPrefix]
        public static void Awake_Prefix(CreepBehavior __instance) {
            TextureLoader.ReplaceCreepTextures(__instance);
            if (__instance.TryGetComponent(out TextureChangeAnimEvent animEvent)) {
                TextureLoader.ReplaceTextureAnim(animEvent);
            }
        }
    }
}
