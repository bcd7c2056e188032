using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Calls a delegate only when it has listeners.
/// </summary>
public static class ActionExtensions {
    public static void SafeCall(this Action p_action) {
        if (p_action != null) p_action();
    }

    public static void SafeCall<T>(this Action<T> p_action, T p_value) {
        if (p_action != null) p_action(p_value);
    }
}

namespace Branevia.Utilities {
    public static class CoroutineTools {
        private class CoroutineHost : MonoBehaviour {
        }

        private static CoroutineHost m_host;

        /// <summary>
        /// Runs the coroutine on the engine's frame loop, hosted by one hidden object.
        /// </summary>
        public static void Invoke(Func<IEnumerator> p_routine) {
            if (m_host == null) {
                m_host = new GameObject("CoroutineTools").AddComponent<CoroutineHost>();
            }
            m_host.StartCoroutine(p_routine());
        }
    }
}
