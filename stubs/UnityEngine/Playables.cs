// Stand-in for the Unity engine's playables API (not the engine): a graph, its animation output,
// a mixer with input weights and clip playables whose time advances with the frames while their
// graph plays; graphs and clip playables can be destroyed. Each frame the output shows the clip
// that the mixer weighs in, and the host's output says when a model starts showing a clip and
// when it stops.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Animations;

namespace UnityEngine.Playables
{
    public class PlayableGraph
    {
        private static readonly List<PlayableGraph> Graphs = new();
        internal readonly List<AnimationClipPlayable> clips = new();
        internal readonly List<AnimationPlayableOutput> outputs = new();
        private bool _playing;

        public static PlayableGraph Create(string name)
        {
            var graph = new PlayableGraph();
            Graphs.Add(graph);
            return graph;
        }

        public void Play() => _playing = true;

        public void Stop() => _playing = false;

        public bool IsPlaying() => _playing;

        /// <summary>
        /// This only stops the graph being evaluated, and its clip playables stay in clips, so
        /// IsValid still holds for them. Unity's PlayableGraph.Destroy destroys all the playables
        /// and outputs the graph created.
        /// </summary>
        public void Destroy() => Graphs.Remove(this);

        public AnimationPlayableOutput GetOutput(int index) => outputs[index];

        internal static void Evaluate(float deltaTime)
        {
            foreach (var graph in Graphs)
            {
                if (graph._playing)
                    foreach (var clip in graph.clips)
                        clip.time += deltaTime;
                foreach (var output in graph.outputs)
                {
                    var shown = graph._playing ? output.source?.WeighedIn() : null;
                    if (shown == output.shown)
                        continue;
                    var clip = (shown ?? output.shown).GetAnimationClip();
                    System.Console.WriteLine(shown != null
                        ? $"[Animation] {output.target.name} plays {clip.name}"
                        : $"[Animation] {output.target.name} stops {clip.name} at {output.shown.GetTime():0.00} s of {clip.length} s");
                    output.shown = shown;
                }
            }
        }
    }

    public static class PlayableExtensions
    {
        public static bool IsValid(this AnimationClipPlayable playable) => playable != null && playable.graph.clips.Contains(playable);

        public static void Destroy(this AnimationClipPlayable playable) => playable.graph.clips.Remove(playable);
    }
}

namespace UnityEngine.Animations
{
    public class AnimationPlayableOutput
    {
        internal Animator target;
        internal AnimationMixerPlayable source;
        internal AnimationClipPlayable shown;

        public static AnimationPlayableOutput Create(Playables.PlayableGraph graph, string name, Animator target)
        {
            var output = new AnimationPlayableOutput { target = target };
            graph.outputs.Add(output);
            target.playableGraph = graph;
            return output;
        }

        public void SetSourcePlayable(AnimationMixerPlayable source) => this.source = source;

        public AnimationMixerPlayable GetSourcePlayable() => source;
    }

    public class AnimationMixerPlayable
    {
        private readonly AnimationClipPlayable[] _inputs;
        private readonly float[] _weights;

        private AnimationMixerPlayable(int inputCount)
        {
            _inputs = new AnimationClipPlayable[inputCount];
            _weights = new float[inputCount];
        }

        public static AnimationMixerPlayable Create(Playables.PlayableGraph graph, int inputCount) => new(inputCount);

        public void ConnectInput(int inputIndex, AnimationClipPlayable sourcePlayable, int sourceOutputIndex) => _inputs[inputIndex] = sourcePlayable;

        public void DisconnectInput(int inputIndex) => _inputs[inputIndex] = null;

        public void SetInputWeight(int inputIndex, float weight) => _weights[inputIndex] = weight;

        public float GetInputWeight(int inputIndex) => _weights[inputIndex];

        public AnimationClipPlayable GetInput(int inputIndex) => _inputs[inputIndex];

        /// <summary>
        /// The stub shows only the first connected input whose weight is above zero and does not
        /// blend, unlike Unity's mixer, which blends its inputs by their weights.
        /// </summary>
        internal AnimationClipPlayable WeighedIn() => _inputs.Where((input, i) => input != null && _weights[i] > 0).FirstOrDefault();
    }

    public class AnimationClipPlayable
    {
        private AnimationClip _clip;
        internal Playables.PlayableGraph graph;
        internal double time;

        public static AnimationClipPlayable Create(Playables.PlayableGraph graph, AnimationClip clip)
        {
            var playable = new AnimationClipPlayable { _clip = clip, graph = graph };
            graph.clips.Add(playable);
            return playable;
        }

        public AnimationClip GetAnimationClip() => _clip;

        public double GetTime() => time;

        public void SetTime(double value) => time = value;
    }
}
