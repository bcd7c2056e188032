// Stand-in for the Unity engine's event system (UnityEngine.EventSystems): a trigger that calls
// what the scene hooked to it.
using System;

namespace UnityEngine.EventSystems {
    public class PointerEventData {
    }

    public class EventTrigger : MonoBehaviour {
        /// <summary>What the scene hooked to a click on this trigger.</summary>
        public Action onPointerClick;

        public virtual void OnPointerClick(PointerEventData p_eventData) {
            if (onPointerClick != null) onPointerClick();
        }
    }
}
