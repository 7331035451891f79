/*
 * Harmony patches that record the camera, optionally always render the player model, and replace
 * camera distance with a scroll-wheel zoom clamped to the configured range.
 */
using HarmonyLib;
using System.Linq;
using UnityEngine;

namespace AppearancePlus.Utils {
    public class Zoom {
        #region Zoom Hooks
        [HarmonyPatch(typeof(CameraFunction))]
        [HarmonyPatch("Awake")]
        public static class CameraFunctionAwakePatch {
            [HarmonyPostfix]
            private static void AwakePostfix(CameraFunction __instance) {
                // The camera is captured only if the main player already exists when it wakes.
                if (Player._mainPlayer) {
                    AppearancePlus.Camera = __instance;
                }
            }
        }

        [HarmonyPatch(typeof(PlayerVisual), "RenderPlayerModel")]
        public static class PlayerVisualRenderPatch {
            [HarmonyPrefix]
            public static bool RenderPlayerModel_Prefix(PlayerVisual __instance) {
                if (!Configuration.ShowPlayerAlways) {
                    return true;
                }
                // Forces the display to render and returns false, which skips the game's own
                // method.
                __instance.Emit_RenderDisplay(true);
                return false;
            }
        }

        [HarmonyPatch(typeof(CameraCollision))]
        [HarmonyPatch("LateUpdate")]
        public static class CameraCollisionLateUpdatePatch {
            /// <summary>
            /// Static, so all CameraCollision instances share one zoom distance. It starts at 25.
            /// </summary>
            private static float _lastMaxDistance = 25f;

            [HarmonyPostfix]
            public static void LateUpdate_Postfix(CameraCollision __instance) {
                // With Zoom at exactly (-2, 60) and ShowPlayerAlways off, the game's own camera
                // behavior is left untouched.
                if (Configuration.Zoom.x == -2 && Configuration.Zoom.y == 60 && !Configuration.ShowPlayerAlways) {
                    return;
                }

                if (!Player._mainPlayer) {
                    return;
                }

                float scrollDelta = 0.0f;
                float detectedDistance = _lastMaxDistance;

                // Allow scrolling only if the player is not in UI, chat, or buffering
                if (!Player._mainPlayer._inUI && !Player._mainPlayer._inChat && !Player._mainPlayer._bufferingStatus) {
                    var scroll = Input.GetAxis("Mouse ScrollWheel");
                    if (scroll != 0.0f) {
                        // One scroll unit moves 35.5 distance units. For example, from 25 a scroll
                        // of 0.1 gives 28.55.
                        scrollDelta += scroll * 35.5f;
                    }
                }

                float lastMaxDist = _lastMaxDistance + scrollDelta;

                if (__instance.Handle_DetectGroundLayer()) {
                    // A ground hit caps the distance so the camera doesn't pass through terrain.
                    // Without one, the previous distance is used.
                    detectedDistance = __instance.hit.distance * __instance.step;
                }


                float clampLastDist = Mathf.Clamp(lastMaxDist, Configuration.Zoom.x, Configuration.Zoom.y);
                __instance.transform.localPosition = __instance.dollyDir * Mathf.Min(detectedDistance, clampLastDist);
                // The clamped value is stored, so scrolling past a limit doesn't build up distance
                // that must be scrolled back first.
                _lastMaxDistance = clampLastDist;


            }
        }
        #endregion
    }
}
