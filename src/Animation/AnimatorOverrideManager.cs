/*
 * Plays clips by name on a character's race animator through a Unity PlayableGraph kept per
 * character in a static dictionary. PlayAnimationClip finds the clip in AnimationLoader's list,
 * builds or reuses the graph, puts the clip on mixer input 1, and starts a blend-in coroutine and
 * a monitor coroutine on the character. The monitor watches playback and the character's state,
 * and calls StopAnimationClip to blend out near the end or to cut off at once. For looping clips
 * it starts a new monitor when the clip ends. The coroutine handles stored in the graph data let a
 * later play call stop the earlier clip's coroutines.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace AppearancePlus.Animation
{
    internal class PlayerRaceModel_Patch
    {
    }
    public class PlayableGraphManager
    {
        // Stores PlayableGraph data per PlayerRaceModel
        private static Dictionary<PlayerRaceModel, PlayableGraphData> characterGraphs = new Dictionary<PlayerRaceModel, PlayableGraphData>();

        // Smooth blending duration
        private static float blendDuration = 0.2f;

        /// <summary>
        /// The coroutine handles are kept so that starting a new clip can stop the blends and
        /// monitor of the one before.
        /// </summary>
        private class PlayableGraphData
        {
            public PlayableGraph PlayableGraph;
            /// <summary>
            /// Created with two inputs, but this class only ever connects and weights input 1.
            /// </summary>
            public AnimationMixerPlayable MixerPlayable;
            /// <summary>
            /// Binds the mixer's output to the character's animator, which is read only when the
            /// graph is first created.
            /// </summary>
            public AnimationPlayableOutput PlayableOutput;
            public Coroutine BlendInCoroutine;
            public Coroutine BlendOutCoroutine;
            public Coroutine MonitorCoroutine;
        }

        /// <summary>
        /// Plays an AnimationClip using PlayableGraph.
        /// </summary>
        public static bool PlayAnimationClip(PlayerRaceModel character, string clipName, bool loop)
        {
            Animator animator = character._raceAnimator;
            AnimationClip clipToPlay = GetAnimationClip(clipName);

            if (clipToPlay == null)
            {
                Console.Info($"Couldn't find animation {clipName}.", LogLocation.ConsoleAndIngame);
                return false;
            }

            // Graphs of destroyed characters are destroyed and dropped first
            foreach (PlayerRaceModel stale in new List<PlayerRaceModel>(characterGraphs.Keys))
                if (!stale && characterGraphs.Remove(stale, out PlayableGraphData staleData))
                    staleData.PlayableGraph.Destroy();

            // Ensure PlayableGraph exists for this PlayerRaceModel
            if (!characterGraphs.TryGetValue(character, out PlayableGraphData graphData))
            {
                // A graph is built once per character and then reused for every later clip.
                graphData = new PlayableGraphData();
                graphData.PlayableGraph = PlayableGraph.Create("AnimationGraph_" + character.name);
                graphData.PlayableOutput = AnimationPlayableOutput.Create(graphData.PlayableGraph, "Animation", animator);
                graphData.MixerPlayable = AnimationMixerPlayable.Create(graphData.PlayableGraph, 2);
                graphData.PlayableOutput.SetSourcePlayable(graphData.MixerPlayable);
                characterGraphs[character] = graphData;
            }
            // Played on every call because both stop paths leave the graph stopped.
            graphData.PlayableGraph.Play();

            // An earlier clip's blends and monitor would otherwise go on and cut the new clip.
            if (graphData.BlendInCoroutine != null) character.StopCoroutine(graphData.BlendInCoroutine);
            if (graphData.BlendOutCoroutine != null) character.StopCoroutine(graphData.BlendOutCoroutine);
            if (graphData.MonitorCoroutine != null) character.StopCoroutine(graphData.MonitorCoroutine);

            // A new clip playable is made on each call; the one it replaces is destroyed below.
            AnimationClipPlayable playableClip = AnimationClipPlayable.Create(graphData.PlayableGraph, clipToPlay);

            // Input 1 is cleared, and the clip it held destroyed, before the new clip is connected,
            // so starting a clip replaces any clip already playing.
            if (graphData.MixerPlayable.GetInput(1).IsValid()) graphData.MixerPlayable.GetInput(1).Destroy();
            graphData.MixerPlayable.DisconnectInput(1);
            graphData.MixerPlayable.ConnectInput(1, playableClip, 0);

            // Start blending in
            graphData.BlendInCoroutine = character.StartCoroutine(BlendAnimationIn(graphData));

            // Monitor playback and check for blend-out at the right time
            graphData.MonitorCoroutine = character.StartCoroutine(MonitorAnimationPlayback(character, graphData, playableClip, loop));
            // True only once the clip was found and both coroutines were started.
            return true;
        }

        /// <summary>
        /// Stops a specific AnimationClip, either at once or gracefully.
        /// </summary>
        public static void StopAnimationClip(PlayerRaceModel character, bool forceEnd)
        {
            // A character that never played a clip has no graph, so the call does nothing.
            if (characterGraphs.TryGetValue(character, out PlayableGraphData graphData))
            {
                // The forced path clears input 1 and stops the graph in the same frame, with no
                // blend.
                if (forceEnd)
                {
                    graphData.MixerPlayable.SetInputWeight(1, 0f);
                    if (graphData.MixerPlayable.GetInput(1).IsValid()) graphData.MixerPlayable.GetInput(1).Destroy();
                    graphData.MixerPlayable.DisconnectInput(1);
                    graphData.PlayableGraph.Stop();
                    return;
                }

                // The handle is stored so that a later PlayAnimationClip can stop this blend-out
                // before its cleanup removes the new clip.
                graphData.BlendOutCoroutine = character.StartCoroutine(BlendAnimationOut(graphData, () =>
                {
                    graphData.MixerPlayable.SetInputWeight(1, 0f);
                    if (graphData.MixerPlayable.GetInput(1).IsValid()) graphData.MixerPlayable.GetInput(1).Destroy();
                    graphData.MixerPlayable.DisconnectInput(1);
                    graphData.PlayableGraph.Stop();
                }));
            }
        }

        /// <summary>
        /// Smoothly blends in an animation using SetInputWeight().
        /// </summary>
        private static System.Collections.IEnumerator BlendAnimationIn(PlayableGraphData graphData)
        {
            // Weight rises linearly with elapsed time: at 60 fps each frame adds about 0.0167 s,
            // so 0.1 s in the weight is 0.5, and it reaches 1 after about 12 frames.
            float elapsedTime = 0f;

            while (elapsedTime < blendDuration)
            {
                elapsedTime += Time.deltaTime;
                float newWeight = Mathf.Clamp01(elapsedTime / blendDuration);
                graphData.MixerPlayable.SetInputWeight(1, newWeight); // Blend in
                yield return null;
            }

            graphData.MixerPlayable.SetInputWeight(1, 1f); // Ensure it's fully applied
        }

        /// <summary>
        /// Smoothly blends out an animation using SetInputWeight().
        /// </summary>
        private static System.Collections.IEnumerator BlendAnimationOut(PlayableGraphData graphData, System.Action onComplete)
        {
            // Mirrors the blend-in: 0.05 s into a 0.2 s blend the weight is 1 - 0.25 = 0.75.
            float elapsedTime = 0f;
            while (elapsedTime < blendDuration)
            {
                elapsedTime += Time.deltaTime;
                float newWeight = Mathf.Clamp01(1f - (elapsedTime / blendDuration));
                graphData.MixerPlayable.SetInputWeight(1, newWeight); // Blend out
                yield return null;
            }

            graphData.MixerPlayable.SetInputWeight(1, 0f); // Ensure it's fully blended out
            // The cleanup runs only after the weight is at 0, so the clip is removed without a
            // visible snap.
            onComplete?.Invoke();
        }

        private static System.Collections.IEnumerator MonitorAnimationPlayback(PlayerRaceModel character, PlayableGraphData graphData, AnimationClipPlayable playableClip, bool loop)
        {
            // Blend-out starts early enough to finish before the clip ends: a 2 s clip gives 2 -
            // 0.2 - 0.05 = 1.75 s. For a clip shorter than 0.25 s this is negative, so a
            // non-looping clip starts blending out on the first check.
            float blendEndTime = playableClip.GetAnimationClip().length - blendDuration - 0.05f;
            playableClip.SetTime(0);

            // Leaves the loop when the clip reaches its end or when the character is no longer
            // idle and still.
            while (playableClip.GetTime() < playableClip.GetAnimationClip().length && ShouldAnimate(character))
            {
                // Looping clips skip this early blend-out and run to the full length.
                if (playableClip.GetTime() >= blendEndTime && !loop)
                {
                    StopAnimationClip(character, false);
                    yield break;
                }

                yield return null;
            }

            if (ShouldAnimate(character) && loop)
            {
                // Starts a fresh monitor, which resets the clip to time 0, so a looping clip
                // repeats for as long as the character stays idle and still.
                graphData.MonitorCoroutine = character.StartCoroutine(MonitorAnimationPlayback(character, graphData, playableClip, loop));
            }
            else
            {
                // Cuts off at once if the character left the idle state or started moving;
                // otherwise blends out.
                StopAnimationClip(character, !ShouldAnimate(character));
            }
        }

        /// <summary>
        /// Needs both a combat state of "IDLE" and no movement; a model without a Player parent
        /// gets a null state and never animates.
        /// </summary>
        private static bool ShouldAnimate(PlayerRaceModel character)
        {
            if (PlayerCombatState(character) != "IDLE" || IsMoving(character))
                return false;

            return true;
        }

        private static bool IsMoving(PlayerRaceModel character)
        {
            // Reads the animator's "_inMovement" bool parameter.
            return character._raceAnimator.GetBool("_inMovement");
        }

        private static string PlayerCombatState(PlayerRaceModel character)
        {
            Player player = character.GetComponentInParent<Player>();
            // Unity's bool check on the component also treats a destroyed Player as missing.
            if (!player) return null;
            return player._currentPlayerAction.ToString();
        }

        private static AnimationClip GetAnimationClip(string clipName)
        {
            // Linear search over a fresh copy of the loaded list, returning the first exact name
            // match.
            foreach (var clip in AnimationLoader.GetLoadedAnimationClips())
            {
                if (clip.name == clipName)
                    return clip;
            }
            return null;
        }
    }
}
