/*
 * Runs one card of a solitaire game: picking it up, dragging and dropping it on a valid pile,
 * undo, and the physics and sounds that follow. The static fields describe the card currently
 * held, so every other card's Update can compare itself with it, tint itself and publish itself as
 * the drop target. A press snapshots all 52 cards and the move stacks, a drag moves the card in
 * the table plane, and a release either reparents the card onto the published target or returns it
 * and discards that snapshot. Undo pops each card's own snapshot stacks, and DelayedCheck opens a
 * timed window in which Update tidies pile layout.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


[System.Serializable]
public class ControlCardCruel : MonoBehaviour 
{
	public AudioClip flip;
	public AudioClip fly;
	/// <summary>
	/// Indexed by UISettings.selectionSet in OnCollisionEnter, so it needs an entry for every value
	/// of that setting.
	/// </summary>
	public AudioClip[] drops;
	/// <summary>
	/// Tint put on the renderer's materials while this card is a valid target for the held card.
	/// </summary>
	public Color gris;
	
	/// <summary>
	/// Captured on press and reused on every drag so the card keeps the point where it was gripped
	/// instead of jumping to the cursor.
	/// </summary>
	private Vector3 screenSpace;
	private Vector3 offset;
	/// <summary>
	/// Restored on release when no target was found; the rotation is restored on every grabbed
	/// release.
	/// </summary>
	private Vector3 originalyposition;
	private Quaternion originalrotation;
	
	public bool grabbed;
	/// <summary>
	/// True while any card is held; it blocks undo and TryAutoPlay.
	/// </summary>
	public static bool grabbing;
	public int mynumber;
	public int mysuite;
	public int mycolor;
	public bool thelast;
	public bool flipable;
	public bool thebase;
	public bool playing;
	public bool helper;
	
	public Transform cardsRoot;
	
	/// <summary>
	/// Zero doubles as "nothing held", which turns off the target checks and lets the checklenght
	/// layout run.
	/// </summary>
	public static int thenumber;
	public static bool thebasegrabed;
	public static int thesuite;
	public static int thecolor;
	public static Transform thecard;
	/// <summary>
	/// Whichever card's Update last matched the held card writes these three; OnMouseUpVR reads
	/// them. placeoffset is 0.40 for a pile card and 0 for a base.
	/// </summary>
	public static bool placeable;
	public static Transform theplace;
	public static float placeoffset;
	
	bool checksons;
	bool checkparents;
	/// <summary>
	/// Tells the release whether the dropped card becomes a base itself.
	/// </summary>
	public static bool mainbaseplace;
	/// <summary>
	/// A press within 0.5 s of the last release counts as a double click and widens placerange from
	/// 2 to 200, so base targets accept the card from any distance; the release sets it back to 2.
	/// </summary>
	float doubleclickTime = 0.5f;
	float clickTime = -999f;
	bool doubleclicked;
	public static float placerange;
	
	
	/// <summary>
	/// Parallel stacks that gain one entry each per SavePosition and must be popped together by
	/// UndoMove or PopAllPiles.
	/// </summary>
	Stack<object> positions;
	Stack<object> rotations;
	Stack<object> parents; 
	Stack<object> flipables;
	Stack<object> thelasts; 
	Stack<object> thebases;
	Stack<object> helpers; 
	Stack<object> players;
	Stack<object> layers;
	
	
	bool donotsave;
	
	public static Transform lastclicked;
	bool bypasslast;
	
	/// <summary>
	/// Set when the card is dropped or animated and cleared by the next collision, so each drop
	/// plays one sound; it also pauses the layout fixes in Update.
	/// </summary>
	bool droping;
	
	public static bool checklenght;
	/// <summary>
	/// Counts DelayedCheck runs so only the newest one closes the checklenght window.
	/// </summary>
	static int checkcount;
	public static bool undoing;
	
	UnityEngine.XR.Interaction.Toolkit.Interactables.XRSimpleInteractable xRSimple;
	
	/// <summary>
	/// Every card's Start resets the shared statics to the same values, so the order in which the
	/// 52 cards start does not matter.
	/// </summary>
	void Start()
	{
		xRSimple = GetComponent<UnityEngine.XR.Interaction.Toolkit.Interactables.XRSimpleInteractable>();
		undoing = false;
		grabbing = false;
		thenumber = 0;
		thebasegrabed = false;
		thesuite = 0;
		thecolor = 0;
		placeoffset = 0.40f;
		checksons = true;
		checkparents = false;
		mainbaseplace = false;
		placerange = 2.0f;
			
		positions = new Stack<object>();
		rotations = new Stack<object>();
		parents = new Stack<object>(); 
		flipables = new Stack<object>();
		thelasts = new Stack<object>(); 
		thebases = new Stack<object>();
	   	helpers = new Stack<object>(); 
		players = new Stack<object>();
	    layers = new Stack<object>();
		
		donotsave = false;
		bypasslast = false;
		
		droping = false;
		
		checklenght = false;
	}

	void Update()
	{
		int lang = UISettings.selectionSet;
		if (!GameController.animating)
		{
			// The default of 10 exceeds both match ranges, but it is only used when a card is
			// held.
			float disttocard = 10.0f;
			if(thenumber != 0)
			{
				disttocard = (thecard.position - transform.position).magnitude;
			}
			if(thelast && !thebase && !helper && !thebasegrabed)
			{
				// Pile target rule: same suite and the held card is one lower, e.g. a held 5
				// matches a 6 with no children within 2 units.
				if(thenumber != 0 && thenumber == (mynumber-1) && thesuite == mysuite && disttocard < 2.0f && transform.childCount == 0)
				{
					GetComponent<Renderer>().materials[1].color = gris;	
					placeable = true;
					theplace = transform;
					placeoffset = 0.40f;
					mainbaseplace = false;
				}
				else
				{
					GetComponent<Renderer>().materials[1].color = Color.white;
					if(theplace == transform) placeable = false;
				}
			}
			
			if(thebase)
			{
				// Base target rule: same suite and the held card is one higher, e.g. a held 6
				// matches a base 5; the range is placerange, not the fixed 2.
				if(thenumber != 0 && thesuite == mysuite && thenumber == (mynumber+1) && disttocard < placerange)
				{
					GetComponent<Renderer>().materials[0].color = gris;	
					GetComponent<Renderer>().materials[1].color = gris;	
					placeable = true;
					theplace = transform;
					placeoffset = 0.0f;
					if(mycolor != 3)
					{
						mainbaseplace = true;
					}
					else
					{
						mainbaseplace = false;
					}
				}
				else
				{
					GetComponent<Renderer>().materials[0].color = Color.white;	
					GetComponent<Renderer>().materials[1].color = Color.white;	
					if(theplace == transform) placeable = false;
				}
			}
			// Recomputed after the checks above, so those checks use the previous frame's value.
			if(transform.childCount == 0)
			{
				thelast = true;
			}
			else
			{
				thelast = false;
			}
			// Every card runs this check, so a single key press starts UndoMove on all cards in
			// the same frame and each one restores only itself.
			if(!CreateCardsCruel.finished && Application.loadedLevelName == "Game" && !grabbing && !CreateCardsCruel.dealing)
			{
				if((CameraControl.doubletap || Input.GetKeyUp("u") || (Input.GetKeyUp("z") && (Input.GetKey("left cmd") || Input.GetKey("right cmd") || Input.GetKey("left ctrl") || Input.GetKey("right ctrl")))))
				{
					StartCoroutine(UndoMove());
				}
			}
		}
		
		if(checklenght)
		{
			if(thenumber == 0 && !GameController.animating && !droping)
			{
				if(!thebase)
				{
					if(transform.parent != null)
					{
						if(transform.parent.name == "Card Cruel(Clone)")
						{
							// The result includes this card itself, so Length counts the card plus
							// its descendants.
							Component[] transformarray = GetComponentsInChildren(typeof(Transform));
							foreach (Transform children in transformarray)
							{
								// More than four transforms spreads the fan over the pile, e.g.
								// Length 6 gives x = -1.3335/5 = -0.2667; smaller piles use a
								// fixed step of -0.3338.
								if(transformarray.Length > 4)
								{
									if(children.parent.name == "Card Cruel(Clone)")
									{ 
										Vector3 offsetlocalPosition = children.localPosition;
										offsetlocalPosition.x = -1.3335f/(transformarray.Length-1);
										offsetlocalPosition.z = 0.02f;
										children.localPosition = offsetlocalPosition;
									}
								}
								else
								{
									if(children.parent.name == "Card Cruel(Clone)")
									{ 
										Vector3 offsetlocalPosition = children.localPosition;
										offsetlocalPosition.x = -0.3338f;
										offsetlocalPosition.z = 0.02f;
										children.localPosition = offsetlocalPosition;
									}
								}
								
							}
						}
					}
				}
				// Freezes the base and every card stacked on it when mycolor is 0.
				if(thebase && transform.childCount > 0)
				{
					if(mycolor == 0)
					{
						foreach (Rigidbody bodyCol in GetComponentsInChildren(typeof(Rigidbody)))
						{
							bodyCol.isKinematic = true;
						}
					}
				}
			}
			if(playing && thenumber == 0 && !GameController.animating && !droping && !CreateCardsCruel.finished)
			{
				if(transform.parent != null)
				{
					// A card that has sunk to within 0.0015 of its parent's height is lifted to
					// 0.02 above it and pushed straight down.
					if((transform.position.y - transform.parent.position.y) < 0.0015f && !GameController.animating)
					{
						Vector3 offsety = transform.position;
						offsety.y = transform.parent.position.y+0.02f;
						transform.position = offsety;
						Rigidbody rbFix = GetComponent<Rigidbody>();
						if (!rbFix.isKinematic)
						{
							rbFix.linearVelocity = new Vector3(0f, -10f, 0f);
							rbFix.angularVelocity = Vector3.zero;
						}
					}
				}
			}
		}
		
		// Only top non-base cards, top bases in play, and the base with number 0 and color 4 stay
		// on the "Default" interaction layer; every other card gets the "Nothing" mask.
		if((thelast && !thebase) || (thelast && thebase && playing) || (thebase && mynumber == 0  && mycolor == 4))
		{
			xRSimple.interactionLayers = UnityEngine.XR.Interaction.Toolkit.InteractionLayerMask.GetMask("Default");
		}
		else
		{
			xRSimple.interactionLayers = UnityEngine.XR.Interaction.Toolkit.InteractionLayerMask.GetMask("Nothing");
		}
	}
	
	
	/// <summary>
	/// Because all cards run this in the same frame, every card is detached and moved back before
	/// any card is reparented on the next frame.
	/// </summary>
	public IEnumerator UndoMove() 
	{    
		undoing = true;
		if(positions.Count > 0 && rotations.Count > 0)
		{
			transform.parent = null;
			transform.DetachChildren();
			transform.position = (Vector3)positions.Pop();
			transform.rotation = (Quaternion)rotations.Pop();
			Rigidbody body = GetComponent<Rigidbody>();
			if(!body.isKinematic)
			{
				body.linearVelocity = new Vector3(0.0f, -10.0f, 0.0f);
				body.angularVelocity = Vector3.zero;
			}
			bypasslast = true;
		}
		yield return null;
		// Only parents and flipables are counted here; the other stacks are popped on the
		// assumption that SavePosition filled them in step.
		if(parents.Count > 0 && flipables.Count > 0)
		{	
			transform.parent = (Transform)parents.Pop();
			flipable = (bool)flipables.Pop();
			thelast = (bool)thelasts.Pop();
			thebase = (bool)thebases.Pop();
			helper = (bool)helpers.Pop();
			playing = (bool)players.Pop();
			gameObject.layer = (int)layers.Pop();
			bypasslast = false;
		}
		undoing = false;
	}	
	
	/// <summary>
	/// Discards the newest snapshot; Stack.Pop throws on an empty stack, so this must follow a
	/// SavePosition.
	/// </summary>
	void PopAllPiles()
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
	}	
	
	/// <summary>
	/// Each press snapshots all cards before the move; a pile card that is not flipable is then
	/// also picked up and becomes the held card in the statics.
	/// </summary>
	public void OnMouseDownVR()
	{
		if(undoing) return;

		{
			if(!GameController.animating && !CreateCardsCruel.finished)
			{
				if(thelast)
				{
					if(playing)
					{
						if(!grabbed)
						{
							for(int i = 0; i < 52; i++)
							{
								CreateCardsCruel.CardsArray[i].card.SendMessage("SavePosition");
							}
							CreateCardsCruel.saveGame = true;
							// false marks a normal move, and true marks the redeal in OnMouseUpVR;
							// QuantArray keeps the helper count so the matching HelpingArray
							// entries can be popped together.
							CreateCardsCruel.MovesArray.Push(false);
							CreateCardsCruel.QuantArray.Push(CreateCardsCruel.HelperArray.Count);
							
							int countHelpers;
							countHelpers = CreateCardsCruel.HelperArray.Count;
							for(int p = 0; p < countHelpers; p++)
							{
								// Pushes the elements of HelperArray's ToArray from the last index
								// to the first.
								CreateCardsCruel.HelpingArray.Push(CreateCardsCruel.HelperArray.ToArray()[countHelpers-1-p]);    
							}
							lastclicked = transform;
						}
					}
				}
				if(thelast && !flipable)
				{
					if(playing)
					{
						if(!grabbed)
						{
							placeable = false;
							originalyposition = transform.position;
							originalrotation = transform.rotation;
							foreach (Rigidbody body in GetComponentsInChildren(typeof(Rigidbody)))
							{
								if(!body.isKinematic)
								{
									body.linearVelocity = new Vector3(0.0f, -10.0f, 0.0f);
									body.angularVelocity = Vector3.zero;
								}
							}
							
							Vector3 transformPos = transform.position;
							transformPos.y = 1.0f;
							transform.position = transformPos;
							if(gameObject.layer == 9)
							{
								gameObject.layer = 10;
							}
							screenSpace = Camera.main.WorldToScreenPoint(transform.position);
							// Depth is shifted by the cursor's height above the card times 0.03
							// times the cotangent of CameraControl.y; at 45 degrees, 100 px up
							// gives screenSpace.z + 3.
							float distz = screenSpace.z+(Input.mousePosition.y - screenSpace.y)*0.03f*Mathf.Cos(CameraControl.y*Mathf.Deg2Rad)/Mathf.Sin(CameraControl.y*Mathf.Deg2Rad);
							offset = transform.position-Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y,distz));

							thenumber = mynumber;
							thebasegrabed = thebase;
							thesuite = mysuite;
							thecolor = mycolor;
							thecard = transform;

							grabbed = true;
							grabbing = true;
						}
					}
				}
			}
			// clickTime is set on release, so this measures from the previous release to this
			// press.
			if(Time.time < (clickTime + doubleclickTime) && !doubleclicked)
			{
				doubleclicked = true;
				placerange = 200.0f;
			}
			else
			{
				doubleclicked = false;
			}
		}
	}
	
	public void OnMouseDragVR()
	{
		if(undoing) return;

		{
			if(grabbed)
			{
				if(!GameController.animating)
				{
					// Same depth formula as on press; only x and z follow the cursor, and y is
					// held at 1.
					float distz = screenSpace.z+(Input.mousePosition.y - screenSpace.y)*0.03f*Mathf.Cos(CameraControl.y*Mathf.Deg2Rad)/Mathf.Sin(CameraControl.y*Mathf.Deg2Rad);
					Vector3 curScreenSpace = new Vector3(Input.mousePosition.x, Input.mousePosition.y, distz);
					Vector3 curPosition = Camera.main.ScreenToWorldPoint(curScreenSpace) + offset;
					float cardheight = 1.0f;

					Vector3 transformPos = transform.position;
					transformPos.y = cardheight;
					transform.position = transformPos;

					Vector3 transformPosx3 = transform.position;
					transformPosx3.x = curPosition.x;
					transform.position = transformPosx3;

					Vector3 transformPosz3 = transform.position;
					transformPosz3.z = curPosition.z;
					transform.position = transformPosz3;
				}
			}
		}
	}
	
	/// <summary>
	/// Lets callers that cannot start a coroutine trigger the release.
	/// </summary>
	public void OnMouseUpPR()
	{
		StartCoroutine(OnMouseUpVR());
	}
		
	public IEnumerator OnMouseUpVR()
	{
		if(undoing) {
			yield break;
		}
		
		clickTime = Time.time;
		if(doubleclicked)
		{
			doubleclicked = false;
		}
		else
		{
			// The release that follows a double-click press is not counted as a move.
			CreateCardsCruel.movescounter++;
		}

		if(!GameController.animating)
		{
			if(grabbed)
			{
				if(placeable)
				{	
					transform.parent = theplace;
					gameObject.layer = 9;
					// The card lands placeoffset along x from the target and 0.02 above it.
					Vector3 roofpoint = theplace.position;
					roofpoint.x += placeoffset;
					roofpoint.y += 0.02f;
					StartCoroutine(MoveCard(roofpoint));
					if(mainbaseplace)
					{
						thebase = true;
						mainbaseplace = false;
					}
					else
					{
						thebase = false;
					}
					checkparents = true;
					helper = false;
				}
				else
				{
					// A card more than 2 units away flies back; a nearer one snaps back. In both
					// cases the snapshot taken on press is thrown away on every card.
					if((originalyposition-transform.position).magnitude > 2.0f)
					{
						StartCoroutine(MoveCard(originalyposition));
					}
					else
					{
						transform.position = originalyposition;
					}
					for(int i = 0; i < 52; i++)
					{
						CreateCardsCruel.CardsArray[i].card.SendMessage("PopAllPiles");
					}
					CreateCardsCruel.MovesArray.Pop();
					int qDecrease = (int)CreateCardsCruel.QuantArray.Pop();
					for(int d = 0; d < qDecrease; d++)
					{
						CreateCardsCruel.HelpingArray.Pop();
					}
				}
				Vector3 transformPos = transform.position;
				transformPos.y = 1.0f;
				transform.position = transformPos;
				placerange = 2.0f;
				placeable = false;
				transform.rotation = originalrotation;
				
				// Physics is turned back on only after MoveCard clears GameController.animating.
				while(GameController.animating) 
				{
					yield return null;
				}
				foreach (Rigidbody body in GetComponentsInChildren(typeof(Rigidbody)))
				{
					body.useGravity = true;
					body.isKinematic = false;
					body.linearVelocity = new Vector3(0.0f, -10.0f, 0.0f);
					body.angularVelocity = Vector3.zero;
				}

				droping = true;
				grabbed = false;
				grabbing = false;

				StartCoroutine(DelayedCheck());
			}
			else if(!playing)
			{
				if(thebase)
				{
					if(mycolor == 4)
					{
						CreateCardsCruel.redeal = true;
						for(int i = 0; i < 52; i++)
						{
							CreateCardsCruel.CardsArray[i].card.SendMessage("SavePosition");
						}
						
						CreateCardsCruel.saveGame = true;
						CreateCardsCruel.MovesArray.Push(true);
						CreateCardsCruel.QuantArray.Push(CreateCardsCruel.HelperArray.Count);
	
						int countHelpers;
						countHelpers = CreateCardsCruel.HelperArray.Count;
						for(int p = 0; p < countHelpers; p++)
						{
							CreateCardsCruel.HelpingArray.Push(CreateCardsCruel.HelperArray.ToArray()[countHelpers-1-p]);    
						}
						lastclicked = transform;
					}
				}
			}
			// Cleared on every release that runs while nothing is animating, held or not, so the
			// target checks stop.
			thenumber = 0;
			thebasegrabed = false;
			thesuite = 0;
			thecolor = 0;
		}
	}
	
	IEnumerator FlipCard()    
	{    
		float initTime = Time.time;
		Quaternion initrotation = transform.rotation;
		
		GameController.animating = true;
		GetComponent<Rigidbody>().isKinematic = true;
		
		GetComponent<AudioSource>().clip = flip;
		GetComponent<AudioSource>().pitch = Random.Range(0.75f,1.5f);
		GetComponent<AudioSource>().volume = UISettings.volumeFX;
		GetComponent<AudioSource>().Play();
		float timeAnim = CameraControl.timeAnim;
		// Each frame rotates from the starting rotation rather than from the last one, so the
		// angle cannot drift; the final line sets exactly -180 degrees.
		while(Time.time < initTime+timeAnim) 
		{
			yield return null;
			float deltaTime = Time.time - initTime;
			transform.rotation = initrotation;
			transform.Rotate(Vector3.up,-180.0f*(deltaTime)/(timeAnim));
		}
	
		transform.rotation = initrotation;
		transform.Rotate(Vector3.up,-180.0f);
		
		droping = true;
		GetComponent<Rigidbody>().isKinematic = false;
		GetComponent<Rigidbody>().WakeUp();
		GameController.animating = false;
	}  
	
	IEnumerator MoveCard(Vector3 destino)    
	{    
		float initTime = Time.time;
		Vector3 origen = transform.position;
		
		GameController.animating = true;
		GetComponent<Rigidbody>().isKinematic = true;
		
		GetComponent<AudioSource>().clip = fly;
		GetComponent<AudioSource>().pitch = Random.Range(0.75f,1.5f);
		GetComponent<AudioSource>().volume = UISettings.volumeFX;
		// The fly sound plays only for trips longer than 4 units.
		if((transform.position-destino).magnitude > 4.0f)
		{
			GetComponent<AudioSource>().Play();
		}
		float timeAnim = CameraControl.timeAnim;
		while(Time.time < initTime+timeAnim) 
		{
			yield return null;
			float deltaTime = Time.time - initTime;
			// The fraction is elapsed time over timeAnim, e.g. 0.25 s into a 0.5 s move puts the
			// card halfway; the line after the loop lands it exactly.
			transform.position = Vector3.Lerp(origen,destino,deltaTime/(timeAnim));
		}
		transform.position = destino;
		droping = true;
		Rigidbody body = GetComponent<Rigidbody>();
		if(!body.isKinematic)
		{
			body.linearVelocity = Vector3.zero;
			body.angularVelocity = Vector3.zero;
		}
		body.WakeUp();
		GameController.animating = false;
	}  
	
	/// <summary>
	/// Opens the layout window on all cards for 3 s after a drop and asks for a game check after
	/// the first second.
	/// </summary>
	IEnumerator DelayedCheck() 
	{
		checklenght = true;
		int mycheck = ++checkcount;
		yield return new WaitForSeconds(1.0f);
		CreateCardsCruel.checkgame = true;
		yield return new WaitForSeconds(2.0f);
		
		// Only the latest drop's check closes the window, so an earlier one cannot cut it short.
		if(mycheck == checkcount) checklenght = false;
	}
	
	void OnCollisionEnter() 
	{
		if(droping)
		{
			GetComponent<AudioSource>().clip = drops[UISettings.selectionSet];
			GetComponent<AudioSource>().pitch = Random.Range(0.75f,1.5f);
			GetComponent<AudioSource>().volume = UISettings.volumeFX;
			GetComponent<AudioSource>().Play();
			droping = false;
		}
	}
	
	/// <summary>
	/// -1 is stored as 0; note that 0 is also the value Update reads as "nothing held".
	/// </summary>
	void ApplyNumber(int tnumber)
	{	
		if(tnumber == -1) tnumber = 0;	
		mynumber = tnumber;
	}
	
	void ApplySuite(int tsuite)
	{
		if(tsuite == -1) tsuite = 0;	
		mysuite = tsuite;
	}
	void ApplyColor(int tcolor)
	{
		if(tcolor == -1) tcolor = 0;	
		mycolor = tcolor;
	}
	
	/// <summary>
	/// Each Make method casts its argument to bool, so any other type throws InvalidCastException.
	/// </summary>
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
	/// <summary>
	/// Pushes one entry onto each of the nine stacks in the same order UndoMove pops them.
	/// </summary>
	void SavePosition()
	{
		if(!donotsave)
		{
			donotsave = true;
			positions.Push(transform.position);
			rotations.Push(transform.rotation);
			parents.Push(transform.parent); 
			flipables.Push(flipable);
			thelasts.Push(thelast);
			thebases.Push(thebase);
			helpers.Push(helper); 
			players.Push(playing);
			layers.Push(gameObject.layer);
			donotsave = false;
		}
	}

	
	/// <summary>
	/// Simulates a double-click press, waits one frame so the target cards' Update can publish
	/// theplace, then releases; it runs only while no card is held.
	/// </summary>
	IEnumerator TryAutoPlay()
	{
		if(thenumber == 0 && !grabbing)
		{
			OnMouseDownVR();
			doubleclicked = true;
			placerange = 200.0f;
			yield return null;
			StartCoroutine(OnMouseUpVR());
		}
	}
}
