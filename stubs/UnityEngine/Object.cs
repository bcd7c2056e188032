// Stand-in for the Unity engine (UnityEngine): objects, components and the lifecycle that the
// engine runs. It is not the engine; it lets the game's scripts run outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        public string name = string.Empty;

        private bool m_destroyed;

        /// <summary>A copy of the object, as the engine clones an asset.</summary>
        public static Object Instantiate(Object p_original) {
            // Makes a shallow copy: a cloned GameObject shares its component list with the
            // original, keeps its name and is not registered with PlayerLoop. Unity instead copies
            // the components too and adds (Clone) to the name.
            return (Object)p_original.MemberwiseClone();
        }

        public static void DestroyImmediate(Object p_object) {
            if (p_object == null) return;
            p_object.m_destroyed = true;
            p_object.OnDestroyed();
        }

        internal virtual void OnDestroyed() {
        }

        // The engine's rule: a destroyed object compares equal to null.
        public static bool operator ==(Object p_a, Object p_b) {
            bool aNull = ReferenceEquals(p_a, null) || p_a.m_destroyed;
            bool bNull = ReferenceEquals(p_b, null) || p_b.m_destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(p_a, p_b);
        }

        public static bool operator !=(Object p_a, Object p_b) {
            return !(p_a == p_b);
        }

        public override bool Equals(object p_other) {
            return this == p_other as Object;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }

    public class ScriptableObject : Object {
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : class {
            return gameObject.GetComponent<T>();
        }

        internal override void OnDestroyed() {
            gameObject.RemoveComponent(this);
        }
    }

    public class MonoBehaviour : Component {
        internal bool m_awoken;
        internal bool m_started;

        public void StartCoroutine(IEnumerator p_routine) {
            PlayerLoop.StartCoroutine(p_routine, this);
        }
    }

    public class GameObject : Object {
        private readonly List<Component> m_components = new List<Component>();
        private bool m_active = true;

        public GameObject(string p_name = "New Game Object") {
            name = p_name;
            PlayerLoop.m_objects.Add(this);
        }

        /// <summary>On an active object the component wakes at once; on an inactive one, when the object is activated.</summary>
        public T AddComponent<T>() where T : Component, new() {
            T component = new T();
            component.name = name;
            component.gameObject = this;
            m_components.Add(component);
            if (m_active) PlayerLoop.Enable(component);
            return component;
        }

        public T GetComponent<T>() where T : class {
            foreach (Component component in m_components) {
                if (component is T found) return found;
            }
            return null;
        }

        public void SetActive(bool p_active) {
            if (m_active == p_active) return;
            m_active = p_active;
            foreach (Component component in m_components.ToArray()) {
                if (p_active) PlayerLoop.Enable(component);
                else PlayerLoop.Disable(component);
            }
        }

        internal void RemoveComponent(Component p_component) {
            m_components.Remove(p_component);
            PlayerLoop.Disable(p_component);
            // OnDestroy is called even on a component that never woke, unlike Unity, which calls
            // it only on objects that were once active.
            PlayerLoop.Call(p_component, "OnDestroy");
        }

        internal override void OnDestroyed() {
            foreach (Component component in m_components.ToArray()) {
                DestroyImmediate(component);
            }
            PlayerLoop.m_objects.Remove(this);
        }
    }

    /// <summary>
    /// The engine's own part: Awake and OnEnable when a component becomes active, Start before its
    /// first frame, then each frame Update and one step of every coroutine. The example drives it.
    /// </summary>
    public static class PlayerLoop {
        internal static readonly List<GameObject> m_objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> m_enabled = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<MonoBehaviour, IEnumerator>> m_routines = new List<KeyValuePair<MonoBehaviour, IEnumerator>>();

        public static void RunFrame(float p_deltaTime) {
            Time.deltaTime = p_deltaTime;
            foreach (MonoBehaviour behaviour in m_enabled.ToArray()) {
                if (!behaviour.m_started && m_enabled.Contains(behaviour)) {
                    behaviour.m_started = true;
                    Call(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in m_enabled.ToArray()) {
                if (m_enabled.Contains(behaviour)) Call(behaviour, "Update");
            }
            // What a coroutine yields is never read, so WaitForSeconds or a nested routine lasts
            // one frame. Deactivating the owner's object does not stop the coroutine. Unity waits
            // as asked and stops coroutines when the object is deactivated.
            foreach (KeyValuePair<MonoBehaviour, IEnumerator> routine in m_routines.ToArray()) {
                bool ownerGone = !ReferenceEquals(routine.Key, null) && routine.Key == null;
                if (ownerGone || !routine.Value.MoveNext()) m_routines.Remove(routine);
            }
        }

        /// <summary>Destroys every object, as loading another scene does.</summary>
        public static void UnloadScene() {
            foreach (GameObject gameObject in m_objects.ToArray()) {
                Object.DestroyImmediate(gameObject);
            }
            m_routines.Clear();
        }

        /// <summary>Runs the action on the next frame.</summary>
        internal static void NextFrame(Action p_action) {
            m_routines.Add(new KeyValuePair<MonoBehaviour, IEnumerator>(null, Once(p_action)));
        }

        private static IEnumerator Once(Action p_action) {
            p_action();
            yield break;
        }

        internal static void StartCoroutine(IEnumerator p_routine, MonoBehaviour p_owner) {
            if (p_routine.MoveNext()) m_routines.Add(new KeyValuePair<MonoBehaviour, IEnumerator>(p_owner, p_routine));
        }

        internal static void Enable(Component p_component) {
            if (!(p_component is MonoBehaviour behaviour)) return;
            if (!behaviour.m_awoken) {
                behaviour.m_awoken = true;
                Call(behaviour, "Awake");
            }
            m_enabled.Add(behaviour);
            Call(behaviour, "OnEnable");
        }

        internal static void Disable(Component p_component) {
            if (p_component is MonoBehaviour behaviour && m_enabled.Remove(behaviour)) Call(behaviour, "OnDisable");
        }

        internal static void Call(Component p_component, string p_message) {
            MethodInfo method = p_component.GetType().GetMethod(p_message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method == null || !(p_component is MonoBehaviour)) return;
            object result = method.Invoke(p_component, BindingFlags.DoNotWrapExceptions, null, null, null);
            if (result is IEnumerator routine) StartCoroutine(routine, (MonoBehaviour)p_component);
        }
    }
}
