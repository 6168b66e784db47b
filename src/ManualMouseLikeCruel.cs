/*
 * Drags a Cruel card with an XR controller ray. A select while that hand's trigger reads at least
 * 0.5 calls controlCard.OnMouseDownVR; a successful grab records the card height, stores the
 * ray-hit offset and swaps in a large box collider. Every Update projects the interactor ray onto
 * the horizontal plane at that height and eases the card toward the hit. Release comes from a
 * select exit with the trigger at 0.5 or below, or from the trigger dropping through 0.5 between
 * frames. Both paths clear grabbingInteractor and start OnMouseUpVR.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

[RequireComponent(typeof(Collider), typeof(XRSimpleInteractable))]
public class ManualMouseLikeCruel : MonoBehaviour
{
    public ControlCardCruel controlCard;

    private XRSimpleInteractable simple;
    private IXRSelectInteractor grabbingInteractor = null; // 保存手控制器属性
    public bool lockToOriginalY = true; // 是否固定在原始高度
    public float smoothSpeed = 20f; // 移动速度

    private float dragPlaneY; // 记录开始移动时的牌子高度
    private Vector3 grabOffset = Vector3.zero; // 记录当前偏移量
    private Vector3 targetPosition;

    private Vector3 oriSize = new Vector3(1.70443f, 2.545939f, 0.02f); // 记录牌子原本的尺寸
    private Vector3 colSize = new Vector3(20, 20, 0.02f); // 设置很大的碰撞箱
    private BoxCollider myCol;

    [Header("Input Action")]
    public InputActionReference leftButtonInput;
    public InputActionReference rightButtonInput;
    float prevInputLeft;
    /// <summary>
    /// Trigger values from the previous frame or the last select event; Update compares them with
    /// the current reading to find a release.
    /// </summary>
    float prevInputRight;

    void Awake()
    {
        myCol = GetComponent<BoxCollider>();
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
        // 卡牌跟随手柄移动
        if (grabbingInteractor == null || controlCard == null || !controlCard.grabbed)
            return;

        // 跟随手柄移动
        Vector3 hit;
        // The plane height comes from the grab, so the card slides level even when the controller
        // rises or dips.
        bool got = ComputeInteractorPlaneHit(grabbingInteractor, dragPlaneY, out hit);
        // A ray that no longer meets the plane (level or pointing up) leaves the card where it is.
        targetPosition = got ? hit + grabOffset : transform.position; // 加上抓取偏移，防止牌转移到手上

        if (lockToOriginalY)
        {
            targetPosition.y = dragPlaneY;
        }

        if (smoothSpeed > 0f)
        {
            // For example, at smoothSpeed 20 and 90 frames per second, t ≈ 0.22, so the card
            // closes about a fifth of the gap each frame. Above 0.05 s per frame, t clamps to 1
            // and the card snaps.
            grabOffset = Vector3.Lerp(grabOffset, Vector3.zero, Time.deltaTime * smoothSpeed);
            transform.position = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime * smoothSpeed);
        }
        else
        {
            grabOffset = Vector3.zero;
            transform.position = targetPosition; // 瞬移
        }

        float leftValue = leftButtonInput.action.ReadValue<float>();
        float rightValue = rightButtonInput.action.ReadValue<float>();
        // Falling edge on either hand: 0.9 then 0.3 releases, while 0.5 exactly on either frame
        // does not.
        if ((prevInputLeft > 0.5f && leftValue < 0.5f) || (prevInputRight > 0.5f && rightValue < 0.5f))
        {
            myCol.size = oriSize;
            Physics.SyncTransforms();

            // Nulling the interactor stops Update from moving the card from the next frame on.
            grabbingInteractor = null;
            if (controlCard != null)
            {
                StartCoroutine(controlCard.OnMouseUpVR());
            }
        }
        prevInputLeft = leftValue;
        prevInputRight = rightValue;
    }

    void OnSimpleSelectEntered(SelectEnterEventArgs args)
    {
        // The static ControlCardCruel.grabbing, while set, blocks a new grab on every Cruel card.
        if (ControlCardCruel.grabbing)
            return;

        grabbingInteractor = args.interactorObject;
        float inputValue_trigger = 0;
        Transform controlRoot = grabbingInteractor.transform.root.transform;
        // A parent named with neither "Left" nor "Right" leaves the trigger at 0, so the grab
        // below never starts.
        if (grabbingInteractor.transform.parent.gameObject.name.Contains("Left"))
        {
            inputValue_trigger = leftButtonInput.action.ReadValue<float>();
            prevInputLeft = inputValue_trigger;
        }
        else if (grabbingInteractor.transform.parent.gameObject.name.Contains("Right"))
        {
            inputValue_trigger = rightButtonInput.action.ReadValue<float>();
            prevInputRight = inputValue_trigger;
        }

        if (inputValue_trigger >= 0.5f)
        {
            controlCard.OnMouseDownVR();
            if (controlCard.grabbed)
            {
                // 记录抓取时牌子高度
                dragPlaneY = transform.position.y;

                Vector3 hitPoint;
                bool got = ComputeInteractorPlaneHit(grabbingInteractor, dragPlaneY, out hitPoint);
                grabOffset = transform.position - hitPoint; // 记录偏移量，防止牌转移到手上

                myCol.size = colSize; // 更新牌子大小碰撞箱
                // Applies the collider change to physics now, not at the next simulation step.
                Physics.SyncTransforms();
            }
        }
    }

    void OnSimpleSelectExited(SelectExitEventArgs args)
    {
        grabbingInteractor = args.interactorObject;
        float inputValue_trigger = 0;
        Transform controlRoot = grabbingInteractor.transform.root.transform;
        if (grabbingInteractor.transform.parent.gameObject.name.Contains("Left"))
        {
            inputValue_trigger = leftButtonInput.action.ReadValue<float>();
            prevInputLeft = inputValue_trigger;
        }
        else if (grabbingInteractor.transform.parent.gameObject.name.Contains("Right"))
        {
            inputValue_trigger = rightButtonInput.action.ReadValue<float>();
            prevInputRight = inputValue_trigger;
        }

        // An exit with the trigger still above 0.5 keeps the drag alive; Update then watches for
        // the trigger to fall. The bound here is ≤ 0.5, while Update uses < 0.5.
        if (inputValue_trigger <= 0.5f)
        {
            if (controlCard.grabbed)
            {
                myCol.size = oriSize; // 恢复牌大小原本的碰撞箱
                Physics.SyncTransforms();
            }

            grabbingInteractor = null;
            if (controlCard != null)
            {
                StartCoroutine(controlCard.OnMouseUpVR());
            }
        }
    }

    // 使用手指尖方向与牌子高度做求交
    private bool ComputeInteractorPlaneHit(IXRSelectInteractor interactor, float planeY, out Vector3 hitPoint)
    {
        // Returns false with hitPoint at zero when the interactor or its transform is missing, or
        // when the ray misses the plane.
        hitPoint = Vector3.zero;
        if (interactor == null)
            return false;

        Transform attachT = null;
        try
        {
            var interComp = interactor as Component;
            // XRBaseInteractor supplies its attach transform for this interactable. Other
            // component interactors use their own transform, and an exception falls back to that
            // as well.
            XRBaseInteractor xrBase = interactor as XRBaseInteractor;
            if (xrBase != null)
            {
                attachT = xrBase.GetAttachTransform(simple);
            }
            else if (interComp != null)
            {
                attachT = interComp.transform;
            }
        }
        catch
        {
            var comp = interactor as Component;
            if (comp != null) attachT = comp.transform;
        }

        if (attachT == null) return false;

        // 求交，获取射线到牌高度的交点
        Ray raySegment = new Ray(attachT.position, attachT.forward);
        Plane plane = new Plane(Vector3.up, new Vector3(0f, planeY, 0f));
        // From (0, 1.5, 0) aimed 45° down toward +z, a plane at y = 1 gives enter ≈ 0.707 and the
        // hit (0, 1, 0.5). A parallel or upward ray returns false.
        if (plane.Raycast(raySegment, out float enter))
        {
            hitPoint = raySegment.GetPoint(enter);
            return true;
        }

        return false;
    }
}
