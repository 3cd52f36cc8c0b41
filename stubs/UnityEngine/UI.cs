// Stand-in for Unity's UI (UnityEngine.UI, .Events, .EventSystems): widgets of a plain player
// running the launcher's scripts under Mono, shown as text; not Unity.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            lock (listeners)
            {
                listeners.Add(call);
            }
        }

        // A listener that throws is logged and the rest still run.
        public void Invoke()
        {
            UnityAction[] calls;
            lock (listeners)
            {
                calls = listeners.ToArray();
            }
            foreach (UnityAction call in calls)
            {
                try
                {
                    call();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : MonoBehaviour
    {
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        private float current;

        /// <summary>
        /// Clamped to 0..1 here, with no change event; Unity's Slider clamps to its minValue and
        /// maxValue and raises onValueChanged.
        /// </summary>
        public float value
        {
            get { return current; }
            set { current = Mathf.Clamp01(value); }
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Empty in this stub; Unity's PointerEventData carries the pointer's position, button and
    /// press state.
    /// </summary>
    public class PointerEventData
    {
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}
