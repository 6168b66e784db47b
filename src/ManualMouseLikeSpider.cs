/*
 * Turns a VR controller ray into a mouse-style card drag. When selection starts with that hand's
 * button held, controlCard is asked to pick up the card; if it reports grabbed, the card follows
 * the ray's crossing with a horizontal plane at the pickup height. Update moves it every frame and
 * ends the drag on a press-to-release edge of either button. The select-exit handler releases only
 * when the button is no longer held. A larger collider is used during the drag and the card-sized
 * one is restored on release.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

[RequireComponent(typeof(Collider), typeof(XRSimpleInteractable))]
public class ManualMouseLikeSpider : MonoBehaviour
{
    public ControlCardSpider controlCard;

    XRSimpleInteractable simple;
    /// <summary>
    /// Interactor doing the drag; null stops Update early, and each release path clears it.
    /// </summary>
    IXRSelectInteractor grabbingInteractor;

    // Drag plane & smoothing
    float dragPlaneY;
    public bool lockToOriginalY = true;
    public float smoothSpeed = 20f;

    Vector3 targetPosition;
    Vector3 grabOffset = Vector3.zero;

    BoxCollider myCol;
    /// <summary>
    /// Card-sized box restored after a drag; colSize is the enlarged box in use meanwhile.
    /// </summary>
    Vector3 oriSize = new Vector3(1.70443f, 2.545939f, 0.02f);
    Vector3 colSize = new Vector3(20f, 20f, 0.02f);

    [Header("Input Action")]
    public InputActionReference leftButtonInput;
    public InputActionReference rightButtonInput;

    /// <summary>
    /// Button values from the last frame, so Update can see a drop below 0.5; the select handlers
    /// seed them.
    /// </summary>
    float prevInputLeft = 0f;
    float prevInputRight = 0f;

    void Awake()
    {
        myCol = GetComponent<BoxCollider>();

        // subscribe to enter/exit events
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
        // Work happens only while an interactor is set and controlCard reports grabbed.
        if (grabbingInteractor == null || controlCard == null || !controlCard.grabbed)
            return;

        // 逻辑更新目标位置
        bool got = ComputeInteractorPlaneHit(grabbingInteractor, dragPlaneY, out Vector3 hit);
        // A ray that no longer meets the plane (level or pointing up) leaves the card where it is.
        targetPosition = got ? hit + grabOffset : transform.position;
        if (lockToOriginalY)
            targetPosition.y = dragPlaneY;

        // 平滑插值
        if (smoothSpeed > 0f)
        {
            // Example: deltaTime 0.0167 and smoothSpeed 20 give t ≈ 0.33, so offset and distance
            // to target each shrink by about a third per frame; Lerp clamps t above 1, which snaps
            // the card.
            grabOffset = Vector3.Lerp(grabOffset, Vector3.zero, Time.deltaTime * smoothSpeed);
            transform.position = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime * smoothSpeed);
        }
        else
        {
            grabOffset = Vector3.zero;
            transform.position = targetPosition;
        }
        float leftButtonInputValue = leftButtonInput.action.ReadValue<float>();
        float rightButtonInputValue = rightButtonInput.action.ReadValue<float>();
        // Release is a falling edge on either button, from above 0.5 to below 0.5, regardless of
        // which hand grabbed.
        if ((prevInputLeft > 0.5f && leftButtonInputValue < 0.5f) || (prevInputRight > 0.5f && rightButtonInputValue < 0.5f))
        {
            myCol.size = oriSize;
            Physics.SyncTransforms();
            // After this, Update returns early, so the drop triggers a single time.
            grabbingInteractor = null;
            if (controlCard != null)
            {
                StartCoroutine(controlCard.OnMouseUpVR());
            }
        }
        prevInputLeft = leftButtonInputValue;
        prevInputRight = rightButtonInputValue;
    }

    // 当交互器开始选择该交互对象时被调用
    void OnSimpleSelectEntered(SelectEnterEventArgs args)
    {
        // Selection is ignored while the card class's static grabbing flag is set.
        if (ControlCardSpider.grabbing)
            return;

        grabbingInteractor = args.interactorObject;

        // 读取对应手柄的按键值
        float buttonInputValue = 0.0f;
        var transformRoot = grabbingInteractor.transform.root;
        // Hand is found from the parent object's name; without "Left" or "Right" the value stays 0
        // and no pickup happens.
        if (grabbingInteractor.transform.parent.gameObject.name.Contains("Left"))
        {
            buttonInputValue = leftButtonInput.action.ReadValue<float>();
            prevInputLeft = buttonInputValue;
        }
        else if (grabbingInteractor.transform.parent.gameObject.name.Contains("Right"))
        {
            buttonInputValue = rightButtonInput.action.ReadValue<float>();
            prevInputRight = buttonInputValue;
        }
        if (buttonInputValue < 0.5f)
        {
            return;
        }

        controlCard.OnMouseDownVR();

        if (controlCard.grabbed)
        {
            // 使用对象进入选择时的高度作为拖动平面高度
            dragPlaneY = transform.position.y;

            // 计算抓取偏移，保证抓起瞬间不跳到射线上
            ComputeInteractorPlaneHit(grabbingInteractor, dragPlaneY, out Vector3 hit);
            // Update eases this offset to zero, pulling the card under the ray point gradually.
            grabOffset = transform.position - hit;

            // 扩大碰撞体
            myCol.size = colSize;
            // Box widens to 20 by 20 in local x and y while dragging; SyncTransforms follows.
            Physics.SyncTransforms();
        }
    }

    // 当交互器结束选择该对象时被调用
    void OnSimpleSelectExited(SelectExitEventArgs args)
    {
        // A still-pressed button, above 0.5, means this exit does not end the drag; Update ends it
        // when the button is released.
        grabbingInteractor = args.interactorObject;

        // 读取对应手柄的按键值
        float buttonInputValue = 0.0f;
        var transformRoot = grabbingInteractor.transform.root;
        if (grabbingInteractor.transform.parent.gameObject.name.Contains("Left"))
        {
            buttonInputValue = leftButtonInput.action.ReadValue<float>();
            prevInputLeft = buttonInputValue;
        }
        else if (grabbingInteractor.transform.parent.gameObject.name.Contains("Right"))
        {
            buttonInputValue = rightButtonInput.action.ReadValue<float>();
            prevInputRight = buttonInputValue;
        }
        if (buttonInputValue > 0.5f)
        {
            return;
        }
        // The collider shrinks only if the card reports grabbed; the coroutine still starts when
        // controlCard is set.
        if (controlCard.grabbed)
        {
            myCol.size = oriSize;
            Physics.SyncTransforms();
        }
        grabbingInteractor = null;

        if (controlCard != null)
        {
            StartCoroutine(controlCard.OnMouseUpVR());
        }

    }

    // 计算交互器与平面的交点
    bool ComputeInteractorPlaneHit(IXRSelectInteractor interactor, float planeY, out Vector3 hitPoint)
    {
        // Intersects a ray from the interactor's attach transform, along its forward axis, with
        // the plane y = planeY. Returns false with hitPoint at zero when the interactor is not a
        // component or the ray misses.
        hitPoint = Vector3.zero;
        if (interactor == null) return false;

        // 尝试获取交互点（attach point）
        Transform attach = null;
        Component compInteractor = interactor as Component;
        if (compInteractor != null)
        {
            var xrBase = interactor as UnityEngine.XR.Interaction.Toolkit.Interactors.XRBaseInteractor;
            if (xrBase != null)
            {
                // If the toolkit call throws, the interactor's own transform is used.
                try
                {
                    attach = xrBase.GetAttachTransform(this as IXRInteractable);
                }
                catch
                {
                    attach = compInteractor.transform;
                }
            }
            else
            {
                attach = compInteractor.transform;
            }
        }

        if (attach == null) return false;

        Ray ray = new Ray(attach.position, attach.forward);
        Plane plane = new Plane(Vector3.up, new Vector3(0f, planeY, 0f));
        // Raycast fails when the ray is parallel to the plane or the plane is behind it. Example:
        // origin y 1.2, direction (0, -0.8, 0.6) and planeY 0.4 give enter = 1 and a hit 0.6 ahead
        // in z.
        if (plane.Raycast(ray, out float enter))
        {
            hitPoint = ray.GetPoint(enter);
            return true;
        }

        return false;
    }
}
