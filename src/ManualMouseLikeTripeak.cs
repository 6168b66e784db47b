/*
 * Lets an XR ray interactor drag a card like a mouse. A select event with the matching controller
 * button held starts the grab through controlCard. While the grab lasts, Update projects the
 * interactor's ray onto a horizontal plane at the card's grab height and eases the card toward
 * that point. Releasing the button ends the grab through controlCard's coroutine. Select events
 * and the per-frame button check share grabbingInteractor and the previous button values, so a
 * press recorded on select is not read as a release.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.Events;

[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(XRSimpleInteractable))]
public class ManualMouseLikeTripeak : MonoBehaviour
{
    public ControlCardTripeak controlCard;

    public bool lockToOriginalY = true;
    public float smoothSpeed = 20f;

    private XRSimpleInteractable simple;
    /// <summary>
    /// Non-null only from an accepted grab until its release; Update does nothing while it is null.
    /// </summary>
    private IXRSelectInteractor grabbingInteractor;
    private float dragPlaneY;
    /// <summary>
    /// Gap from the ray hit to the card at grab time, so the card does not jump to the hit point;
    /// Update decays it to zero.
    /// </summary>
    private Vector3 grabOffset = Vector3.zero;
    private Vector3 targetPosition;
    private Vector3 oriSize = new Vector3(1.70443f, 2.545939f, 0.02f);
    private Vector3 colSize = new Vector3(20f, 20f, 0.02f);
    private BoxCollider myCol;

    [Header("Input Action")]
    public InputActionReference leftButtonInput;
    public InputActionReference rightButtonInput;
    float prevInputLeft = 0.0f;
    float prevInputRight = 0.0f;

    void Awake()
    {
        myCol = GetComponent<BoxCollider>();

        // bind the events of the XRSimpleInteractable
        simple = GetComponent<XRSimpleInteractable>();
        simple.selectEntered.AddListener(OnSimpleSelectEntered);
        simple.selectExited.AddListener(OnSimpleSelectExited);

    }

    void OnDestroy()
    {
        if (simple != null)
        {
            simple.selectEntered.RemoveListener(OnSimpleSelectEntered);
            simple.selectExited.RemoveListener(OnSimpleSelectExited);
        }
    }

    void Update()
    {
        if (grabbingInteractor == null || controlCard == null || !controlCard.grabbed) return;

        // 1) Compute projection position on plane
        if (ComputeInteractorPlaneHit(grabbingInteractor, dragPlaneY, out Vector3 hit))
        {
            targetPosition = hit + grabOffset;
            if (lockToOriginalY) targetPosition.y = dragPlaneY;

            // Picking position adjust with smoothing option
            if (smoothSpeed > 0f)
            {
                // With smoothSpeed 20 at 60 fps the factor is about 0.33, so each frame the offset
                // and the card close a third of the remaining gap; Vector3.Lerp clamps factors
                // above 1, so very low frame rates snap.
                grabOffset = Vector3.Lerp(grabOffset, Vector3.zero, Time.deltaTime * smoothSpeed);
                this.transform.position = Vector3.Lerp(this.transform.position, targetPosition, Time.deltaTime * smoothSpeed);
            }
            else
            {
                grabOffset = Vector3.zero;
                this.transform.position = targetPosition;
            }
        }

        float inputLeft = leftButtonInput.action.ReadValue<float>();
        float inputRight = rightButtonInput.action.ReadValue<float>();
        // A release is a falling edge across 0.5 on either button, e.g. previous 0.8 and current
        // 0.2; it is checked even when the ray misses the plane.
        if (prevInputLeft > 0.5f && inputLeft < 0.5f || prevInputRight > 0.5f && inputRight < 0.5f)
        {
            myCol.size = oriSize;
            Physics.SyncTransforms();
            
            grabbingInteractor = null;
            if (controlCard != null) StartCoroutine(controlCard.OnMouseUpVR());
        }
        prevInputLeft = inputLeft;
        prevInputRight = inputRight;
    }

    // When grabbed,
    void OnSimpleSelectEntered(SelectEnterEventArgs args)
    {
        if (ControlCardTripeak.grabbing) return;

        grabbingInteractor = args.interactorObject;
        var interactor = grabbingInteractor;
        // The hand is chosen by whether the interactor's parent name contains "Left" or "Right";
        // any other name leaves pressValue at 0 and the select is ignored.
        float pressValue = 0.0f;

        // ⬇️ Left Button Press Input?
        if (interactor.transform.parent.gameObject.name.Contains("Left"))
        {
            pressValue = leftButtonInput.action.ReadValue<float>();
            // Storing this value as the previous one keeps Update from reading the press as an
            // edge.
            prevInputLeft = pressValue;
        }
        else if (interactor.transform.parent.gameObject.name.Contains("Right"))
        {
            pressValue = rightButtonInput.action.ReadValue<float>();
            prevInputRight = pressValue;
        }
        if (pressValue < 0.5) return;
        
        controlCard.OnMouseDownVR();
        // The drag plane, offset and enlarged collider are set up only if OnMouseDownVR leaves
        // controlCard grabbed.
        if (controlCard.grabbed)
        {
            // When picking it, set manipulation value
            dragPlaneY = this.transform.position.y;
            // offset = object position - laser plane position
            if (ComputeInteractorPlaneHit(grabbingInteractor, dragPlaneY, out Vector3 hitNow))
            {
                // The hit lies on the plane at the card's own height, so the offset is horizontal.
                grabOffset = this.transform.position - hitNow;
            }
            // For smooth manipulation
            myCol.size = colSize;
            Physics.SyncTransforms();
        }
    }

    // When dropped,
    void OnSimpleSelectExited(SelectExitEventArgs args)
    {
        grabbingInteractor = args.interactorObject;
        var interactor = grabbingInteractor;
        float pressValue = 0.0f;

        // ⬇️ Left Button Press Input?
        if (interactor.transform.parent.gameObject.name.Contains("Left"))
        {
            pressValue = leftButtonInput.action.ReadValue<float>();
            prevInputLeft = pressValue;
        }
        else if (interactor.transform.parent.gameObject.name.Contains("Right"))
        {
            pressValue = rightButtonInput.action.ReadValue<float>();
            prevInputRight = pressValue;
        }
        // While the button is still held, the exit is ignored and grabbingInteractor stays set, so
        // dragging continues and Update handles the later release.
        if (pressValue > 0.5) return;

        if (controlCard.grabbed)
        {
            myCol.size = oriSize;
            Physics.SyncTransforms();
        }

        grabbingInteractor = null;
        if (controlCard != null) StartCoroutine(controlCard.OnMouseUpVR());
    }

    // Calculate where the interactor ray hits the horizontal plane, if it does
    bool ComputeInteractorPlaneHit(IXRSelectInteractor interactor, float planeY, out Vector3 hitPoint)
    {
        hitPoint = Vector3.zero;
        if (interactor == null) return false;

        Transform rayOrigin = null;
        var comp = interactor as Component;
        if (comp != null)
        {
            // XRBaseInteractor
            var rayBase = interactor as XRBaseInteractor;
            if (rayBase != null)
            {
                // Falls back to the interactor's own transform if getting the attach transform
                // throws.
                try { rayOrigin = rayBase.GetAttachTransform(simple); } catch { rayOrigin = rayBase.transform; }
            }
            else
            {
                rayOrigin = comp.transform;
            }
        }

        if (rayOrigin == null) return false;

        // cast World ray
        var ray = new Ray(rayOrigin.position, rayOrigin.forward);
        var plane = new Plane(Vector3.up, new Vector3(0f, planeY, 0f));

        // False when the ray is parallel to the plane or points away from it; e.g. origin height
        // 1.5 aimed 45° down at planeY 1 gives enter ≈ 0.71 and a hit 0.5 ahead.
        if (plane.Raycast(ray, out float enter))
        {
            hitPoint = ray.GetPoint(enter);
            return true;
        }
        return false;
    }

}
