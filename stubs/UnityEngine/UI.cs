// Stand-in for the Unity engine's UI (UnityEngine.UI), events (UnityEngine.Events) and event system
// (UnityEngine.EventSystems): the components keep their values, the host's taps and typing reach
// buttons, toggles and input fields, grid layout groups place their children and a scroll view's
// content follows a drag. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke()
        {
            foreach (var call in calls.ToList()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0)
        {
            foreach (var call in calls.ToList()) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 delta;
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public EventSystem() { current = this; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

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
        public float fillAmount = 1;
        public void SetNativeSize() { }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on = true;
        /// <summary>A change calls onValueChanged, as in Unity.</summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class Slider : Selectable
    {
        public float value;
    }

    /// <summary>A scroll view: a drag moves its content along the axes it scrolls.</summary>
    public class ScrollRect : MonoBehaviour, UnityEngine.EventSystems.IDragHandler
    {
        public RectTransform content;
        public bool horizontal = true, vertical = true;

        public void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
            content.anchoredPosition += new Vector2(horizontal ? eventData.delta.x : 0, vertical ? eventData.delta.y : 0);
        }
    }

    public class LayoutElement : MonoBehaviour { }

    /// <summary>
    /// When layout runs (Canvas.ForceUpdateCanvases, and each frame in LateUpdate), places the
    /// active children in cells of cellSize, spacing apart, from the content's position, its top left corner:
    /// row by row in constraintCount columns, or column by column in constraintCount rows.
    /// </summary>
    public class GridLayoutGroup : MonoBehaviour
    {
        public enum Constraint { FixedColumnCount = 1, FixedRowCount = 2 }
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
        public Constraint constraint = Constraint.FixedColumnCount;
        public int constraintCount = 1;

        void LateUpdate() => Layout();

        internal void Layout()
        {
            int index = 0;
            foreach (RectTransform child in transform)
            {
                if (!child.gameObject.activeSelf) continue;
                int across = index % constraintCount, along = index / constraintCount;
                int column = constraint == Constraint.FixedColumnCount ? across : along;
                int row = constraint == Constraint.FixedColumnCount ? along : across;
                child.sizeDelta = cellSize;
                child.anchoredPosition = new Vector2(column * (cellSize.x + spacing.x) + cellSize.x / 2, -(row * (cellSize.y + spacing.y) + cellSize.y / 2));
                index++;
            }
        }
    }
    public class ContentSizeFitter : MonoBehaviour { }
}
