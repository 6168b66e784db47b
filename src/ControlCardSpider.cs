/*
 * Drives one of 104 numbered, suited cards: dragging, dropping onto a valid target, flipping,
 * dealing and undo. While a card is held, its identity is published in the static fields
 * thenumber, thesuite and thecard. Every card's Update then tests whether it could receive that
 * card, tints itself, and claims the static theplace. Pressing a playable card makes all cards
 * snapshot their state onto parallel stacks through SavePosition. Release either reparents the
 * card to theplace with an animated move or restores it and discards that snapshot. Static flags
 * such as GameController.animating, grabbing and undoing keep these steps from overlapping.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class ControlCardSpider : MonoBehaviour 
{
	public AudioClip flip;
	public AudioClip fly;
	public AudioClip[] drops;
	public Color gris;
	/// <summary>
	/// Set at grab time: the card's screen point and its world offset from the pointer ray, so the
	/// card does not jump to the pointer; originalyposition and originalrotation are restored when
	/// a drop finds no target.
	/// </summary>
	private Vector3 screenSpace;
	private Vector3 offset;
	private Vector3 originalyposition;
	private Quaternion originalrotation;

	public bool grabbed;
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
	/// Describe the card currently held; thenumber 0 means nothing is held, which every card's
	/// Update checks before testing itself as a target.
	/// </summary>
	public static int thenumber;
	public static int thesuite;
	public static int thecolor;
	public static Transform thecard;

	/// <summary>
	/// Several cards can qualify in one frame, and the last Update to run writes theplace.
	/// placeoffset is subtracted from the target's z on drop: 1 when stacking on a card, 0 when
	/// landing on a base.
	/// </summary>
	public static bool placeable;
	public static Transform theplace;
	public static int placeoffset;
	private bool checksons;
	private bool checkparents;
	public static bool mainbaseplace;
	
	/// <summary>
	/// A press within 0.5 s of the previous release sets doubleclicked and widens placerange to
	/// 200. placerange only gates the mycolor 0 base check, which then accepts from almost
	/// anywhere.
	/// </summary>
	private float doubleclickTime = 0.5f; // in seconds
    private float clickTime = -999f;
	private bool doubleclicked;
	public static float placerange;

	/// <summary>
	/// Parallel undo stacks: SavePosition pushes one entry to every stack, and UndoMove and
	/// PopAllPiles pop them together, so their counts must stay equal.
	/// </summary>
	private Stack<object> positions;
	private Stack<object> rotations;
	private Stack<object> parents;
	private Stack<object> flipables;
	private Stack<object> thelasts;
	private Stack<object> thebases;
	private Stack<object> helpers;
	private Stack<object> players;
	private Stack<object> layers;
	private Stack<object> kinematics;
	private bool donotsave;
	public static Transform lastclicked;
	private bool bypasslast;
	private bool droping = false;
	
	/// <summary>
	/// Open for about three seconds after each drop, while bases re-lay out their children;
	/// checkcount lets only the newest DelayedCheck close it.
	/// </summary>
	public static bool checklenght = false; 
	static int checkcount;
	public static int dragcount = 0;
	public static bool undoing;
	
	private XRSimpleInteractable xRSimple;

	/// <summary>
	/// Every card's Start writes the same static defaults, so shared drag state is reset when the
	/// scene loads.
	/// </summary>
	void Start () 
	{
		xRSimple = GetComponent<XRSimpleInteractable>();
		undoing = false;
		thenumber = 0;
		thesuite = 0;
		thecolor = 0;
		placeoffset = 1;
		checksons = true;
		checkparents = false;
		mainbaseplace = false;
		placerange = 2f;
		positions = new Stack<object>();
		rotations = new Stack<object>();
		parents = new Stack<object>();
		flipables = new Stack<object>();
		thelasts = new Stack<object>();
		thebases = new Stack<object>();
		helpers = new Stack<object>();
		players = new Stack<object>();
		layers = new Stack<object>();
		kinematics = new Stack<object>();
		donotsave = false;
		bypasslast = false;
		droping = false;
		checklenght = false;
		dragcount = 0;
	}

	void Update () 
	{
		float distance = 10f;
		
		int selection = UISettings.selectionSet;

		if(!GameController.animating)
		{
			// dragcount counts the held card plus its descendants that share this card's suite,
			// because GetComponentsInChildren includes thecard itself; a full same-suit run of 13
			// gives 13.
			if(thenumber != 0)
			{
				Vector3 thedistance = thecard.position - transform.position;
				distance = thedistance.magnitude;
				int childs = thecard.childCount;
				dragcount = 0;

				foreach(ControlCardSpider sonci in thecard.GetComponentsInChildren(typeof(ControlCardSpider)))
				{
					if(sonci.mysuite == mysuite)
						dragcount++;
				}
			}

			// A childless run end accepts a card one lower within 2 units, e.g. this 7 and a held
			// 6. On failure it withdraws placeable only if it was the recorded place, so it cannot
			// cancel another card's claim.
			if(thelast && !thebase && !helper)
			{
				if(thenumber != 0 && thenumber == (mynumber - 1) && distance < 2f && transform.childCount == 0)
				{
					GetComponent<Renderer>().materials[1].color = gris;
					placeable = true;
					theplace = transform;
					placeoffset = 1;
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
				// mycolor 0 bases need an empty slot, the same suite, a 13-card run and distance
				// under placerange; mycolor 3 bases need only an empty slot within 2 units.
				if(thenumber != 0 && (mycolor == 0 && transform.childCount == 0 && thesuite == mysuite && dragcount == 13 && distance < placerange ||
					mycolor == 3 && transform.childCount == 0 && distance < 2f))
				{
					GetComponent<Renderer>().materials[0].color = gris;
					GetComponent<Renderer>().materials[1].color = gris;
					placeable = true;
					theplace = transform;
					placeoffset = 0;
					if(mycolor == 0) mainbaseplace = true;
					else mainbaseplace = false;
				}
				else
				{
					GetComponent<Renderer>().materials[0].color = Color.white;
					GetComponent<Renderer>().materials[1].color = Color.white;
					if(theplace == transform) placeable = false;
				}
			}

			// bypasslast is held true between UndoMove's two frames so a card detached from its
			// children is not marked last prematurely.
			if(playing && !bypasslast && transform.childCount == 0)
			{
				thelast = true; 
			}

			if(thebase && mycolor == 3)
			{
				if(transform.childCount == 0) thelast = true;
				else thelast = false;
			}

			// A last card keeps its parent grabbable only if the parent is face-up, same suite and
			// one higher, e.g. a 5 under a 6. A descending run can therefore be lifted from any
			// member; otherwise the parent is cleared and its tint removed.
			if(thelast && playing && !thebase && !helper && transform.parent && transform.parent.name == "Card Spider(Clone)")
			{
				ControlCardSpider auxcontrol = (ControlCardSpider)transform.parent.GetComponent(typeof(ControlCardSpider));
				if(!auxcontrol.flipable && auxcontrol.mysuite == mysuite && auxcontrol.mynumber == (mynumber + 1)) 
				{
					auxcontrol.thelast = true;
				}
				else
				{
					auxcontrol.thelast = false;
					transform.parent.GetComponent<Renderer>().materials[1].color = Color.white;
				}
			}

			// Any non-last card clears its parent, so thelast survives only along an unbroken
			// chain ending at the bottom card.
			if(!thelast && playing && !thebase && !helper && transform.parent && transform.parent.name == "Card Spider(Clone)")
			{
				ControlCardSpider auxcontrol = (ControlCardSpider)transform.parent.GetComponent(typeof(ControlCardSpider));
				auxcontrol.thelast = false;
			}

			if(!CreateCardsSpider.finished && Application.loadedLevelName == "Game" && !grabbing && !CreateCardsSpider.dealing)
			{
				// Double tap, U, or Ctrl/Cmd+Z; every card starts its own UndoMove in the same
				// frame, so the whole table rewinds together.
				if(CameraControl.doubletap || Input.GetKeyUp("u") || (Input.GetKeyUp("z") && (Input.GetKey("left cmd") || Input.GetKey("right cmd") || Input.GetKey("left ctrl") || Input.GetKey("right ctrl"))))
				{
					StartCoroutine(UndoMove());
				}
			}
		}

		// During the check window a mycolor 3 base aligns every card parented to another card to
		// the largest local y found. It nudges them 0.01 in world z per frame until the nearest
		// one lies between 7 and 7.5.
		if(checklenght && thenumber == 0 && !GameController.animating && !droping &&
			thebase && mycolor == 3)
		{
			float minposz = 15f;
			float maxposy = -5f;
			Component[] childs = GetComponentsInChildren(typeof(Transform));
			foreach(Transform chil in childs)
			{
				if(chil.parent && chil.parent.name == "Card Spider(Clone)" && chil.position.z < minposz)
				{
					minposz = chil.position.z;
				}

				if(chil.parent && chil.parent.name == "Card Spider(Clone)" && chil.localPosition.y > maxposy)
				{
					maxposy = chil.localPosition.y;
				}
			}

			if(minposz < 7f)
			{
				foreach(Transform chil in childs)
				{
					if(chil.parent && chil.parent.name == "Card Spider(Clone)")
					{	
						Vector3 poslocal = chil.localPosition;
						poslocal.y = maxposy;
						chil.localPosition = poslocal;
						Vector3 pos = chil.position;
						pos.z = chil.position.z + 0.01f;
						chil.position = pos;
					}
				}
			}	

			if(minposz > 7.5f)
			{
				foreach(Transform chil in childs)
				{
					if(chil.parent && chil.parent.name == "Card Spider(Clone)")
					{	
						Vector3 poslocal = chil.localPosition;
						poslocal.y = maxposy;
						chil.localPosition = poslocal;
						Vector3 pos = chil.position;
						pos.z = chil.position.z - 0.01f;
						chil.position = pos;

						if(chil.localPosition.y < -0.84f)
						{
							Vector3 poslocal2 = chil.localPosition;
							poslocal2.y = -0.833f;
							chil.localPosition = poslocal2;
						
						}
					}
				}
			}
		}

		// A mycolor 0 base holding cards makes every body in its hierarchy kinematic and snaps
		// each child to local (0, 0, 0.02), keeping the completed pile stacked on it.
		if(checklenght && transform.childCount > 0 && thenumber == 0 && !GameController.animating && !droping &&
			thebase && mycolor == 0)
		{
			Component[] childsrbs = GetComponentsInChildren(typeof(Rigidbody));
			foreach(Rigidbody childrb in childsrbs)
			{
				childrb.isKinematic = true;
				if(transform != childrb.gameObject.transform)
				{
					Vector3 mypos = childrb.gameObject.transform.localPosition;
					childrb.gameObject.transform.localPosition = new Vector3(0f, 0f, 0.02f);
				} 
			}
		}

		// Interaction stays enabled for the last card of any non-base stack, and for cards that
		// are none of last, flipable, base, playing or helper; all others get the "Nothing" layer
		// mask.
		if(thelast && !thebase || !thelast && !flipable && !thebase && !playing && !helper)
		{
			xRSimple.interactionLayers = InteractionLayerMask.GetMask("Default");
		}
		else
		{
			xRSimple.interactionLayers = InteractionLayerMask.GetMask("Nothing");
		}
	}

	/// <summary>
	/// Runs over two frames: first detach and restore pose and kinematic state, then reparent and
	/// restore flags. Since all cards run it together, every card is detached before any is
	/// reattached.
	/// </summary>
	public IEnumerator UndoMove()
	{
		undoing = true;
		if((positions.Count > 0) && (rotations.Count > 0))
		{
			transform.parent = null;
			transform.DetachChildren();
			transform.position = (Vector3)positions.Pop();
			transform.rotation = (Quaternion)rotations.Pop();
			if(!GetComponent<Rigidbody>().isKinematic)
			{
				// Velocity is set before isKinematic is restored, so a body that was moving is
				// reset even if the popped value freezes it.
				GetComponent<Rigidbody>().linearVelocity = new Vector3(0, -10, 0);
				GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			}
			GetComponent<Rigidbody>().isKinematic = (bool)kinematics.Pop();
			bypasslast = true;
		}

		yield return null;

		if((parents.Count > 0) && (flipables.Count > 0))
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
	/// Discards the newest snapshot; sent to all 104 cards when a drag ends without a target,
	/// undoing the SavePosition sent on press. Stack.Pop throws on an empty stack, so each call
	/// needs a matching save.
	/// </summary>
	void PopAllPiles()
	{
		positions.Pop();
		rotations.Pop();
		kinematics.Pop();
		parents.Pop();
		flipables.Pop();
		thelasts.Pop();
		thebases.Pop();
		helpers.Pop();
		players.Pop();
		layers.Pop();
	}

	public void OnMouseDownVR()
	{
		if(undoing) return;
		
		if(!GameController.animating && mycolor < 3 && mycolor > 0 && !CreateCardsSpider.finished)
		{
			// Only a real grab records an undo step: all cards snapshot and MovesArray gets false,
			// while a deal pushes true.
			if(thelast && playing && !grabbed)
			{
				for(int lcv=0;lcv<104;lcv++)
				{
					CreateCardsSpider.CardsArray[lcv].card.SendMessage("SavePosition");
				}
				CreateCardsSpider.saveGame = true;
				CreateCardsSpider.MovesArray.Push(false);
				lastclicked = transform;
			}

			if(thelast && !flipable && playing)
			{
				placeable = false;
				originalyposition = transform.position;
				originalrotation = transform.rotation;
				Vector3 auxpos = transform.position;
				auxpos.y = 1;
				transform.position = auxpos;
				// Layer 9 marks placed cards; a lifted card moves to layer 10 while held, and
				// OnMouseUpVR sets 9 again when it is placed.
				if(gameObject.layer == 9) gameObject.layer = 10;
				screenSpace = Camera.main.WorldToScreenPoint(transform.position);
				// Adjusts grab depth by the vertical pointer delta scaled by the cotangent of the
				// camera pitch (CameraControl.y, degrees), so moving the pointer up pushes the
				// card farther across the table; at 90 degrees the depth stays fixed.
				float aux = (screenSpace.z + (Input.mousePosition.y - screenSpace.y) * 0.03f * Mathf.Cos(CameraControl.y * Mathf.PI/180) / Mathf.Sin(CameraControl.y * Mathf.PI/180));
				offset = transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, 
					Input.mousePosition.y, aux));
				thenumber = mynumber;
				thesuite = mysuite;
				thecolor = mycolor;
				thecard = transform;
				grabbed = true;
				grabbing = true;
			}
		}
		// A third quick press resets the flag, so only alternate quick presses count as double
		// clicks.
		if(Time.time < clickTime + doubleclickTime && !doubleclicked)
		{
			doubleclicked = true;
			placerange = 200f;
		}
		else
		{
			doubleclicked = false;
		}
	}

	public void OnMouseDragVR()
	{
		if(undoing) return;
		
		// The card is held at height 1 and follows the projected pointer in x and z only.
		if(grabbed && !GameController.animating)
		{
			float aux = (screenSpace.z + (Input.mousePosition.y - screenSpace.y) * 0.03f * Mathf.Cos(CameraControl.y * Mathf.PI/180) / Mathf.Sin(CameraControl.y * Mathf.PI/180));
			Vector3 curScreenSpace = new Vector3(Input.mousePosition.x, Input.mousePosition.y, aux);
			Vector3 curPosition = Camera.main.ScreenToWorldPoint(curScreenSpace) + offset;
			Vector3 auxposa1 = transform.position;
			auxposa1.y = 1;
			transform.position = auxposa1;
			Vector3 auxpos = transform.position;
			auxpos.x = curPosition.x;
			transform.position = auxpos;
			Vector3 auxpos2 = transform.position;
			auxpos2.z = curPosition.z;
			transform.position = auxpos2;
		}
	}

	/// <summary>
	/// Void entry point for callers that cannot start the release coroutine themselves.
	/// </summary>
	public void OnMouseUpPR()
	{
		StartCoroutine(OnMouseUpVR());
	}

	public IEnumerator OnMouseUpVR()
	{
		if(undoing) yield break;

		clickTime = Time.time;
		if(doubleclicked) 
		{
			doubleclicked = false;
		}

		if(!GameController.animating && mycolor < 3 && mycolor > 0)
		{
			if(grabbed)
			{
				if(placeable)
				{
					transform.parent = theplace;
					gameObject.layer = 9;
					Vector3 auxplace = theplace.position;
					auxplace.y = auxplace.y + 0.05f;
					// Lands 0.05 above the target and, with placeoffset 1, one unit lower in z, so
					// a stacked card sits offset from the one beneath.
					auxplace.z =  auxplace.z - placeoffset;
					StartCoroutine(MoveCard(auxplace));
					if(mainbaseplace)
					{
						// On a mycolor 0 base, every card in the moved run animates to local z
						// 0.022 and stops being playing, including the dropped card itself.
						Component[] childs = GetComponentsInChildren(typeof(Transform));
						foreach(Transform chil in childs)
						{
							if(chil != transform)
							{	
								chil.SendMessage("MoveCardLocal", new Vector3(0f, 0f, 0.022f));
							} 
							chil.SendMessage("MakePlaying", false);
						}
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
					// A card dragged more than 2.5 units flies back; a nearer one snaps back and
					// falls under physics.
					if((originalyposition - transform.position).magnitude > 2.5f)
					{
						StartCoroutine(MoveCard(originalyposition));
					}
					else
					{
						transform.position = originalyposition;
						transform.rotation = originalrotation;
						Vector3 auxpos = transform.position;
						auxpos.y = 1;
						transform.position = auxpos;
						GetComponent<Rigidbody>().isKinematic = false;
						GetComponent<Rigidbody>().useGravity = true;
						GetComponent<Rigidbody>().linearVelocity = new Vector3(0, -10, 0);
						GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
						GetComponent<Rigidbody>().WakeUp();
					}
					// No target means no move happened, so the snapshot taken on press is dropped
					// from every card and from MovesArray.
					for(int lcv=0;lcv<104;lcv++)
					{
						CreateCardsSpider.CardsArray[lcv].card.SendMessage("PopAllPiles");
					}
					CreateCardsSpider.MovesArray.Pop();
				}
				placerange = 2f;
				placeable = false;
				
				while(GameController.animating) yield return null;

				droping = true;
				grabbed = false;
				grabbing = false;
				StartCoroutine(DelayedCheck());
			}
			else
			{
				if(flipable && thelast)
				{
					Vector3 auxpos = transform.position;
					auxpos.y = 1;
					transform.position = auxpos;
					StartCoroutine(FlipCard());
					flipable = false;
				}
				// Clicking a card that is none of playing, base, flipable or last requests a deal,
				// recorded as a true move.
				if(!playing && !thebase && !flipable && !thelast)
				{
					CreateCardsSpider.deal10 = true;
					for(int lcv=0;lcv<104;lcv++)
					{
						CreateCardsSpider.CardsArray[lcv].card.SendMessage("SavePosition");
					}

					CreateCardsSpider.saveGame = true;
					CreateCardsSpider.MovesArray.Push(true);
					lastclicked = transform;
				}
			}


			// Cleared only inside the mycolor 1–2 branch, which also ends every drag.
			thenumber = 0;
			thesuite = 0;
			thecolor = 0;
		}
	}

	IEnumerator FlipCard()
	{
		float startTime = Time.time;
		Quaternion initrotation = transform.rotation;

		GameController.animating = true;
		GetComponent<Rigidbody>().isKinematic = true;
		GetComponent<AudioSource>().clip = flip;
		GetComponent<AudioSource>().pitch = Random.Range(0.75f, 1.5f);
		GetComponent<AudioSource>().volume = UISettings.volumeFX;
		GetComponent<AudioSource>().Play();

		float tanim = CameraControl.timeAnim;

		// Rotation is rebuilt from initrotation each frame rather than accumulated, so the flip
		// ends at exactly -180 degrees.
		while(Time.time < startTime + tanim)
		{
			yield return null;
			float curTime = Time.time - startTime;
			transform.rotation = initrotation;
			transform.Rotate(Vector3.up, -180f * (curTime/tanim));
		}

		transform.rotation = initrotation;
		transform.Rotate(Vector3.up, -180f);
		// droping makes the next collision play a drop sound and freeze the card.
		droping = true;
		GetComponent<Rigidbody>().isKinematic = false;
		GetComponent<Rigidbody>().WakeUp();

		GameController.animating = false;
	}

	IEnumerator MoveCard(Vector3 destino)
	{
		float startTime = Time.time; // Remember the current time
		Vector3 origen = transform.position;

		GameController.animating = true;
		GetComponent<Rigidbody>().isKinematic = true;
		GetComponent<AudioSource>().clip = fly;
		GetComponent<AudioSource>().pitch = Random.Range(0.75f, 1.5f);
		GetComponent<AudioSource>().volume = UISettings.volumeFX;
		// The fly sound plays only for moves longer than 4 units.
		if((transform.position - destino).magnitude > 4f) GetComponent<AudioSource>().Play();

		float tanim = CameraControl.timeAnim;

		while(Time.time < startTime + tanim)
		{
			yield return null;
			float curTime = Time.time - startTime;
			transform.position = Vector3.Lerp(origen, destino, curTime/tanim);
		}

		transform.position = destino;
		droping = true;
		GetComponent<Rigidbody>().isKinematic = false;
		// After the lerp the card is handed to physics with a downward push, so it settles onto
		// its target.
		GetComponent<Rigidbody>().linearVelocity = new Vector3(0, -10, 0);
		GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		GetComponent<Rigidbody>().WakeUp();

		GameController.animating = false;
	}

	/// <summary>
	/// Local-space variant used for cards following a run onto a mycolor 0 base; it plays no sound
	/// and leaves droping unchanged.
	/// </summary>
	IEnumerator MoveCardLocal(Vector3 destino)
	{
		float startTime = Time.time; // Remember the current time
		Vector3 origen = transform.localPosition;

		GameController.animating = true;
		GetComponent<Rigidbody>().isKinematic = true;

		float tanim = CameraControl.timeAnim;

		while(Time.time < startTime + tanim)
		{
			yield return null;
			float curTime = Time.time - startTime;
			transform.localPosition = Vector3.Lerp(origen, destino, curTime/tanim);
		}

		transform.localPosition = destino;
		GetComponent<Rigidbody>().isKinematic = false;
		GetComponent<Rigidbody>().linearVelocity = new Vector3(0, -10, 0);
		GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		GetComponent<Rigidbody>().WakeUp();

		GameController.animating = false;
	}

	IEnumerator DelayedCheck()
	{
		checklenght = true;
		// Each drop counts one move and asks the game to check its state 1 s later; the layout
		// window stays open 3 s in total.
		int mycheck = ++checkcount;
		CreateCardsSpider.movescounter++;

		yield return new WaitForSeconds(1f);
		
		CreateCardsSpider.checkgame = true;

		yield return new WaitForSeconds(2f);
		// Only the latest drop's check closes the window, so an earlier one cannot cut it short.
		if(mycheck == checkcount) checklenght = false;
	}

	void OnCollisionEnter(Collision collisionInfo)
	{
		if(droping)
		{
			// Collisions with the card's own descendants are ignored, so a run landing together
			// sounds once per outside contact.
			foreach(Rigidbody childrb in GetComponentsInChildren(typeof(Rigidbody)))
			{
				if(childrb == collisionInfo.rigidbody)
				{
					return;
				}
			}

			// The drop clip is picked by the current selection set, and the card is frozen once it
			// lands.
			GetComponent<AudioSource>().clip = drops[UISettings.selectionSet];
			GetComponent<AudioSource>().pitch = Random.Range(0.75f, 1.5f);
			GetComponent<AudioSource>().volume = UISettings.volumeFX;
			GetComponent<AudioSource>().Play();
			droping = false;
			
			GetComponent<Rigidbody>().isKinematic = true;
		}
	}

	void ApplyNumber(int tnumber)
	{
		// Incoming -1 is stored as 0.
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

	void MakeLast(bool tlast)
	{
		thelast = tlast;
	}

	void MakeFlipable(bool tflip)
	{
		flipable = tflip;
	}

	void MakeBase(bool tbase)
	{
		thebase = tbase;
	}

	void MakePlaying(bool tplay)
	{
		playing = tplay;
	}

	void MakeHelper(bool thelp)
	{
		helper = thelp;
	}

	void MakeDnsave(bool dnsave)
	{
		// While donotsave is true, SavePosition records nothing for this card.
		donotsave = dnsave;
	}

	void SavePosition()
	{
		if(!donotsave)
		{
			// Set for the duration of the push so a re-entrant SavePosition call cannot record a
			// second snapshot.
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
			kinematics.Push(GetComponent<Rigidbody>().isKinematic);
			donotsave = false;
		}
	}

	IEnumerator TryAutoPlay()
	{
		// Simulates a press on a 13, then one frame later a release with placerange 200, so a
		// matching mycolor 0 base accepts it from across the table.
		if(thenumber == 0 && mynumber == 13 && !grabbing)
		{
			OnMouseDownVR();
			doubleclicked = true;
			placerange = 200f;
			yield return null;
			StartCoroutine(OnMouseUpVR());
		}
	}
}
