/*
 * Runs one card or base slot of an XR Freecell table, where all instances coordinate through
 * static fields that describe the card being dragged. On press, a card snapshots all 52 cards for
 * undo, lifts itself and publishes its number, suit, colour and transform in those statics. While
 * it is dragged, each instance's Update tests whether it would accept that card and, if so,
 * highlights itself and claims theplace. On release the card is reparented and animated to the
 * claimed place, or sent home with its snapshot discarded, and DelayedCheck then opens a short
 * window in which column bases re-tidy their stacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
[System.Serializable]
public class ControlCardFreecell : MonoBehaviour {

	public AudioClip flip, fly;
	public AudioClip[] drops;
	/// <summary>
	/// Highlight tint applied to a target's materials while it would accept the dragged card.
	/// </summary>
	public Color gris;
	private Vector3 screenSpace;
	private Vector3 offset;
	private Vector3 originalyposition;
	private Quaternion originalrotation;
	public bool grabbed = false;
	/// <summary>
	/// Shared by all cards: true from press until the released card finishes its move, and blocks
	/// undo input meanwhile.
	/// </summary>
	public static bool grabbing;
	public int mynumber = 0, mysuite = 0, mycolor = 0;
	public bool thelast = false, thebase = false;
	public bool helper = false;
	public Transform cardsRoot;
	/// <summary>
	/// Number, suit and colour of the card being dragged; thenumber 0 means nothing is held.
	/// </summary>
	public static int thenumber = 0, thesuite = 0, thecolor = 0;
	public static Transform thecard;
	/// <summary>
	/// Drop target claimed by whichever instance last matched in Update; placeoffset is how far
	/// along -z the card lands from it (1 on a column card, 0 on a base).
	/// </summary>
	public static bool placeable = false;
	public static Transform theplace;
	public static int placeoffset;
	private bool checksons, checkparents = false;
	public static bool mainbaseplace = false, secondarybaseplace = false;
	/// <summary>
	/// clickTime starts far in the past so the first press can never count as a double click.
	/// </summary>
	private float doubleclickTime = 0.5f, clickTime = -999;
	private bool doubleclicked = false;
	/// <summary>
	/// Distance limit for suit foundations only; a double click raises it to 200 so a foundation
	/// anywhere on the table can accept.
	/// </summary>
	public static float placerange;

	//The piles
	private Stack<object> positions;
	/// <summary>
	/// Undo piles pushed together by SavePosition and popped together by UndoMove or PopAllPiles,
	/// so each pile must always hold the same number of entries.
	/// </summary>
	private Stack<object> rotations;
	private Stack<object> parents;
	private Stack<object> thelasts;
	private Stack<object> thebases;
	private Stack<object> helpers;
	private Stack<object> layers;
	private Stack<object> kinematics;
	private bool donotsave = false;
	public static Transform lastclicked = null;
	/// <summary>
	/// bypasslast stops Update from marking the card as last during the frame between UndoMove's
	/// two halves.
	/// </summary>
	private bool bypasslast = false, droping = false;
	public static bool checklenght = false;
	/// <summary>
	/// Incremented on every release so only the newest DelayedCheck may close the checklenght
	/// window.
	/// </summary>
	static int checkcount;
	/// <summary>
	/// Number of Rigidbodies in the dragged card and its descendants, standing for the length of
	/// the dragged run.
	/// </summary>
	public static int dragcount = 0;
	private UnityEngine.XR.Interaction.Toolkit.Interactables.XRSimpleInteractable xRSimple;

	void  Start (){
		xRSimple = GetComponent<UnityEngine.XR.Interaction.Toolkit.Interactables.XRSimpleInteractable>();
		grabbing = false;
		thenumber = 0;
		thesuite = 0;
		thecolor = 0;
		placeoffset = 1;
		checksons = true;
		checkparents = false;
		mainbaseplace = false;
		secondarybaseplace = false;
		placerange = 2.0f;
		positions = new Stack<object> ();
		rotations = new Stack<object> ();
		parents = new Stack<object> ();
		thelasts = new Stack<object> ();
		thebases = new Stack<object> ();
		helpers = new Stack<object> ();
		layers = new Stack<object> ();
		kinematics = new Stack<object> ();
		donotsave = false;
		bypasslast = false;
		droping = false;
		checklenght = false;
		dragcount = 0;
	}

	void  Update (){
		//Calc distance to place
		float checkdistance=10;
		bool checkcards=true;
		// All target matching and undo input pause while GameController.animating is set.
		if (!GameController.animating) {
			if (thenumber!=0){
				// checkdistance keeps its default of 10 when nothing is held, which is outside
				// every range tested below except a widened placerange.
				checkdistance=(thecard.position-transform.position).magnitude;
				if(thecard.childCount>0){
					checkcards=false;
				}
				dragcount = thecard.GetComponentsInChildren (typeof(Rigidbody)).Length;
			}
			
			if (thelast && !thebase && !helper) {
				// A column's last card accepts a card one lower of another colour within 2 units,
				// if the run fits the free bases; e.g. emptybases 2 allows a dragcount of 3.
				if(thenumber !=0 && thenumber==mynumber-1 && thecolor != mycolor && checkdistance <2 && transform.childCount==0 && dragcount <=CreateCardsFreecell.emptybases+1){
					GetComponent<Renderer> ().materials [1].color = gris;
					placeable = true;
					theplace=transform;
					placeoffset=1;
					mainbaseplace=false;
					secondarybaseplace=false;
				}else{
					GetComponent<Renderer> ().materials [1].color = Color.white;
					// Only the instance that owns the claim withdraws it, so a match made by
					// another instance in the same frame survives.
					if (theplace==transform) placeable=false;
				}
			}
			// Three cases: a suit foundation takes the next number of its suit as a single card; a
			// mycolor 4 base takes a single card; an empty mycolor 3 base takes a run no longer
			// than emptybases.
			if (thebase) {
				//Base foundation
				if(thenumber !=0 && ((thesuite==mysuite && thenumber==mynumber+1 && checkdistance <placerange && checkcards) || 
				   (mycolor==4 && transform.childCount==0 &&  checkcards && checkdistance <2) || 
				   (mycolor==3 && transform.childCount==0 && checkdistance <2 && dragcount <=CreateCardsFreecell.emptybases))){
					GetComponent<Renderer> ().materials [0].color = gris;
					GetComponent<Renderer> ().materials [1].color = gris;
					placeable = true;
					theplace=transform;
					placeoffset=0;
					if(mycolor<3){
						mainbaseplace=true;
					}else{
						mainbaseplace=false;
					}
					if(mycolor==4){
						secondarybaseplace=true;
					}else{
						secondarybaseplace=false;
					}
				}else{
					GetComponent<Renderer> ().materials [0].color = Color.white;
					GetComponent<Renderer> ().materials [1].color = Color.white;
					if (theplace==transform) placeable=false;
				}
			}
			
			if (bypasslast==false && transform.childCount == 0 ) {
				thelast = true;
			}
			if(thebase && mycolor == 3){
				if(transform.childCount==0){
					thelast=true;
				}else{
					thelast=false;
				}
			}
			if(thebase && mynumber > 0){
				if (transform.childCount==0){
					thelast=true;
				}else{
					thelast=false;
				}
			}
			// A last card marks its parent last when the parent is one higher and of another
			// colour; repeated each frame, this makes a whole ordered run grabbable from any card
			// in it.
			if(thelast && !thebase && !helper && transform.parent){
				if(transform.parent.name == "Card Freecell(Clone)"){
					ControlCardFreecell thescript=(ControlCardFreecell)transform.parent.GetComponent (typeof(ControlCardFreecell));
					if(thescript.mycolor!=mycolor && thescript.mynumber==mynumber+1){
						thescript.thelast=true;
					}
				}
			}
			if(CreateCardsFreecell.finished==false && Application.loadedLevelName == "Game" && !grabbing){
				// Every card runs this check in the same frame, so one keypress or double tap
				// makes all cards start UndoMove together.
				if(CameraControl.doubletap ||Input.GetKeyUp("u")||(Input.GetKeyUp("z") && (Input.GetKey("left cmd") || Input.GetKey("right cmd") || Input.GetKey("left ctrl") || Input.GetKey("right ctrl")))){
					StartCoroutine(UndoMove ());
				}
			}
		}
		// While a drop's check window is open, an occupied column base nudges its stacked cards
		// 0.01 per frame until the nearest card's world z sits between 9 and 9.5, aligning their
		// local y.
		if (checklenght && thenumber==0 && !GameController.animating && droping ==false && thebase && mycolor==3) {
			
			Component[] allchilds = GetComponentsInChildren (typeof(Transform));
			
			float checkz=15;
			float checky=-5;
			foreach (Transform child in allchilds){
				if(child.parent && child.parent.name == "Card Freecell(Clone)" && child.position.z<checkz){
					checkz=child.position.z;
				}
				if(child.parent && child.parent.name == "Card Freecell(Clone)" && child.localPosition.y>checky){
					checky=child.localPosition.y;
				}
			}
			if(checkz<9){
				foreach (Transform child in allchilds){
					if(child.parent && child.parent.name == "Card Freecell(Clone)"){
						child.localPosition=new Vector3(child.localPosition.x,checky,child.localPosition.z);
						child.position=new Vector3(child.position.x,child.position.y,child.position.z+0.01f);
					}
				}
			}
			if(checkz>9.5f){
				foreach (Transform child in allchilds){
					if(child.parent && child.parent.name == "Card Freecell(Clone)"){
						child.localPosition=new Vector3(child.localPosition.x,checky,child.localPosition.z);
						child.position=new Vector3(child.position.x,child.position.y,child.position.z-0.01f);
						//Correct down
						if(child.localPosition.y<-0.833f){
							// Nudging down never lets a stacked card fall below local y -0.833.
							child.localPosition=new Vector3(child.localPosition.x,-0.833f,child.localPosition.z);
						}
					}
				}
			}
			
			//Correct Rigidbody
			if(allchilds.Length >1){
				// Within the column only its last card keeps physics; all others are frozen as
				// kinematic.
				Component[] allchildsrigidbody= GetComponentsInChildren(typeof(Rigidbody));
				foreach(Rigidbody child in allchildsrigidbody){
					ControlCardFreecell childscript=(ControlCardFreecell)child.gameObject.GetComponent("ControlCardFreecell");
					if(childscript.thelast==false){
						child.isKinematic=true;
					}
				}
			}
		}
		// A mycolor 0 base with cards freezes them and sets their local z to 0.02.
		if(checklenght && transform.childCount>0 && thenumber == 0 && !GameController.animating && droping ==false && thebase && mycolor==0){
			foreach(Rigidbody child in GetComponentsInChildren(typeof(Rigidbody))){
				child.isKinematic=true;
			}
			foreach(Transform child in GetComponentsInChildren(typeof(Transform))){
				if(child.gameObject.name.Contains("Card Freecell")){
					child.localPosition = new Vector3(child.localPosition.x,child.localPosition.y,0.02f);
				}
			}
		}
		//Collider controls
		if ((thelast && !thebase && mycolor > 0) || (thebase && thelast && mycolor > 0 ) ) {
			// Both branches above reduce to thelast && mycolor > 0: only the exposed card of a
			// pile is pointer-interactable.
			xRSimple.interactionLayers=UnityEngine.XR.Interaction.Toolkit.InteractionLayerMask.GetMask("Default");
		}else{
			xRSimple.interactionLayers=UnityEngine.XR.Interaction.Toolkit.InteractionLayerMask.GetMask("Nothing");
		}
		// Objects named as bases are never interactable, whatever the checks above decided.
		if (this.gameObject.name.Contains("Base")) {
			xRSimple.interactionLayers=UnityEngine.XR.Interaction.Toolkit.InteractionLayerMask.GetMask("Nothing");
		}
	}

	/// <summary>
	/// First half detaches and restores pose and kinematic state; the second half runs a frame
	/// later so every card has already detached, otherwise another card's DetachChildren could
	/// strip a parent just restored.
	/// </summary>
	public IEnumerator UndoMove (){
		if (positions.Count > 0 && rotations.Count > 0) {
			transform.parent = null;
			transform.DetachChildren ();
			transform.position = (Vector3)positions.Pop ();
			transform.rotation = (Quaternion)rotations.Pop ();
			// The downward push uses the current kinematic state, before the saved one is
			// restored.
			if (GetComponent<Rigidbody> ().isKinematic == false) {
				GetComponent<Rigidbody> ().linearVelocity = new Vector3 (0, -10, 0);
				GetComponent<Rigidbody> ().angularVelocity = Vector3.zero;
			}
			GetComponent<Rigidbody> ().isKinematic = (bool)kinematics.Pop ();
			bypasslast = true;
		}
		yield return null;
		if (parents.Count > 0) {
			transform.parent = (Transform)parents.Pop ();
			thelast = (bool)thelasts.Pop ();
			thebase = (bool)thebases.Pop ();
			helper = (bool)helpers.Pop ();
			gameObject.layer = (int)layers.Pop ();
			bypasslast = false;
		}
	}
	
	/// <summary>
	/// Discards the newest snapshot when a drag is cancelled; every pile must hold an entry from an
	/// earlier SavePosition.
	/// </summary>
	private void PopAllPiles (){
		positions.Pop ();
		rotations.Pop ();
		kinematics.Pop ();
		parents.Pop ();
		thelasts.Pop ();
		thebases.Pop ();
		helpers.Pop ();
		layers.Pop ();
	}	
	
	public void  OnMouseDownVR (){
		// Only cards with mycolor 1 or 2 can be picked up, and only before the game is finished.
		if (!GameController.animating && mycolor <3 && mycolor>0 && CreateCardsFreecell.finished == false){
			if(thelast && !grabbed){
				// The snapshot covers all 52 cards before anything moves, so one undo step
				// restores the whole table.
				for (int i=0;i<52;i++){
					CreateCardsFreecell.CardsArray[i].card.SendMessage ("SavePosition");
				}
				
				CreateCardsFreecell.saveGame=true;
				lastclicked=transform;
			}
			if(thelast && !grabbed){
				
				placeable=false;
				originalyposition = transform.position;
				originalrotation = transform.rotation;
				transform.position = new Vector3 (transform.position.x, 1, transform.position.z);
				if (gameObject.layer == 9) {
					gameObject.layer = 10;
				}
				screenSpace = Camera.main.WorldToScreenPoint(transform.position);
				// Depth is corrected by pointer height times cot of the camera tilt
				// CameraControl.y, so dragging up the screen pushes the card away; at 90 degrees
				// the correction is 0.
				float thezspace=screenSpace.z + (Input.mousePosition.y - screenSpace.y) * 0.03f * Mathf.Cos (CameraControl.y*Mathf.Deg2Rad) / (Mathf.Sin (CameraControl.y*Mathf.Deg2Rad));
				offset = transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, thezspace));
				
				thenumber = mynumber;
				thesuite = mysuite;
				thecolor = mycolor;
				thecard = transform;
				grabbed = true;
				grabbing = true;
				
			}
			
		}

		// A press within 0.5 s of the previous release counts as a double click, e.g. release at
		// 10.0 and press at 10.3; resetting doubleclicked stops a third quick press from counting
		// again.
		if (Time.time < clickTime + doubleclickTime && doubleclicked ==false) {
			doubleclicked = true;
			placerange = 200;
		} else {
			doubleclicked = false;
		}
	}
	
	/// <summary>
	/// Follows the pointer in x and z with the grab offset while holding height at 1.
	/// </summary>
	public void  OnMouseDragVR (){
		if (grabbed == true && !GameController.animating) {
			
			float thezspace = screenSpace.z + (Input.mousePosition.y - screenSpace.y) * 0.03f * Mathf.Cos (CameraControl.y * Mathf.Deg2Rad) / (Mathf.Sin (CameraControl.y * Mathf.Deg2Rad));
			Vector3 curScreenSpace = new Vector3 (Input.mousePosition.x, Input.mousePosition.y, thezspace);
			Vector3 curPosition = Camera.main.ScreenToWorldPoint (curScreenSpace) + offset;
			transform.position = new Vector3 (transform.position.x, 1, transform.position.z);
			transform.position = new Vector3 (curPosition.x, transform.position.y, transform.position.z);
			transform.position = new Vector3 (transform.position.x, transform.position.y, curPosition.z);
		}
	}

	/// <summary>
	/// Void entry point that starts the release coroutine.
	/// </summary>
	public void OnMouseUpPR() {
		StartCoroutine (OnMouseUpVR ());
	}
	
	public IEnumerator OnMouseUpVR (){
		clickTime = Time.time;
		if (doubleclicked == true) {
			doubleclicked = false;
		}
		if (!GameController.animating && mycolor <3 && mycolor>0) {
			if (grabbed) {
				if (placeable){
					transform.parent=theplace;
					gameObject.layer=9;
					Vector3 thewaypoint=theplace.position;
					if(mainbaseplace){
						// Foundations get a 0.005 lift and other targets 0.05, both shifted by
						// placeoffset along -z.
						thewaypoint = new Vector3 (thewaypoint.x, thewaypoint.y+0.005f, thewaypoint.z-placeoffset);
					}else{
						thewaypoint = new Vector3 (thewaypoint.x, thewaypoint.y+0.05f, thewaypoint.z-placeoffset);
					}
					StartCoroutine (MoveCard (thewaypoint));
					if(mainbaseplace){
						thebase=true;
						mainbaseplace=false;
					}else{
						thebase=false;
					}
					if(secondarybaseplace){
						helper=true;
					}else{
						helper=false;
					}
					checkparents=true;
				} else {
					// A card dragged more than 2.5 units is animated home; a nearer one snaps back
					// and falls under gravity.
					if((originalyposition-transform.position).magnitude>2.5f){
						StartCoroutine (MoveCard (originalyposition));
					}else{
						transform.position = originalyposition;
						transform.rotation = originalrotation;
						transform.position = new Vector3 (transform.position.x, 1, transform.position.z);
						GetComponent<Rigidbody>().isKinematic=false;
						GetComponent<Rigidbody>().useGravity=true;
						GetComponent<Rigidbody> ().linearVelocity = new Vector3 (0, -10, 0);
						GetComponent<Rigidbody> ().angularVelocity = Vector3.zero;
						GetComponent<Rigidbody>().WakeUp();
					}
					// A cancelled move removes the snapshot from all 52 cards and offsets the
					// elasticCounter increment that DelayedCheck still makes.
					for (int i=0;i<52;i++){
						CreateCardsFreecell.CardsArray[i].card.SendMessage ("PopAllPiles");
					}
					CreateCardsFreecell.elasticCounter--;
				}
				placerange = 2.0f;
				placeable = false;
				// grabbed and grabbing stay set until the move animation ends, and the
				// dragged-card statics are cleared only after that.
				while (GameController.animating == true) {
					yield return null;}
				droping = true;
				grabbed = false;
				grabbing = false;
				StartCoroutine (DelayedCheck ());
			}
			thenumber = 0;
			thesuite = 0;
			thecolor = 0;
		}
	}
	
	/// <summary>
	/// Kinematic linear flight over CameraControl.timeAnim; e.g. with 0.3 s, at 0.15 s the card is
	/// halfway. Physics resumes on arrival with a downward push.
	/// </summary>
	IEnumerator MoveCard (Vector3 destino){
		float initTime = Time.time;
		Vector3 origen = transform.position;
		GameController.animating = true;
		GetComponent<Rigidbody>().isKinematic=true;
		GetComponent<AudioSource>().clip = fly;
		GetComponent<AudioSource>().pitch = Random.Range(0.75f,1.5f);
		GetComponent<AudioSource>().volume = UISettings.volumeFX;
		// The flight sound only plays for moves longer than 4 units.
		if ((transform.position - destino).magnitude > 4){
			GetComponent<AudioSource>().Play ();
		}
		float timeAnim = CameraControl.timeAnim;
		while ((Time.time)<(initTime+timeAnim)){
			yield return null;
			float t = (Time.time) - initTime;
			transform.position = Vector3.Lerp(origen, destino, t/timeAnim);
		}

		transform.position = destino;
		droping = true;
		GetComponent<Rigidbody>().isKinematic=false;
		GetComponent<Rigidbody> ().linearVelocity = new Vector3 (0, -10, 0);
		GetComponent<Rigidbody> ().angularVelocity = Vector3.zero;
		GetComponent<Rigidbody>().WakeUp();
		GameController.animating = false;
	}

	IEnumerator DelayedCheck(){
		//Lenght check and control
		checklenght = true;
		// e.g. drops at 0 s and 2 s take tokens 1 and 2; at 3 s the first sees checkcount 2 and
		// leaves the window open until the second closes it at 5 s.
		int mycheck = ++checkcount;
		//Update counter
		CreateCardsFreecell.movescounter=CreateCardsFreecell.movescounter+1;
		CreateCardsFreecell.elasticCounter++;
		yield return new WaitForSeconds (1.0f);
		// Game-state checking is requested 1 s after a release, the window closing 2 s later.
		CreateCardsFreecell.checkgame=true;
		yield return new WaitForSeconds (2.0f);
		//Lenght check and control; only the latest drop's check closes the window
		if (mycheck == checkcount) checklenght = false;
	}
	
	/// <summary>
	/// The first contact after a drop plays the selected landing sound and freezes the card;
	/// contacts with its own descendants' Rigidbodies are ignored.
	/// </summary>
	void OnCollisionEnter (Collision collisionInfo){
		if(droping==true){
			foreach(Rigidbody child in GetComponentsInChildren(typeof(Rigidbody))){
				if(child==collisionInfo.rigidbody){
					return;
				}
			}
			GetComponent<AudioSource>().clip = drops[UISettings.selectionSet];
			GetComponent<AudioSource>().pitch = Random.Range(0.75f,1.5f);
			GetComponent<AudioSource>().volume = UISettings.volumeFX;
			GetComponent<AudioSource>().Play ();
			droping=false;
			GetComponent<Rigidbody>().isKinematic=true;
		}
		return;
	}
	
	
	
	//Others
	private void ApplyNumber (int tnumber){
		// A value of -1 is stored as 0; ApplySuite and ApplyColor below do the same.
		if(tnumber==-1){
			tnumber=0;
		}
		mynumber=tnumber;
	}
	
	private void ApplySuite (int tsuite){
		if(tsuite==-1){
			tsuite=0;
		}
		mysuite=tsuite;
	}
	
	private void ApplyColor (int tcolor){
		if(tcolor==-1){
			tcolor=0;
		}
		mycolor=tcolor;
	}
	
	/// <summary>
	/// These setters take object and cast to bool, so the argument must be a boxed bool.
	/// </summary>
	private void MakeLast (object tlast){
		thelast = (bool)tlast;
	}
	
	private void MakeBase (object tbase){
		thebase = (bool)tbase;
	}
	
	private void MakeHelper (object thelp){
		helper = (bool)thelp;
	}
	private void MakeDnsave (object dnsave){
		donotsave = (bool)dnsave;
	}
	//END others
	
	private void  SavePosition (){
		// While donotsave is set, the card records no snapshot.
		if (donotsave == false) {
			donotsave = true;
			positions.Push (transform.position);
			rotations.Push (transform.rotation);
			parents.Push (transform.parent);
			thelasts.Push (thelast);
			thebases.Push (thebase);
			helpers.Push (helper);
			layers.Push (gameObject.layer);
			kinematics.Push (GetComponent<Rigidbody> ().isKinematic);
			donotsave = false;
		}
	}

	/// <summary>
	/// Simulates a double click so the card jumps to a foundation wherever it is, but only when
	/// nothing is held.
	/// </summary>
	private IEnumerator TryAutoPlay() {
		if (thenumber == 0 && !grabbing) {
			this.OnMouseDownVR();
			doubleclicked = true;
			placerange = 200;
			// Waiting one frame lets the targets' Update see the published card and claim theplace
			// before the release reads placeable.
			yield return null;
			StartCoroutine(this.OnMouseUpVR());
		}
	}
}
