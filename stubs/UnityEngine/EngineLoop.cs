// Stand-in for the Unity engine's player loop (not the engine). The host calls RunFrame once a
// frame; it advances the simulated clock by a fixed step, then, as the engine does, calls Start
// on behaviours that have not started, Update, resumes coroutines, advances playing graphs, calls
// LateUpdate and OnGUI, each message found by reflection.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Playables;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<MonoBehaviour> Behaviours = new();
        internal static readonly List<Coroutine> Coroutines = new();
        private static readonly Dictionary<(System.Type, string), MethodInfo> Messages = new();

        public static void RunFrame()
        {
            Time.realtimeSinceStartup += Time.deltaTime;
            Behaviours.RemoveAll(b => b == null);
            var live = Behaviours.Where(b => b.gameObject.activeInHierarchy).ToList();
            foreach (var behaviour in live.Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            SendAll(live, "Update");
            foreach (var coroutine in Coroutines.ToList())
                if (coroutine.stopped || coroutine.owner == null || !coroutine.routine.MoveNext())
                    Coroutines.Remove(coroutine);
            PlayableGraph.Evaluate(Time.deltaTime);
            SendAll(live, "LateUpdate");
            SendAll(live, "OnGUI");
            GUI.EndFrame();
        }

        private static void SendAll(List<MonoBehaviour> behaviours, string message)
        {
            foreach (var behaviour in behaviours)
                if (behaviour)
                    Send(behaviour, message);
        }

        internal static void Send(MonoBehaviour behaviour, string message)
        {
            var type = behaviour.GetType();
            if (!Messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                Messages[(type, message)] = method;
            }
            method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public static class Time
    {
        public static float deltaTime => 0.02f;

        public static float realtimeSinceStartup { get; internal set; }
    }
}
