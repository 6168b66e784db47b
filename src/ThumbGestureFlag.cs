using UnityEngine;

/// <summary>
/// Sets a global pinch flag when this thumb collider touches an index tip collider.
/// </summary>
public class ThumbGestureFlag : MonoBehaviour
{
    // To witch two flags and finger pinch toether only, set the other flag in inspector
    public ThumbGestureFlag otherTGF;
    public Transform indexTip;

    // Global pinch flag, true if any pinch is detected for any hands
    public static bool pinching = false;

    // Only one hand should set the global flag in one pinching gesture,
    //  hand-level flag is fot the other hand
    private bool ownPinch = false;

    // when triggered with something, set global flag,
    // thus all hand model would detect the gesture be interrupted
    private void OnTriggerEnter(Collider other)
    {
        // Match is by name, so the fingertip object's name must contain "IndexTip".
        if (other.name.Contains("IndexTip"))
        {
            ownPinch = true;
            ThumbGestureFlag.pinching = true;
        }
    }

    private void Update()
    {
        // The pinch ends only when the tip is more than 1 unit away, a wide hysteresis compared
        // with how easily the trigger fires.
        if ((this.transform.position - indexTip.position).magnitude > 1.0f && ownPinch)
            ownPinch = false;

        // entity with both pinch: follow the other's.
        // Under ideal cituation only one can pinch in one moment, which stores
        //  in ownPinch as flag, to prevent wrong pinch threshold, both should
        //  be detected and opened if colliding
        if (otherTGF)
            ThumbGestureFlag.pinching = ownPinch || otherTGF.ownPinch;
    }

}
