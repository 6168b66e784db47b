/*
 * Lets an index fingertip press and drag a Klondike card. A trigger contact from a collider whose
 * name contains "IndexTip" calls controlCard.OnMouseDownVR. If the card then reports grabbed,
 * Update carries it with that fingertip until the fingertip is at height 1 or more with no pinch,
 * which starts OnMouseUpVR. The static clickTime is shared by every instance, so one accepted
 * touch blocks touches on all cards for 0.5 s; each scene load resets it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class HandsTipGrabKlondike : MonoBehaviour
{
    public ControlCardKlondike controlCard;
    Transform fingertip;
    public static float clickTime;
    bool grabbing = false;

    void Start()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        clickTime = Time.timeSinceLevelLoad;
    }

    void Update()
    {
        if (controlCard == null || !controlCard.grabbed || GameController.animating || !fingertip)
            return;

        if (grabbing)
        {
            // Release needs both conditions: the fingertip at or above height 1 and
            // ThumbGestureFlag.pinching false.
            if (fingertip.position.y >= 1 && ThumbGestureFlag.pinching == false)
            {
                StartCoroutine(controlCard.OnMouseUpVR());
                grabbing = false;
                controlCard.grabbed = false;
                return;
            }

            if (fingertip.position.y < 1)
            {
                this.transform.position = new Vector3(fingertip.position.x, this.transform.position.y, fingertip.position.z);
                return;
            }

            this.transform.position = fingertip.position;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (ControlCardKlondike.grabbing)
            return;

        if (other.name.Contains("IndexTip"))
        {
            float curTime = Time.timeSinceLevelLoad;
            if (curTime < clickTime + 0.5f)
                return;
            clickTime = curTime;

            if (gameObject.name.Contains("Base") && transform.childCount == 1)
            {
                // Backdating by 0.6 s lets a forwarded OnTriggerEnter handled by this same class
                // pass the 0.5 s check, since it sees clickTime + 0.5 = curTime − 0.1.
                clickTime -= 0.6f;
                transform.GetChild(0).gameObject.SendMessage("OnTriggerEnter", other);
                return;
            }

            controlCard.OnMouseDownVR();
            if (controlCard.grabbed)
            {
                fingertip = other.transform;
                grabbing = true;
            }
            else
            {
                grabbing = false;
                controlCard.OnMouseUpPR();
            }
        }
    }
}
