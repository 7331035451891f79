// Stand-in for the Unity engine's object model (not the engine): objects, game objects,
// components, transforms and behaviours. A destroyed object compares equal to null and is false,
// as in the engine. AddComponent runs Awake at once on an active game object; an inactive one
// wakes its behaviours when SetActive(true) is called.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int _lastId;
        private readonly int _id = ++_lastId;
        internal bool destroyed;

        public string name { get; set; }

        public int GetInstanceID() => _id;

        /// <summary>
        /// Destruction happens at once in this stub, with children marked and a component removed
        /// right away, while Unity delays the actual destruction until after the current update
        /// loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.transform.parent = null;
                foreach (var component in gameObject.transform.GetComponentsInChildren<Component>())
                    component.destroyed = component.gameObject.destroyed = true;
            }
            else if (obj is Component component)
                component.gameObject.components.Remove(component);
            obj.destroyed = true;
        }

        public static bool operator ==(Object a, Object b) =>
            a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object obj) => obj != null;

        public override bool Equals(object other) => other is Object obj ? this == obj : other is null && destroyed;

        public override int GetHashCode() => _id;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public bool activeInHierarchy =>
            !destroyed && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            _activeSelf = value;
            if (activeInHierarchy)
                foreach (var behaviour in transform.GetComponentsInChildren<MonoBehaviour>())
                    behaviour.Wake();
        }

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            // The component gets its own copy of the name here, so renaming the game object later
            // leaves it unchanged, unlike Unity, where a component's name is its game object's
            // name.
            component.name = name;
            components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy)
                behaviour.Wake();
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.components.OfType<T>().FirstOrDefault();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>
        /// Inactive children are searched too in this stub, while Unity's GetComponentsInChildren
        /// skips inactive objects unless includeInactive is true.
        /// </summary>
        public T[] GetComponentsInChildren<T>() =>
            transform.SelfAndDescendants().SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.TryGetComponent(out T component))
                    return component;
            return default;
        }
    }

    public class Transform : Component
    {
        private Transform _parent;
        private readonly List<Transform> _children = new();
        public Vector3 localPosition;

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?._children.Remove(this);
                _parent = value;
                value?._children.Add(this);
            }
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.parent)
                if (t == parent)
                    return true;
            return false;
        }

        internal IEnumerable<Transform> SelfAndDescendants() =>
            _children.SelectMany(c => c.SelfAndDescendants()).Prepend(this);
    }

    public class MonoBehaviour : Component
    {
        internal bool awake, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            // As in the engine, the routine runs at once up to its first yield.
            if (routine.MoveNext())
                EngineLoop.Coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => routine.stopped = true;

        internal void Wake()
        {
            if (awake || !gameObject.activeInHierarchy)
                return;
            awake = true;
            EngineLoop.Behaviours.Add(this);
            EngineLoop.Send(this, "Awake");
        }
    }

    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool stopped;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }
}
