/*
 * Lets an index fingertip collider grab and drag a Cruel control card, with a static clickTime of
 * its own, separate from the Canfield version. A touch past the 0.5 s debounce calls
 * controlCard.OnMouseDownVR. If the card then reports grabbed, Update drags this object with the
 * fingertip until the tip is at height 1 or above without a pinch, and then releases it through
 * the OnMouseUpVR coroutine.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class HandsTipGrabCruel : MonoBehaviour
{	
	public ControlCardCruel controlCard;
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
	/// Scene loads restart Time.timeSinceLevelLoad, so clickTime is reset to match it; a stale
	/// clickTime of 100 would otherwise block touches for about the first 100 s of the new scene.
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
			 // Below height 1 the card keeps its own height and follows only in x and z; higher up
			 // it follows fully, and only while pinching.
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
		if(ControlCardCruel.grabbing)
		{
			return;
		}
		
		if(other.name.Contains("IndexTip"))
		{
			float time = Time.timeSinceLevelLoad;
			
			if(time < (clickTime + 0.5f))
			{
				return;
			}
			
			clickTime = time;
			
			// A Base object with one child forwards the touch to that child, backdating clickTime
			// by 0.6 s so that the child's own check against this static passes.
			if(gameObject.name.Contains("Base") && transform.childCount == 1)
			{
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
