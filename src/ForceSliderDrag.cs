/*
 * Moves a UI slider to wherever a pointer press or drag lands. It uses the raycast's world hit
 * point rather than the screen position, so the slider follows the pointer on a canvas placed in
 * the world.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ForceSliderDrag : MonoBehaviour, IPointerDownHandler, IDragHandler
{
    private Slider slider;

    private RectTransform rectTransform;

    private void Awake()
    {
        slider = GetComponent<Slider>();
        rectTransform = GetComponent<RectTransform>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        UpdateSliderFromWorldRaycast(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        UpdateSliderFromWorldRaycast(eventData);
    }

    private void UpdateSliderFromWorldRaycast(PointerEventData eventData) {
	    // With no hit object there is no valid world point, so the slider keeps its current value.
	    if (eventData.pointerCurrentRaycast.gameObject == null) {
		    return;
	    }

	    Vector3 worldPoint = eventData.pointerCurrentRaycast.worldPosition;
	    Vector3 localPoint = rectTransform.InverseTransformPoint(worldPoint);
	    // InverseLerp maps the local x across the rect's width. For a rect from -50 to 50 with x =
	    // 25, it gives 0.75, which Lerp then turns into 75 on a 0..100 slider.
	    float normalizedX = Mathf.InverseLerp(rectTransform.rect.xMin, rectTransform.rect.xMax, localPoint.x);

	    float newValue = Mathf.Lerp(slider.minValue, slider.maxValue, Mathf.Clamp01(normalizedX));
	    slider.value = newValue;
    }
}
