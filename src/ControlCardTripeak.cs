using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

[System.Serializable]
public class ControlCardTripeak : MonoBehaviour
{
	//SOUNDS
	public AudioClip flip;
	public AudioClip fly;
	public AudioClip[] drops;
	//SOUNDS	
	public Color gris;
	private Vector3 screenSpace;
	private Vector3 offset;
	private Vector3 originalyposition;
	private Quaternion originalrotation;
	
	public bool grabbed;
	public static bool grabbing = false;
	public int mynumber;
	public int mysuite;
	public int mycolor;
	public bool thelast;
	public bool flipable; //extra 2 cards after first 4 removed
	public bool thebase; //the 10 cards
	public bool playing;//the 6 at the end in the stock pile
	public bool helper; //the 4 peek cards - made not placeable on last two cards were removed
	public Transform cardsRoot;
	public static int thenumber = 0;
	public static int thesuite = 0;
	public static int thecolor = 0;
	public static Transform thecard = null;
	public static bool placeable=false;
	public static Transform theplace = null;
	public static int placeoffset = 1; //base is lifted off by one 
	private bool checksons = true;
	private bool checkparents = false;
	public static bool mainbaseplace=false;
	private float doubleclickTime = 0.5f;
	private float clickTime = -999;
	private bool doubleclicked = false;
	public static float placerange = 2;
	
	/// <summary>
	/// One stack per saved property, all pushed together by SavePosition and popped together by
	/// UndoMove or PopAllPiles, so they must always stay the same depth.
	/// </summary>
	Stack<object> positions, rotations, parents, flipables, thelasts, thebases, helpers, players, layers;
	bool donotsave = false;
	public static Transform lastclicked;
	bool bypasslast = false;
	bool droping = false;
	public static bool checklenght = false;
	public static int dragcount = 0;
	public GameObject leftson, rightson;
	Stack<object> leftsons, rightsons;
	XRSimpleInteractable xRSimple;
	
	void Start()
	{	
		xRSimple = GetComponent<XRSimpleInteractable>();
		grabbing = false;
		thenumber=0;
		thesuite=0;
		thecolor=0;
		placeoffset = 1;
		checksons = true;
		checkparents = false;
		mainbaseplace = false;
		placerange = 2;
		positions = new Stack<object>();
		rotations = new Stack<object>();
		parents = new Stack<object>();
		flipables = new Stack<object>();
		thelasts = new Stack<object>();
		thebases = new Stack<object>();
		helpers = new Stack<object>();
		players = new Stack<object>();
		layers = new Stack<object>();
		leftsons = new Stack<object>();
		rightsons = new Stack<object>();
		donotsave = false;
		bypasslast = false;
		droping = false;
		checklenght = false;
		dragcount = 0;
	}
	
	void Update()
	{
		float distance = 10; 
		
		if (!GameController.animating)
		{
			if (thenumber!=0)
			{
				// While a card is held (thenumber not 0), distance from the held card to this one
				// decides whether this card can be a drop target.
				distance = (thecard.position - transform.position).magnitude;
				dragcount = thecard.GetComponentsInChildren(typeof(Rigidbody)).Length;
			}
			
			if (thebase && thelast)
			{
				// A target must be within placerange and one rank above or below, wrapping so 13
				// and 1 are adjacent, e.g. a held 13 fits on a 12 or a 1.
				if ((thenumber!=0 && distance < placerange)
					&& (thenumber==mynumber-1 || thenumber==mynumber+1 || (thenumber==13 && mynumber==1) || (thenumber==1 && mynumber==13)))
				{	
					{
						// Material slot 1 is tinted to show the card accepts the drop; the
						// renderer needs at least two materials.
						GetComponent<Renderer>().materials[1].color = gris;
						placeable = true;
						theplace = transform;
						// A base target takes the card with no z offset, unlike the default offset
						// of 1.
						placeoffset = 0;	
						mainbaseplace = true;
					}
				}
				else
				{
					GetComponent<Renderer>().materials[1].color = Color.white;
					if (theplace == transform) placeable = false;
				}
			}
			
			// During undo bypasslast is set so a card detached from its children is not marked
			// last before its saved flag is restored.
			if (playing && !bypasslast)
			{
				if (transform.childCount == 0)
				{
					thelast = true;
				}
				else
				{
					thelast = false;
				}
			}
			
			// Undo is blocked while a card is held or cards are being dealt, because either would
			// push or pop the stacks mid-move.
			if (!CreateCardsTripeak.finished && Application.loadedLevelName == "Game" && !grabbing && !CreateCardsTripeak.dealing)
			{
				if (CameraControl.doubletap || Input.GetKeyUp("u") || (Input.GetKeyUp("z") && (Input.GetKey("left cmd") || Input.GetKey("right cmd"))))
				{	
					// Every card runs this check, so one key press undoes one saved step on all
					// cards together.
					StartCoroutine(UndoMove());
				}
			}
		}
		//when the deal is starting
		if (thenumber == 0 && !GameController.animating && !droping
			&& !CreateCardsTripeak.finished && playing
			&& transform.parent
			&& transform.parent.name == "Card Tripeak(Clone)")
		{	
			if (!grabbed)
			{
				Vector3 parentPos, thePos;
				// Cards in the stock stack are snapped to their parent's x and z when they drift
				// more than 0.002, keeping the pile straight while physics settles.
				if (transform.position.x - transform.parent.position.x > 0.002f || transform.position.x - transform.parent.position.x < -0.002f)
				{
					parentPos = transform.parent.position;
					thePos = transform.position;
					thePos.x = parentPos.x;
					transform.position = thePos;
				}
			}
			
			if (!grabbed)
			{
				Vector3 parentPos, thePos;
				if (transform.position.z - transform.parent.position.z > 0.002f || transform.position.z - transform.parent.position.z < -0.002f)
				{
					parentPos = transform.parent.position;
					thePos = transform.position;
					thePos.z = parentPos.z;
					transform.position = thePos;
				}
			}
		} 
		
		//check for deleted sons take of the reference
		if (leftson && ((ControlCardTripeak)leftson.GetComponent(typeof(ControlCardTripeak))).thebase)
		{
			leftson = null;
		}
		
		if (rightson && ((ControlCardTripeak)rightson.GetComponent(typeof(ControlCardTripeak))).thebase)
		{
			rightson = null;
		}
		
		//keep it bouncing
		if (!bypasslast && thebase && transform.parent && !CreateCardsTripeak.finished && transform.position.y - transform.parent.position.y < 0.025f && !GetComponent<Rigidbody>().isKinematic) //do this is if on the ground
		{	
			Vector3 there;
			there = transform.position;
			there.y = transform.parent.position.y + 0.0238f;
			transform.position = there;
			GetComponent<Rigidbody>().linearVelocity = new Vector3(0,-10,0);
			GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			GetComponent<Rigidbody>().useGravity = false;
			GetComponent<Rigidbody>().isKinematic = true;
		}
		
		//to avoid pickings with all buttons pressed (all colliders on)
		if ((thelast && !thebase) || ((!thelast && !flipable && !thebase && !playing && !helper)))
		{
			xRSimple.interactionLayers = InteractionLayerMask.GetMask("Default");
		}
		else
		{
			xRSimple.interactionLayers = InteractionLayerMask.GetMask("Nothing");
		}
	}

	
	//Restores the last saved state of this card
	public IEnumerator UndoMove()
	{
		// Positions are restored first with parent and children detached, so moving this card does
		// not drag attached cards with it.
		if (positions.Count > 0 && rotations.Count > 0)
		{

			transform.parent = null;
			transform.DetachChildren();
			transform.position = (Vector3)positions.Pop();
			transform.rotation = (Quaternion)rotations.Pop();
			
			bypasslast = true;
		}
		
		// The parent and flags are restored one frame later, after every card has restored its
		// position.
		yield return null;
		
		// Checks only parents and flipables; the other stacks are assumed to have the same depth
		// and would throw if they were empty.
		if (parents.Count > 0 && flipables.Count > 0)
		{
			transform.parent = (Transform)parents.Pop();
			flipable = (bool)flipables.Pop();
			thelast = (bool)thelasts.Pop();
			thebase = (bool)thebases.Pop();
			helper = (bool)helpers.Pop();
			playing = (bool)players.Pop();
			leftson = (GameObject)leftsons.Pop();
			rightson = (GameObject)rightsons.Pop();
			gameObject.layer = (int)layers.Pop();
			GetComponent<Rigidbody>().isKinematic = false;
			GetComponent<Rigidbody>().useGravity = true;
			GetComponent<Rigidbody>().linearVelocity = new Vector3(0,-10,0);
			GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			bypasslast = false;
		}		
	}
	
	/// <summary>
	/// Drops the newest snapshot without applying it; used when a drop is refused. Throws if the
	/// stacks are empty.
	/// </summary>
	private void PopAllPiles()
	{
		positions.Pop();
		rotations.Pop();
		parents.Pop();
		flipables.Pop();
		thelasts.Pop();
		thebases.Pop();
		helpers.Pop();
		players.Pop();
		layers.Pop();
		leftsons.Pop();
		rightsons.Pop();
	}
	
	//from here down all is mouse handling to select the card
	
	public void OnMouseDownVR() // To check single or double click done from other inputs
	{
		// Colors outside 1 to 2 mark cards that cannot be handled.
		if (!GameController.animating && mycolor < 3 && mycolor > 0 && !CreateCardsTripeak.finished)
		{
			if (thelast && playing && !grabbed)
			{
				// Every one of the 52 cards is saved before the move so one undo restores the
				// whole table; false on MovesArray marks a drag rather than a deal.
				for (int i=0; i<52; i++)
				{
					CreateCardsTripeak.CardsArray[i].card.SendMessage("SavePosition");
				}
				CreateCardsTripeak.saveGame = true;
				CreateCardsTripeak.MovesArray.Push(false);
				lastclicked = transform;
			}
			
			if (thelast && !flipable && playing && !grabbed)
			{ 
				placeable = false;
				originalyposition = transform.position;
				originalrotation = transform.rotation;
				foreach(Rigidbody r in GetComponentsInChildren(typeof(Rigidbody)))
				{
					r.isKinematic = false;
					r.useGravity = false;
					r.linearVelocity = Vector3.zero;
					r.angularVelocity = Vector3.zero;
				}
					
				// The card is raised to height 1 so it lifts above the pile while dragged.
				float height = 1; //Put it back at the original height
				transform.position = new Vector3(transform.position.x,height,transform.position.z);
				
				if (gameObject.layer == 9)
					gameObject.layer = 10;

				screenSpace = Camera.main.WorldToScreenPoint(transform.position);
				
				//remove the offset on z added when angle is not 90 degrees
				float distance = screenSpace.z + ( ((Input.mousePosition.y - screenSpace.y) * 0.030f) * Mathf.Cos(CameraControl.y*Mathf.Deg2Rad))/Mathf.Sin(CameraControl.y*Mathf.Deg2Rad);
				offset = transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, distance));
				thenumber = mynumber; //transfer the value of the card to static variables
				thesuite = mysuite;
				thecolor = mycolor;
				thecard = transform;
				grabbed = true;
				grabbing = true;
			}
			
		}
		
		// A second press within 0.5 seconds counts as a double click and widens placerange to 200,
		// so any matching card on the table is in range.
		if (Time.time < clickTime + doubleclickTime && !doubleclicked)
		{
			doubleclicked = true;
			placerange = 200;
		}
		else
		{
			doubleclicked = false;
		}
	}
	
	public void OnMouseDragVR() // The Drag is done here
	{
		if (grabbed && !GameController.animating)
		{
			//remove the offset on z added when angle is not 90 degrees
			float distancevec = screenSpace.z + ( ((Input.mousePosition.y - screenSpace.y) * 0.030f) * Mathf.Cos(CameraControl.y*Mathf.Deg2Rad))/Mathf.Sin(CameraControl.y*Mathf.Deg2Rad);
			Vector3 curScreenSpace = new Vector3(Input.mousePosition.x, Input.mousePosition.y, distancevec);
			Vector3 curPosition = Camera.main.ScreenToWorldPoint(curScreenSpace) + offset;
			// While dragging the card sits at 1.2, above resting cards at 1, and follows the mouse
			// in x and z only.
			float ypos = 1.2f;
			
			transform.position = new Vector3(transform.position.x,ypos,transform.position.z);
			transform.position = new Vector3(curPosition.x,transform.position.y,transform.position.z);
			transform.position = new Vector3(transform.position.x,transform.position.y,curPosition.z);
		}
	}
	
	public void OnMouseUpPR() // To check single or double click done from other inputs
	{
		StartCoroutine(OnMouseUpVR());
	}
	
	public IEnumerator OnMouseUpVR()
	{
		
		clickTime = Time.time;
		
		if (doubleclicked)
		{
			doubleclicked = false;
		}
		
		if (!GameController.animating && mycolor < 3 && mycolor > 0)
		{
			if (grabbed) //if dragging (not a click) it will always be grabbed
			{	
				Vector3 gotoPos;
				int checkage;
		
				// placeable and theplace were set by a target card's Update during the drag.
				if (placeable) //allowed to drop
				{
					transform.parent = theplace; //set new parent
					gameObject.layer = 9; //make not selectable anymore
					gotoPos = theplace.position; //move the card to the new position 
					// Base targets use offset 0 so the card lands on top; other targets are 1
					// lower in z so the card sits below the target.
					gotoPos.z = gotoPos.z - placeoffset; //get the position according to base size and height of card taking card width into consideration
					gotoPos.y = gotoPos.y + 1; //get the position according to base size and height of card taking card width into consideration
					
					StartCoroutine(MoveCard(gotoPos));
					
					if (mainbaseplace)
					{
						thebase = true;
						GetComponent<Rigidbody>().freezeRotation = true; //No rotation for bases
						mainbaseplace = false;
					}
					else
						thebase = false;
					checkparents = true; //it is true because it will check again if some sons were not removed because the move was not allowed
					helper = false; //make helpers not touchable anymore
				}
				else
				{
					// A card taken more than 2.5 away flies back over 0.2 above its start; a short
					// move snaps back at once.
					if ( (originalyposition - transform.position).magnitude > 2.5) // revert back to original position (if the card was removed from the base)
					{
						StartCoroutine(MoveCard(originalyposition + new Vector3 (0, 0.2f, 0)));
					}
					else{
						transform.position = originalyposition; // revert back to original position (if the move was not possible for that card)
					}
					
					// A refused drop leaves the table as it was, so the snapshot taken on press is
					// discarded on every card.
					for (checkage = 0; checkage<52; checkage++)
					{
						CreateCardsTripeak.CardsArray[checkage].card.SendMessage("PopAllPiles");
					}
										
					CreateCardsTripeak.MovesArray.Pop();
				}
					
				float height = 1; //Put it back at the original height
				transform.position = new Vector3(transform.position.x,height,transform.position.z);
				
				// Resets the double-click range and the drop target so the next drag starts fresh.
				placerange = 2;
				placeable=false;
				transform.rotation = originalrotation;
				
				// Physics is restored only after MoveCard has finished.
				while (GameController.animating) //wait for animation to finish
				{
					yield return null;
				}
				
				foreach(Rigidbody r in GetComponentsInChildren(typeof(Rigidbody)))
				{
					r.isKinematic = false;
					r.useGravity = true;
					r.linearVelocity = new Vector3(0,-10,0);
					r.angularVelocity = Vector3.zero;
				}
				
				droping = true;
				grabbed = false;
				grabbing = false;
				
				StartCoroutine(DelayedCheck());
			}
			else // if not dragging it is being a click
			{	
				// A face-down card flips only when it is last and no son covers it.
				if (flipable && thelast && !leftson && !rightson) // flip the card when it is flipable (last card and not flipped before)
				{	
					float height = 1; //Put it back at the original height
					transform.position = new Vector3(transform.position.x,height,transform.position.z);
					StartCoroutine(FlipCard());
					flipable = false;
				}
				
				if (!playing)//if not a card that stick in the last 6
				{
					//draw cards 1 by 1 if neither bases or are bases and it is not the last card of the pile
					if ((thebase && mycolor == 4) || !thebase) {	
						CreateCardsTripeak.deal1=true;					
						for (int i=0; i<52; i++)
						{
							CreateCardsTripeak.CardsArray[i].card.SendMessage("SavePosition");
						}
						CreateCardsTripeak.saveGame = true;
						CreateCardsTripeak.MovesArray.Push(true);
						lastclicked = transform;
					}
				}
				
			}
			
			// Clearing thenumber ends drop-target checking in every card's Update.
			thenumber = 0; //transfer the value of the card to static variables		
			thesuite = 0;
			thecolor = 0;
		}
	}
	
		IEnumerator FlipCard()
	{
		float t = Time.time;
		Quaternion initrotation = transform.rotation;
		GameController.animating = true;
		GetComponent<Rigidbody>().isKinematic = true;
		
		//Playing sound
		GetComponent<AudioSource>().clip = flip;
		GetComponent<AudioSource>().pitch = Random.Range(0.75f,1.5f);	
		GetComponent<AudioSource>().volume = UISettings.volumeFX;		
		GetComponent<AudioSource>().Play();
		
		float timeAnim = CameraControl.timeAnim;
		// Rotates 180 degrees about the up axis over timeAnim, each frame from the starting
		// rotation so no error builds up, then sets the final angle exactly.
		while (Time.time < t + timeAnim)
		{
		    yield return null;
		    float d = Time.time - t;
		    transform.rotation = initrotation;
			transform.Rotate(Vector3.up, (-180) * d/timeAnim);
		}
		transform.rotation = initrotation;
		transform.Rotate(Vector3.up, (-180));
		droping = true;
		GetComponent<Rigidbody>().isKinematic = false;
		GetComponent<Rigidbody>().WakeUp();
		GameController.animating = false;
	}
	
	IEnumerator MoveCard(Vector3 destino)
	{
		float t = Time.time;
		Vector3 origen = transform.position;;
		GameController.animating = true;
		GetComponent<Rigidbody>().isKinematic = true;
		
		//Playing sound if the distance is large
		GetComponent<AudioSource>().clip = fly;
		GetComponent<AudioSource>().pitch = Random.Range(0.75f,1.5f);	
		GetComponent<AudioSource>().volume = UISettings.volumeFX;
		// The fly sound plays only when the card travels more than 4.
		if ((transform.position - destino).magnitude > 4)
		{
			GetComponent<AudioSource>().Play();
		}
		
		float timeAnim = CameraControl.timeAnim;
		while (Time.time < t + timeAnim)
		{
		    yield return null;
		    float d = Time.time - t;
		    transform.position = Vector3.Lerp(origen, destino, d/timeAnim);
		}
		transform.position = destino;
		droping = true;
		GetComponent<Rigidbody>().isKinematic = false;
		GetComponent<Rigidbody>().linearVelocity = new Vector3(0,-10,0);
		GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		GetComponent<Rigidbody>().WakeUp();
		GameController.animating = false;
	}
	
	IEnumerator DelayedCheck()
	{
		// Move checking starts 1 second after the drop, once physics settles; checklenght is
		// cleared 2 seconds later.
		checklenght=true;
		
		//Count moves
		CreateCardsTripeak.movescounter++;
		
		yield return new WaitForSeconds(1);
		CreateCardsTripeak.checkgame=true;
		yield return new WaitForSeconds(2);
		checklenght=false;
	}
	
	void OnCollisionEnter()
	{
		// The landing sound plays once per drop or flip and is not repeated on later collisions.
		if (droping)
		{
			GetComponent<AudioSource>().clip = drops[UISettings.selectionSet];
			GetComponent<AudioSource>().pitch = Random.Range(0.75f,1.5f);	
			GetComponent<AudioSource>().volume = UISettings.volumeFX;
			GetComponent<AudioSource>().Play();
			droping = false;
		}
	}
	
	/// <summary>
	/// -1 is stored as 0, which means no card held in thenumber.
	/// </summary>
	void ApplyNumber(int tnumber)
	{
		if (tnumber == -1)
			tnumber = 0;
		
		mynumber = tnumber;
	}
	
	void ApplySuite(int tsuite)
	{
		if (tsuite == -1)
			tsuite = 0;
		
		mysuite = tsuite;
	}
	
	void ApplyColor(int tcolor)
	{
		if (tcolor == -1)
			tcolor = 0;
		
		mycolor = tcolor;
	}
	
	void MakeLast(object tlast)
	{	
		thelast = (bool)tlast;
	}
	
	void MakeFlipable(object tflip)
	{	
		flipable = (bool)tflip;
	}
	
	void MakeBase(object tbase)
	{
		thebase = (bool)tbase;
	}
	
	void MakePlaying(object tplay)
	{
		playing = (bool)tplay;
	}
	
	void MakeHelper(object thelp)
	{
		helper = (bool)thelp;
	}
	
	void AssignLeft(object tleft)
	{
		leftson = (GameObject)tleft;
	}
	
	void AssignRight(object tright)
	{
		rightson = (GameObject)tright;
	}
	
	void SavePosition()
	{
		// donotsave stops a nested call from pushing a partial second snapshot, which would leave
		// the stacks uneven.
		if (!donotsave){
			donotsave = true;
			positions.Push(transform.position);
			rotations.Push(transform.rotation);
			parents.Push(transform.parent);
			flipables.Push(flipable);
			thelasts.Push(thelast);
			thebases.Push(thebase);
			helpers.Push(helper);
			players.Push(playing);
			leftsons.Push(leftson);
			rightsons.Push(rightson);
			layers.Push(gameObject.layer);
			donotsave = false;
		}
	}
	
	IEnumerator TryAutoPlay()
	{
		// Auto play runs only when no card is held: it presses, forces the double-click range,
		// waits one frame for targets to update, then releases.
		if (thenumber == 0){
			OnMouseDownVR();
			doubleclicked = true;
			placerange = 200;
			yield return null;
			StartCoroutine(OnMouseUpVR());
		}
	}
}
