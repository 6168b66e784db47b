// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events): the
// widgets hold their values and fire their events as Unity's would when a value changes or a
// button is clicked; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (UnityAction l in listeners.ToArray()) l(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg) { foreach (UnityAction<T0> l in listeners.ToArray()) l(arg); }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    /// <summary>
    /// Derives from Component rather than Transform as in Unity, so it sits beside the object's own
    /// Transform and takes its positions from it.
    /// </summary>
    public class RectTransform : Component
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        /// <summary>
        /// Always centred on the object's position, which in Unity holds only with the pivot at
        /// 0.5, 0.5; there is no pivot or anchoring here.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
        public Vector3 InverseTransformPoint(Vector3 p) => transform.InverseTransformPoint(p);
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class BaseEventData
    {
        public bool used { get; private set; }
        public void Use() { used = true; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public Vector3 worldPosition;
        public float distance;
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position, delta;
        public RaycastResult pointerCurrentRaycast;
        public Camera pressEventCamera;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    /// <summary>
    /// Hands a pointer event to every handler on the object, as the event system does when a
    /// pointer presses, drags, releases or clicks it.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        public static void Send(GameObject target, string phase, PointerEventData data)
        {
            foreach (Component c in target.GetComponents<Component>())
            {
                if (phase == "down" && c is IPointerDownHandler d) d.OnPointerDown(data);
                if (phase == "drag" && c is IDragHandler g) g.OnDrag(data);
                if (phase == "up" && c is IPointerUpHandler u) u.OnPointerUp(data);
                if (phase == "click" && c is IPointerClickHandler k) k.OnPointerClick(data);
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
        public Font font;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public bool interactable = true;
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && isActiveAndEnabled) onClick.Invoke();
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        internal IEnumerable<Toggle> Members()
        {
            foreach (GameObject g in Engine.LiveObjects())
                foreach (Toggle t in g.GetComponents<Toggle>())
                    if (t.group == this) yield return t;
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public ToggleGroup group;
        bool on;

        /// <summary>Setting a new value fires onValueChanged; turning on switches off the group's others.</summary>
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (value && group != null)
                    foreach (Toggle t in group.Members())
                        if (t != this) t.isOn = false;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!interactable || !isActiveAndEnabled) return;
            if (on && group != null && !group.allowSwitchOff) return;
            isOn = !on;
        }
    }

    public class Slider : Selectable, IDragHandler
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue = 0, maxValue = 1;
        float current;

        public virtual float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }

        /// <summary>
        /// A press or drag moves the value to the pointer's screen point along the slider's width,
        /// as Unity's does on a screen-space canvas (the slider's position in pixels).
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData) => UpdateDrag(eventData);
        public virtual void OnDrag(PointerEventData eventData) => UpdateDrag(eventData);

        void UpdateDrag(PointerEventData eventData)
        {
            RectTransform r = GetComponent<RectTransform>();
            if (!interactable || r == null) return;
            float x = transform.InverseTransformPoint(new Vector3(eventData.position.x, eventData.position.y, transform.position.z)).x;
            value = Mathf.Lerp(minValue, maxValue, Mathf.InverseLerp(r.rect.xMin, r.rect.xMax, x));
        }
    }

    public class Scrollbar : Selectable
    {
        /// <summary>
        /// Plain fields with no clamping and no onValueChanged, unlike Unity's Scrollbar, whose
        /// value is a property kept between 0 and 1 that raises an event on change.
        /// </summary>
        public float size = 0.2f, value;
    }
}
