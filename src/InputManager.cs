/*
 * Maps logical control names such as "A", "LX" or "DPU" onto the axis and button names that
 * Unity's input reads for a given controller. SetPad, run from Awake, first applies a layout for
 * the runtime platform. It then overrides that layout by matching the first connected joystick's
 * name. The Set...Pad helpers only write the shared static fields. GetAxis, GetButton,
 * GetButtonDown and GetButtonUp read those fields on every call and return 0 or false until SetPad
 * has found a controller, and also for any name they don't recognise.
 */
using UnityEngine;

public class InputManager : MonoBehaviour {

	//Axis for Digital buttons
	public static string butX;
	public static string butY;
	public static string butA;
	public static string butB;
	
	//Axis for Analog Joysticks
	public static string leftStickX;
	public static string leftStickY;
	public static string leftStickPush;

	public static string rightStickX;
	public static string rightStickY;
	public static string rightStickPush;

	//Axis for digital DPad		
	public static string dPadX;
	public static string dPadY;
	public static string Dleft;
	public static string Dright;
	public static string Dup;
	public static string Ddown;

	// Axis for Shoulder Buttons
	public static string leftTop;
	public static string rightTop;
	public static string leftTrigger;
	public static string rightTrigger;
	public static string leftBottom;
	public static string rightBottom;
	
	public static string extraButt1;
	public static string extraButt2;

	/// <summary>
	/// When true, the D-pad is read from the dPadX and dPadY axes against a 0.5 threshold. When
	/// false, it is read from the Dleft, Dright, Dup and Ddown buttons.
	/// </summary>
	public static bool analogDpad;
	/// <summary>
	/// When true, GetAxis serves LT and RT, and SLB and SRB are derived from the leftTrigger axis.
	/// When false, SLB and SRB read the leftBottom and rightBottom buttons.
	/// </summary>
	public static bool analogTriggers;
	public static string gamePadName;
	public static bool invertedYPad;
	/// <summary>
	/// Every getter checks this gate first. Only SetPad sets it, and only when at least one
	/// joystick name is reported.
	/// </summary>
	public static bool padSet;

	void Awake() {
		SetPad();
	}

	/// <summary>
	/// Platform layouts are applied before the name checks, so a recognised controller overrides
	/// them. For example, a pad named with "XBOX" on macOS first gets the PS3 layout and then the
	/// XBox one. If several substrings match, the later setter wins because each rewrites the same
	/// fields. Only names[0] is checked.
	/// </summary>
	public static bool SetPad() {	//Method returns true if a pad is connected

		padSet = false;
		gamePadName = "";
		string[] names = Input.GetJoystickNames ();  //Get a list of any connected pads
		if (Application.platform == RuntimePlatform.OSXEditor) {
			SetPS3Pad();
		}

		if (Application.platform == RuntimePlatform.OSXPlayer) {
			SetPS3Pad();
		}

		if (Application.platform == RuntimePlatform.WindowsPlayer) {
			SetXBoxPad();
		}

		if (Application.platform == RuntimePlatform.Android) {
			SetSamsungPAD();
		}

		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			SetMocaPad();
		}
		
		// Any reported joystick sets padSet, even one whose name matches none of the checks. Such
		// a pad keeps the platform layout.
		if (names.Length > 0) {
			Debug.Log("Connected Controller: " + names[0]);
			// Contains is case-sensitive, so "Xbox" would not match "XBOX".
			if (names[0].Contains("PLAYSTATION")) {
				SetPS3Pad();
			}
			if (names[0].Contains("XBOX")) {
				SetXBoxPad();
			}
			if (names[0].Contains("Samsung")) {
				SetSamsungPAD();
			}
			padSet = true;
			return true;
		}
		else {
			Debug.Log("Controller not Connected");
			return false;
		}
	}
	
	public static float GetAxis(string axisName, int playerNumber) {

		if (!padSet) return 0f;
		if (axisName == "LX") return Input.GetAxis(leftStickX);
		// The Y axes are negated, so a raw reading of -1 returns 1.
		if (axisName == "LY") return -Input.GetAxis(leftStickY);
		if (axisName == "RX") return Input.GetAxis(rightStickX);
		if (axisName == "RY") return -Input.GetAxis(rightStickY);

		// LT and RT read leftTrigger and rightTrigger; digital triggers have no axis and read 0.
		if (axisName == "LT" && analogTriggers) return Input.GetAxis(leftTrigger);
		// In the XBox layout both trigger names refer to the same axis, so LT and RT return the
		// same value.
		if (axisName == "RT" && analogTriggers) return Input.GetAxis(rightTrigger);

		return 0f;
	}
	
	public static bool GetButton(string buttonName, int playerNumber) {

		if (!padSet) return false;
		// An analog D-pad counts as pressed past half deflection. An X reading of -0.8 makes DPL
		// true, while -0.3 makes it false. D-pad names return inside this branch, and every other
		// name falls through.
		if (analogDpad) {
			float dtemp = Input.GetAxis (dPadX);	
			if (buttonName == "DPL") return (dtemp < -0.5);
			if (buttonName == "DPR") return (dtemp > 0.5);
			dtemp = Input.GetAxis (dPadY);
			// invertedYPad decides whether a positive Y reading counts as up or as down.
			if (invertedYPad) {
				if (buttonName == "DPU") return (dtemp > 0.5);
				if (buttonName == "DPD") return (dtemp < -0.5);
			}
			else {
				if (buttonName == "DPU") return (dtemp < -0.5);
				if (buttonName == "DPD") return (dtemp > 0.5);
			}
			
		}
		else {
			if (buttonName == "DPL") return Input.GetButton(Dleft);
			if (buttonName == "DPR") return Input.GetButton(Dright);
			if (buttonName == "DPU") return Input.GetButton(Dup);
			if (buttonName == "DPD") return Input.GetButton(Ddown);
		}
		
		if (buttonName == "A") return Input.GetButton(butA);
		if (buttonName == "X") return Input.GetButton(butX);
		if (buttonName == "Y") return Input.GetButton(butY);
		if (buttonName == "B") return Input.GetButton(butB);
		if (buttonName == "SLT") return Input.GetButton(leftTop);
		if (buttonName == "SRT") return Input.GetButton(rightTop);
		
		// One axis serves both lower shoulder buttons. Above 0.7 counts as SLB and below -0.7
		// counts as SRB, so the two can't both be true at once.
		if (analogTriggers) {
			float temp = Input.GetAxis(leftTrigger);	
			if (buttonName == "SLB") return (temp > 0.7);
			if (buttonName == "SRB") return (temp < -0.7);
		}
		else {
			if (buttonName == "SLB") return Input.GetButton(leftBottom);
			if (buttonName == "SRB") return Input.GetButton(rightBottom);
		}
		
		if (buttonName == "L3") return Input.GetButton(leftStickPush);
		if (buttonName == "R3") return Input.GetButton(rightStickPush);
		if (buttonName == "X1") return Input.GetButton(extraButt1);
		if (buttonName == "X2") return Input.GetButton(extraButt2);
		
		return false;
	}

	/// <summary>
	/// Uses the same lookups as GetButton but calls Input.GetButtonDown for digital inputs. The
	/// analog D-pad and trigger cases still compare the current axis value, so they report true on
	/// every frame the control is held past the threshold, not just the first.
	/// </summary>
	public static bool GetButtonDown(string buttonName, int playerNumber) {

		if (!padSet) return false;
		if (analogDpad) {
			float dtemp = Input.GetAxis (dPadX);	
			if (buttonName == "DPL") return (dtemp < -0.5);
			if (buttonName == "DPR") return (dtemp > 0.5);
			dtemp = Input.GetAxis (dPadY);
			if (invertedYPad) {
				if (buttonName == "DPU") return (dtemp > 0.5);
				if (buttonName == "DPD") return (dtemp < -0.5);
			}
			else {
				if (buttonName == "DPU") return (dtemp < -0.5);
				if (buttonName == "DPD") return (dtemp > 0.5);
			}
			
		}
		else {
			if (buttonName == "DPL") return Input.GetButtonDown(Dleft);
			if (buttonName == "DPR") return Input.GetButtonDown(Dright);
			if (buttonName == "DPU") return Input.GetButtonDown(Dup);
			if (buttonName == "DPD") return Input.GetButtonDown(Ddown);
		}
		
		if (buttonName == "A") return Input.GetButtonDown(butA);
		if (buttonName == "X") return Input.GetButtonDown(butX);
		if (buttonName == "Y") return Input.GetButtonDown(butY);
		if (buttonName == "B") return Input.GetButtonDown(butB);
		if (buttonName == "SLT") return Input.GetButtonDown(leftTop);
		if (buttonName == "SRT") return Input.GetButtonDown(rightTop);
		
		if (analogTriggers) {
			float temp = Input.GetAxis(leftTrigger);	
			if (buttonName == "SLB") return (temp > 0.7);
			if (buttonName == "SRB") return (temp < -0.7);
		}
		else {
			if (buttonName == "SLB") return Input.GetButtonDown(leftBottom);
			if (buttonName == "SRB") return Input.GetButtonDown(rightBottom);
		}
		
		if (buttonName == "L3") return Input.GetButtonDown(leftStickPush);
		if (buttonName == "R3") return Input.GetButtonDown(rightStickPush);
		if (buttonName == "X1") return Input.GetButtonDown(extraButt1);
		if (buttonName == "X2") return Input.GetButtonDown(extraButt2);
		
		return false;
	}

	/// <summary>
	/// Digital inputs use Input.GetButtonUp, which is true only on the frame of release. The analog
	/// cases are true whenever the control is not past its threshold. A resting D-pad reading 0
	/// therefore reports DPL, DPR, DPU and DPD all as up on every frame.
	/// </summary>
	public static bool GetButtonUp(string buttonName, int playerNumber) {
		
		if (!padSet) return false;
		if (analogDpad) {
			float dtemp = Input.GetAxis (dPadX);	
			if (buttonName == "DPL") return (dtemp > -0.5);
			if (buttonName == "DPR") return (dtemp < 0.5);
			dtemp = Input.GetAxis (dPadY);
			if (invertedYPad) {
				if (buttonName == "DPU") return (dtemp < 0.5);
				if (buttonName == "DPD") return (dtemp > -0.5);
			}
			else {
				if (buttonName == "DPU") return (dtemp > -0.5);
				if (buttonName == "DPD") return (dtemp < 0.5);
			}
			
		}
		else {
			if (buttonName == "DPL") return Input.GetButtonUp(Dleft);
			if (buttonName == "DPR") return Input.GetButtonUp(Dright);
			if (buttonName == "DPU") return Input.GetButtonUp(Dup);
			if (buttonName == "DPD") return Input.GetButtonUp(Ddown);
		}
		
		if (buttonName == "A") return Input.GetButtonUp(butA);
		if (buttonName == "X") return Input.GetButtonUp(butX);
		if (buttonName == "Y") return Input.GetButtonUp(butY);
		if (buttonName == "B") return Input.GetButtonUp(butB);
		if (buttonName == "SLT") return Input.GetButtonUp(leftTop);
		if (buttonName == "SRT") return Input.GetButtonUp(rightTop);
		
		if (analogTriggers) {
			float temp = Input.GetAxis(leftTrigger);	
			if (buttonName == "SLB") return (temp < 0.7);
			if (buttonName == "SRB") return (temp > -0.7);
		}
		else {
			if (buttonName == "SLB") return Input.GetButtonUp(leftBottom);
			if (buttonName == "SRB") return Input.GetButtonUp(rightBottom);
		}
		
		if (buttonName == "L3") return Input.GetButtonUp(leftStickPush);
		if (buttonName == "R3") return Input.GetButtonUp(rightStickPush);
		if (buttonName == "X1") return Input.GetButtonUp(extraButt1);
		if (buttonName == "X2") return Input.GetButtonUp(extraButt2);
		
		return false;
	}
	
	/// <summary>
	/// Sets up the Android layout, with an analog D-pad on the 5th and 6th axes and digital lower
	/// shoulders on buttons 4 and 5. leftTop, rightTop and the trigger axes aren't assigned, so
	/// they keep any value from an earlier layout, or null.
	/// </summary>
	private static void SetSamsungPAD() {

		gamePadName = "Amazon";
		butX = "joystick button 2";
		butY = "joystick button 3";
		butA = "joystick button 0";
		butB = "joystick button 1";

		leftStickX = "X axis";
		leftStickY = "Y axis";
		leftStickPush = "joystick button 8";

		rightStickX = "3rd axis";
		rightStickY = "4th axis";
		rightStickPush = "joystick button 9";

		analogDpad = true;
		invertedYPad = false;
		dPadX = "5th axis";
		dPadY = "6th axis";

		analogTriggers = false;
		leftBottom = "joystick button 4";
		rightBottom = "joystick button 5";

		extraButt1 = "joystick button 10";
		extraButt2 = "joystick button 11";
	}

	/// <summary>
	/// Sets up the layout used on macOS, where every D-pad and shoulder control is a digital
	/// button. The trigger axes aren't assigned, but nothing reads them while analogTriggers is
	/// false.
	/// </summary>
	private static void SetPS3Pad() {
		gamePadName = "PlayStation";
		butX = "joystick button 15";
		butY = "joystick button 12";
		butA = "joystick button 14";
		butB = "joystick button 13";

		leftStickX = "X axis";
		leftStickY = "Y axis";
		leftStickPush = "joystick button 1";

		rightStickX = "3rd axis";
		rightStickY = "4th axis";
		rightStickPush = "joystick button 2";
		
		analogDpad = false;
		invertedYPad = false;
		Dleft = "joystick button 7";
		Dright = "joystick button 5";
		Dup = "joystick button 4";
		Ddown = "joystick button 6";
		
		leftTop = "joystick button 10";
		rightTop = "joystick button 11";
		analogTriggers = false;
		leftBottom = "joystick button 8";
		rightBottom = "joystick button 9";
		extraButt1 = "joystick button 0";
		extraButt2 = "joystick button 3";
	}
	
	/// <summary>
	/// Sets up the Windows layout: an analog D-pad with inverted Y, and analog triggers that share
	/// one axis. The D-pad buttons and the lower shoulder buttons aren't assigned, because the
	/// analog flags route reads away from them.
	/// </summary>
	private static void SetXBoxPad() {
		gamePadName = "XBox";
		butX = "joystick button 2";
		butY = "joystick button 3";
		butA = "joystick button 0";
		butB = "joystick button 1";

		leftStickX = "X axis";
		leftStickY = "Y axis";
		leftStickPush = "joystick button 8";

		rightStickX = "4rd axis";
		rightStickY = "5th axis";
		rightStickPush = "joystick button 9";

		analogDpad = true;
		invertedYPad = true;
		dPadX = "6th axis";
		dPadY = "7th axis";

		leftTop = "joystick button 4";
		rightTop = "joystick button 5";
		analogTriggers = true;
		leftTrigger = "3rd axis";
        rightTrigger = "3rd axis";

		extraButt1 = "joystick button 6";
		extraButt2 = "joystick button 7";
	}
	
	/// <summary>
	/// Sets up the iOS layout. It leaves gamePadName, invertedYPad, analogTriggers and the extra
	/// buttons untouched, so they keep whatever an earlier layout or SetPad set. With
	/// analogTriggers still true from an XBox layout, leftBottom and rightBottom here would not be
	/// read.
	/// </summary>
	private static void SetMocaPad() {
		butX = "joystick button 15";
		butY = "joystick button 12";
		butA = "joystick button 14";
		butB = "joystick button 13";

		leftStickX = "X axis";
		leftStickY = "Y axis";
		leftStickPush = "joystick button 1";

		rightStickX = "3rd axis";
		rightStickY = "4th axis";
		rightStickPush = "joystick button 2";

		analogDpad = false;
		Dleft = "joystick button 7";
		Dright = "joystick button 5";
		Dup = "joystick button 4";
		Ddown = "joystick button 6";

		leftTop = "joystick button 8";
		rightTop = "joystick button 9";
		leftBottom = "joystick button 10";
		rightBottom = "joystick button 11";
	}
}
