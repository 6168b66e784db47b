/*
 * Builds and runs a Klondike solitaire table in Unity. Start creates the stock base, the four
 * foundation bases and 52 card objects, then does one of three things: shuffles and deals a random
 * game, rebuilds a saved one through CreateSavedGame, or fetches a winnable deal from a server.
 * The table state lives in public static fields that code outside this class can reach: the card
 * list, the stock and waste stacks, the three face-up waste cards and the undo stacks. Update
 * polls flags: saveGame persists the board, checkgame tests for a win or runs AutoPlay, and deal3
 * starts DealThree. GetGameState writes the pipe-separated text that CreateSavedGame reads, so a
 * change to one must be mirrored in the other.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Globalization;
using UnityEngine.Networking;

[Serializable]
public class CreateCardsKlondike : MonoBehaviour {
	
	/// <summary>
	/// Hidden template cloned for each of the 52 cards; Start deactivates it so only the clones are
	/// visible.
	/// </summary>
	public GameObject CardSample;
	/// <summary>
	/// Hidden template cloned for the stock base, the four foundation bases and the seven tableau
	/// bases.
	/// </summary>
	public GameObject BaseSample;
	/// <summary>
	/// All 52 cards; after the shuffle the list order is the deal order, and saved games refer to
	/// cards by their index in this list.
	/// </summary>
	public static List<CardClass> CardsArray;
	/// <summary>
	/// Face-down stock holding CardClass values typed as object; DealThree pops from it and refills
	/// it from HelperArray once it is empty.
	/// </summary>
	public static Stack<object> DeckArray;
	/// <summary>
	/// Waste cards pushed aside by later deals; the cards shown on top of the waste are
	/// card1..card3, not entries here.
	/// </summary>
	public static Stack<object> HelperArray;
	/// <summary>
	/// Twelve slots: 0 is the stock base, 1 to 4 are the foundations for suits 1 to 4
	/// (base1..base4), and 5 to 11 are the tableau columns from left to right.
	/// </summary>
	public static List<GameObject> BasesArray;
	/// <summary>
	/// When set, Update runs one win check, or one AutoPlay pass when the game is not won, and then
	/// lowers it again.
	/// </summary>
	public static bool checkgame;
	public static int movescounter=0;
	
	public AudioClip intro;
	public AudioClip finish;
	public AudioClip koin;
	
	public static bool savepositions=false;
	/// <summary>
	/// Request for a stock deal; Update starts DealThree and lowers the flag.
	/// </summary>
	public static bool deal3=false;
	/// <summary>
	/// True while a deal or a saved-game rebuild is running; undo and the space/Return deal are
	/// ignored meanwhile.
	/// </summary>
	public static bool dealing=true;
	/// <summary>
	/// Index in CardsArray of the next card to place during the initial deal; it counts down from
	/// 51 and ends at 23, which leaves indices 0 to 23 for the stock.
	/// </summary>
	public static int dealnum;
	/// <summary>
	/// Horizontal gap between columns: the leftmost column sits at x = 20.45 - 3*2.2 = 13.85, and
	/// column i sits at 13.85 + 2.2*i.
	/// </summary>
	public static float spacing=2.2f;
	/// <summary>
	/// Shifts the rows in z: the top row is at z = 20 - 1 = 19, and the tableau starts at 16.5 - 1
	/// = 15.5.
	/// </summary>
	public static int offy=1;
	
	/// <summary>
	/// Up to three face-up waste cards from the last deal, with card3 on top; Update clears each
	/// one whose object has left layer 11.
	/// </summary>
	public static CardClass card1;
	public static CardClass card2;
	public static CardClass card3;
	
	/// <summary>
	/// Undo history popped by UndoAtUpdate: true marks a stock deal, false a move that only
	/// restores the waste trio; the three card stacks below hold the trio saved with each entry.
	/// </summary>
	public static Stack<bool> MovesArray;
	public static Stack<object> Card1Array;
	public static Stack<object> Card2Array;
	public static Stack<object> Card3Array;
	
	public static GameObject base1;
	public static GameObject base2;
	public static GameObject base3;
	public static GameObject base4;
	
	/// <summary>
	/// Scene name seen on the previous frame; Update compares it with the current one to detect
	/// scene changes.
	/// </summary>
	private string prevlevel;
	private bool loaded=false;
	
	public static bool finished=false;
	
	public static bool saveGame=false;

	public AudioClip undosound;

    /// <summary>
    /// State string taken right after a random deal; after a win it is uploaded when it is longer
    /// than 500 characters.
    /// </summary>
    private string initialGame;
	
	/// <summary>
	/// Card-set number 1 to 6 (UISettings.selectionSet + 1) that picks which material arrays of the
	/// Cards component are used; any other value leaves the renderer materials unchanged.
	/// </summary>
	private int matnumber;
	
	/// <summary>
	/// Object that carries the Cards component with the material arrays; the mobile one is used
	/// when UISettings.mobileCardset is set.
	/// </summary>
	private GameObject cards;

	/// <summary>
	/// Keeps this object through scene loads, then destroys every root object in its scene whose
	/// name contains "Card Klondike".
	/// </summary>
	void Awake () {
		DontDestroyOnLoad(this);
		DeleteOutcast();
	}
	
	/// <summary>
	/// initDone blocks most of Update until a board exists; autoPlayRunning blocks undo while
	/// AutoPlay chains; singleCardSwitched, once set, bars the win upload until Start runs again.
	/// </summary>
	private bool initDone=false;
	private bool autoPlayRunning=false;
	private bool singleCardSwitched=false;
	// Use this for initialization
	void Start () {
	    // Runs on first load and again from Update on each return to the Game scene;
	    // UISettings.startNewGame alone decides between building a new board and recolouring the
	    // existing one.
	    singleCardSwitched = false;
		autoPlayRunning = false;
	    initialGame = "";
		dealing=true;
		 BaseSample.SetActive(false);
		 CardSample.SetActive(false);
		 savepositions=false;
		 deal3=false;
	
	
		prevlevel="Game";
		finished=false;

		if(UISettings.mobileCardset){
			cards = GameObject.Find ("CardsMobile");
		} else {
			cards = GameObject.Find ("Cards");
		}

		Cards cs = (Cards)cards.GetComponent(typeof(Cards));
		
		matnumber=UISettings.selectionSet+1;
		
		if(UISettings.startNewGame){
			initDone=false;
			
			card1=null;
			card2=null;
			card3=null;
			
			// Reset so that checkPPPRegister may charge at most once in this game.
			UIAbout.coincharged=false;
			movescounter=0;
			checkgame=false;
			// Filled with nulls first so each base can be stored at its fixed index.
			BasesArray=new List<GameObject>(12);
			for(int bi=0;bi<12;bi++){
				BasesArray.Add(null);
			}
			GameObject bord=null;
			// Stock base at x = 13.85, z = 19 in the top row; both of its material slots use
			// Bases?[0].
			bord=Instantiate(BaseSample,new Vector3(20.45f-3*spacing, 0f, 20-offy),Quaternion.LookRotation(-Vector3.up));
			bord.transform.Rotate(0,180,0);
			if(matnumber==1){
				bord.GetComponent<Renderer>().materials = new Material[]{cs.Bases1[0],cs.Bases1[0]};
			}
			if(matnumber==2){
				bord.GetComponent<Renderer>().materials = new Material[]{cs.Bases2[0],cs.Bases2[0]};
			}
			if(matnumber==3){
				bord.GetComponent<Renderer>().materials = new Material[]{cs.Bases3[0],cs.Bases3[0]};
			}
			if(matnumber==4){
				bord.GetComponent<Renderer>().materials = new Material[]{cs.Bases4[0],cs.Bases4[0]};
			}
			if(matnumber==5){
				bord.GetComponent<Renderer>().materials = new Material[]{cs.Bases5[0],cs.Bases5[0]};
			}
			if(matnumber==6){
				bord.GetComponent<Renderer>().materials = new Material[]{cs.Bases6[0],cs.Bases6[0]};
			}
			BasesArray[0]=bord;
			bord.SetActive(true);
			bord.transform.parent=transform;
			// The stock base gets colour 4, tableau bases get 3, and foundations get -1 with suits
			// 1 to 4.
			bord.SendMessage("MakeBase",true);
			bord.SendMessage("ApplyNumber",-1);
			bord.SendMessage("ApplySuite",-1);
			bord.SendMessage("ApplyColor",4);
			
			// Foundations take columns 3 to 6 of the top row, at x = 20.45, 22.65, 24.85 and
			// 27.05, each with base material index 1 to 4.
			base1=Instantiate(BaseSample,new Vector3(20.45f-3*spacing+spacing*3, 0f, 20-offy),Quaternion.LookRotation(-Vector3.up));
			base1.transform.Rotate(0,180,0);
			if(matnumber==1){
				base1.GetComponent<Renderer>().materials = new Material[]{cs.Bases1[1],cs.Bases1[1]};
			}
			if(matnumber==2){
				base1.GetComponent<Renderer>().materials = new Material[]{cs.Bases2[1],cs.Bases2[1]};
			}
			if(matnumber==3){
				base1.GetComponent<Renderer>().materials = new Material[]{cs.Bases3[1],cs.Bases3[1]};
			}
			if(matnumber==4){
				base1.GetComponent<Renderer>().materials = new Material[]{cs.Bases4[1],cs.Bases4[1]};
			}
			if(matnumber==5){
				base1.GetComponent<Renderer>().materials = new Material[]{cs.Bases5[1],cs.Bases5[1]};
			}
			if(matnumber==6){
				base1.GetComponent<Renderer>().materials = new Material[]{cs.Bases6[1],cs.Bases6[1]};
			}
			BasesArray[1]=base1;
			base1.SetActive(true);
			base1.transform.parent=transform;
			base1.SendMessage("MakeBase",true);
			base1.SendMessage("ApplyNumber",-1);
			// base1 takes suit 1 and base2..base4 take suits 2..4; AutoPlay and the win check
			// count cards per base in this order.
			base1.SendMessage("ApplySuite",1);
			base1.SendMessage("ApplyColor",-1);
			
			base2=Instantiate(BaseSample,new Vector3(20.45f-3*spacing+spacing*4, 0f, 20-offy),Quaternion.LookRotation(-Vector3.up));
			base2.transform.Rotate(0,180,0);
			if(matnumber==1){
				base2.GetComponent<Renderer>().materials = new Material[]{cs.Bases1[2],cs.Bases1[2]};
			}
			if(matnumber==2){
				base2.GetComponent<Renderer>().materials = new Material[]{cs.Bases2[2],cs.Bases2[2]};
			}
			if(matnumber==3){
				base2.GetComponent<Renderer>().materials = new Material[]{cs.Bases3[2],cs.Bases3[2]};
			}
			if(matnumber==4){
				base2.GetComponent<Renderer>().materials = new Material[]{cs.Bases4[2],cs.Bases4[2]};
			}
			if(matnumber==5){
				base2.GetComponent<Renderer>().materials = new Material[]{cs.Bases5[2],cs.Bases5[2]};
			}
			if(matnumber==6){
				base2.GetComponent<Renderer>().materials = new Material[]{cs.Bases6[2],cs.Bases6[2]};
			}
			BasesArray[2]=base2;
			base2.SetActive(true);
			base2.transform.parent=transform;
			base2.SendMessage("MakeBase",true);
			base2.SendMessage("ApplyNumber",-1);
			base2.SendMessage("ApplySuite",2);
			base2.SendMessage("ApplyColor",-1);
			
			base3=Instantiate(BaseSample,new Vector3(20.45f-3*spacing+spacing*5, 0f, 20-offy),Quaternion.LookRotation(-Vector3.up));
			base3.transform.Rotate(0,180,0);
			if(matnumber==1){
				base3.GetComponent<Renderer>().materials = new Material[]{cs.Bases1[3],cs.Bases1[3]};
			}
			if(matnumber==2){
				base3.GetComponent<Renderer>().materials = new Material[]{cs.Bases2[3],cs.Bases2[3]};
			}
			if(matnumber==3){
				base3.GetComponent<Renderer>().materials = new Material[]{cs.Bases3[3],cs.Bases3[3]};
			}
			if(matnumber==4){
				base3.GetComponent<Renderer>().materials = new Material[]{cs.Bases4[3],cs.Bases4[3]};
			}
			if(matnumber==5){
				base3.GetComponent<Renderer>().materials = new Material[]{cs.Bases5[3],cs.Bases5[3]};
			}
			if(matnumber==6){
				base3.GetComponent<Renderer>().materials = new Material[]{cs.Bases6[3],cs.Bases6[3]};
			}
			BasesArray[3]=base3;
			base3.SetActive(true);
			base3.transform.parent=transform;
			base3.SendMessage("MakeBase",true);
			base3.SendMessage("ApplyNumber",-1);
			base3.SendMessage("ApplySuite",3);
			base3.SendMessage("ApplyColor",-1);
			
			base4=Instantiate(BaseSample,new Vector3(20.45f-3*spacing+spacing*6, 0f, 20-offy),Quaternion.LookRotation(-Vector3.up));
			base4.transform.Rotate(0,180,0);
			if(matnumber==1){
				base4.GetComponent<Renderer>().materials = new Material[]{cs.Bases1[4],cs.Bases1[4]};
			}
			if(matnumber==2){
				base4.GetComponent<Renderer>().materials = new Material[]{cs.Bases2[4],cs.Bases2[4]};
			}
			if(matnumber==3){
				base4.GetComponent<Renderer>().materials = new Material[]{cs.Bases3[4],cs.Bases3[4]};
			}
			if(matnumber==4){
				base4.GetComponent<Renderer>().materials = new Material[]{cs.Bases4[4],cs.Bases4[4]};
			}
			if(matnumber==5){
				base4.GetComponent<Renderer>().materials = new Material[]{cs.Bases5[4],cs.Bases5[4]};
			}
			if(matnumber==6){
				base4.GetComponent<Renderer>().materials = new Material[]{cs.Bases6[4],cs.Bases6[4]};
			}
			
			BasesArray[4]=base4;
			base4.SetActive(true);
			base4.transform.parent=transform;
			base4.SendMessage("MakeBase",true);
			base4.SendMessage("ApplyNumber",-1);
			base4.SendMessage("ApplySuite",4);
			base4.SendMessage("ApplyColor",-1);
	
			
			CardsArray=new List<CardClass>(52);
			for(int bi=0;bi<52;bi++){
				CardsArray.Add(null);
			}
			for(int i=0;i<52;i++){
				CardsArray[i]=new CardClass();
				// Numbers run 2..13 and then 1 within each suit: i = 0 gives (1 % 13) + 1 = 2, i =
				// 11 gives 13, and i = 12 gives (13 % 13) + 1 = 1.
				CardsArray[i].number=(i+1)%13+1;
				// i / 13 is already integer division, so i = 25 gives suit 2; colour is suit % 2 +
				// 1, so suits 1 and 3 get colour 2 and suits 2 and 4 get colour 1.
				CardsArray[i].suite=(int)Mathf.Floor(i/13)+1;
				CardsArray[i].color=(CardsArray[i].suite%2)+1;
				// Every card starts on the stock base, stacked 0.025 apart in height.
				CardsArray[i].card=Instantiate(CardSample,new Vector3(20.45f-3*spacing, (i+1)*0.025f, 20-offy),Quaternion.LookRotation(-Vector3.up));
				
				if(matnumber==1){
					// Slot 0 is the back and slot 1 the face; the face index is (suit-1)*13 +
					// number-1, so the ace of suit 2 uses material 13.
					CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{cs.Backs[0],cs.Materials1[(CardsArray[i].suite-1)*13+CardsArray[i].number-1]};
				}
				if(matnumber==2){
					CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{cs.Backs[1],cs.Materials2[(CardsArray[i].suite-1)*13+CardsArray[i].number-1]};
				}
				if(matnumber==3){
					CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{cs.Backs[2],cs.Materials3[(CardsArray[i].suite-1)*13+CardsArray[i].number-1]};
				}
				if(matnumber==4){
					CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{cs.Backs[3],cs.Materials4[(CardsArray[i].suite-1)*13+CardsArray[i].number-1]};
				}
				if(matnumber==5){
					CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{cs.Backs[4],cs.Materials5[(CardsArray[i].suite-1)*13+CardsArray[i].number-1]};
				}
				if(matnumber==6){
					CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{cs.Backs[5],cs.Materials6[(CardsArray[i].suite-1)*13+CardsArray[i].number-1]};
				}
				CardsArray[i].card.transform.parent=transform;
				CardsArray[i].card.SetActive(true);
				
				CardsArray[i].card.SendMessage("ApplyNumber",CardsArray[i].number);
				CardsArray[i].card.SendMessage("ApplySuite",CardsArray[i].suite);
				CardsArray[i].card.SendMessage("ApplyColor",CardsArray[i].color);
				// Cards start on layer 11, the layer a waste card must keep for Update to go on
				// tracking it; dealt tableau cards move to layer 9.
				CardsArray[i].card.layer=11;
				CardsArray[i].card.GetComponent<Rigidbody>().isKinematic=true;
			}
			// A save made by GetGameState ends with "Klondike", which selects the rebuild;
			// otherwise a winnable deal is fetched or a random one is dealt.
			if(!UISettings.savedGame.Contains("Klondike")){
				if(UISettings.finishable){
					StartCoroutine(GetFinnishableGame());
					// Start returns here, so dealing stays true and autoplay is not started;
					// GetFinnishableGame takes care of both once its rebuild ends.
					return;
				}
				// Shuffle: 1000 times, a random card is appended and removed from its old place;
				// since tb < 52, RemoveAt never hits the copy at the end, so the count stays 52.
				for(int bu=0;bu<1000;bu++){
					int tb=UnityEngine.Random.Range(0,52);
					CardClass t=CardsArray[tb];
					CardsArray.Add(t);
					CardsArray.RemoveAt(tb);
				}
					dealnum=51;
					// Column i gets i+1 cards, 28 in all, taken from the end of the list downward.
					for(int i=0;i<7;i++){
						float posx=20.45f-3*spacing+spacing*i;
						GameObject bord1=null;
						bord1=Instantiate(BaseSample,new Vector3(posx, 0f, 16.5f-offy),Quaternion.LookRotation(-Vector3.up));
						bord1.transform.Rotate(0,180,0);
						if(matnumber==1){
							bord1.GetComponent<Renderer>().materials = new Material[]{cs.Bases1[0],cs.Bases1[0]};
						}
						if(matnumber==2){
							bord1.GetComponent<Renderer>().materials = new Material[]{cs.Bases2[0],cs.Bases2[0]};
						}
						if(matnumber==3){
							bord1.GetComponent<Renderer>().materials = new Material[]{cs.Bases3[0],cs.Bases3[0]};
						}
						if(matnumber==4){
							bord1.GetComponent<Renderer>().materials = new Material[]{cs.Bases4[0],cs.Bases4[0]};
						}
						if(matnumber==5){
							bord1.GetComponent<Renderer>().materials = new Material[]{cs.Bases5[0],cs.Bases5[0]};
						}
						if(matnumber==6){
							bord1.GetComponent<Renderer>().materials = new Material[]{cs.Bases6[0],cs.Bases6[0]};
						}
						// Tableau bases fill BasesArray[5..11].
						BasesArray[5+i]=bord1;
						bord1.transform.parent=transform;
						bord1.SetActive(true);
						bord1.SendMessage("MakeBase",true);
						bord1.SendMessage("ApplyNumber",-1);
						bord1.SendMessage("ApplySuite",-1);
						bord1.SendMessage("ApplyColor",3);
						
						// Each card becomes the child of the card placed before it, and the first
						// card the child of the base, so a column is one parent chain.
						Transform padre=bord1.transform;
						for(int q=0;q<i+1;q++){
							// In columns 3 to 7, an ace or two that would land under the top two
							// cards of its column is swapped with a random card numbered 3 or more
							// from indices 0..dealnum-1, since Range's upper bound is exclusive.
							// For example, column i = 4 holds q = 0..4 and checks q = 0, 1 and 2.
							if(i>1){
								if(q<i-1 && CardsArray[dealnum].number<3){
									int tc=UnityEngine.Random.Range(0,dealnum);
									while(CardsArray[tc].number<3){
										tc=UnityEngine.Random.Range(0,dealnum);
									}
									CardClass tz=CardsArray[tc];
									CardsArray[tc]=CardsArray[dealnum];
									CardsArray[dealnum]=tz;
								}
							}
							// Card q of a column sits one unit lower in z and 0.05 higher than
							// card q-1.
							CardsArray[dealnum].card.transform.position=new Vector3(posx,(q+2)*0.05f,16.5f-offy-q);
							CardsArray[dealnum].card.SendMessage("MakeFlipable",true);
							CardsArray[dealnum].card.SendMessage("MakePlaying",true);
							CardsArray[dealnum].card.transform.parent=padre;
							// The top card of each column is turned face up, marked last and made
							// not flipable.
							if(q==i){
								CardsArray[dealnum].card.transform.Rotate(0,180,0);
								CardsArray[dealnum].card.SendMessage("MakeLast",true);
								CardsArray[dealnum].card.SendMessage("MakeFlipable",false);
							}							
							CardsArray[dealnum].card.layer=9;
							padre=CardsArray[dealnum].card.transform;
							dealnum--;
						}
					}
					DeckArray=new Stack<object>();
					HelperArray=new Stack<object>();
					MovesArray=new Stack<bool>();
					Card1Array=new Stack<object>();
					Card2Array=new Stack<object>();
					Card3Array=new Stack<object>();
					// The 24 cards left (indices 0 to 23) form the stock; CardsArray[23] is pushed
					// last and so is dealt first.
					for(int i=0;i<dealnum+1;i++){
						DeckArray.Push(CardsArray[i]);
					}
					
					GetComponent<AudioSource>().clip = intro;
					GetComponent<AudioSource>().pitch=UnityEngine.Random.Range(0.9f,1.2f);
					GetComponent<AudioSource>().volume=UISettings.volumeFX;
					GetComponent<AudioSource>().Play();
					// Cleared so that a later Start, from a scene return, only recolours the
					// board.
					UISettings.startNewGame=false;
					// Stack.ToArray lists from the top, so the next card to be dealt gets height
					// 0.025 and the bottom card 24*0.025 = 0.6.
					for(int i=0;i<DeckArray.Count;i++){
						float posy=i*0.025f+0.025f;
						Vector3 pos = (DeckArray.ToArray()[i] as CardClass).card.transform.position;
						pos.y=posy;
						(DeckArray.ToArray()[i] as CardClass).card.transform.position=pos;
					}
					initDone=true;

				    // Snapshot of the fresh deal, uploaded by UploadFinnishableGame after a win.
				    initialGame = GetGameState();
			} else {
				CreateSavedGame();
			}
		} else {
			
			// Existing board: the card set may have changed in settings, so every material is
			// applied again.
			for(int bi=0;bi<52;bi++){
				if(matnumber==1){
					CardsArray[bi].card.GetComponent<Renderer>().materials = new Material[]{cs.Backs[0],cs.Materials1[(CardsArray[bi].suite-1)*13+CardsArray[bi].number-1]};
				}
				if(matnumber==2){
					CardsArray[bi].card.GetComponent<Renderer>().materials = new Material[]{cs.Backs[1],cs.Materials2[(CardsArray[bi].suite-1)*13+CardsArray[bi].number-1]};
				}
				if(matnumber==3){
					CardsArray[bi].card.GetComponent<Renderer>().materials = new Material[]{cs.Backs[2],cs.Materials3[(CardsArray[bi].suite-1)*13+CardsArray[bi].number-1]};
				}
				if(matnumber==4){
					CardsArray[bi].card.GetComponent<Renderer>().materials = new Material[]{cs.Backs[3],cs.Materials4[(CardsArray[bi].suite-1)*13+CardsArray[bi].number-1]};
				}
				if(matnumber==5){
					CardsArray[bi].card.GetComponent<Renderer>().materials = new Material[]{cs.Backs[4],cs.Materials5[(CardsArray[bi].suite-1)*13+CardsArray[bi].number-1]};
				}
				if(matnumber==6){
					CardsArray[bi].card.GetComponent<Renderer>().materials = new Material[]{cs.Backs[5],cs.Materials6[(CardsArray[bi].suite-1)*13+CardsArray[bi].number-1]};
				}
			}
			// Bases 0 to 4 use the material index equal to their slot, as at creation; tableau
			// bases use index 0.
			for(int bi=0;bi<5;bi++){
				if(matnumber==1){
					BasesArray[bi].GetComponent<Renderer>().materials = new Material[]{cs.Bases1[bi],cs.Bases1[bi]};
				}
				if(matnumber==2){
					BasesArray[bi].GetComponent<Renderer>().materials = new Material[]{cs.Bases2[bi],cs.Bases2[bi]};
				}
				if(matnumber==3){
					BasesArray[bi].GetComponent<Renderer>().materials = new Material[]{cs.Bases3[bi],cs.Bases3[bi]};
				}
				if(matnumber==4){
					BasesArray[bi].GetComponent<Renderer>().materials = new Material[]{cs.Bases4[bi],cs.Bases4[bi]};
				}
				if(matnumber==5){
					BasesArray[bi].GetComponent<Renderer>().materials = new Material[]{cs.Bases5[bi],cs.Bases5[bi]};
				}
				if(matnumber==6){
					BasesArray[bi].GetComponent<Renderer>().materials = new Material[]{cs.Bases6[bi],cs.Bases6[bi]};
				}
			}
			for(int bi=5;bi<12;bi++){
				if(matnumber==1){
					BasesArray[bi].GetComponent<Renderer>().materials = new Material[]{cs.Bases1[0],cs.Bases1[0]};
				}
				if(matnumber==2){
					BasesArray[bi].GetComponent<Renderer>().materials = new Material[]{cs.Bases2[0],cs.Bases2[0]};
				}
				if(matnumber==3){
					BasesArray[bi].GetComponent<Renderer>().materials = new Material[]{cs.Bases3[0],cs.Bases3[0]};
				}
				if(matnumber==4){
					BasesArray[bi].GetComponent<Renderer>().materials = new Material[]{cs.Bases4[0],cs.Bases4[0]};
				}
				if(matnumber==5){
					BasesArray[bi].GetComponent<Renderer>().materials = new Material[]{cs.Bases5[0],cs.Bases5[0]};
				}
				if(matnumber==6){
					BasesArray[bi].GetComponent<Renderer>().materials = new Material[]{cs.Bases6[0],cs.Bases6[0]};
				}
			}
			initDone=true;

		}
		if(UISettings.autoPlay){
			StartCoroutine(StartAutoPlay());
		}
		dealing=false;
	}

    /// <summary>
    /// Skips saving while a card is held or an animation runs, so no half-moved board is stored;
    /// PlayerPrefs.Save writes the string to disk at once.
    /// </summary>
    void OnApplicationQuit()
    {
        if (!ControlCardKlondike.grabbing && !GameController.animating)
        {
            SaveGame();
            PlayerPrefs.Save();
        }
    }
	
	/// <summary>
	/// Rebuilds a board from UISettings.savedGame on the 52 cards and 5 top bases Start has just
	/// made. It creates the seven tableau bases, restores each card's values, flags, layer and
	/// pose, then the parents, the waste trio and the stock and helper stacks. Any exception, such
	/// as a bad number or a missing field, clears the save and the finishable option and reloads
	/// the Game scene as a new game.
	/// </summary>
	void CreateSavedGame(){
		try{
		for(int i=0;i<7;i++){
			float posx=20.45f-3*spacing+spacing*i;
			Cards cs = (Cards)cards.GetComponent(typeof(Cards));
			GameObject bord1=null;
			bord1=Instantiate(BaseSample,new Vector3(posx, 0f, 16.5f-offy),Quaternion.LookRotation(-Vector3.up));
			bord1.transform.Rotate(0,180,0);
			if(matnumber==1){
				bord1.GetComponent<Renderer>().materials = new Material[]{cs.Bases1[0],cs.Bases1[0]};
			}
			if(matnumber==2){
				bord1.GetComponent<Renderer>().materials = new Material[]{cs.Bases2[0],cs.Bases2[0]};
			}
			if(matnumber==3){
				bord1.GetComponent<Renderer>().materials = new Material[]{cs.Bases3[0],cs.Bases3[0]};
			}
			if(matnumber==4){
				bord1.GetComponent<Renderer>().materials = new Material[]{cs.Bases4[0],cs.Bases4[0]};
			}
			if(matnumber==5){
				bord1.GetComponent<Renderer>().materials = new Material[]{cs.Bases5[0],cs.Bases5[0]};
			}
			if(matnumber==6){
				bord1.GetComponent<Renderer>().materials = new Material[]{cs.Bases6[0],cs.Bases6[0]};
			}
			BasesArray[5+i]=bord1;
			bord1.transform.parent=transform;
			bord1.SetActive(true);
			bord1.SendMessage("MakeBase",true);
			bord1.SendMessage("ApplyNumber",-1);
			bord1.SendMessage("ApplySuite",-1);
			bord1.SendMessage("ApplyColor",3);
		}
		DeckArray=new Stack<object>();
		HelperArray=new Stack<object>();
		MovesArray=new Stack<bool>();
		Card1Array=new Stack<object>();
		Card2Array=new Stack<object>();
		Card3Array=new Stack<object>();
				
		// Fields 0 to 51 are card records in CardsArray order; fields 52 to 54 are the indices of
		// card1..card3 or -1; field 55 is "D" plus the stock count, followed by that many indices,
		// then "H" plus the helper count and its indices.
		String[] tempbag=UISettings.savedGame.Split ("|"[0]);
		ControlCardKlondike mycard=null;
		for(int i=0;i<52;i++){
			Cards cs = (Cards)cards.GetComponent(typeof(Cards));
			mycard=(ControlCardKlondike)CardsArray[i].card.GetComponent(typeof(ControlCardKlondike));
			
			// A record has 16 comma fields: number, suit, colour, five T/F flags, layer, position
			// x y z, Euler angles x y z, and parent.
			String[] tempbag2=tempbag[i].Split (","[0]);
			// The saved number and suit replace those given at creation, so the materials chosen
			// below follow the save.
			mycard.mynumber=Int32.Parse(tempbag2[0]);
			CardsArray[i].number=mycard.mynumber;
			mycard.mysuite=Int32.Parse(tempbag2[1]);
			CardsArray[i].suite=mycard.mysuite;
			mycard.mycolor=Int32.Parse(tempbag2[2]);
			CardsArray[i].color =mycard.mycolor;
			mycard.thelast=ParseBool(tempbag2[3]);
			mycard.flipable=ParseBool(tempbag2[4]);
			mycard.thebase=ParseBool(tempbag2[5]);
			mycard.playing =ParseBool(tempbag2[6]);
			mycard.helper=ParseBool(tempbag2[7]);
			CardsArray[i].card.layer =Int32.Parse(tempbag2[8]);
			float xPos=float.Parse(tempbag2[9],CultureInfo.InvariantCulture);
			Vector3 poscard=CardsArray[i].card.transform.position;
			poscard.x =xPos;
			CardsArray[i].card.transform.position =poscard;
			float yPos=float.Parse(tempbag2[10],CultureInfo.InvariantCulture);
			Vector3 poscard2=CardsArray[i].card.transform.position;
			poscard2.y =yPos;
			CardsArray[i].card.transform.position =poscard2;
			float zPos=float.Parse(tempbag2[11],CultureInfo.InvariantCulture);
			Vector3 poscard3=CardsArray[i].card.transform.position;
			poscard3.z =zPos;
			CardsArray[i].card.transform.position =poscard3;
			float xRot=float.Parse(tempbag2[12],CultureInfo.InvariantCulture);
			Vector3 rotcard=CardsArray[i].card.transform.eulerAngles;
			rotcard.x =xRot;
			CardsArray[i].card.transform.eulerAngles =rotcard;
			float yRot=float.Parse(tempbag2[13],CultureInfo.InvariantCulture);
			Vector3 rotcard2=CardsArray[i].card.transform.eulerAngles;
			rotcard2.y =yRot;
			CardsArray[i].card.transform.eulerAngles =rotcard2;
			float zRot=float.Parse(tempbag2[14],CultureInfo.InvariantCulture);
			Vector3 rotcard3=CardsArray[i].card.transform.eulerAngles;
			rotcard3.z =zRot;
			CardsArray[i].card.transform.eulerAngles =rotcard3;
	
			
			if(matnumber==1){
				CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{cs.Backs[0],cs.Materials1[(CardsArray[i].suite-1)*13+CardsArray[i].number-1]};
			}
			if(matnumber==2){
				CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{cs.Backs[1],cs.Materials2[(CardsArray[i].suite-1)*13+CardsArray[i].number-1]};
			}
			if(matnumber==3){
				CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{cs.Backs[2],cs.Materials3[(CardsArray[i].suite-1)*13+CardsArray[i].number-1]};
			}
			if(matnumber==4){
				CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{cs.Backs[3],cs.Materials4[(CardsArray[i].suite-1)*13+CardsArray[i].number-1]};
			}
			if(matnumber==5){
				CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{cs.Backs[4],cs.Materials5[(CardsArray[i].suite-1)*13+CardsArray[i].number-1]};
			}
			if(matnumber==6){
				CardsArray[i].card.GetComponent<Renderer>().materials = new Material[]{cs.Backs[5],cs.Materials6[(CardsArray[i].suite-1)*13+CardsArray[i].number-1]};
			}
		}
		
		// Parents are set in a second pass because a card's parent card may come later in the
		// list; the positions already set stay in place, since assigning transform.parent keeps
		// the world position.
		for(int i=0;i<52;i++){
			String[] tempbag2=tempbag[i].Split (","[0]);
			String parentofx=tempbag2[15];
			// "N" keeps the current parent, this object, where Start put the card; "B<q>" is
			// BasesArray[q] and "C<q>" is CardsArray[q], so "B7" hangs the card on the third
			// tableau base.
			if(parentofx[0]!="N"[0]){
				if(parentofx[0]=="B"[0]){
					CardsArray[i].card.transform.parent=BasesArray[Int32.Parse(parentofx.Substring(1))].transform;
				}
				if(parentofx[0]=="C"[0]){
					CardsArray[i].card.transform.parent=CardsArray[Int32.Parse(parentofx.Substring(1))].card.transform;
				}
			}
		}
		if(tempbag[52]!="-1"){
			card1=CardsArray[Int32.Parse(tempbag[52])];
		}
		if(tempbag[53]!="-1"){
			card2=CardsArray[Int32.Parse(tempbag[53])];
		}
		if(tempbag[54]!="-1"){
			card3=CardsArray[Int32.Parse(tempbag[54])];
		}
		// For example, with "D24" the stock indices are fields 56 to 79, the helper count sits at
		// field 80, and its indices start at field 81.
		int howMany=Int32.Parse(tempbag[55].Substring(1));
		for(int i=56;i<56+howMany;i++){
			// Indices are stored bottom card first, so pushing them in order puts the saved top
			// card back on top.
			DeckArray.Push(CardsArray[Int32.Parse(tempbag[i])]);
		}
		int howMany2=Int32.Parse(tempbag[56+howMany].Substring(1));
		for(int i=57+howMany;i<57+howMany+howMany2;i++){
			HelperArray.Push(CardsArray[Int32.Parse(tempbag[i])]);
		}
		// Cleared so the same save is not rebuilt again.
		UISettings.savedGame="";
		GetComponent<AudioSource>().clip = intro;
		GetComponent<AudioSource>().pitch=UnityEngine.Random.Range(0.9f,1.2f);
		GetComponent<AudioSource>().volume=UISettings.volumeFX;
		GetComponent<AudioSource>().Play();
		UISettings.startNewGame=false;
		initDone=true;
 		} catch(Exception ex){
 			Debug.Log("Error reading saved game. Restarting a new game.\n"+ex.Message);
 			UISettings.savedGame="";
			UISettings.finishable=false;
			UISettings.startNewGame=true;
			Application.LoadLevel("Game");
		}
		dealing=false;
	}
	
	/// <summary>
	/// Besides PlayerPrefs, the state string stays in UISettings.savedGame; only the clearing path
	/// writes to disk here.
	/// </summary>
	void SaveGame(){
		UISettings.savedGame="";
		// After a win, or once the game has ended for a new one (the trial's end, New Game), the stored
		// save is cleared, so the next launch starts a new game instead of the ended board.
		if(finished || UISettings.startNewGame){
			PlayerPrefs.SetString("SavedGame","");
			PlayerPrefs.Save();
			return;
		}
		 UISettings.savedGame=GetGameState();
		 PlayerPrefs.SetString("SavedGame",UISettings.savedGame);
	}
	
	/// <summary>
	/// Serialises the board in the format CreateSavedGame reads; cards are identified by their
	/// index in CardsArray and matched through their GameObject.
	/// </summary>
	string GetGameState(){
		ControlCardKlondike bcard=null;
		string tempo="";
		for(int i=0;i<52;i++){
				bcard=(ControlCardKlondike)CardsArray[i].card.GetComponent(typeof(ControlCardKlondike));
				tempo+=bcard.mynumber.ToString()+",";
				tempo+=bcard.mysuite.ToString()+",";
				tempo+=bcard.mycolor.ToString()+",";
				tempo+=BoolChar(bcard.thelast)+",";
				tempo+=BoolChar(bcard.flipable)+",";
				tempo+=BoolChar(bcard.thebase)+",";
				tempo+=BoolChar(bcard.playing)+",";
				tempo+=BoolChar(bcard.helper)+",";
				tempo+=CardsArray[i].card.layer.ToString()+",";
				// Rounded to two decimals and written with the invariant culture, so the decimal
				// separator is always '.' and matches the invariant parse in CreateSavedGame.
				tempo+=RoundTwo(CardsArray[i].card.transform.position.x).ToString(CultureInfo.InvariantCulture)+",";
				tempo+=RoundTwo(CardsArray[i].card.transform.position.y).ToString(CultureInfo.InvariantCulture)+",";
				tempo+=RoundTwo(CardsArray[i].card.transform.position.z).ToString(CultureInfo.InvariantCulture)+",";
				tempo+=RoundTwo(CardsArray[i].card.transform.eulerAngles.x).ToString(CultureInfo.InvariantCulture)+",";
				tempo+=RoundTwo(CardsArray[i].card.transform.eulerAngles.y).ToString(CultureInfo.InvariantCulture)+",";
				tempo+=RoundTwo(CardsArray[i].card.transform.eulerAngles.z).ToString(CultureInfo.InvariantCulture)+",";
				// A parent that is neither a base nor a card (this object, for example) is written
				// as N.
				string parent="N";
				for(int q=0;q<12;q++){
					if(CardsArray[i].card.transform.parent==BasesArray[q].transform){
						parent="B"+q.ToString();
					}
				}
				if(parent=="N"){
					for(int q=0;q<52;q++){
						if(CardsArray[i].card.transform.parent==CardsArray[q].card.transform){
							parent="C"+q.ToString();
						}
					}
				}
				tempo+=parent;
				tempo+="|";

		}
		// Index of card1, or -1 when card1 is null; card2 and card3 follow the same way.
		int parentofa=-1;
		for(int i=0;i<52;i++){
			if(card1!=null){
				if(card1.card==CardsArray[i].card){
					parentofa=i;
				}
			}
		}
		tempo+=parentofa.ToString (CultureInfo.InvariantCulture)+"|";
		parentofa=-1;
		for(int i=0;i<52;i++){
			if(card2!=null){
				if(card2.card==CardsArray[i].card){
					parentofa=i;
				}
			}
		}
		tempo+=parentofa.ToString (CultureInfo.InvariantCulture)+"|";
		parentofa=-1;
		for(int i=0;i<52;i++){
			if(card3!=null){
				if(card3.card==CardsArray[i].card){
					parentofa=i;
				}
			}
		}
		tempo+=parentofa.ToString (CultureInfo.InvariantCulture)+"|";

		tempo+="D"+DeckArray.Count.ToString()+"|";
		// ToArray lists from the top, so counting i down writes the bottom card first; a stock of
		// A at the bottom and B on top becomes D2|A|B.
		for(int i=DeckArray.Count-1;i>-1;--i){
			for(int q=0;q<52;q++){
				if((DeckArray.ToArray()[i] as CardClass).card==CardsArray.ToArray()[q].card){
				tempo+=q.ToString()+"|";
				break;	
				}
			}
		}
		tempo+="H"+HelperArray.Count.ToString()+"|";
		for(int i=HelperArray.Count-1;i>-1;--i){
			for(int q=0;q<52;q++){
				if((HelperArray.ToArray()[i] as CardClass).card==CardsArray.ToArray()[q].card){
				tempo+=q.ToString()+"|";
				break;	
				}
			}
		}
		
		// Trailing marker that Start looks for with Contains to recognise a save.
		tempo+="Klondike";
		return tempo;
		
		
	}
	/// <summary>
	/// Any value other than "T", including an empty field, reads as false.
	/// </summary>
	bool ParseBool(string str){
		if(str=="T"){
			return true;
		}
		return false;
	}
	string BoolChar(bool bol){
		if(bol){
			return "T";
		}
		return "F";
	}
	/// <summary>
	/// For example, 13.8543 * 100 = 1385.43 rounds to 1385, and 1385 / 100 gives 13.85.
	/// </summary>
	float RoundTwo(float num){
		return Mathf.Round(num*100)/100;
	}
	
	// Update is called once per frame
	void Update () {
		// The save request is served before the initDone check, so it works even while no board is
		// built.
		if(saveGame){
			saveGame=false;
			SaveGame();
		}
		if(!initDone){
			return;
		}

		// Once single-card mode has been seen on, the flag stays set until Start runs again, and
		// it blocks the win upload.
		if(UISettings.singleCard){
			singleCardSwitched = true;
		}

		// On leaving for another scene the cards and bases are hidden, since this object survives
		// the load.
		if(prevlevel!=Application.loadedLevelName && Application.loadedLevelName!="Game"){
				for(int i=0;i<52;i++){
					if(CardsArray[i].card){
						CardsArray[i].card.SetActive(false);
					}
				}
				for(int i=0;i<12;i++){
					if(BasesArray[i]){
						BasesArray[i].SetActive(false);
					}
				}
		}
		// Returning to the Game scene shows them again and reruns Start to reapply the chosen card
		// set, unless a new game is replacing this object.
		if(prevlevel!=Application.loadedLevelName && Application.loadedLevelName=="Game" && !UISettings.startNewGame){
				for(int i=0;i<52;i++){
						CardsArray[i].card.SetActive(true);
				}
				for(int i=0;i<12;i++){
					BasesArray[i].SetActive(true);
		
				}
				
				Start();
			}
		prevlevel=Application.loadedLevelName;
		
		
		
		if(checkgame && !finished){
				// GetComponentsInChildren also counts the base's own Rigidbody, so each count is 1
				// plus the cards stacked on that foundation; above 13 on all four means 13 cards
				// each.
				int count1=base1.GetComponentsInChildren( typeof(Rigidbody) ).Length;
				int count2=base2.GetComponentsInChildren( typeof(Rigidbody) ).Length;
				int count3=base3.GetComponentsInChildren( typeof(Rigidbody) ).Length;
				int count4=base4.GetComponentsInChildren( typeof(Rigidbody) ).Length;
				if(count1>13 && count2>13 && count3>13 && count4>13){
									finished=true;
									// Only a random deal long enough to be a real snapshot is
									// uploaded, and only if single-card mode was never on.
									if(initialGame.Length>500 && !UISettings.finishable && !singleCardSwitched){
										StartCoroutine(UploadFinnishableGame());
									}
									GetComponent<AudioSource>().clip = finish;
									GetComponent<AudioSource>().pitch=UnityEngine.Random.Range(0.9f,1.2f);
									GetComponent<AudioSource>().volume=UISettings.volumeFX;
									GetComponent<AudioSource>().Play();
									GameOver.showGameOver=true;
									// Set before SaveGame so that the stored save is cleared.
									UISettings.startNewGame=true;
									SaveGame();
									// Cards leave their chains and bases, then go to physics with
									// an explosion centred at (25, -8, 25), radius 50, force 500
									// and upward modifier 3.
									for(int i=0;i<52;i++){
											CardsArray[i].card.transform.parent=transform;
									}
									for(int i=0;i<52;i++){
										CardsArray[i].card.GetComponent<Rigidbody>().useGravity=true;
										CardsArray[i].card.GetComponent<Rigidbody>().isKinematic=false;
										CardsArray[i].card.GetComponent<Rigidbody>().freezeRotation=false;
										CardsArray[i].card.GetComponent<Rigidbody>().constraints=RigidbodyConstraints.None;
										CardsArray[i].card.GetComponent<Rigidbody>().AddExplosionForce(500, new Vector3(25f,-8f,25f), 50f, 3.0f);
									}
								} else{
									if(UISettings.autoPlay){
										AutoPlay();
									}
								}
			checkgame=false;
			// Beyond 19 moves, a player who is neither unlocked nor holding koins is sent to the
			// About scene; a player holding koins runs checkPPPRegister once, at exactly move 20,
			// if no koin was charged this game.
			if(movescounter>19){
				if(UIAbout.unlocked || UIAbout.koins >0){
					if( !UIAbout.coincharged && UIAbout.koins>0 && movescounter==20){
						StartCoroutine(checkPPPRegister());
					}
				} else {
					StartCoroutine(GoToAbout());
				}
			}
		}
		// A waste card that has left layer 11 no longer belongs to the trio.
		if(card1!=null){
			if(card1.card.layer!=11){
				card1=null;
			}
		}
		if(card2!=null){
			if(card2.card.layer!=11){
				card2=null;
			}
		}
		if(card3!=null){
			if(card3.card.layer!=11){
				card3=null;
			}
		}
		// Command keys count as Ctrl.
		bool ctrl=Input.GetKey (KeyCode.LeftCommand) || Input.GetKey (KeyCode.RightCommand) || Input.GetKey (KeyCode.RightControl) || Input.GetKey (KeyCode.LeftControl);
		
		if(!autoPlayRunning){
			if(!finished && !dealing){
				if(Application.loadedLevelName == "Game"){
					if(!ControlCardKlondike.grabbing && !GameController.animating){
						// && binds tighter than ||, so a double tap, U alone, or Ctrl/Command+Z
						// triggers undo.
						if(CameraControl.doubletap || Input.GetKeyDown("u") || Input.GetKeyDown("z") && ctrl){
							UndoAtUpdate();
						}
					}
				}
			}
		}
		if(Input.GetKeyUp ("space") || Input.GetKeyUp (KeyCode.Return)){
			if(!GameController.animating && !dealing){
				// The key clicks the stock base, so the deal is recorded for undo as a click is.
				BasesArray[0].SendMessage("OnMouseUpPR");
			}
		}
		if(deal3){
			dealing=true;
			StartCoroutine(DealThree());
			deal3=false;
		}
	}

	/// <summary>
	/// Turns autoplay off for two seconds, so Update skips AutoPlay while an undo settles.
	/// </summary>
	IEnumerator HaltAutoPlay(){
		UISettings.autoPlay=false;
		yield return new WaitForSeconds(2);
		UISettings.autoPlay=true;
	}
	
	/// <summary>
	/// Logs FOUND for each root object in this object's scene whose name contains "Card Klondike";
	/// DeleteOutcast destroys those objects instead.
	/// </summary>
	void FindOutcast(){
		foreach(GameObject go in gameObject.scene.GetRootGameObjects()){
			if(go.name.Contains("Card Klondike")){
				Debug.Log("FOUND");
			}
		}
	}
	
	void DeleteOutcast(){
		foreach(GameObject go in gameObject.scene.GetRootGameObjects()){
			if(go.name.Contains("Card Klondike")){
				Destroy(go);
			}
		}
	}
	
	/// <summary>
	/// Moves the current waste trio to HelperArray and then either refills an empty stock or deals
	/// up to three new face-up cards, waiting on GameController.animating between steps; it clears
	/// dealing at the end.
	/// </summary>
	IEnumerator DealThree(){
				yield return null;
				// Trio cards still on layer 11 go to HelperArray with card1 first, so card3 ends
				// on top; each is reparented to this object and lowered 4 units, and card1 and
				// card2 release their children.
				if(card1!=null && card1.card.layer==11){
					HelperArray.Push(card1);
					card1.card.transform.parent=transform;
					card1.card.transform.DetachChildren();
					float 	newy=card1.card.transform.position.y-4;
					Vector3 newpos=card1.card.transform.position;
					newpos.y=newy;
					card1.card.transform.position=newpos;
					card1=null;
				}
				if(card2!=null && card2.card.layer==11){
					HelperArray.Push(card2);
					card2.card.transform.parent=transform;
					card2.card.transform.DetachChildren();
					float newy=card2.card.transform.position.y-4;
					Vector3 newpos=card2.card.transform.position;
					newpos.y=newy;
					card2.card.transform.position=newpos;
					card2=null;
				}
				if(card3!=null && card3.card.layer==11){
					HelperArray.Push(card3);
					card3.card.transform.parent=transform;
					float 	newy=card3.card.transform.position.y-4;
					Vector3 newpos=card3.card.transform.position;
					newpos.y=newy;
					card3.card.transform.position=newpos;
					card3=null;
				}
				// An empty stock is refilled from HelperArray; popping reverses the order, so the
				// card pushed first, the first card1 of the pass, is dealt first again.
				if(DeckArray.Count<1){
					int myCount=HelperArray.Count;
					for(int i=0;i<myCount;i++){
						DeckArray.Push (HelperArray.Pop ());
					}
					GetComponent<AudioSource>().clip = intro;
					GetComponent<AudioSource>().pitch=UnityEngine.Random.Range(0.9f,1.2f);
					GetComponent<AudioSource>().volume=UISettings.volumeFX;
					GetComponent<AudioSource>().Play();
					
					// Each card goes back to the stock spot at a rising height, with Euler x 90
					// and y 0, and loses its helper, playing and last flags.
					for(int i=0;i<DeckArray.Count;i++){
						(DeckArray.ToArray()[i] as CardClass).card.transform.parent=transform;
						(DeckArray.ToArray()[i] as CardClass).card.transform.DetachChildren();
						(DeckArray.ToArray()[i] as CardClass).card.transform.position=new Vector3(20.45f-3*spacing,i*0.025f+0.025f,20-offy);
						
						int volteada=90;
						Quaternion newq=(DeckArray.ToArray()[i] as CardClass).card.transform.rotation;
						Vector3 newq2 = newq.eulerAngles;
						newq2.x = volteada;
						newq.eulerAngles = newq2;
						(DeckArray.ToArray()[i] as CardClass).card.transform.rotation=newq;
						volteada=0;
						Quaternion newq3=(DeckArray.ToArray()[i] as CardClass).card.transform.rotation;
						Vector3 newq4 = newq3.eulerAngles;
						newq4.y =volteada;
						newq3.eulerAngles = newq4;
						(DeckArray.ToArray()[i] as CardClass).card.transform.rotation=newq3;
						(DeckArray.ToArray()[i] as CardClass).card.SendMessage("MakeHelper",false);
						(DeckArray.ToArray()[i] as CardClass).card.SendMessage("MakePlaying",false);
						(DeckArray.ToArray()[i] as CardClass).card.SendMessage("MakeLast",false);
					}
					
				} else {

						// card1 rises to height 1.5, moves one column right and flips, then drops
						// to 0.2 once the animation ends.
						if(DeckArray.Count>0){
							card1=(CardClass)DeckArray.Pop();
							float newy=1.5f;
							Vector3 newpos=card1.card.transform.position;
							newpos.y=newy;
							card1.card.transform.position=newpos;
							card1.card.SendMessage("MoveCard",new Vector3(20.45f-3*spacing+spacing*1,1.5f,20-offy));
							card1.card.SendMessage("FlipCard");
							card1.card.SendMessage("MakeHelper",true);
							card1.card.SendMessage("MakePlaying",true);
							while(GameController.animating){
				   				yield return null;
				    		}
							card1.card.SendMessage("MoveCard",new Vector3(20.45f-3*spacing+spacing*1,0.2f,20-offy));
				}
				// In single-card mode only card1 is dealt, and card2 and card3 stay null.
				if(!UISettings.singleCard){
				if(DeckArray.Count>0){
							// card2 lands half a column right of card1, and after its animation
							// becomes card1's child and replaces card1 as the last card.
							card2=(CardClass)DeckArray.Pop();
							float newy=2;
							Vector3 newpos=card2.card.transform.position;
							newpos.y=newy;
							card2.card.transform.position=newpos;
							card2.card.SendMessage("MoveCard",new Vector3(20.45f-3*spacing+spacing*1.5f,2f,20-offy));
							card2.card.SendMessage("FlipCard");
							card2.card.SendMessage("MakeHelper",true);
							card2.card.SendMessage("MakePlaying",true);
							while(GameController.animating){
				   				yield return null;
				    		}
				    		card2.card.transform.parent=card1.card.transform;
				    		card1.card.SendMessage("MakeLast",false);
							card2.card.SendMessage("MoveCardFalling",new Vector3(card2.card.transform.position.x,card2.card.transform.position.y-0.1f,card2.card.transform.position.z));
				}
				if(DeckArray.Count>0){
							// card3, at two columns right and height 2.5, ends on top as the last
							// card and becomes card2's child.
							card3=(CardClass)DeckArray.Pop();
							float newy=2.5f;
							Vector3 newpos=card3.card.transform.position;
							newpos.y=newy;
							card3.card.transform.position=newpos;
							card3.card.SendMessage("MoveCard",new Vector3(20.45f-3*spacing+spacing*2,2.5f,20-offy));
							card3.card.SendMessage("FlipCard");
							card3.card.SendMessage("MakeHelper",true);
							card3.card.SendMessage("MakePlaying",true);
							card3.card.SendMessage("MakeLast",true);
							while(GameController.animating){
				   				yield return null;
				    		}
				    		card3.card.transform.parent=card2.card.transform;
				    		card2.card.SendMessage("MakeLast",false);
							card3.card.SendMessage("MoveCardFalling",new Vector3(card3.card.transform.position.x,card3.card.transform.position.y-0.1f,card3.card.transform.position.z));
				}
				}
		}
		if(UISettings.autoPlay){
			StartCoroutine(StartAutoPlay());
		}
		dealing=false;
	}
	
	/// <summary>
	/// Zeroes the linear and angular velocity of all 12 bases and 52 cards; every slot of
	/// BasesArray must be filled, so it only works after a deal or a rebuild.
	/// </summary>
	public static void StopCards(){
		for(int i=0;i<12;i++){
			BasesArray[i].GetComponent<Rigidbody>().linearVelocity=Vector3.zero;
			BasesArray[i].GetComponent<Rigidbody>().angularVelocity=Vector3.zero;
		}
		for(int i=0;i<52;i++){
			CardsArray[i].card.GetComponent<Rigidbody>().linearVelocity=Vector3.zero;
			CardsArray[i].card.GetComponent<Rigidbody>().angularVelocity=Vector3.zero;

		}
	}
	
	/// <summary>
	/// Finds one card that can go up to a foundation. Each count is 1 plus the cards on that base,
	/// which is the rank the base needs next: an empty base needs 1, and a base holding 1 to 3
	/// needs 4. A candidate must be last and childless, and a waste card must also be one of
	/// card1..card3. The first match gets TryAutoPlay and another pass is queued a second later;
	/// with no match autoPlayRunning is cleared and the chain ends.
	/// </summary>
	private void AutoPlay(){
		autoPlayRunning=true;
		int count1=base1.GetComponentsInChildren( typeof(Rigidbody) ).Length;
		int count2=base2.GetComponentsInChildren( typeof(Rigidbody) ).Length;
		int count3=base3.GetComponentsInChildren( typeof(Rigidbody) ).Length;
		int count4=base4.GetComponentsInChildren( typeof(Rigidbody) ).Length;
		for(int i=0;i<52;i++){
			ControlCardKlondike card=(ControlCardKlondike)CardsArray[i].card.GetComponent(typeof(ControlCardKlondike));
			if(CardsArray[i].number==count1 && CardsArray[i].suite==1 && card.thelast && (CardsArray[i].card.transform.childCount==0)){
				if(!(card.helper) || (card.helper && (( card1!=null && CardsArray[i].number==card1.number && CardsArray[i].suite==card1.suite) || (card2!=null && CardsArray[i].number==card2.number && CardsArray[i].suite==card2.suite) || (card3!=null && CardsArray[i].number==card3.number && CardsArray[i].suite==card3.suite)))){
					if(Application.loadedLevelName == "Game"){
						CardsArray[i].card.SendMessage ("TryAutoPlay");	
					}
					StartCoroutine(DelayedAutoPlay());
					return;
				}
			}
			if(CardsArray[i].number==count2 && CardsArray[i].suite==2 && card.thelast && (CardsArray[i].card.transform.childCount==0)){
				if(!(card.helper) || (card.helper && (( card1!=null && CardsArray[i].number==card1.number && CardsArray[i].suite==card1.suite) || (card2!=null && CardsArray[i].number==card2.number && CardsArray[i].suite==card2.suite) || (card3!=null && CardsArray[i].number==card3.number && CardsArray[i].suite==card3.suite)))){
					if(Application.loadedLevelName == "Game"){
						CardsArray[i].card.SendMessage ("TryAutoPlay");	
					}
					StartCoroutine(DelayedAutoPlay());
					return;
				}
			}
			if(CardsArray[i].number==count3 && CardsArray[i].suite==3 && card.thelast && (CardsArray[i].card.transform.childCount==0)){
				if(!(card.helper) || (card.helper && (( card1!=null && CardsArray[i].number==card1.number && CardsArray[i].suite==card1.suite) || (card2!=null && CardsArray[i].number==card2.number && CardsArray[i].suite==card2.suite) || (card3!=null && CardsArray[i].number==card3.number && CardsArray[i].suite==card3.suite)))){
					if(Application.loadedLevelName == "Game"){
						CardsArray[i].card.SendMessage("TryAutoPlay");	
					}
					StartCoroutine(DelayedAutoPlay());
					return;
				}
			}
			if(CardsArray[i].number==count4 && CardsArray[i].suite==4 && card.thelast && (CardsArray[i].card.transform.childCount==0)){
				if(!(card.helper) || (card.helper && (( card1!=null && CardsArray[i].number==card1.number && CardsArray[i].suite==card1.suite) || (card2!=null && CardsArray[i].number==card2.number && CardsArray[i].suite==card2.suite) || (card3!=null && CardsArray[i].number==card3.number && CardsArray[i].suite==card3.suite)))){
					if(Application.loadedLevelName == "Game"){
						CardsArray[i].card.SendMessage ("TryAutoPlay");	
					}
					StartCoroutine(DelayedAutoPlay());
					return;
				}
			}
		}
		autoPlayRunning=false;
	}
	
	IEnumerator DelayedAutoPlay(){
		yield return new WaitForSeconds(1);
		AutoPlay();
	}
	
	IEnumerator StartAutoPlay(){
		yield return new WaitForSeconds(2);
		AutoPlay();
	}
	
	/// <summary>
	/// Marks a new game and clears the stored save before leaving, then waits for animations to
	/// finish before loading About.
	/// </summary>
	IEnumerator GoToAbout(){
			UISettings.startNewGame=true;
			UISettings.savedGame="";
			PlayerPrefs.SetString("SavedGame",UISettings.savedGame);
			PlayerPrefs.Save();
			while(GameController.animating){
            	yield return null;	
        	}
			Application.LoadLevel("About");
		}
	
	/// <summary>
	/// Asks a server for the koin balance of the key stored under KeyCode, and checks that the
	/// reply names this device. If the value is positive, it confirms a charge with a second
	/// request and deducts one koin locally.
	/// </summary>
	IEnumerator checkPPPRegister(){
		WWWForm form = new WWWForm();
		string cata="null";
		form.AddField("id",cata);
		form.AddField("Key", PlayerPrefs.GetString("KeyCode",""));
		WWW www = new WWW(UIAbout.thepaddress, form);
		yield return www;
		string addr="";
		int thevalue=0;
		if(!string.IsNullOrEmpty(www.error)){
			addr="Error";
		} else {
			addr=www.text;
			// After "<br" is removed, the reply is split on '>': field 1 is the identifier
			// compared below and field 2 the integer value, so "x>ABC>3" gives ABC and 3.
			if(addr!=null && addr!=""){
				addr=addr.Replace("<br","");
				string[] newaddr=addr.Split (">"[0]);
				addr=newaddr[1];
				thevalue=Int32.Parse(newaddr[2]);
			}
		}
		// A second attempt, two seconds later, is made only when the first reply text was null.
		if(addr==null){
			yield return new WaitForSeconds(2);
			www = new WWW(UIAbout.thepaddress, form);
			yield return www;
			if(!string.IsNullOrEmpty(www.error)){
				addr="Error";
			} else {
				addr=www.text;
				if(addr!=null && addr!=""){
					addr=addr.Replace("<br","");
					string[] newaddr=addr.Split (">"[0]);
					addr=newaddr[1];
					thevalue=Int32.Parse(newaddr[2]);
				}
			}
			
		}
		if(addr=="Error"){
			UIAbout.koins=0;
		}
		string[] validaddress=null;
		// The reply identifier must match one of this device's identifiers, upper-case compared:
		// the unique device id on mobile, otherwise one of the values MacFinder.GetMacAddress
		// returns.
		if(PlayIntroSound.mobile){
			validaddress = new string[]{SystemInfo.deviceUniqueIdentifier};
		} else {
			validaddress = MacFinder.GetMacAddress();
		}
		if(Containss(validaddress,addr.ToUpper()) || addr == SystemInfo.deviceUniqueIdentifier){
			// Only when the second request succeeds are koins set to value - 1, the game marked
			// charged and the koin sound played; a value of 0 or less sets koins to 0.
			if(thevalue>0){
				form = new WWWForm();
				cata="null";
				form.AddField("id",cata);
				form.AddField("Key", PlayIntroSound.thecode);
				www = new WWW(UIAbout.theppaddress, form);
				yield return www;
				if(string.IsNullOrEmpty(www.error)){
					UIAbout.koins=thevalue-1;
					UIAbout.coincharged=true;
					GetComponent<AudioSource>().clip = koin;
					GetComponent<AudioSource>().volume=UISettings.volumeFX;
					GetComponent<AudioSource>().Play();
				}
			} else {
				UIAbout.koins=0;
			}
		}
	}

	
	/// <summary>
	/// Plain equality scan without early exit; an empty array gives false.
	/// </summary>
	bool Containss(string[] arreglo,string palabra){
		bool retval=false;
		for(int i=0;i<arreglo.Length;i++){
			if(arreglo[i]==palabra){
				retval=true;
			}
		}
		return retval;
	}
	
	/// <summary>
	/// Posts the snapshot taken after the deal, with the device id and an MD5 of the id plus
	/// "Klondike", and only logs the outcome.
	/// </summary>
	IEnumerator UploadFinnishableGame()
    {
        WWWForm form = new WWWForm();
		string deviceuniqueid=SystemInfo.deviceUniqueIdentifier;
		string originalms = Md5.Md5Sum (deviceuniqueid + "Klondike");
        form.AddField("hash",originalms);
		form.AddField("mac",deviceuniqueid);
        form.AddField("game","Klondike");
        form.AddField("finishable",initialGame);
        using (UnityWebRequest www = UnityWebRequest.Post("https://www.cardgames-server.example/Solitaire/registerFinishable.php", form)){
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success){
                Debug.Log("Error:" + www.error);
            }else{
                Debug.Log("Response: " + www.downloadHandler.text);
            }
        }
    }

    /// <summary>
    /// Fetches a deal known to be winnable; on failure it turns the option off, removes the cards
    /// and bases Start made and reruns Start to deal a random game.
    /// </summary>
    IEnumerator GetFinnishableGame()
    {
        WWWForm form = new WWWForm();
		string deviceuniqueid=SystemInfo.deviceUniqueIdentifier;
		string originalms = Md5.Md5Sum (deviceuniqueid + "Klondike");
        form.AddField("hash",originalms);
		form.AddField("mac",deviceuniqueid);
        form.AddField("game","Klondike");
        using (UnityWebRequest www = UnityWebRequest.Post("https://www.cardgames-server.example/Solitaire/getFinishable.php", form)){
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success){
                Debug.Log("Error:" + www.error);
				UISettings.finishable=false;
				// The cards and bases made for the fetched deal give way to those of a random one.
				for(int i=0;i<52;i++){ Destroy(CardsArray[i].card); }
				for(int i=0;i<5;i++){ Destroy(BasesArray[i]); }
                // With startNewGame still true and finishable now off, Start builds a fresh board
                // and deals a random game.
                Start();
            }else{
                // The reply is read as a save string and rebuilt the same way as a stored game.
                UISettings.savedGame = www.downloadHandler.text;
		CreateSavedGame();
		{// while dealing
			// Start returned before clearing dealing, so this waits until CreateSavedGame clears
			// it before starting autoplay.
			while(dealing){
				yield return null;
			}
			if(UISettings.autoPlay){
				StartCoroutine(StartAutoPlay());
			}
		}
            }
        }
    }
    /// <summary>
    /// Reverses the last stock bookkeeping step recorded in MovesArray and plays the undo sound; it
    /// does not move card objects itself.
    /// </summary>
    public void UndoAtUpdate(){
        if(MovesArray.Count>0){
			if(UISettings.autoPlay){
				StartCoroutine(HaltAutoPlay());
			}
			if(MovesArray.Pop()){
					// An empty waste with no trio is the state DealThree leaves after refilling
					// the stock, so the whole stock goes back to HelperArray.
					if(HelperArray.Count==0 && card1==null && card2 == null &&card3==null){
						int count=DeckArray.Count;
						for(int i=0;i<count;i++){
							HelperArray.Push (DeckArray.Pop ());
						}
					} else {
						// Otherwise the trio returns to the stock card3 first and card1 last, so
						// card1 is dealt first again.
						if(card3!=null){
							DeckArray.Push (card3);
							card3.card.SendMessage ("MakeHelper",false);
							card3.card.SendMessage ("MakePlaying",false);
							card3.card.SendMessage ("MakeLast",false);
							
							card3=null;
						}
						if(card2!=null){
							DeckArray.Push (card2);
							card2.card.SendMessage ("MakeHelper",false);
							card2.card.SendMessage ("MakePlaying",false);
							card2=null;
						}
						if(card1!=null){
							DeckArray.Push (card1);
							card1.card.SendMessage ("MakeHelper",false);
							card1.card.SendMessage ("MakePlaying",false);
							card1=null;
						}
						
					}
						card3=null;
						card2=null;
						card1=null;
						// The trio shown before that deal is restored; DealThree had pushed each
						// of these cards to HelperArray, so one entry is popped per restored card.
						if(Card1Array.Count>0){
							card1=(CardClass)Card1Array.Pop();
						}
						if(Card2Array.Count>0){
							card2=(CardClass)Card2Array.Pop();
						}
						if(Card3Array.Count>0){
							card3=(CardClass)Card3Array.Pop();
						}
						if(card3!=null && HelperArray.Count>0){
							HelperArray.Pop ();
						}
						if(card2!=null && HelperArray.Count>0){
							HelperArray.Pop ();
						}
						if(card1!=null && HelperArray.Count>0){
							HelperArray.Pop ();
						}
			} else {			
				// Each of the three stacks is popped without a check, so a false entry needs one
				// entry, null allowed, in each of them.
				card1=(CardClass)Card1Array.Pop();
				card2=(CardClass)Card2Array.Pop();
				card3=(CardClass)Card3Array.Pop();
				if(card1!=null){
					// Put back on layer 11 so that Update keeps tracking them.
					card1.card.layer=11;
				}
				if(card2!=null){
					card2.card.layer=11;
				}
				if(card3!=null){
					card3.card.layer=11;
				}
			}
				GetComponent<AudioSource>().clip = undosound;
				// Pitch rises by 0.01 per move left, so with 10 moves left it is 1.1.
				float picher=(float)MovesArray.Count*0.01f;
				GetComponent<AudioSource>().pitch=1f+picher;
				GetComponent<AudioSource>().volume=UISettings.volumeFX;
				GetComponent<AudioSource>().Play();
        }
    }
	
	/// <summary>
	/// Undoes the stock state, then starts each card's own UndoMove coroutine on that card's
	/// component.
	/// </summary>
	public void UndoMove(){
		UndoAtUpdate();
		for(int i= 0; i<52; i++){
			ControlCardKlondike au = (ControlCardKlondike)CardsArray[i].card.GetComponent(typeof(ControlCardKlondike));
			au.StartCoroutine(au.UndoMove());
		}
	}

}
