// Stands in for Unity's UI (UnityEngine: Canvas, CanvasGroup; UnityEngine.UI: Text, Image, Button, ScrollRect;
// UnityEngine.Events: UnityEvent, UnityAction; UnityEngine.EventSystems: EventSystem). Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { _listeners.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction a in _listeners.ToArray()) a();
        }

        // A copy for an Instantiate copy: listeners on objects of the copied tree call the copies.
        internal UnityEvent CopyFor(Dictionary<Object, Object> map)
        {
            var copy = (UnityEvent)Activator.CreateInstance(GetType(), true);
            foreach (UnityAction a in _listeners)
            {
                if (a.Target is Object t && map.TryGetValue(t, out Object c))
                    copy._listeners.Add((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), c, a.Method));
                else
                    copy._listeners.Add(a);
            }
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    public sealed class Text : Behaviour
    {
        public string text = "";
        public Font font;
    }

    public sealed class Image : Behaviour
    {
        public Sprite sprite;
    }

    public sealed class Button : Behaviour
    {
        public sealed class ButtonClickedEvent : UnityEvent
        {
        }

        public bool interactable = true;
        ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return _onClick; } set { _onClick = value; } }
    }

    public sealed class ScrollRect : Behaviour
    {
        public RectTransform content;
    }
}

namespace UnityEngine.EventSystems
{
    // No pointer is ever over a UI object and nothing is selected.
    public sealed class EventSystem
    {
        public static EventSystem current { get; } = new EventSystem();

        public GameObject currentSelectedGameObject { get { return null; } }
        public bool IsPointerOverGameObject() { return false; }
        public bool IsPointerOverGameObject(int pointerId) { return false; }
    }
}
