// Stand-in for UnityEngine's UI, events and touch input: plain components the host reads and presses, mouse messages following the first touch.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0); }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;

        /// <summary>
        /// Every CanvasGroup up to the root is tested here; this stub has no ignoreParentGroups,
        /// which in Unity stops the climb at the group that sets it.
        /// </summary>
        internal static bool All(Component c, Func<CanvasGroup, bool> test)
        {
            for (Transform t = c.transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.gameObject.components.OfType<CanvasGroup>())
                    if (!test(g)) return false;
            return true;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>
    /// The host sets the first touch frame by frame; OnMouseDown/Enter/Exit/Up follow it over RectTransform rects.
    /// </summary>
    public static class Input
    {
        static readonly List<Touch> current = new List<Touch>();
        static readonly Dictionary<GameObject, bool> pressed = new Dictionary<GameObject, bool>();
        static bool cancel;

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount { get { return current.Count; } }
        public static Touch[] touches { get { return current.ToArray(); } }
        public static Touch GetTouch(int index) { return current[index]; }
        /// <summary>
        /// Only the name "Cancel" is known here and any other name simply gives false; Unity throws
        /// an ArgumentException for a button not set up in its input settings.
        /// </summary>
        public static bool GetButtonDown(string buttonName) { return buttonName == "Cancel" && cancel; }

        public static void SetTouch(Vector2 position, TouchPhase phase)
        {
            current.Clear();
            current.Add(new Touch { position = position, phase = phase });
            mousePosition = position;
        }
        public static void PressCancel() { cancel = true; }

        internal static void Clear()
        {
            current.Clear();
            pressed.Clear();
            cancel = false;
        }

        internal static void Process()
        {
            if (current.Count == 0) return;
            Touch touch = current[0];
            if (touch.phase == TouchPhase.Began)
            {
                pressed.Clear();
                foreach (GameObject go in Engine.SceneObjects())
                    if (go.activeInHierarchy && go.transform is RectTransform rt && rt.Contains(touch.position)) pressed[go] = true;
                foreach (GameObject go in pressed.Keys.ToArray()) Engine.Send(go, "OnMouseDown");
                return;
            }
            foreach (GameObject go in pressed.Keys.ToArray())
            {
                bool inside = !go.destroyed && ((RectTransform)go.transform).Contains(touch.position);
                if (inside == pressed[go]) continue;
                pressed[go] = inside;
                Engine.Send(go, inside ? "OnMouseEnter" : "OnMouseExit");
            }
            if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            {
                foreach (GameObject go in pressed.Keys.ToArray()) if (!go.destroyed) Engine.Send(go, "OnMouseUp");
                pressed.Clear();
            }
        }

        internal static void EndFrame()
        {
            cancel = false;
            if (current.Count > 0 && (current[0].phase == TouchPhase.Ended || current[0].phase == TouchPhase.Canceled)) current.Clear();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get { return FindObjectOfType<EventSystem>(); } }

        public bool IsPointerOverGameObject()
        {
            Vector2 pointer = Input.mousePosition;
            // Only active Buttons whose rect holds the pointer count here; Unity asks the event
            // system's raycasters, so any raycast target under the pointer counts, not just a
            // Button.
            return Engine.Active<Button>().Any(b => b.transform is RectTransform rt && rt.Contains(pointer)
                && CanvasGroup.All(b, g => g.blocksRaycasts));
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
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public bool IsInteractable() { return interactable && CanvasGroup.All(this, g => g.interactable); }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on = true;

        public bool isOn
        {
            get { return on; }
            set
            {
                if (value == on) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public float value;
    }

    public class GridLayoutGroup : MonoBehaviour { }
}
