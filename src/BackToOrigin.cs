using UnityEngine;

/// <summary>
/// While goback is set, eases this object's z position toward 0 each frame. Other axes are
/// untouched.
/// </summary>
public class BackToOrigin : MonoBehaviour {

	public static bool goback;
	
	// Update is called once per frame
	void Update () {
		if(goback)
		{
			// A lerp factor of deltaTime*2 moves about twice the remaining gap per second, so z
			// approaches 0 without reaching it exactly.
			transform.position = new Vector3(transform.position.x,transform.position.y,Mathf.Lerp(transform.position.z,0,Time.deltaTime * 2f));
		}
	}
}
