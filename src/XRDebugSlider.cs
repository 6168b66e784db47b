using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A slider that swallows pointer events at screen position near zero, which XR pointers can send.
/// </summary>
public class XRDebugSlider : Slider
{
    public override void OnPointerDown(PointerEventData eventData)
    {
        // Valid presses are passed to the base class, which sets the value where the slider is
        // pressed.
        if (!IsEventValid(eventData, "PointerDown"))
        {
            eventData.Use();
            return;
        }
        base.OnPointerDown(eventData);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        // Only valid drags reach the base class, which moves the value with the pointer.
        if (IsEventValid(eventData, "Drag"))
        {
            base.OnDrag(eventData);
        }
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
    }

    // Return Falses if zero position value (pseudo pointer)
    private bool IsEventValid(PointerEventData e, string phase)
    {
        // A threshold of 0.1 on the squared length means positions within about 0.32 px of the
        // origin are treated as invalid.
        if (e.position.sqrMagnitude <= 0.1f)
        {
            Debug.Log($"[XRDebugSlider] {name} :: Ignored {phase}: screenPos≈zero ({e.position}).");
            return false;
        }
        return true;
    }

    // Print Event Data
    private void LogEvent(string tag, PointerEventData e)
    {
        string press = e.pressEventCamera ? e.pressEventCamera.name : "null";
        string currentRay = e.pointerCurrentRaycast.gameObject ? e.pointerCurrentRaycast.gameObject.name : "null";

        Debug.Log($"[XRDebugSlider] {name} :: {tag} | " +
                  $"value={value:F3} (norm={Mathf.InverseLerp(minValue, maxValue, value):F3}) | " +
                  $"pos={e.position} delta={e.delta} | " +
                  $"hit='{currentRay}' dist={e.pointerCurrentRaycast.distance:F3} | " +
                  $"pressCam={press}");
    }

    // Print Slider Value
    private void LogValue(string tag)
    {
        Debug.Log($"[XRDebugSlider] {name} :: {tag} -> value={value:F3} (min={minValue}, max={maxValue})");
    }
}
