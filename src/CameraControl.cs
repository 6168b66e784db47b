/*
 * Orbits the camera around target, placing it at rotation times (0, 0, -distance) from the target,
 * where the rotation comes from the static angles x and y. Start sets a starting distance for each
 * game. LateUpdate applies keyboard and scroll-wheel zoom, and on mobile also pinch zoom and
 * double-tap detection, then repositions only when the distance or an angle changed. AnimateCenter
 * eases the view back to x 0, y 90 and the game's default distance. Because x and y are public
 * static, other code can change them and LateUpdate applies the result.
 */
using UnityEngine;
using System;
using System.Collections;

[Serializable]
public class CameraControl : MonoBehaviour
{
	public Transform target;
	public float distance;
	public static float x = 0.0f;
	public static float y = 0.0f;
	private float prevx;
	private float prevy;
	private float prevd;
	public static int miny = 40;
	public static int maxy = 90;
	public static float timeAnim = 0.25f;
	private float prevdistance;
	private bool cardgrabbed;
	public static bool doubletap;
	public Light sceneLight;
	
	// Use this for initialization
	void Start ()
	{
		if(UISettings.fasterRender)
		{
			sceneLight.shadows = LightShadows.None;
		}
		doubletap = false;
		Vector3 angles = transform.eulerAngles;
		x = angles.y;
		y = angles.x;
		// Games 2 and 5 start farther out, at 24 and 23, the same targets AnimateCenter eases back
		// to.
		distance = 20;
		if(UISettings.selectedGame == 2) {
			distance = 24;
		}
		if(UISettings.selectedGame == 5) {
			distance = 23;
		}
		var rotation = Quaternion.Euler (y, x, 0);
		var position = rotation * new Vector3 (0, 0, -distance) + target.position;
		transform.rotation = rotation;
		transform.position = position;
		// prevx and prevy stay 0, so a nonzero starting angle still causes one reposition on the
		// first LateUpdate.
		prevd = distance;
	}
	
	// Update is called once per frame
	void LateUpdate ()
	{
		// a zooms out and z zooms in at 20 units per second; z is ignored while either Command key
		// is held.
		if(Input.GetKey("a")) {
			distance += 20 * Time.deltaTime;
		}
		
		if(Input.GetKey("z") && !Input.GetKey("left cmd") && !Input.GetKey("right cmd")) {
			distance -= 20 * Time.deltaTime;
		}
		
		if(Input.GetKeyUp("c")) {
			StartCoroutine(AnimateCenter());
		}
		
		// Scroll is scaled by the current distance: scroll 0.1 at distance 20 with deltaTime 0.02
		// subtracts 0.04.
		distance += -(Input.GetAxis ("Mouse ScrollWheel") * Time.deltaTime) * Mathf.Abs(distance);

		if(PlayIntroSound.mobile){
			cardgrabbed = false;
			
			// While the selected game's card controller reports a grab, pinch and double-tap are
			// ignored so dragging a card does not zoom.
			if(UISettings.selectedGame == 0) {
				if(ControlCardKlondike.grabbing) {
					cardgrabbed = true;
				}
			}
			if(UISettings.selectedGame == 1) {
				if(ControlCardFreecell.grabbing) {
					cardgrabbed = true;
				}
			}
			if(UISettings.selectedGame == 2) {
				if(ControlCardSpider.grabbing) {
					cardgrabbed = true;
				}
			}
			if(UISettings.selectedGame == 3) {
				if(ControlCardCruel.grabbing) {
					cardgrabbed = true;
				}
			}
			if(UISettings.selectedGame == 4) {
				if(ControlCardCanfield.grabbing) {
					cardgrabbed = true;
				}
			}
			if(UISettings.selectedGame == 5) {
				if(ControlCardTripeak.grabbing) {
					cardgrabbed = true;
				}
			}
		
			if (Input.touchCount == 0)
			{
				prevdistance = 0;
			} else if(!cardgrabbed && Input.touchCount == 2){
				// Pinch distance is sampled on every frame where a finger begins, moves or lifts, and
				// prevdistance resets to 0 when no fingers are down. The first sample therefore only
				// sets the baseline.
				if(Input.GetTouch(0).phase != TouchPhase.Stationary || Input.GetTouch(1).phase != TouchPhase.Stationary) {
					Vector2 touch0 = Input.GetTouch(0).position;
					Vector2 touch1 = Input.GetTouch(1).position;
					float touchdistance = (touch0 - touch1).magnitude;
					float delta = 0;
					if(prevdistance != 0) {
						// Example: fingers moving from 200 to 240 pixels apart give delta 40 and
						// bring the camera 2 units closer.
						delta = (touchdistance - prevdistance);
						distance -= delta * 0.05f;
					}
					prevdistance = touchdistance;
				}
			}
	
			// Cleared every mobile frame, so doubletap is true only on the frame the second tap
			// ends or is cancelled.
			doubletap = false;
			if(PlayIntroSound.mobile && !cardgrabbed && Input.touchCount > 0)
			{
				Touch touch = Input.GetTouch(0);
				if(touch.tapCount == 2) {
					if(Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled) {
						doubletap = true;
					}
				}
			}
		}
		// Distance is clamped to 15..30 only inside this check, so the clamp applies whenever
		// something changed.
		if (distance != prevd || x != prevx || y != prevy) {
			if(distance > 30) {
				distance = 30;
			}
			if(distance < 15) {
				distance = 15;
			}
			var rotation = Quaternion.Euler (y, x, 0);
			var position = rotation * new Vector3 (0, 0, -distance) + target.position;
			transform.rotation = rotation;
			transform.position = position;
		}
		prevx = x;
		prevy = y;
		prevd = distance;
	}
	
	/// <summary>
	/// Each frame moves x, y and distance a deltaTime fraction toward their goals. It stops when
	/// all three are within 0.1 or any key is pressed, and leaves clamping to LateUpdate.
	/// </summary>
	IEnumerator AnimateCenter()
	{
		int tempdistance = 20;
		if(UISettings.selectedGame == 2) {
			tempdistance = 24;
		}
		if(UISettings.selectedGame == 5) {
			tempdistance = 23;
		}
		while(true)
		{
			x = Mathf.Lerp(x,0,Time.deltaTime*1f);
			y = Mathf.Lerp(y,90,Time.deltaTime*1f);
			distance = Mathf.Lerp(distance,tempdistance,Time.deltaTime * 1f);
			if(Input.anyKeyDown) {
				yield break;
			}
			if(Mathf.Abs(x) < 0.1f && Mathf.Abs(y-90) < 0.1f && Mathf.Abs(distance-tempdistance) < 0.1f) {
				yield break;
			}
			yield return null;
		}
	}
	
	/// <summary>
	/// Shifts the angle by 360 once if it lies beyond ±360, then clamps it: ClampAngle(370, 40, 90)
	/// becomes 10 and returns 40.
	/// </summary>
	public static float ClampAngle(float angle, float min, float max)
	{
		if (angle < -360F)
			angle += 360F;
		if (angle > 360F)
			angle -= 360F;
		return Mathf.Clamp (angle, min, max);
	}
}
