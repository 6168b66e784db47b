/*
 * Lets an index fingertip collider grab and drag a Canfield control card. OnTriggerEnter calls
 * controlCard.OnMouseDownVR after a debounce on the static clickTime, which all instances share.
 * If the card reports grabbed, Update moves this object with the fingertip, and releases through
 * the OnMouseUpVR coroutine once the tip is at height 1 or above without a pinch. Update does
 * nothing while the card is not grabbed or GameController.animating is set.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class HandsTipGrabCanfield : MonoBehaviour
{	
	public ControlCardCanfield controlCard;
	bool grabbing;
	Transform fingertip;
	public static float clickTime;
	
	void Start()
	{
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	void OnDestroy()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}

	/// <summary>
	/// Resets the debounce on each scene load, since timeSinceLevelLoad restarts then. The handler
	/// is unsubscribed when the card is destroyed.
	/// </summary>
	void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		clickTime = Time.timeSinceLevelLoad;
	}
	
	void Update()
	{
		if(controlCard == null ||  !controlCard.grabbed || GameController.animating || !fingertip)
		{
			return;
		}
		
		 if(grabbing)
		 {	
			 // Below height 1 only x and z follow the tip and the card keeps its own height; at 1
			 // or above it follows fully, but only while pinching.
			 if( fingertip.position.y < 1 || ThumbGestureFlag.pinching )
			 {
				 if(fingertip.position.y < 1)
				 {
					 transform.position = new Vector3(fingertip.position.x, transform.position.y, fingertip.position.z);
				 }
				 else
				 {
					 transform.position = new Vector3(fingertip.position.x, fingertip.position.y, fingertip.position.z);
				 }
			 }
			 else
			 {
				StartCoroutine(controlCard.OnMouseUpVR());
				grabbing = false;
				controlCard.grabbed = false;
			}
		}
	}
	
	void OnTriggerEnter(Collider other)
	{
		if(ControlCardCanfield.grabbing)
		{
			return;
		}
		
		if(other.name.Contains("IndexTip"))
		{
			float time = Time.timeSinceLevelLoad;
			
			// Touches within 0.5 s of the last accepted one are ignored: with clickTime 3.0, a
			// touch at 3.4 returns and one at 3.6 proceeds.
			if(time < (clickTime + 0.5f))
			{
				return;
			}
			
			clickTime = time;
			
			if(gameObject.name.Contains("Base") && transform.childCount == 1)
			{
				// Backdates clickTime by 0.6 s so that a handler on the only child that reads this
				// static passes the 0.5 s check: at time 5.0 clickTime becomes 4.4, and 5.0 < 4.9
				// is false.
				clickTime -= 0.6f;
				transform.GetChild(0).gameObject.SendMessage("OnTriggerEnter", other);
				return;
			}
			
			controlCard.OnMouseDownVR();
			
			if(controlCard.grabbed)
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
