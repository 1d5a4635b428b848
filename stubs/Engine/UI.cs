// Stand-in for Unity's UI: Text, Image, Button with its click event, GridLayoutGroup, Canvas and RectOffset.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    // Serializable so that a cloned Button gets its own event, as Unity's serializer gives.
    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            lock (listeners) listeners.Add(call);
        }

        public void Invoke()
        {
            UnityAction[] calls;
            lock (listeners) calls = listeners.ToArray();
            foreach (var call in calls) call();
        }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        // Layout is not computed, so there is nothing to bring up to date.
        public static void ForceUpdateCanvases() { }
    }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
        public bool preserveAspect;
    }

    public class Button : MonoBehaviour
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public bool IsInteractable() => interactable && enabled;
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
        public RectOffset padding = new RectOffset();
    }
}
