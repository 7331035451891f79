/*
 * A Harmony prefix on NetNPC.Start records each NPC so later reloads can re-texture it, then
 * applies custom textures right away.
 */
using HarmonyLib;

namespace AppearancePlus {
    [HarmonyPatch(typeof(NetNPC), "Start")]
    public static class NetNPCHook {
        [HarmonyPrefix]
        public static void Start_Prefix(NetNPC __instance) {
            AppearancePlus.NetNPCs.Add(__instance);
            TextureLoader.ReplaceNPCTextures(__instance);
        }
    }
}
