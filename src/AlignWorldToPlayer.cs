/*
 * On Start, when UISettings.autoOrientation is set, waits 0.1 s and then rotates this object
 * around the camera's position about the camera's right axis, using the angle between the camera's
 * forward and world forward; otherwise it skips the rotation. The static aligned flag stays false
 * until either path finishes, so other code can poll it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AlignWorldToPlayer : MonoBehaviour
{
	Transform xrCamera;
	public static bool aligned;
	
	void Start () 
	{
		aligned = false;
		xrCamera = Camera.main.transform;
		
		if(UISettings.autoOrientation)
		{
			StartCoroutine(AlignWorldToHeadset());
		}
		else
		{
			aligned = true;
		}
	}
	
	IEnumerator AlignWorldToHeadset()
    {
		Debug.Log("AlignWorldToHeadset");
		yield return new WaitForSeconds(0.1f);
		
		Vector3 camPos = xrCamera.position;
    	Vector3 camForward = xrCamera.forward;
    	Vector3 right = xrCamera.right;
    	
    	camForward.Normalize();
    	right.Normalize();
    	
    	Vector3 worldForward = Vector3.forward;
    	Vector3 vectorA = xrCamera.forward;
    	Vector3 vectorB = transform.forward;
    	vectorB.x = 0f;
    	vectorB.Normalize();
   
    	float signedAngle = Vector3.SignedAngle(vectorA, worldForward, right);
    	
    	// The measured angle becomes the rotation: a measured 10 rotates by -80, and a measured
    	// -70 rotates by 0.
    	signedAngle = -70f - signedAngle;
    	
    	transform.RotateAround(camPos, right, signedAngle);
    	
    	
    	aligned = true;
    }
}
