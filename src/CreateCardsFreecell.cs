/*
 * Builds and runs one Freecell table. On a new game it instantiates sixteen bases and 52 cards
 * from two hidden samples, then either shuffles and deals the cards into eight columns or rebuilds
 * a layout from a saved string or a server reply. The static CardsArray and BasesArray lists are
 * the state other scripts share, and their order is also the record order of the string
 * GetGameState writes and CreateSavedGame reads. Each frame Update saves on request, hides or
 * restores the table across scene changes, counts empty bases, detects a win and drives auto-play
 * and undo. The object outlives scene loads, and Start runs again whenever the game scene returns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;
using Unity.Services.Core;
using Unity.Services.Core.Environments;
using UnityEngine.Networking;


[System.Serializable]public class CreateCardsFreecell : MonoBehaviour {

	public GameObject CardSample;
	public GameObject BaseSample;
	/// <summary>
	/// Shared list of all 52 cards. After the shuffle its order is the deal order; index i is also
	/// record i of the save string and the target of a C&lt;i&gt; parent code.
	/// </summary>
	public static List<CardClass> CardsArray;
	/// <summary>
	/// Sixteen slots. Slots 0 to 3 are the suit bases built with ApplySuite 1 to 4, slots 4 to 7
	/// the other top-row bases, and slots 8 to 15 the column bases under the dealt cards. Saved
	/// B&lt;j&gt; parent codes index this list, so the slot order must not change.
	/// </summary>
	public static List<GameObject> BasesArray;
	/// <summary>
	/// When set, the next Update checks for a win or runs auto-play, then clears it.
	/// </summary>
	public static bool checkgame;
	/// <summary>
	/// Horizontal distance between neighbouring slots. The left edge is 20.45 - 3.5 * 2.2 = 12.75,
	/// so slot 7 sits at 12.75 + 7 * 2.2 = 28.15.
	/// </summary>
	public static float spacing = 2.2f;
	/// <summary>
	/// Subtracted from every z coordinate; with 1 the top row lies at z 19 and the columns start at
	/// z 15.5.
	/// </summary>
	public static int offy=1;
	/// <summary>
	/// Compared with 20 in Update, and overwritten by the number parsed from the server reply in
	/// checkPPPRegister.
	/// </summary>
	public static int movescounter;
	/// <summary>
	/// Undo steps still available; UndoAtUpdate does nothing while it is zero and lowers it by one
	/// on each call.
	/// </summary>
	public static int elasticCounter=0;
	/// <summary>
	/// Scene name seen on the previous Update, compared with the current one to detect a scene
	/// change.
	/// </summary>
	private string prevlevel;

	public bool loaded = false;
	/// <summary>
	/// Set once all four suit bases hold 13 cards; it stops further win checks and blocks undo.
	/// </summary>
	public static bool finished = false;
	public static bool savepositions;
	/// <summary>
	/// True while Start builds the table; in the fetched-deal path it stays true until
	/// CreateSavedGame finishes.
	/// </summary>
	public static bool dealing;
	/// <summary>
	/// Index of the next card to deal, counting down from 51.
	/// </summary>
	public static int dealnum;
	/// <summary>
	/// The same objects as BasesArray slots 0 to 3, read directly for the win and auto-play counts.
	/// </summary>
	public static GameObject base1;
	public static GameObject base2;
	public static GameObject base3;
	public static GameObject base4;
	/// <summary>
	/// Recomputed on every Update after the table exists.
	/// </summary>
	public static int emptybases;
	public AudioClip intro;
	public AudioClip finish;
	
	public AudioClip koin;

	/// <summary>
	/// Save request consumed by the next Update.
	/// </summary>
	public static bool saveGame = false;
	
	public AudioClip undosound;
	/// <summary>
	/// State string captured right after a random deal. It stays empty for saved or fetched games,
	/// so only a freshly dealt game qualifies for upload on a win.
	/// </summary>
	private string initialGame = "";
	/// <summary>
	/// Value from 1 to 6 choosing the card set; any other value leaves materials unassigned.
	/// </summary>
	private int matnumber;
	/// <summary>
	/// Scene object whose Cards component supplies every material.
	/// </summary>
	GameObject cards;


	/// <summary>
	/// Until the table exists, Update stops right after the save check.
	/// </summary>
	bool initDone;
	/// <summary>
	/// True while an auto-play chain is pending; undo is refused meanwhile.
	/// </summary>
	bool autoPlayRunning;
	// Use this for initialization
	void Awake() {
		DontDestroyOnLoad (this); //para que el sonido se escuche en todas las escenas
	}
	/// <summary>
	/// Runs at first load and again each time the game scene returns. UISettings.startNewGame
	/// decides between building a fresh table and only reapplying materials to the existing one.
	/// </summary>
	void Start () {
		autoPlayRunning = false;
		initialGame = "";
		// The samples stay hidden, and each instance is activated on its own.
		BaseSample.SetActive(false);
		CardSample.SetActive(false);
		savepositions = false;
		dealing = true;
		prevlevel = "Game";
		finished = false;
		// Mobile and desktop card sets live on different scene objects; the one found supplies all
		// materials below.
		if (UISettings.mobileCardset) cards = GameObject.Find("CardsMobile");
		else cards = GameObject.Find("Cards");
		Cards SetMaterials = cards.GetComponent(typeof(Cards)) as Cards;
		emptybases = 4;
		matnumber = UISettings.selectionSet + 1;
		if (UISettings.startNewGame) {
			initDone = false;
			UIAbout.coincharged = false;
			movescounter = 0;
			elasticCounter = 0;
			checkgame = false;
			// Filled with sixteen nulls first so slots can be assigned by index. Slots 8 to 15
			// stay null until the columns are dealt.
			BasesArray = new List<GameObject>(16);
			for (int i = 0; i < 16; i++) BasesArray.Add(null);

			// Suit bases take x positions 4 to 7 of the top row: base1 lands at 12.75 + 8.8 =
			// 21.55 and base4 at 28.15, all at z 20 - offy.
			base1 = Instantiate(BaseSample, new Vector3(((20.45f - 3.5f*spacing)+(spacing*4)),0,(20-offy)),Quaternion.LookRotation(-Vector3.up));
			// LookRotation(-Vector3.up) points the object's forward axis down. Every base and
			// dealt card then gets the same extra half turn about y.
			base1.transform.Rotate(0,180,0);
			// Suit bases use entries 1 to 4 of the chosen set, one per suit, on both material
			// slots; entry 0 is used by every other base.
			if (matnumber == 1) base1.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases1[1], SetMaterials.Bases1[1]};
			if (matnumber == 2) base1.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases2[1], SetMaterials.Bases2[1]};
			if (matnumber == 3) base1.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases3[1], SetMaterials.Bases3[1]};
			if (matnumber == 4) base1.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases4[1], SetMaterials.Bases4[1]};
			if (matnumber == 5) base1.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases5[1], SetMaterials.Bases5[1]};
			if (matnumber == 6) base1.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases6[1], SetMaterials.Bases6[1]};
			BasesArray[0] = base1;
			base1.SetActive(true);
			base1.transform.parent = this.transform;
			// The messages mark the object as a base with number -1. Suit bases carry their suit
			// and color -1; the other bases carry suit -1 and color 4 (top row) or 3 (columns).
			base1.SendMessage("MakeBase",true);
			base1.SendMessage("ApplyNumber",-1);
			base1.SendMessage("ApplySuite",1);
			base1.SendMessage("ApplyColor",-1);
			
			base2 = Instantiate(BaseSample, new Vector3(((20.45f - 3.5f*spacing)+(spacing*5)),0,(20-offy)),Quaternion.LookRotation(-Vector3.up));
			base2.transform.Rotate(0,180,0);
			if (matnumber == 1) base2.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases1[2], SetMaterials.Bases1[2]};
			if (matnumber == 2) base2.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases2[2], SetMaterials.Bases2[2]};
			if (matnumber == 3) base2.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases3[2], SetMaterials.Bases3[2]};
			if (matnumber == 4) base2.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases4[2], SetMaterials.Bases4[2]};
			if (matnumber == 5) base2.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases5[2], SetMaterials.Bases5[2]};
			if (matnumber == 6) base2.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases6[2], SetMaterials.Bases6[2]};
			BasesArray[1] = base2;
			base2.SetActive(true);
			base2.transform.parent = this.transform;
			base2.SendMessage("MakeBase",true);
			base2.SendMessage("ApplyNumber",-1);
			base2.SendMessage("ApplySuite",2);
			base2.SendMessage("ApplyColor",-1);
			
			base3 = Instantiate(BaseSample, new Vector3(((20.45f - 3.5f*spacing)+(spacing*6)),0,(20-offy)),Quaternion.LookRotation(-Vector3.up));
			base3.transform.Rotate(0,180,0);
			if (matnumber == 1) base3.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases1[3], SetMaterials.Bases1[3]};
			if (matnumber == 2) base3.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases2[3], SetMaterials.Bases2[3]};
			if (matnumber == 3) base3.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases3[3], SetMaterials.Bases3[3]};
			if (matnumber == 4) base3.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases4[3], SetMaterials.Bases4[3]};
			if (matnumber == 5) base3.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases5[3], SetMaterials.Bases5[3]};
			if (matnumber == 6) base3.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases6[3], SetMaterials.Bases6[3]};
			BasesArray[2] = base3;
			base3.SetActive(true);
			base3.transform.parent = this.transform;
			base3.SendMessage("MakeBase",true);
			base3.SendMessage("ApplyNumber",-1);
			base3.SendMessage("ApplySuite",3);
			base3.SendMessage("ApplyColor",-1);
			
			base4 = Instantiate(BaseSample, new Vector3(((20.45f - 3.5f*spacing)+(spacing*7)),0,(20-offy)),Quaternion.LookRotation(-Vector3.up));
			base4.transform.Rotate(0,180,0);
			if (matnumber == 1) base4.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases1[4], SetMaterials.Bases1[4]};
			if (matnumber == 2) base4.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases2[4], SetMaterials.Bases2[4]};
			if (matnumber == 3) base4.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases3[4], SetMaterials.Bases3[4]};
			if (matnumber == 4) base4.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases4[4], SetMaterials.Bases4[4]};
			if (matnumber == 5) base4.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases5[4], SetMaterials.Bases5[4]};
			if (matnumber == 6) base4.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases6[4], SetMaterials.Bases6[4]};
			BasesArray[3] = base4;
			base4.SetActive(true);
			base4.transform.parent = this.transform;
			base4.SendMessage("MakeBase",true);
			base4.SendMessage("ApplyNumber",-1);
			base4.SendMessage("ApplySuite",4);
			base4.SendMessage("ApplyColor",-1);
			
			GameObject newBase = null;
			
			// The four plain top-row bases fill x positions 0 to 3, from 12.75 to 19.35, and take
			// slots 4 to 7.
			newBase = Instantiate(BaseSample, new Vector3(((20.45f - 3.5f*spacing) + (spacing*0)),0,(20-offy)),Quaternion.LookRotation(-Vector3.up));
			newBase.transform.Rotate(0,180,0);
			if (matnumber == 1) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases1[0], SetMaterials.Bases1[0]};
			if (matnumber == 2) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases2[0], SetMaterials.Bases2[0]};
			if (matnumber == 3) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases3[0], SetMaterials.Bases3[0]};
			if (matnumber == 4) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases4[0], SetMaterials.Bases4[0]};
			if (matnumber == 5) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases5[0], SetMaterials.Bases5[0]};
			if (matnumber == 6) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases6[0], SetMaterials.Bases6[0]};
			BasesArray[4] = newBase;
			newBase.SetActive(true);
			newBase.transform.parent = this.transform;
			newBase.SendMessage("MakeBase",true);
			newBase.SendMessage("ApplyNumber",-1);
			newBase.SendMessage("ApplySuite",-1);
			newBase.SendMessage("ApplyColor", 4);

			newBase = Instantiate(BaseSample, new Vector3(((20.45f - 3.5f*spacing) + (spacing*1)),0,(20-offy)),Quaternion.LookRotation(-Vector3.up));
			newBase.transform.Rotate(0,180,0);
			if (matnumber == 1) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases1[0], SetMaterials.Bases1[0]};
			if (matnumber == 2) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases2[0], SetMaterials.Bases2[0]};
			if (matnumber == 3) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases3[0], SetMaterials.Bases3[0]};
			if (matnumber == 4) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases4[0], SetMaterials.Bases4[0]};
			if (matnumber == 5) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases5[0], SetMaterials.Bases5[0]};
			if (matnumber == 6) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases6[0], SetMaterials.Bases6[0]};
			BasesArray[5] = newBase;
			newBase.SetActive(true);
			newBase.transform.parent = this.transform;
			newBase.SendMessage("MakeBase",true);
			newBase.SendMessage("ApplyNumber",-1);
			newBase.SendMessage("ApplySuite",-1);
			newBase.SendMessage("ApplyColor", 4);

			newBase = Instantiate(BaseSample, new Vector3(((20.45f - 3.5f*spacing) + (spacing*2)),0,(20-offy)),Quaternion.LookRotation(-Vector3.up));
			newBase.transform.Rotate(0,180,0);
			if (matnumber == 1) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases1[0], SetMaterials.Bases1[0]};
			if (matnumber == 2) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases2[0], SetMaterials.Bases2[0]};
			if (matnumber == 3) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases3[0], SetMaterials.Bases3[0]};
			if (matnumber == 4) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases4[0], SetMaterials.Bases4[0]};
			if (matnumber == 5) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases5[0], SetMaterials.Bases5[0]};
			if (matnumber == 6) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases6[0], SetMaterials.Bases6[0]};
			BasesArray[6] = newBase;
			newBase.SetActive(true);
			newBase.transform.parent = this.transform;
			newBase.SendMessage("MakeBase",true);
			newBase.SendMessage("ApplyNumber",-1);
			newBase.SendMessage("ApplySuite",-1);
			newBase.SendMessage("ApplyColor", 4);

			newBase = Instantiate(BaseSample, new Vector3(((20.45f - 3.5f*spacing) + (spacing*3)),0,(20-offy)),Quaternion.LookRotation(-Vector3.up));
			newBase.transform.Rotate(0,180,0);
			if (matnumber == 1) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases1[0], SetMaterials.Bases1[0]};
			if (matnumber == 2) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases2[0], SetMaterials.Bases2[0]};
			if (matnumber == 3) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases3[0], SetMaterials.Bases3[0]};
			if (matnumber == 4) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases4[0], SetMaterials.Bases4[0]};
			if (matnumber == 5) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases5[0], SetMaterials.Bases5[0]};
			if (matnumber == 6) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases6[0], SetMaterials.Bases6[0]};
			BasesArray[7] = newBase;
			newBase.SetActive(true);
			newBase.transform.parent = this.transform;
			newBase.SendMessage("MakeBase",true);
			newBase.SendMessage("ApplyNumber",-1);
			newBase.SendMessage("ApplySuite",-1);
			newBase.SendMessage("ApplyColor", 4);
			
			CardsArray = new List<CardClass>(52);
			for (int i = 0; i < 52; i++) CardsArray.Add(null);
			
			for (int i = 0; i < 52; i++) {
				CardsArray[i] = new CardClass();
				// The number cycles so each suit gets 1 to 13 once: i = 0 gives 2, i = 11 gives
				// 13, and i = 12 wraps to 1.
				CardsArray[i].number = ((i+1) % 13) + 1;
				// i/13 is already integer division, so indices 0 to 12 are suit 1 and indices 39
				// to 51 are suit 4.
				CardsArray[i].suite = ((int)Mathf.Floor(i/13)) + 1;
				// Odd suits get color 2 and even suits color 1, so suits 1 and 3 share a color, as
				// do suits 2 and 4.
				CardsArray[i].color = (CardsArray[i].suite % 2) + 1;
				// All cards start in one pile at the first top-row x position, each 0.025 higher
				// than the one before, until dealing moves them.
				CardsArray[i].card = Instantiate(CardSample, new Vector3(((20.45f - 3.5f*spacing)+(spacing*0)),((i+1)*0.025f),(20-offy)),Quaternion.LookRotation(-Vector3.up));
				CardsArray[i].card.SetActive(true);
				// The face index is (suite-1)*13 + number-1, so the ace of suit 2 maps to 13 and
				// the king of suit 4 to 51. Backs holds one back per set.
				if (matnumber == 1) CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Backs[0], SetMaterials.Materials1[(CardsArray[i].suite-1)*13 + CardsArray[i].number-1]};
				if (matnumber == 2) CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Backs[1], SetMaterials.Materials2[(CardsArray[i].suite-1)*13 + CardsArray[i].number-1]};
				if (matnumber == 3) CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Backs[2], SetMaterials.Materials3[(CardsArray[i].suite-1)*13 + CardsArray[i].number-1]};
				if (matnumber == 4) CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Backs[3], SetMaterials.Materials4[(CardsArray[i].suite-1)*13 + CardsArray[i].number-1]};
				if (matnumber == 5) CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Backs[4], SetMaterials.Materials5[(CardsArray[i].suite-1)*13 + CardsArray[i].number-1]};
				if (matnumber == 6) CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Backs[5], SetMaterials.Materials6[(CardsArray[i].suite-1)*13 + CardsArray[i].number-1]};
				CardsArray[i].card.transform.parent = this.transform;
				CardsArray[i].card.SendMessage("ApplyNumber",CardsArray[i].number);
				CardsArray[i].card.SendMessage("ApplySuite",CardsArray[i].suite);
				CardsArray[i].card.SendMessage("ApplyColor",CardsArray[i].color);
				// Undealt cards use layer 11; dealing switches them to 9, and a restored game
				// takes the layer from the save.
				CardsArray[i].card.layer=11;
				// Kinematic cards ignore physics until the win scatters them.
				CardsArray[i].card.GetComponent<Rigidbody>().isKinematic = true;
			}
			float posx = 0;
			// A saved Freecell state always ends with the word Freecell, so any other text leads
			// to a new deal.
			if (UISettings.savedGame.Contains("Freecell") == false)
			{
				// A fetched deal replaces the random one. Start returns here before startNewGame,
				// initDone and dealing are updated, and GetFinnishableGame completes them.
				if (UISettings.finishable == true)
				{
					StartCoroutine(GetFinnishableGame());
					return;
				}
				// Each pass appends a random card and then removes it at its old index. Add runs
				// first and the index is below 52, so the copy at the end survives and the card
				// moves to the back.
				for (int t = 0; t < 1000; t++) {
					int thisone = UnityEngine.Random.Range(0,52);
					CardClass temp = CardsArray[thisone];
					CardsArray.Add(temp);
					CardsArray.RemoveAt(thisone);
				}
				dealnum = 51;
				// Columns 0 to 3 get seven cards and columns 4 to 7 get six. That is 28 + 24 = 52,
				// which takes dealnum exactly from 51 down past 0.
				for (int a = 0; a < 8; a++) {
					posx = ((20.45f - 3.5f*spacing)+(spacing*a));
					// Column bases sit on a second row at z 16.5 - offy and fill slots 8 to 15.
					newBase = Instantiate(BaseSample, new Vector3(posx,0,(16.5f-offy)), Quaternion.LookRotation(-Vector3.up));
					newBase.transform.Rotate(0,180,0);
					if (matnumber == 1) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases1[0], SetMaterials.Bases1[0]};
					if (matnumber == 2) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases2[0], SetMaterials.Bases2[0]};
					if (matnumber == 3) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases3[0], SetMaterials.Bases3[0]};
					if (matnumber == 4) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases4[0], SetMaterials.Bases4[0]};
					if (matnumber == 5) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases5[0], SetMaterials.Bases5[0]};
					if (matnumber == 6) newBase.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases6[0], SetMaterials.Bases6[0]};
					BasesArray[8+a] = newBase;
					newBase.SetActive(true);
					newBase.transform.parent = this.transform;
					newBase.SendMessage("MakeBase",true);
					newBase.SendMessage("ApplyNumber",-1);
					newBase.SendMessage("ApplySuite",-1);
					newBase.SendMessage("ApplyColor", 3);
					Transform bbparent = null;
					int cardsincol = 7;
					if (a > 3) cardsincol = 6;
					for (int b = 0; b < cardsincol; b++) {
						// Card b of a column sits b lower in z and 0.05 higher in y per step. With
						// offy 1, the third card (b = 2) of column 0 is at (12.75, 0.15, 13.5).
						CardsArray[dealnum].card.transform.position = new Vector3(posx, (b+1) * 0.05f, 16.5f-offy-b);
						CardsArray[dealnum].card.transform.Rotate(0,180,0);
						// Only the bottom card of each column gets MakeLast.
						if (b == cardsincol-1) CardsArray[dealnum].card.SendMessage("MakeLast",true);
						// The first card hangs from the column base and each later card from the
						// card above it. Moving a card's transform therefore also moves every card
						// stacked on it.
						if (b == 0) CardsArray[dealnum].card.transform.parent = newBase.transform;
						else CardsArray[dealnum].card.transform.parent = bbparent;
						CardsArray[dealnum].card.layer=9;
						bbparent = CardsArray[dealnum].card.transform;
						dealnum--;
					}
				}

				GetComponent<AudioSource>().clip = intro;
				// Each deal plays the intro clip at a random pitch between 0.75 and 1.5.
				GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.75f,1.5f);
				GetComponent<AudioSource>().volume = UISettings.volumeFX;
				GetComponent<AudioSource>().Play();
				UISettings.startNewGame = false;
				initDone = true;
				// Captured after the whole deal, so it holds the starting layout that
				// UploadFinnishableGame later sends.
				initialGame = GetGameState();
			}
			else
			{
				CreateSavedGame();
			}
		}
		else {
			// Returning to the game scene keeps the existing objects and only reapplies materials,
			// since the card set may have been changed in another scene.
			for (int i = 0; i < 52; i++) {
				if (matnumber == 1) CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Backs[0], SetMaterials.Materials1[(CardsArray[i].suite-1)*13 + CardsArray[i].number-1]};
				if (matnumber == 2) CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Backs[1], SetMaterials.Materials2[(CardsArray[i].suite-1)*13 + CardsArray[i].number-1]};
				if (matnumber == 3) CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Backs[2], SetMaterials.Materials3[(CardsArray[i].suite-1)*13 + CardsArray[i].number-1]};
				if (matnumber == 4) CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Backs[3], SetMaterials.Materials4[(CardsArray[i].suite-1)*13 + CardsArray[i].number-1]};
				if (matnumber == 5) CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Backs[4], SetMaterials.Materials5[(CardsArray[i].suite-1)*13 + CardsArray[i].number-1]};
				if (matnumber == 6) CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{SetMaterials.Backs[5], SetMaterials.Materials6[(CardsArray[i].suite-1)*13 + CardsArray[i].number-1]};
			}
			for (int i = 0; i < 4; i++) {
				if (matnumber == 1)BasesArray[i].GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases1[i+1], SetMaterials.Bases1[i+1]};
				if (matnumber == 2)BasesArray[i].GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases2[i+1], SetMaterials.Bases2[i+1]};
				if (matnumber == 3)BasesArray[i].GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases3[i+1], SetMaterials.Bases3[i+1]};
				if (matnumber == 4)BasesArray[i].GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases4[i+1], SetMaterials.Bases4[i+1]};
				if (matnumber == 5)BasesArray[i].GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases5[i+1], SetMaterials.Bases5[i+1]};
				if (matnumber == 6)BasesArray[i].GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases6[i+1], SetMaterials.Bases6[i+1]};
			}
			for (int i =4; i < 16; i++) {
				if (matnumber == 1)BasesArray[i].GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases1[0], SetMaterials.Bases1[0]};
				if (matnumber == 2)BasesArray[i].GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases2[0], SetMaterials.Bases2[0]};
				if (matnumber == 3)BasesArray[i].GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases3[0], SetMaterials.Bases3[0]};
				if (matnumber == 4)BasesArray[i].GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases4[0], SetMaterials.Bases4[0]};
				if (matnumber == 5)BasesArray[i].GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases5[0], SetMaterials.Bases5[0]};
				if (matnumber == 6)BasesArray[i].GetComponent<Renderer>().materials = new Material[]{SetMaterials.Bases6[0], SetMaterials.Bases6[0]};
			}
			initDone = true;
		}

		// The fetched-deal path returned earlier and never gets here, so GetFinnishableGame starts
		// auto-play itself.
		if (UISettings.autoPlay) StartCoroutine(StartAutoPlay());
		dealing = false;
	}

	/// <summary>
	/// Nothing is saved while a card is held or an animation runs, so a half-finished move is never
	/// stored. Otherwise the save is flushed to disk at once.
	/// </summary>
	void OnApplicationQuit() {
		if (!ControlCardFreecell.grabbing && !GameController.animating) {
			SaveGame();
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Builds the eight column bases, then restores every card from UISettings.savedGame. The
	/// string needs at least 52 '|'-separated records, each with 14 comma fields in GetGameState
	/// order. Any parse or index failure lands in the catch, which drops the save and reloads the
	/// game scene for a new deal.
	/// </summary>
	void CreateSavedGame()
	{
		try
		{
			// The column bases match those of a fresh deal, so B8 to B15 parent codes resolve to
			// the same slots.
			for (int i = 0; i < 8; i++) {
				var posx = ((20.45f - 3.5f*spacing)+(spacing*i));
				GameObject newBase = Instantiate(BaseSample, new Vector3(posx,0,(16.5f-offy)), Quaternion.LookRotation(-Vector3.up));
				newBase.transform.Rotate(0,180,0);
				if (matnumber == 1) newBase.GetComponent<Renderer>().materials = new Material[]{cards.GetComponent<Cards>().Bases1[0], cards.GetComponent<Cards>().Bases1[0]};
				if (matnumber == 2) newBase.GetComponent<Renderer>().materials = new Material[]{cards.GetComponent<Cards>().Bases2[0], cards.GetComponent<Cards>().Bases2[0]};
				if (matnumber == 3) newBase.GetComponent<Renderer>().materials = new Material[]{cards.GetComponent<Cards>().Bases3[0], cards.GetComponent<Cards>().Bases3[0]};
				if (matnumber == 4) newBase.GetComponent<Renderer>().materials = new Material[]{cards.GetComponent<Cards>().Bases4[0], cards.GetComponent<Cards>().Bases4[0]};
				if (matnumber == 5) newBase.GetComponent<Renderer>().materials = new Material[]{cards.GetComponent<Cards>().Bases5[0], cards.GetComponent<Cards>().Bases5[0]};
				if (matnumber == 6) newBase.GetComponent<Renderer>().materials = new Material[]{cards.GetComponent<Cards>().Bases6[0], cards.GetComponent<Cards>().Bases6[0]};
				BasesArray[8+i] = newBase;
				newBase.SetActive(true);
				newBase.transform.parent = this.transform;
				newBase.SendMessage("MakeBase",true);
				newBase.SendMessage("ApplyNumber",-1);
				newBase.SendMessage("ApplySuite",-1);
				newBase.SendMessage("ApplyColor", 3);
			}
			// The trailing Freecell word becomes a 53rd part that the loop never reads.
			string[] savedcards = UISettings.savedGame.Split('|');
			ControlCardFreecell controlscript = null;
			for (int i = 0; i < 52; i++) {
				controlscript = CardsArray[i].card.GetComponent(typeof(ControlCardFreecell)) as ControlCardFreecell;
				string[] cardproperties = savedcards[i].Split(',');
				// Fields 0 to 2 go to both the card script and CardsArray, keeping the two in
				// agreement.
				controlscript.mynumber = int.Parse(cardproperties[0]);
				CardsArray[i].number = controlscript.mynumber;
				controlscript.mysuite = int.Parse(cardproperties[1]);
				CardsArray[i].suite = controlscript.mysuite;
				controlscript.mycolor = int.Parse(cardproperties[2]);
				CardsArray[i].color = controlscript.mycolor;
				// Fields 3 to 5 are read by ParseBool, so any text but T reads as false.
				controlscript.thelast = ParseBool(cardproperties[3]);
				controlscript.thebase = ParseBool(cardproperties[4]);
				controlscript.helper = ParseBool(cardproperties[5]);
				CardsArray[i].card.layer = int.Parse(cardproperties[6]);

				// Coordinates are parsed with the invariant culture, as they were written, so a
				// decimal point reads the same under any device locale.
				float newx = float.Parse(cardproperties[7], CultureInfo.InvariantCulture);
				Vector3 newpos = CardsArray[i].card.transform.position;
				newpos.x = newx;
				CardsArray[i].card.transform.position = newpos;

				float newy = float.Parse(cardproperties[8], CultureInfo.InvariantCulture);
				Vector3 newpos2 = CardsArray[i].card.transform.position;
				newpos2.y = newy;
				CardsArray[i].card.transform.position = newpos2;

				float newz = float.Parse(cardproperties[9], CultureInfo.InvariantCulture);
				Vector3 newpos3 = CardsArray[i].card.transform.position;
				newpos3.z = newz;
				CardsArray[i].card.transform.position = newpos3;

				// Fields 10 to 12 restore the euler angles one axis at a time, like the position
				// above.
				float newRX = float.Parse(cardproperties[10], CultureInfo.InvariantCulture);
				Vector3 newrot = CardsArray[i].card.transform.eulerAngles;
				newrot.x = newRX;
				CardsArray[i].card.transform.eulerAngles = newrot;

				float newRY = float.Parse(cardproperties[11], CultureInfo.InvariantCulture);
				Vector3 newrot2 = CardsArray[i].card.transform.eulerAngles;
				newrot2.y = newRY;
				CardsArray[i].card.transform.eulerAngles = newrot2;

				float newRZ = float.Parse(cardproperties[12], CultureInfo.InvariantCulture);
				Vector3 newrot3 = CardsArray[i].card.transform.eulerAngles;
				newrot3.z = newRZ;
				CardsArray[i].card.transform.eulerAngles = newrot3;

				// Materials are applied only after number and suit are restored, because the face
				// index depends on them.
				if (matnumber == 1) CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{cards.GetComponent<Cards>().Backs[0], cards.GetComponent<Cards>().Materials1[(CardsArray[i].suite-1)*13 + CardsArray[i].number-1]};
				if (matnumber == 2) CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{cards.GetComponent<Cards>().Backs[1], cards.GetComponent<Cards>().Materials2[(CardsArray[i].suite-1)*13 + CardsArray[i].number-1]};
				if (matnumber == 3) CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{cards.GetComponent<Cards>().Backs[2], cards.GetComponent<Cards>().Materials3[(CardsArray[i].suite-1)*13 + CardsArray[i].number-1]};
				if (matnumber == 4) CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{cards.GetComponent<Cards>().Backs[3], cards.GetComponent<Cards>().Materials4[(CardsArray[i].suite-1)*13 + CardsArray[i].number-1]};
				if (matnumber == 5) CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{cards.GetComponent<Cards>().Backs[4], cards.GetComponent<Cards>().Materials5[(CardsArray[i].suite-1)*13 + CardsArray[i].number-1]};
				if (matnumber == 6) CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{cards.GetComponent<Cards>().Backs[5], cards.GetComponent<Cards>().Materials6[(CardsArray[i].suite-1)*13 + CardsArray[i].number-1]};
			}
			// Parents are set in a second pass because a C<j> code can name a card with a higher
			// index. Setting transform.parent keeps each card's world position, so the positions
			// restored above stay put.
			for (int i = 0; i < 52; i++) {
				string[] cardproperties = savedcards[i].Split(',');
				string cardparent = cardproperties[13];
				// N records no base or card parent; such a card stays a child of this object.
				if(cardparent[0] != 'N'){
					if(cardparent[0] == 'B')CardsArray[i].card.transform.parent = BasesArray[int.Parse(cardparent.Substring(1))].transform;
					if(cardparent[0] == 'C')CardsArray[i].card.transform.parent = CardsArray[int.Parse(cardparent.Substring(1))].card.transform;
				}
			}
			// Cleared so a later new game does not rebuild from the same string.
			UISettings.savedGame = "";

			GetComponent<AudioSource>().clip = intro;
			GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.9f,1.2f);
			GetComponent<AudioSource>().volume = UISettings.volumeFX;
			GetComponent<AudioSource>().Play();
			UISettings.startNewGame = false;
			initDone = true;
		}
		catch (Exception ex)
		{
			// Any bad field sends the player to a fresh random deal; the broken save is discarded.
			Debug.Log("Error reading saved game. Restarting a new game.\n" + ex.Message);
			UISettings.savedGame = "";
			UISettings.finishable = false;
			UISettings.startNewGame = true;
			Application.LoadLevel("Game");
		}
		// Reached after both success and failure.
		dealing = false;
	}

	/// <summary>
	/// Stores the current state in the SavedGame preference. Once the game is won or a new one is
	/// pending it stores an empty string instead, so a finished table is never restored. Only the
	/// empty case calls PlayerPrefs.Save here.
	/// </summary>
	void SaveGame() {
		UISettings.savedGame = "";
		if (finished || UISettings.startNewGame) {
			PlayerPrefs.SetString("SavedGame",UISettings.savedGame);
			PlayerPrefs.Save();
			return;
		}
		
		UISettings.savedGame = GetGameState();
		
		PlayerPrefs.SetString("SavedGame",UISettings.savedGame);
	}

	/// <summary>
	/// Writes 52 records, each ending with '|', then the word Freecell. A record holds number,
	/// suit, color, three T/F flags, layer, position xyz, euler xyz and a parent code, in the order
	/// CreateSavedGame reads them.
	/// </summary>
	string GetGameState() {
		ControlCardFreecell controlscript = null;
		string gameString = "";
		for (int i = 0; i < 52; i++) {
			controlscript = CardsArray[i].card.GetComponent(typeof(ControlCardFreecell)) as ControlCardFreecell;
			gameString+=controlscript.mynumber.ToString() + ",";
			gameString+=controlscript.mysuite.ToString() + ",";
			gameString+=controlscript.mycolor.ToString() + ",";
			gameString+=BoolChar(controlscript.thelast) + ",";
			gameString+=BoolChar(controlscript.thebase) + ",";
			gameString+=BoolChar(controlscript.helper) + ",";
			gameString+=CardsArray[i].card.layer.ToString() + ",";
			// Positions and angles are rounded to two decimals, so 12.7501 is written as 12.75.
			gameString+=RoundTwo(CardsArray[i].card.transform.position.x).ToString(CultureInfo.InvariantCulture) + ",";
			gameString+=RoundTwo(CardsArray[i].card.transform.position.y).ToString(CultureInfo.InvariantCulture) + ",";
			gameString+=RoundTwo(CardsArray[i].card.transform.position.z).ToString(CultureInfo.InvariantCulture) + ",";
			gameString+=RoundTwo(CardsArray[i].card.transform.eulerAngles.x).ToString(CultureInfo.InvariantCulture) + ",";
			gameString+=RoundTwo(CardsArray[i].card.transform.eulerAngles.y).ToString(CultureInfo.InvariantCulture) + ",";
			gameString+=RoundTwo(CardsArray[i].card.transform.eulerAngles.z).ToString(CultureInfo.InvariantCulture) + ",";
			// The parent is coded as B<j> for a base slot, C<j> for a card index, or N otherwise.
			// Bases are checked first, and the cards are searched only when no base matches.
			string parentbase = "N";
			for (int j = 0; j < 16; j++) {
				if (CardsArray[i].card.transform.parent == BasesArray[j].transform) parentbase = "B"+j.ToString();
			}
			if (parentbase == "N")
			{
				for (int j = 0; j < 52; j++) {
					if (CardsArray[i].card.transform.parent == CardsArray[j].card.transform) parentbase = "C"+j.ToString();
				}
			}
			gameString+=parentbase;
			gameString+="|";
		}
		// CreateSavedGame is used only when the stored string contains this word.
		gameString+="Freecell";
		return gameString;
	}

	/// <summary>
	/// Only exactly T is true; lowercase or empty text gives false.
	/// </summary>
	private bool ParseBool(string str)
	{
	   if (str == "T") return true;
	   else return false;
	}

	string BoolChar(bool bol) {
		if (bol) return "T";
		return "F";
	}
	
	/// <summary>
	/// Rounds to hundredths: 3.14159 * 100 = 314.159, rounded to 314 and divided back to 3.14.
	/// </summary>
	float RoundTwo(float num) {
		return Mathf.Round(num * 100.0f) / 100.0f;
	}
	
	// Update is called once per frame
	void Update () {
		//save the game if saveGame is true
		if (saveGame) {
			// Cleared before saving, so each request saves once.
			saveGame=false;
			SaveGame();
		}

		// Nothing below runs until a table has been built or restored.
		if (!initDone) return;
		
		//if not in game scene, deactivate cards and bases
		int i = 0;
		// Leaving for another scene hides all cards and bases; they survive with this object
		// because of DontDestroyOnLoad in Awake.
		if (prevlevel != Application.loadedLevelName && Application.loadedLevelName != "Game") {
			for (i = 0; i < 52; i++) if (CardsArray[i].card) CardsArray[i].card.SetActive(false);
			for (i = 0; i < 16; i++) if (BasesArray[i]) BasesArray[i].SetActive(false);
		}
		if (prevlevel != Application.loadedLevelName && Application.loadedLevelName == "Game") { 	//reactivate cards and bases
			if (UISettings.startNewGame) return;	//a new game replaces this object
			// Back in the game scene with the same game, the objects are shown again and Start
			// takes its else branch to reapply materials.
			for (i = 0; i < 52; i++) CardsArray[i].card.SetActive(true);
			for (i = 0; i < 16; i++) BasesArray[i].SetActive(true);
			Start();
		}
		// Stored so the two scene-change checks fire once per change.
		prevlevel = Application.loadedLevelName;


		// A base with no cards reports only its own Rigidbody, hence the count of 1. Slots 0 to 3
		// are skipped, so only plain top-row bases and column bases count.
		emptybases = 0;
		for (i = 4; i < 16; i++) {
			if (BasesArray[i].GetComponentsInChildren(typeof(Rigidbody)).Length == 1) emptybases++;
		}

		if (checkgame && !finished) {
			// The counts include the base itself, so more than 13 means 13 cards.
			int total1 = base1.GetComponentsInChildren(typeof(Rigidbody)).Length;
			int total2 = base2.GetComponentsInChildren(typeof(Rigidbody)).Length;
			int total3 = base3.GetComponentsInChildren(typeof(Rigidbody)).Length;
			int total4 = base4.GetComponentsInChildren(typeof(Rigidbody)).Length;
			
			
			if (total1 > 13 && total2 > 13 && total3 > 13 && total4 > 13) {
				finished = true;
				
				// Only a game dealt at random in this run has a filled initialGame, and fetched
				// games are excluded by the finishable check.
				if (initialGame.Length > 500 && !UISettings.finishable)
				{
					StartCoroutine(UploadFinnishableGame());
				}
				
				GetComponent<AudioSource>().clip = finish;
				GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.9f,1.2f);
				GetComponent<AudioSource>().volume = UISettings.volumeFX;
				GetComponent<AudioSource>().Play();
				GameOver.showGameOver = true;
				// startNewGame is set before SaveGame, so the save written here is empty.
				UISettings.startNewGame = true;
				SaveGame();
				
				// Each card sheds its children and becomes a free rigidbody, then gets pushed from
				// (25, -8, 25), below the table, with radius 50 and upward modifier 3.
				for (i = 0; i < 52; i++) {
					CardsArray[i].card.transform.DetachChildren();
					CardsArray[i].card.GetComponent<Rigidbody>().useGravity = true;
					CardsArray[i].card.GetComponent<Rigidbody>().isKinematic = false;
					CardsArray[i].card.GetComponent<Rigidbody>().freezeRotation = false;
					CardsArray[i].card.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
					CardsArray[i].card.GetComponent<Rigidbody>().AddExplosionForce(500.0f, new Vector3(25,-8,25), 50, 3.0f);
				}
				// Moving every card under this object afterwards keeps cards from dragging one
				// another while they fly.
				for (i = 0; i < 52; i++) {
					CardsArray[i].card.transform.parent = this.transform;
				}
			}
			else {
				// Auto-play is tried after every move check that does not end the game.
				if (UISettings.autoPlay) AutoPlay();
			}
			checkgame = false;
			
			// From move 20 on, players with unlocked set or koins above zero start
			// checkPPPRegister only at exactly 20 moves and only until coincharged is set. All
			// others are sent through GoToAbout, which abandons the game.
			if (movescounter > 19) {
				if (UIAbout.unlocked || UIAbout.koins > 0) {
					if (!UIAbout.coincharged && UIAbout.koins > 0 && movescounter == 20) {
						StartCoroutine (checkPPPRegister());
					}
				}
				else {
					StartCoroutine(GoToAbout());
				}
			}
		}

		// Command keys count as Control, so both Ctrl+Z and Cmd+Z undo.
		bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
		// Undo runs only in the game scene, with nothing held or animating, no auto-play chain
		// pending and the game not won. A double tap, U or Ctrl/Cmd+Z starts it.
		if (!autoPlayRunning && !finished && Application.loadedLevelName == "Game" && !ControlCardFreecell.grabbing && !GameController.animating)
		{
			if (CameraControl.doubletap || Input.GetKeyDown("u") || (Input.GetKeyDown("z") && ctrl))
			{
				UndoAtUpdate();
			}
		}
	}

	/// <summary>
	/// Turns auto-play off for two seconds, then sets it back to true regardless of its value
	/// before the call.
	/// </summary>
	IEnumerator HaltAutoPlay()
	{
		UISettings.autoPlay = false;
		yield return new WaitForSeconds(2);
		UISettings.autoPlay = true;
	}

	/// <summary>
	/// Zeroes linear and angular velocity on all 16 bases and 52 cards. Both lists must be fully
	/// filled, so a dealt table is required.
	/// </summary>
	public static void StopCards() {
		for (int i = 0; i < 16; i++) {
			BasesArray[i].GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
			BasesArray[i].GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		}
		for (int i = 0; i < 52; i++) {
			CardsArray[i].card.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
			CardsArray[i].card.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		}
	}

	/// <summary>
	/// Finds at most one card per call that fits on a suit base and asks that card to move itself.
	/// </summary>
	void AutoPlay() {
		autoPlayRunning = true;
		int t1 = base1.GetComponentsInChildren(typeof(Rigidbody)).Length;
		int t2 = base2.GetComponentsInChildren(typeof(Rigidbody)).Length;
		int t3 = base3.GetComponentsInChildren(typeof(Rigidbody)).Length;
		int t4 = base4.GetComponentsInChildren(typeof(Rigidbody)).Length;
		
		for (int i=0; i < 52; i++) {
			ControlCardFreecell cardscript = CardsArray[i].card.GetComponent(typeof(ControlCardFreecell)) as ControlCardFreecell;
			// The count under a suit base is its cards plus one, so the next playable number
			// equals it. An empty base (count 1) takes an ace; a base holding 1 to 4 (count 5)
			// takes a 5. The card must also be flagged last and have no child.
			if (CardsArray[i].number == t1 && CardsArray[i].suite == 1 && cardscript.thelast && CardsArray[i].card.transform.childCount == 0) {
				if (Application.loadedLevelName == "Game") CardsArray[i].card.SendMessage("TryAutoPlay");
				// One card moves per frame: the scan repeats next frame through DelayedAutoPlay,
				// and autoPlayRunning stays true until a scan finds nothing.
				StartCoroutine(DelayedAutoPlay());
				return;
			}
			if (CardsArray[i].number == t2 && CardsArray[i].suite == 2 && cardscript.thelast && CardsArray[i].card.transform.childCount == 0) {
				if (Application.loadedLevelName == "Game") CardsArray[i].card.SendMessage("TryAutoPlay");
				StartCoroutine(DelayedAutoPlay());
				return;
			}
			if (CardsArray[i].number == t3 && CardsArray[i].suite == 3 && cardscript.thelast && CardsArray[i].card.transform.childCount == 0) {
				if (Application.loadedLevelName == "Game") CardsArray[i].card.SendMessage("TryAutoPlay");
				StartCoroutine(DelayedAutoPlay());
				return;
			}
			if (CardsArray[i].number == t4 && CardsArray[i].suite == 4 && cardscript.thelast && CardsArray[i].card.transform.childCount == 0) {
				if (Application.loadedLevelName == "Game") CardsArray[i].card.SendMessage("TryAutoPlay");
				StartCoroutine(DelayedAutoPlay());
				return;
			}
		}
		autoPlayRunning = false;
	}

	/// <summary>
	/// Waits one frame so the previous card's move can register before the next scan.
	/// </summary>
	IEnumerator DelayedAutoPlay()
	{
		yield return null;
		AutoPlay();
	}

	/// <summary>
	/// Waits two seconds after setup before the first auto-play scan.
	/// </summary>
	IEnumerator StartAutoPlay()
	{
		yield return new WaitForSeconds(2);
		AutoPlay();
	}

	/// <summary>
	/// Marks a new game and erases the stored save before leaving. It then waits until no animation
	/// runs before loading the About scene.
	/// </summary>
	IEnumerator GoToAbout() {
		UISettings.startNewGame = true;
		UISettings.savedGame = "";
		PlayerPrefs.SetString("SavedGame", UISettings.savedGame);
		PlayerPrefs.Save();
		while (GameController.animating)
		yield return null;
		Application.LoadLevel("About");
	}

	/// <summary>
	/// Posts the stored KeyCode preference to UIAbout.thepaddress and reads an identifier and a
	/// count from the reply. If the identifier matches this device, a second post to
	/// UIAbout.theppaddress sets koins to the count minus one.
	/// </summary>
	IEnumerator checkPPPRegister() {

		movescounter = 0;
		string response = "";

		WWWForm form = new WWWForm ();
		form.AddField ("id", "null");
		form.AddField ("Key", PlayerPrefs.GetString("KeyCode",""));
		WWW w = new WWW(UIAbout.thepaddress, form);
		yield return w;
		if (!string.IsNullOrEmpty (w.error)) {
			response = "Error";
		} else {
			response = w.text;
			if (response != null && response != "") {
				// After removing every "<br", the reply is split on '>': part 1 becomes response
				// and part 2 the new movescounter. For example, "a<br>B<br>7" becomes "a>B>7",
				// giving response B and count 7.
				response = response.Replace ("<br", "");
				string[] thewordsall = response.Split (">"[0]);
				response = thewordsall [1];
				movescounter = int.Parse (thewordsall [2]);
			}
		}

		// A second request follows, after two seconds, only when the first succeeded with no text.
		if (response == null) {
			yield return new WaitForSeconds (2);
			w = new WWW(UIAbout.thepaddress, form);
			yield return w;
			if (!string.IsNullOrEmpty (w.error)) {
				response = "Error";
			} else {
				response = w.text;
				if (response != null && response != "") {
					response = response.Replace ("<br", "");
					string[] thewordsall = response.Split (">"[0]);
					response = thewordsall [1];
					movescounter = int.Parse (thewordsall [2]);
				}
			}
		}

		// A network error on the last request zeroes koins.
		if (response == "Error") {
			UIAbout.koins = 0;
		}

		string[] allMacs = null;
		// On mobile the list holds only the device identifier; elsewhere it comes from
		// MacFinder.GetMacAddress.
		if (PlayIntroSound.mobile) allMacs = new string[]{UnityEngine.SystemInfo.deviceUniqueIdentifier};
		else allMacs = MacFinder.GetMacAddress();

		// The upper-cased reply must equal an entry of the list, or the reply as is must equal the
		// device identifier.
		if (Containss(allMacs, response.ToUpper()) || response == UnityEngine.SystemInfo.deviceUniqueIdentifier) {
			// A parsed count below 1 zeroes koins without the second request.
			if (movescounter < 1) {
				UIAbout.koins = 0;
			}
			else {
				form = new WWWForm ();
				form.AddField ("id", "null");
				form.AddField ("Key", PlayIntroSound.thecode);
				// Only a successful second post updates koins and sets coincharged, which keeps
				// Update from starting this check again.
				w = new WWW(UIAbout.theppaddress, form);
				yield return w;
				if (string.IsNullOrEmpty (w.error)) {
					UIAbout.koins = movescounter - 1;
					UIAbout.coincharged = true;
					GetComponent<AudioSource>().clip = koin;
					GetComponent<AudioSource>().volume = UISettings.volumeFX;
					GetComponent<AudioSource>().Play();
				}
			}

		}
	}

	/// <summary>
	/// Scans every entry without stopping early and compares with exact, case-sensitive equality.
	/// </summary>
	private bool Containss(string[] arreglo, string palabra) {
		bool salida = false;
		for (int i=0; i<arreglo.Length; i++) {
			if (arreglo[i] == palabra) {
				salida = true;
			}
		}
		return salida;
	}

	/// <summary>
	/// Posts a hash, the device identifier, the game name and the starting layout in initialGame.
	/// The result is only logged, and the request is disposed either way.
	/// </summary>
	IEnumerator UploadFinnishableGame()
	{	

		WWWForm form = new WWWForm ();
		string thehash = SystemInfo.deviceUniqueIdentifier;
		// The hash field is Md5.Md5Sum of the device identifier joined with a fixed word;
		// GetFinnishableGame sends the same value.
		string thehash2 = Md5.Md5Sum (thehash + "Klondike");
		form.AddField ("hash", thehash2);
		form.AddField ("mac", thehash);
		form.AddField ("game", "Freecell");
		form.AddField ("finishable", initialGame);
		
		var post = UnityEngine.Networking.UnityWebRequest.Post("https://www.solitaire.example/Solitaire/registerFinishable.php", form);

		yield return post.SendWebRequest();
		if (post.result != UnityEngine.Networking.UnityWebRequest.Result.Success){
			Debug.Log("Error:"+post.error);
		} else {
			Debug.Log ("Response: " + post.downloadHandler.text);
		}
		post.Dispose();
	}

	/// <summary>
	/// Asks the server for a deal in save-string format and builds it with CreateSavedGame. On
	/// failure it discards the objects built so far and deals at random instead.
	/// </summary>
	IEnumerator GetFinnishableGame()
	{	

		WWWForm form = new WWWForm ();
		string thehash = SystemInfo.deviceUniqueIdentifier;
		string thehash2 = Md5.Md5Sum (thehash + "Klondike");
		form.AddField ("hash", thehash2);
		form.AddField ("mac", thehash);
		form.AddField ("game", "Freecell");

		var post = UnityEngine.Networking.UnityWebRequest.Post("https://www.solitaire.example/Solitaire/getFinishable.php", form);

		yield return post.SendWebRequest();
		if (post.result != UnityEngine.Networking.UnityWebRequest.Result.Success){
			Debug.Log("Error:"+post.error);
			UISettings.finishable = false;
			// The cards and bases made for the fetched deal give way to those of a random one.
			for (int i = 0; i < 52; i++) Destroy(CardsArray[i].card);
			// Only slots 0 to 7 exist here, since Start returned before dealing columns. Start
			// then runs again with startNewGame still true and finishable false, so it deals at
			// random.
			for (int i = 0; i < 8; i++) Destroy(BasesArray[i]);
			Start();
		} else {
			// The reply is used as a save string, so it must follow the GetGameState format.
			UISettings.savedGame = post.downloadHandler.text;
			CreateSavedGame();
			while (dealing) yield return null;
			// CreateSavedGame clears dealing before it returns, so the wait ends at once.
			// Auto-play starts here because Start returned before its own call.
			if (UISettings.autoPlay) StartCoroutine(StartAutoPlay());
		}
		post.Dispose();
	}

	/// <summary>
	/// Plays the undo sound and uses up one undo step; the pitch rises by 0.01 per remaining step,
	/// so with elasticCounter 5 it plays at 1.05. Auto-play is paused for two seconds so it does
	/// not act at once.
	/// </summary>
	public void UndoAtUpdate()
	{
		if (elasticCounter > 0) {
			if (UISettings.autoPlay) StartCoroutine(HaltAutoPlay());
			GetComponent<AudioSource>().clip = undosound;
			float pitchRise = elasticCounter * 0.01f;
			GetComponent<AudioSource>().pitch = 1 + pitchRise;
			GetComponent<AudioSource>().volume = UISettings.volumeFX;
			GetComponent<AudioSource>().Play();
			elasticCounter--;
		}
	}

	/// <summary>
	/// Calls UndoAtUpdate, then starts each card's own UndoMove coroutine on that card's component,
	/// so each runs under its card rather than under this object. The card coroutines start even
	/// when elasticCounter was already zero.
	/// </summary>
	public void UndoMove() {
		UndoAtUpdate();
		for (int i = 0; i < 52; i++) {
			ControlCardFreecell controlscript = CardsArray[i].card.GetComponent(typeof(ControlCardFreecell)) as ControlCardFreecell;
			controlscript.StartCoroutine(controlscript.UndoMove());
		}
	}
}
