/*
 * Builds and runs a Canfield solitaire table in Unity. It creates 52 card objects and nine bases,
 * then either shuffles and deals a new game or rebuilds one from the saved text state or from a
 * deal fetched from a server. Most state is static and shared with the per-card
 * ControlCardCanfield scripts, which read and change CardsArray, the deck and helper stacks, the
 * three dealt-card slots and the undo stacks. Start deals or restores the table, Update watches
 * for a win, undo keys and deal requests, and DealThree turns deck cards face up into the slots.
 * GetGameState and CreateSavedGame write and read one pipe-separated format, so their field orders
 * must change together.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable CS0169
[Serializable]
public class CreateCardsCanfield : MonoBehaviour {

    /// <summary>
    /// Template cloned for every card. Start hides it so that only the active clones are seen.
    /// </summary>
    public GameObject CardSample;
    /// <summary>
    /// Template cloned for all nine bases: the stock, four foundations and four tableau bases.
    /// </summary>
    public GameObject BaseSample;
    /// <summary>
    /// Tint for the foundation number mark on the desktop card set, indexed by
    /// UISettings.selectionSet (0 to 5).
    /// </summary>
    public Color[] numberColor;
    /// <summary>
    /// Same as numberColor, used when UISettings.mobileCardset is set.
    /// </summary>
    public Color[] numberColorMobile;
    /// <summary>
    /// All 52 cards in deal order after the shuffle. Save strings and the card1 to card3 indices
    /// refer to positions in this list, so it must not be reordered once dealing is done.
    /// </summary>
    public static List<CardClass> CardsArray;
    /// <summary>
    /// Stock stack of CardClass values, held as object and cast back on use. The top of the stack
    /// is the next card DealThree turns over.
    /// </summary>
    public static Stack<object> DeckArray;
    /// <summary>
    /// Cards that were face up in earlier deals and are now covered. DealThree pushes the old slot
    /// cards here, and when the stock runs out they are pushed back into DeckArray.
    /// </summary>
    public static Stack<object> HelperArray;
    /// <summary>
    /// Nine slots: 0 is the stock base, 1 to 4 are the foundations for suits 1 to 4 (base1 to
    /// base4), and 5 to 8 are the tableau bases.
    /// </summary>
    public static List<GameObject> BasesArray;
    /// <summary>
    /// Set elsewhere after a move. Update then runs the win check and autoplay once and clears it.
    /// </summary>
    public static bool checkgame = false;
    /// <summary>
    /// Move count kept by other scripts. Update compares it with 19 and 20 to decide on the koin
    /// check or the switch to the About level.
    /// </summary>
    public static int movescounter=0;
    public AudioClip intro;
    public AudioClip finish;
    public AudioClip koin;
    public static bool savepositions = false;
    /// <summary>
    /// Request flag. Update starts DealThree when it is set and clears it in the same frame.
    /// </summary>
    public static bool deal3 = false;
    /// <summary>
    /// True while the table is being built or cards are being dealt. Undo, key deals and new deal
    /// requests are ignored while it is set.
    /// </summary>
    public static bool dealing = false;
    /// <summary>
    /// During the initial deal, the index in CardsArray of the next card to place. It counts down
    /// from 51, so the cards left below it form the stock.
    /// </summary>
    public static int dealnum;
    /// <summary>
    /// Horizontal distance between columns. With 2.2, the stock sits at x 13.85 (20.45 - 6.6) and
    /// the foundations at 20.45, 22.65, 24.85 and 27.05.
    /// </summary>
    public static float spacing = 2.2f;
    /// <summary>
    /// Subtracted from every row's z position, so the stock row lies at z 19, the tableau at 15.5
    /// and the reserve at 14.5.
    /// </summary>
    public static int offy = 1;
    /// <summary>
    /// Face-up card from the latest deal. With three-card deals, card2 is parented to card1 and
    /// card3 to card2, so card3 is the one on top.
    /// </summary>
    public static CardClass card1;
    public static CardClass card2;
    public static CardClass card3;
    /// <summary>
    /// One entry per undoable move. True marks a stock deal, which UndoAtUpdate reverses by moving
    /// cards between the stacks.
    /// </summary>
    public static Stack<bool> MovesArray;
    /// <summary>
    /// The value of card1 before each move, pushed alongside MovesArray. Card2Array and Card3Array
    /// do the same, so all four stacks must stay the same depth.
    /// </summary>
    public static Stack<object> Card1Array;
    public static Stack<object> Card2Array;
    public static Stack<object> Card3Array;
    /// <summary>
    /// Foundations for suits 1 to 4. The win check and AutoPlay read how many Rigidbody children
    /// each holds.
    /// </summary>
    public static GameObject base1;
    public static GameObject base2;
    public static GameObject base3;
    public static GameObject base4;
    /// <summary>
    /// Name of the level seen in the last Update. A change in it triggers the hide or reshow logic.
    /// </summary>
    string prevlevel;
    public bool loaded;
	/// <summary>
	/// Set once all four foundations are full. It blocks further win checks, undo and deals, and
	/// makes SaveGame store an empty state.
	/// </summary>
	public static bool finished;
	/// <summary>
	/// Rank of the starter card that opens every foundation (1 to 13). It sets the number shown on
	/// the foundations and the marks, and the build order AutoPlay follows.
	/// </summary>
	public static int firstnumber = 0;
	
	/// <summary>
	/// Request flag set elsewhere. Update saves on the next frame and clears it.
	/// </summary>
	public static bool saveGame = false;
    public AudioClip undosound;
    /// <summary>
    /// Prefab for the number mark placed just in front of each foundation.
    /// </summary>
    public GameObject numbermarkpref;
    /// <summary>
    /// One material per rank, indexed by firstnumber - 1. The chosen one is tinted and shared by
    /// all four marks.
    /// </summary>
    public Material[] numbermaterial;

    /// <summary>
    /// State string taken right after a random deal. It is sent to the server on a win when it is
    /// longer than 500 characters.
    /// </summary>
    private string initialGame;
    /// <summary>
    /// Latches true once single-card dealing has been seen in this game. It then stops the won deal
    /// from being uploaded.
    /// </summary>
    private bool singleCardSwitched = false;
    /// <summary>
    /// Card set number 1 to 6, equal to UISettings.selectionSet + 1. It picks which Cards material
    /// arrays are used.
    /// </summary>
    private int matnumber;
    /// <summary>
    /// Scene object that holds the Cards component with the material arrays for the active card
    /// set.
    /// </summary>
    private GameObject cards;
    /// <summary>
    /// False until the table is fully built. Update does nothing beyond the save request until
    /// then.
    /// </summary>
    private bool initDone;

    void Awake () {
		// Keeps this object and everything parented to it alive across level loads. This is why
		// Start can reuse CardsArray when no new game is asked for.
		DontDestroyOnLoad(this);
	}

    // Use this for initialization
    void Start()
    {
        singleCardSwitched = false;
        initialGame = "";
        // Raised for the whole setup. It is cleared at the end of Start, by CreateSavedGame, or
        // after a fetched deal is built.
        dealing=true;
        BaseSample.SetActive(false);
        CardSample.SetActive(false);

        savepositions = false;
        deal3 = false;

        prevlevel = "Game";

        finished = false;

        // The mobile and desktop card sets are separate scene objects, each with its own Cards
        // component of materials.
        if (UISettings.mobileCardset)
        {
            cards=GameObject.Find("CardsMobile");
        }
        else
        {
            cards=GameObject.Find("Cards");
        }
        
        Cards cs = (Cards)cards.GetComponent(typeof(Cards));
        // Example: selectionSet 2 gives matnumber 3, so cs.Bases3, cs.Materials3 and cs.Backs[2]
        // are used below.
        matnumber=UISettings.selectionSet+1;

        // New game: build all objects from scratch. Otherwise the existing persistent cards only
        // get their materials refreshed.
        if (UISettings.startNewGame)
        {
			initDone = false;

            // Clears the dealt-card slots from any earlier game, because they are static and
            // outlive the level.
            card1 = null;
            card2 = null;
            card3 = null;
            UIAbout.coincharged = false;
			movescounter=0;
			checkgame = false;
            // Filled with null first, so bases can be assigned by index in any order.
            BasesArray = new List<GameObject>(9);
			for(int i=0;i<9;i++)
            {
                BasesArray.Add(null);
            }
			
            GameObject tempb = null;
            // Stock base at x 13.85 and z 19. LookRotation(-up) with the extra 180-degree turn
            // lays it flat, matching the orientation given to the cards.
            tempb = Instantiate(BaseSample, new Vector3(20.45f - 3 * spacing, 0.0f ,(20-offy)), Quaternion.LookRotation(-Vector3.up));
			tempb.transform.Rotate(0.0f, 180.0f, 0.0f);
			// Only one branch matches matnumber. The stock base uses entry 0 of the chosen
			// base-material array in both material slots.
			if(matnumber==1)
			{
				tempb.GetComponent<Renderer>().materials = new Material[] { cs.Bases1[0], cs.Bases1[0] };
			}
			if(matnumber==2)
			{
				tempb.GetComponent<Renderer>().materials = new Material[] { cs.Bases2[0], cs.Bases2[0] };
			}
			if(matnumber==3)
			{
				tempb.GetComponent<Renderer>().materials = new Material[] { cs.Bases3[0], cs.Bases3[0] };
			}
			if(matnumber==4)
			{
				tempb.GetComponent<Renderer>().materials = new Material[] { cs.Bases4[0], cs.Bases4[0] };
			}
			if(matnumber==5)
			{
				tempb.GetComponent<Renderer>().materials = new Material[] { cs.Bases5[0], cs.Bases5[0] };
			}
			if(matnumber==6)
			{
				tempb.GetComponent<Renderer>().materials = new Material[] { cs.Bases6[0], cs.Bases6[0] };
			}

			BasesArray[0] = tempb;
            tempb.SetActive(true);
			tempb.transform.parent = this.transform;
            // Base identity for the scripts on the base: no number and no suit, with color code 4.
            // The foundations below use suits 1 to 4 and color -1, and the tableau bases use color
            // 3.
            tempb.SendMessage("MakeBase", true);
            tempb.SendMessage("ApplyNumber", -1);
            tempb.SendMessage("ApplySuite", -1);
            tempb.SendMessage("ApplyColor", 4);	

            // First foundation, three columns right of the stock at x 20.45. Foundations k = 1 to
            // 4 sit at spacing*(k+2) from the stock and use material entry k.
            base1 = Instantiate(BaseSample, new Vector3(20.45f - 3 * spacing + spacing*3, 0.0f, (20 - offy)), Quaternion.LookRotation(-Vector3.up));
            base1.transform.Rotate(0.0f, 180.0f, 0.0f);
			if(matnumber==1)
			{
				base1.GetComponent<Renderer>().materials = new Material[] { cs.Bases1[1], cs.Bases1[1] };
			}
			if(matnumber==2)
			{
				base1.GetComponent<Renderer>().materials = new Material[] { cs.Bases2[1], cs.Bases2[1] };
			}
			if(matnumber==3)
			{
				base1.GetComponent<Renderer>().materials = new Material[] { cs.Bases3[1], cs.Bases3[1] };
			}
			if(matnumber==4)
			{
				base1.GetComponent<Renderer>().materials = new Material[] { cs.Bases4[1], cs.Bases4[1] };
			}
			if(matnumber==5)
			{
				base1.GetComponent<Renderer>().materials = new Material[] { cs.Bases5[1], cs.Bases5[1] };
			}
			if(matnumber==6)
			{
				base1.GetComponent<Renderer>().materials = new Material[] { cs.Bases6[1], cs.Bases6[1] };
			}
			
			BasesArray[1] = base1;
            base1.SetActive(true);
			base1.transform.parent = this.transform;            //fem fills del mazo
            base1.SendMessage("MakeBase", true);
            base1.SendMessage("ApplyNumber", -1);
            // Suit 1, so the starter of suit 1 is parented here, and AutoPlay matches base1 with
            // suit 1.
            base1.SendMessage("ApplySuite", 1);
            base1.SendMessage("ApplyColor", -1);	

            base2 = Instantiate(BaseSample, new Vector3(20.45f - 3 * spacing + spacing * 4, 0.0f, (20 - offy)), Quaternion.LookRotation(-Vector3.up));
			base2.transform.Rotate(0.0f, 180.0f, 0.0f);
			if(matnumber==1)
			{
				base2.GetComponent<Renderer>().materials = new Material[] { cs.Bases1[2], cs.Bases1[2] };
			}
			if(matnumber==2)
			{
				base2.GetComponent<Renderer>().materials = new Material[] { cs.Bases2[2], cs.Bases2[2] };
			}
			if(matnumber==3)
			{
				base2.GetComponent<Renderer>().materials = new Material[] { cs.Bases3[2], cs.Bases3[2] };
			}
			if(matnumber==4)
			{
				base2.GetComponent<Renderer>().materials = new Material[] { cs.Bases4[2], cs.Bases4[2] };
			}
			if(matnumber==5)
			{
				base2.GetComponent<Renderer>().materials = new Material[] { cs.Bases5[2], cs.Bases5[2] };
			}
			if(matnumber==6)
			{
				base2.GetComponent<Renderer>().materials = new Material[] { cs.Bases6[2], cs.Bases6[2] };
			}
            BasesArray[2] = base2;
            base2.SetActive(true);
			base2.transform.parent = this.transform;
            base2.SendMessage("MakeBase", true);
            base2.SendMessage("ApplyNumber", -1);
            // Suit 2, paired with base2 in the win check and in AutoPlay.
            base2.SendMessage("ApplySuite", 2);
            base2.SendMessage("ApplyColor", -1);	

            base3 = Instantiate(BaseSample, new Vector3(20.45f - 3 * spacing + spacing * 5, 0.0f, (20 - offy)), Quaternion.LookRotation(-Vector3.up));
			base3.transform.Rotate(0.0f, 180.0f, 0.0f);
			if(matnumber==1)
			{
				base3.GetComponent<Renderer>().materials = new Material[] { cs.Bases1[3], cs.Bases1[3] };
			}
			if(matnumber==2)
			{
				base3.GetComponent<Renderer>().materials = new Material[] { cs.Bases2[3], cs.Bases2[3] };
			}
			if(matnumber==3)
			{
				base3.GetComponent<Renderer>().materials = new Material[] { cs.Bases3[3], cs.Bases3[3] };
			}
			if(matnumber==4)
			{
				base3.GetComponent<Renderer>().materials = new Material[] { cs.Bases4[3], cs.Bases4[3] };
			}
			if(matnumber==5)
			{
				base3.GetComponent<Renderer>().materials = new Material[] { cs.Bases5[3], cs.Bases5[3] };
			}
			if(matnumber==6)
			{
				base3.GetComponent<Renderer>().materials = new Material[] { cs.Bases6[3], cs.Bases6[3] };
			}
			
			BasesArray[3] = base3;
            base3.SetActive(true);
			base3.transform.parent = this.transform;
            base3.SendMessage("MakeBase", true);
            base3.SendMessage("ApplyNumber", -1);
            // Suit 3, paired with base3 in the win check and in AutoPlay.
            base3.SendMessage("ApplySuite", 3);
            base3.SendMessage("ApplyColor", -1);	

            base4 = Instantiate(BaseSample, new Vector3(20.45f - 3 * spacing + spacing * 6, 0.0f, (20 - offy)), Quaternion.LookRotation(-Vector3.up));
			base4.transform.Rotate(0.0f, 180.0f, 0.0f);
			if(matnumber==1)
			{
				base4.GetComponent<Renderer>().materials = new Material[] { cs.Bases1[4], cs.Bases1[4] };
			}
			if(matnumber==2)
			{
				base4.GetComponent<Renderer>().materials = new Material[] { cs.Bases2[4], cs.Bases2[4] };
			}
			if(matnumber==3)
			{
				base4.GetComponent<Renderer>().materials = new Material[] { cs.Bases3[4], cs.Bases3[4] };
			}
			if(matnumber==4)
			{
				base4.GetComponent<Renderer>().materials = new Material[] { cs.Bases4[4], cs.Bases4[4] };
			}
			if(matnumber==5)
			{
				base4.GetComponent<Renderer>().materials = new Material[] { cs.Bases5[4], cs.Bases5[4] };
			}
			if(matnumber==6)
			{
				base4.GetComponent<Renderer>().materials = new Material[] { cs.Bases6[4], cs.Bases6[4] };
			}
			
			BasesArray[4] = base4;
            base4.SetActive(true);
			base4.transform.parent = this.transform;
            base4.SendMessage("MakeBase", true);
            base4.SendMessage("ApplyNumber", -1);
            // Suit 4, paired with base4 in the win check and in AutoPlay.
            base4.SendMessage("ApplySuite", 4);
            base4.SendMessage("ApplyColor", -1);

            //Crear les cartes i col.locar-les al seu sitio del mazo


            CardsArray = new List<CardClass>(52);
            // Slots are added first so that each can be set by index in the next loop.
            for (int i = 0; i < 52; i++)
            {
                CardsArray.Add(null);
            }
            for (int i = 0; i < 52; i++)
            {
                CardsArray[i] = new CardClass();
                // Ranks within each suit block run 2 to 13 and then 1. For example, i = 0 gives 2,
                // i = 11 gives 13 and i = 12 gives (13 % 13) + 1 = 1.
                CardsArray[i].number = ((i + 1) % 13) + 1;
                // Blocks of 13 give suits 1 to 4. The integer division happens before the Floor,
                // so i = 25 gives 1 + 1 = 2.
                CardsArray[i].suite = (int)Mathf.Floor((float)(i / 13)) + 1;
                // Suits 1 and 3 get color 2, and suits 2 and 4 get color 1.
                CardsArray[i].color = (CardsArray[i].suite % 2) + 1;
                // All cards start stacked on the stock base, each raised 0.025 above the one
                // before, so card 51 sits at y 1.3.
                CardsArray[i].card = Instantiate(CardSample, new Vector3(20.45f - 3 * spacing, (i + 1) * 0.025f, (20 - offy)), Quaternion.LookRotation(-Vector3.up));
                CardsArray[i].card.SetActive(true);
				
				if(matnumber==1)
				{	
					// The face material index is (suite - 1) * 13 + number - 1, so the ace of suit
					// 1 uses entry 0 and the 13 of suit 4 uses entry 51.
					CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cs.Backs[0], cs.Materials1[(CardsArray[i].suite - 1) * 13 + CardsArray[i].number - 1] };
				}
				if(matnumber==2)
				{	
					CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cs.Backs[1], cs.Materials2[(CardsArray[i].suite - 1) * 13 + CardsArray[i].number - 1] };
				}
				if(matnumber==3)
				{	
					CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cs.Backs[2], cs.Materials3[(CardsArray[i].suite - 1) * 13 + CardsArray[i].number - 1] };
				}
				if(matnumber==4)
				{	
					CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cs.Backs[3], cs.Materials4[(CardsArray[i].suite - 1) * 13 + CardsArray[i].number - 1] };
				}
				if(matnumber==5)
				{	
					CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cs.Backs[4], cs.Materials5[(CardsArray[i].suite - 1) * 13 + CardsArray[i].number - 1] };
				}
				if(matnumber==6)
				{	
					CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cs.Backs[5], cs.Materials6[(CardsArray[i].suite - 1) * 13 + CardsArray[i].number - 1] };
				}	
						
				CardsArray[i].card.transform.parent = this.transform;
                CardsArray[i].card.SendMessage("ApplyNumber", CardsArray[i].number);
                CardsArray[i].card.SendMessage("ApplySuite", CardsArray[i].suite);
                CardsArray[i].card.SendMessage("ApplyColor", CardsArray[i].color);
                // Every card starts on layer 11. Update keeps card1 to card3 only while their card
                // stays on this layer.
                CardsArray[i].card.layer = 11;
            }
            //Barrejar. Cal comprovar algunes dades: El primer numero no pot ser el mateix que el numero de la resta de bases(no afecta al joc), i els numeros de les reserves no poden coincidir amb el numero de l'ultima carta del mazo, sino es posa la carta a crear jocs sense finalitzacio.

            if (!UISettings.savedGame.Contains("Canfield"))
            {
                if (UISettings.finishable)
                {
                    // Start stops here. The coroutine builds the fetched deal itself, or calls
                    // Start again for a random deal if the fetch fails, so dealing stays true in
                    // the meantime.
                    StartCoroutine(GetFinnishableGame());
                    return;
                }
                else
                {
                    // Each pass moves a random card to the end of the list. Add runs before
                    // RemoveAt, so the removed slot rnd (always below 52) still holds the original
                    // card.
                    for (int j = 0; j < 1000; j++)
                    {
                        int rnd = UnityEngine.Random.Range(0, 52);
                        CardClass card = CardsArray[rnd];
                        CardsArray.Add(card);
                        CardsArray.RemoveAt(rnd);
                    }


                    bool guay = true;

                    // Repeats until none of CardsArray[35] to [46], cards later dealt to the
                    // reserve, has the same rank as CardsArray[51], the starter. Each hit is
                    // swapped with a random card from 0 to 34, which is still in the stock.
                    while (guay)
                    {
                        int contador = 0;
                        // The for loop ends with contador equal to the last index tested, so after
                        // a break it names the clashing card for the swap below.
                        contador = 35;
                        for (; contador < 35 + 13 - 1; contador++)
                        {
                            guay = false;
                            if (CardsArray[contador].number == CardsArray[52 - 1].number)
                            {
                                guay = true;
                                break;
                            }
                        }
                        if (guay)
                        {
                            int rnd2 = UnityEngine.Random.Range(0, 35);
                            CardClass temp = CardsArray[rnd2];
                            CardsArray[rnd2] = CardsArray[contador];
                            CardsArray[contador] = temp;
                        }
                    }

                    // Card 51 becomes the starter. Then cards 50 to 47 go to the tableau, 46 to 34
                    // to the reserve, and 33 to 0 stay in the stock.
                    dealnum = 51;
                    firstnumber = CardsArray[dealnum].number;
                    // Foundations show one below the starter rank. For example, with a starter of
                    // 1 they show 0.
                    base1.SendMessage("ApplyNumber", firstnumber - 1);
                    base2.SendMessage("ApplyNumber", firstnumber - 1);
                    base3.SendMessage("ApplyNumber", firstnumber - 1);
                    base4.SendMessage("ApplyNumber", firstnumber - 1);
                    // x = 20.45 + spacing * (suite - 1) equals the x of the foundation for that
                    // suit. For suit 3 that is 24.85, base3.
                    CardsArray[dealnum].card.transform.position = new Vector3(20.45f + spacing * (CardsArray[dealnum].suite - 1), 0.05f, (20 - offy));
                    CardsArray[dealnum].card.transform.Rotate(0.0f, 180.0f, 0.0f);
                    CardsArray[dealnum].card.SendMessage("MakePlaying", true);
                    // Foundations 1 to 4 sit at BasesArray[1] to [4] and hold suits 1 to 4, so the
                    // suit number is also the slot index.
                    CardsArray[dealnum].card.transform.parent = BasesArray[CardsArray[dealnum].suite].transform;
                    CardsArray[dealnum].card.SendMessage("MakeBase", true);
                    CardsArray[dealnum].card.SendMessage("MakeLast", true);
                    CardsArray[dealnum].card.layer = 9;
                    dealnum -= 1;

                    //fer objectes fill
                    GameObject tempnb = Instantiate(numbermarkpref, base1.transform.position, Quaternion.LookRotation(-Vector3.up));
                    tempnb.transform.position = new Vector3(base1.transform.position.x, base1.transform.position.y, base1.transform.position.z - 0.8f);
                    tempnb.transform.parent = base1.transform;
                    if (UISettings.mobileCardset)
                    {
                        // The material is shared, so tinting it once colors all four marks. The
                        // color is taken from the list for the active card set.
                        numbermaterial[firstnumber - 1].SetColor("_TintColor", numberColorMobile[UISettings.selectionSet]);
                    }
                    else
                    {
                        numbermaterial[firstnumber - 1].SetColor("_TintColor", numberColor[UISettings.selectionSet]);
                    }

                    tempnb.GetComponent<Renderer>().material = numbermaterial[firstnumber - 1];

                    GameObject tempnb2 = Instantiate(numbermarkpref, base2.transform.position, Quaternion.LookRotation(-Vector3.up));
                    tempnb2.transform.position = new Vector3(base2.transform.position.x, base2.transform.position.y, base2.transform.position.z - 0.8f);
                    tempnb2.transform.parent = base2.transform;
                    tempnb2.GetComponent<Renderer>().material = numbermaterial[firstnumber - 1];

                    GameObject tempnb3 = Instantiate(numbermarkpref, base3.transform.position, Quaternion.LookRotation(-Vector3.up));
                    tempnb3.transform.position = new Vector3(base3.transform.position.x, base3.transform.position.y, base3.transform.position.z - 0.8f);
                    tempnb3.transform.parent = base3.transform;
                    tempnb3.GetComponent<Renderer>().material = numbermaterial[firstnumber - 1];

                    GameObject tempnb4 = Instantiate(numbermarkpref, base4.transform.position, Quaternion.LookRotation(-Vector3.up));
                    tempnb4.transform.position = new Vector3(base4.transform.position.x, base4.transform.position.y, base4.transform.position.z - 0.8f);
                    tempnb4.transform.parent = base4.transform;
                    tempnb4.GetComponent<Renderer>().material = numbermaterial[firstnumber - 1];


                    // The four tableau bases share the foundations' columns one row lower (z
                    // 15.5). Each gets one face-up card, dealt from indices 50 down to 47.
                    for (int i = 0; i < 4; i++)        //reserves
                    {
                        float posx = 20.45f - 3 * spacing + spacing * (i + 3);
                        tempb = Instantiate(BaseSample, new Vector3(posx, 0.0f, (16.5f - offy)), Quaternion.LookRotation(-Vector3.up));
                        tempb.transform.Rotate(0.0f, 180.0f, 0.0f);
                        if (matnumber == 1)
                        {
                            tempb.GetComponent<Renderer>().materials = new Material[] { cs.Bases1[0], cs.Bases1[0] };
                        }
                        if (matnumber == 2)
                        {
                            tempb.GetComponent<Renderer>().materials = new Material[] { cs.Bases2[0], cs.Bases2[0] };
                        }
                        if (matnumber == 3)
                        {
                            tempb.GetComponent<Renderer>().materials = new Material[] { cs.Bases3[0], cs.Bases3[0] };
                        }
                        if (matnumber == 4)
                        {
                            tempb.GetComponent<Renderer>().materials = new Material[] { cs.Bases4[0], cs.Bases4[0] };
                        }
                        if (matnumber == 5)
                        {
                            tempb.GetComponent<Renderer>().materials = new Material[] { cs.Bases5[0], cs.Bases5[0] };
                        }
                        if (matnumber == 6)
                        {
                            tempb.GetComponent<Renderer>().materials = new Material[] { cs.Bases6[0], cs.Bases6[0] };
                        }

                        BasesArray[5 + i] = tempb;
                        tempb.SetActive(true);
                        tempb.transform.parent = this.transform;
                        tempb.SendMessage("MakeBase", true);
                        tempb.SendMessage("ApplyNumber", -1);
                        tempb.SendMessage("ApplySuite", -1);
                        // Color code 3 marks tableau bases, which differ from the stock (4) and
                        // the foundations (-1).
                        tempb.SendMessage("ApplyColor", 3);

                        CardsArray[dealnum].card.transform.position = new Vector3(posx, 0.05f, (16.5f - offy));
                        CardsArray[dealnum].card.transform.Rotate(0.0f, 180.0f, 0.0f);
                        CardsArray[dealnum].card.SendMessage("MakePlaying", true);
                        // The first tableau card hangs on its base, so more cards can be chained
                        // under it.
                        CardsArray[dealnum].card.transform.parent = tempb.transform;
                        CardsArray[dealnum].card.layer = 9;
                        dealnum -= 1;

                    }

                    Transform lastTr = null;
                    // The reserve is 13 cards fanned 0.1 apart at z 14.5 and rising 0.05 in y.
                    // Each card is parented to the one before, so the last card dealt,
                    // CardsArray[34], is on top of the chain.
                    for (int i = 0; i < 13; i++)        //reserves
                    {
                        float posx = 20.45f - 3 * spacing + (0.1f * i);
                        CardsArray[dealnum].card.transform.position = new Vector3(posx, i * 0.05f, (15.5f - offy));
                        CardsArray[dealnum].card.transform.Rotate(0.0f, 180.0f, 0.0f);
                        CardsArray[dealnum].card.SendMessage("MakePlaying", true);
                        // Reserve cards are marked as not belonging to the dealt slots and as part
                        // of the reserve. Only the top one is marked last afterwards.
                        CardsArray[dealnum].card.SendMessage("MakeHelper", false);
                        CardsArray[dealnum].card.SendMessage("MakeReserve", true);
                        if (i > 0)
                        {
                            CardsArray[dealnum].card.transform.parent = lastTr;
                        }
                        CardsArray[dealnum].card.layer = 9;
                        lastTr = CardsArray[dealnum].card.transform;
                        dealnum -= 1;
                    }
                    // dealnum has already moved past the last reserve card, so dealnum + 1 (34) is
                    // the top card of the reserve.
                    CardsArray[dealnum + 1].card.SendMessage("MakeLast", true);
                    DeckArray = new Stack<object>();
                    HelperArray = new Stack<object>();
                    MovesArray = new Stack<bool>();
                    Card1Array = new Stack<object>();
                    Card2Array = new Stack<object>();
                    Card3Array = new Stack<object>();

                    // The cards left, 0 to 33, go to the stock in index order, so CardsArray[33]
                    // is on top and dealt first.
                    for (int i = 0; i < dealnum + 1; i++)
                    {
                        DeckArray.Push(CardsArray[i]);
                    }
                    
                    GetComponent<AudioSource>().clip = intro;
                    GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.9f, 1.2f);
                    GetComponent<AudioSource>().volume = UISettings.volumeFX;
                    GetComponent<AudioSource>().Play();

					// Cleared so that a later return to the Game level refreshes this table
					// instead of dealing again.
					UISettings.startNewGame=false;
					initDone= true;
					// Static flag on the card script, raised once the layout is complete.
					ControlCardCanfield.checklenght=true;
                    // Taken before any move, so a won game can upload its starting layout.
                    initialGame = GetGameState();

                }
            }
            else
            {
                // The card and base objects just created are given the saved identities and
                // positions.
                CreateSavedGame();
            }


        }
        else
        {
            //CARGEN NOVES TEXTURES DEL CONJUNT DE CARTES SELECCIONAT
            for (int i = 0; i < 52; i++)
            {
                if(matnumber==1)
                {	
				    CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cs.Backs[0], cs.Materials1[(CardsArray[i].suite - 1) * 13 + CardsArray[i].number - 1] };
                }
                if(matnumber==2)
                {	
				    CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cs.Backs[1], cs.Materials2[(CardsArray[i].suite - 1) * 13 + CardsArray[i].number - 1] };
                }
                if(matnumber==3)
                {	
                    CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cs.Backs[2], cs.Materials3[(CardsArray[i].suite - 1) * 13 + CardsArray[i].number - 1] };
                }
                if(matnumber==4)
                {	
                    CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cs.Backs[3], cs.Materials4[(CardsArray[i].suite - 1) * 13 + CardsArray[i].number - 1] };
                }
                if(matnumber==5)
                {	
                    CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cs.Backs[4], cs.Materials5[(CardsArray[i].suite - 1) * 13 + CardsArray[i].number - 1] };
                }
                if(matnumber==6)
                {	
                    CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cs.Backs[5], cs.Materials6[(CardsArray[i].suite - 1) * 13 + CardsArray[i].number - 1] };
                }        
            }
            // The stock and foundations use their own entry 0 to 4 of the base materials, as when
            // they were created.
            for (int i = 0; i < 5; i++)
            {
                if(matnumber==1)
				{
                    BasesArray[i].GetComponent<Renderer>().materials = new Material[] { cs.Bases1[i], cs.Bases1[i] };
				}
                if(matnumber==2)
                {
                    BasesArray[i].GetComponent<Renderer>().materials = new Material[] { cs.Bases2[i], cs.Bases2[i] };
				}
                if(matnumber==3)
                {
                    BasesArray[i].GetComponent<Renderer>().materials = new Material[] { cs.Bases3[i], cs.Bases3[i] };
                }
                if(matnumber==4)
                {
                    BasesArray[i].GetComponent<Renderer>().materials = new Material[] { cs.Bases4[i], cs.Bases4[i] };
				}
                if(matnumber==5)
                {
                    BasesArray[i].GetComponent<Renderer>().materials = new Material[] { cs.Bases5[i], cs.Bases5[i] };
                }
                if(matnumber==6)
                {
                    BasesArray[i].GetComponent<Renderer>().materials = new Material[] { cs.Bases6[i], cs.Bases6[i] };
                }        

            }
            // Tableau bases 5 to 8 use entry 0, like the stock base.
            for (int i = 5; i < 9; i++)
            {
                if(matnumber==1)
                {
					BasesArray[i].GetComponent<Renderer>().materials = new Material[] { cs.Bases1[0], cs.Bases1[0] };
				}
                if(matnumber==2)
                {
					BasesArray[i].GetComponent<Renderer>().materials = new Material[] { cs.Bases2[0], cs.Bases2[0] };
                }
                if(matnumber==3)
                {
                    BasesArray[i].GetComponent<Renderer>().materials = new Material[] { cs.Bases3[0], cs.Bases3[0] };
                }
                if(matnumber==4)
                {
                    BasesArray[i].GetComponent<Renderer>().materials = new Material[] { cs.Bases4[0], cs.Bases4[0] };
                }
                if(matnumber==5)
                {
                    BasesArray[i].GetComponent<Renderer>().materials = new Material[] { cs.Bases5[0], cs.Bases5[0] };
                }
                if(matnumber==6)
                {
                    BasesArray[i].GetComponent<Renderer>().materials = new Material[] { cs.Bases6[0], cs.Bases6[0] };
                }
            }

            // Re-tints the shared number material for the card set chosen now. The marks already
            // on the foundations keep this material.
            if (UISettings.mobileCardset)
            {
                numbermaterial[firstnumber - 1].SetColor("_TintColor", numberColorMobile[UISettings.selectionSet]);
            }
            else
            {
                numbermaterial[firstnumber - 1].SetColor("_TintColor", numberColor[UISettings.selectionSet]);
            }
            

			initDone= true;
			ControlCardCanfield.checklenght=true;
        }

        if (UISettings.autoPlay)
        {
            // AutoPlay first runs two seconds later, after the deal sound and layout.
            StartCoroutine(StartAutoPlay());
        }
        dealing = false;
        // Each card runs its own follow-up check now that dealing is false and the layout is in
        // place.
        for (int j = 0; j < 52; j++)
        {
            CardsArray[j].card.SendMessage("DelayedCheck");
        }
    }

    // called when the app is asked to quit (eg, the back button is pressed)
    void OnApplicationQuit()
    {
        // A save in the middle of a drag or animation could record cards between places, so
        // nothing is stored then.
        if (!ControlCardCanfield.grabbing && !GameController.animating)
        {
            SaveGame();
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Restores a game from UISettings.savedGame in the format written by GetGameState. It expects
    /// the 52 cards, stock base and foundations from Start to exist already. Any parse error falls
    /// back to reloading the level with a new deal.
    /// </summary>
    void CreateSavedGame()
    {
        try
        {
            Cards cs = (Cards)cards.GetComponent(typeof(Cards));
            // The tableau bases are not in the save string, so they are rebuilt here at the same
            // spots as in a fresh deal.
            for (int i = 0; i < 4; i++)        //reserves
            {
                float posx = 20.45f - 3 * spacing + spacing * (i + 3);
                GameObject tempb = Instantiate(BaseSample, new Vector3(posx, 0.0f, (16.5f - offy)), Quaternion.LookRotation(-Vector3.up));
                tempb.transform.Rotate(0.0f, 180.0f, 0.0f);
                if (matnumber == 1)
                {
                    tempb.GetComponent<Renderer>().materials = new Material[] { cs.Bases1[0], cs.Bases1[0] };
                }
                if (matnumber == 2)
                {
                    tempb.GetComponent<Renderer>().materials = new Material[] { cs.Bases2[0], cs.Bases2[0] };
                }
                if (matnumber == 3)
                {
                    tempb.GetComponent<Renderer>().materials = new Material[] { cs.Bases3[0], cs.Bases3[0] };
                }
                if (matnumber == 4)
                {
                    tempb.GetComponent<Renderer>().materials = new Material[] { cs.Bases4[0], cs.Bases4[0] };
                }
                if (matnumber == 5)
                {
                    tempb.GetComponent<Renderer>().materials = new Material[] { cs.Bases5[0], cs.Bases5[0] };
                }
                if (matnumber == 6)
                {
                    tempb.GetComponent<Renderer>().materials = new Material[] { cs.Bases6[0], cs.Bases6[0] };
                }

                BasesArray[5 + i] = tempb;
                tempb.SetActive(true);
                tempb.transform.parent = this.transform;
                tempb.SendMessage("MakeBase", true);
                tempb.SendMessage("ApplyNumber", -1);
                tempb.SendMessage("ApplySuite", -1);
                tempb.SendMessage("ApplyColor", 3);
            }
            DeckArray = new Stack<object>();
            HelperArray = new Stack<object>();
            MovesArray = new Stack<bool>();
            Card1Array = new Stack<object>();
            Card2Array = new Stack<object>();
            Card3Array = new Stack<object>();

            // Splits into 52 card records, then firstnumber, the three slot indices, and the D and
            // H stack sections, ending with the text Canfield.
            string[] parts = UISettings.savedGame.Split("|"[0]);
            ControlCardCanfield tempccc = null;
            for (int i = 0; i < 52; i++)
            {
                tempccc = (ControlCardCanfield)CardsArray[i].card.GetComponent(typeof(ControlCardCanfield));
                // Each record holds 17 comma fields: number, suit, color, six T/F flags, layer,
                // position x y z, rotation x y z, and a parent code.
                string[] partsv = parts[i].Split(","[0]);
                tempccc.mynumber = int.Parse(partsv[0]);
                CardsArray[i].number = tempccc.mynumber;

                // Number, suit and color are set on both the card script and the CardClass.
                // AutoPlay and the material lookup below read the CardClass values.
                tempccc.mysuite = int.Parse(partsv[1]);
                CardsArray[i].suite = tempccc.mysuite;

                tempccc.mycolor = int.Parse(partsv[2]);
                CardsArray[i].color = tempccc.mycolor;

                // Any text other than T reads as false, so a bad flag field does not throw.
                tempccc.thelast = ParseBool(partsv[3]);
                tempccc.flipable = ParseBool(partsv[4]);
                tempccc.thebase = ParseBool(partsv[5]);
                tempccc.playing = ParseBool(partsv[6]);
                tempccc.helper = ParseBool(partsv[7]);
                tempccc.reserve = ParseBool(partsv[8]);
                CardsArray[i].card.layer = int.Parse(partsv[9]);

                // Floats are read with the invariant culture to match how GetGameState wrote them,
                // so a comma decimal separator in the user's locale cannot break the save.
                float posx = float.Parse(partsv[10], CultureInfo.InvariantCulture);
                Vector3 parttemp = CardsArray[i].card.transform.position;
                parttemp.x = posx;
                CardsArray[i].card.transform.position = parttemp;


                float posy = float.Parse(partsv[11], CultureInfo.InvariantCulture);
                Vector3 parttemp1 = CardsArray[i].card.transform.position;
                parttemp1.y = posy;
                CardsArray[i].card.transform.position = parttemp1;

                float posz = float.Parse(partsv[12], CultureInfo.InvariantCulture);
                Vector3 parttemp2 = CardsArray[i].card.transform.position;
                parttemp2.z = posz;
                CardsArray[i].card.transform.position = parttemp2;

                float rotx = float.Parse(partsv[13], CultureInfo.InvariantCulture);
                Vector3 parttemp3 = CardsArray[i].card.transform.eulerAngles;
                parttemp3.x = rotx;
                CardsArray[i].card.transform.eulerAngles = parttemp3;

                float roty = float.Parse(partsv[14], CultureInfo.InvariantCulture);
                Vector3 parttemp4 = CardsArray[i].card.transform.eulerAngles;
                parttemp4.y = roty;
                CardsArray[i].card.transform.eulerAngles = parttemp4;

                float rotz = float.Parse(partsv[15], CultureInfo.InvariantCulture);
                Vector3 parttemp5 = CardsArray[i].card.transform.eulerAngles;
                parttemp5.z = rotz;
                CardsArray[i].card.transform.eulerAngles = parttemp5;

                // The object may now stand for a different card than when it was created, so its
                // face is set from the restored number and suit.
                if (matnumber == 1)
                {
                    CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cs.Backs[0], cs.Materials1[(CardsArray[i].suite - 1) * 13 + CardsArray[i].number - 1] };
                }
                if (matnumber == 2)
                {
                    CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cs.Backs[1], cs.Materials2[(CardsArray[i].suite - 1) * 13 + CardsArray[i].number - 1] };
                }
                if (matnumber == 3)
                {
                    CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cs.Backs[2], cs.Materials3[(CardsArray[i].suite - 1) * 13 + CardsArray[i].number - 1] };
                }
                if (matnumber == 4)
                {
                    CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cs.Backs[3], cs.Materials4[(CardsArray[i].suite - 1) * 13 + CardsArray[i].number - 1] };
                }
                if (matnumber == 5)
                {
                    CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cs.Backs[4], cs.Materials5[(CardsArray[i].suite - 1) * 13 + CardsArray[i].number - 1] };
                }
                if (matnumber == 6)
                {
                    CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cs.Backs[5], cs.Materials6[(CardsArray[i].suite - 1) * 13 + CardsArray[i].number - 1] };
                }
            }
            // Parents are set in a second pass after all positions are placed. A card moved in the
            // first pass would otherwise drag any child already attached to it.
            for (int i = 0; i < 52; i++)
            {
                string[] partsv = parts[i].Split(","[0]);
                string thep = partsv[16];
                // N means no parent is set. B followed by j hangs the card on BasesArray[j], and C
                // followed by j hangs it on CardsArray[j]. For example, C12 puts it under card 12.
                if (thep[0] != 'N')
                {
                    if (thep[0] == 'B')
                    {
                        CardsArray[i].card.transform.parent = BasesArray[int.Parse(thep.Substring(1))].transform;
                    }
                    if (thep[0] == 'C')
                    {
                        CardsArray[i].card.transform.parent = CardsArray[int.Parse(thep.Substring(1))].card.transform;
                    }
                }
            }

            firstnumber = int.Parse(parts[52]);
            // -1 marks an empty slot. Any other value is an index into CardsArray.
            if (parts[53] != "-1")
            {
                card1 = CardsArray[int.Parse(parts[53])];
            }
            if (parts[54] != "-1")
            {
                card2 = CardsArray[int.Parse(parts[54])];
            }
            if (parts[55] != "-1")
            {
                card3 = CardsArray[int.Parse(parts[55])];
            }

            // The field looks like D34. The number after D says how many of the following fields
            // are stock card indices.
            int numberdeck = int.Parse(parts[56].Substring(1));
            // Indices were written bottom first, so pushing them in order rebuilds the same stack
            // with the same top card.
            for (int i = 57; i < 57 + numberdeck; i++)
            {
                DeckArray.Push(CardsArray[int.Parse(parts[i])]);
            }

            // The helper section starts right after the stock indices. For example, with D34 its H
            // field is at parts[91] and its indices begin at 92.
            int numberhelpers = int.Parse(parts[57 + numberdeck].Substring(1));
            for (int i = 58 + numberdeck; i < 58 + numberdeck + numberhelpers; i++)
            {
                HelperArray.Push(CardsArray[int.Parse(parts[i])]);
            }
            // Cleared so the same state is not restored again on a later Start.
            UISettings.savedGame = "";
            
            // Foundation numbers and marks are rebuilt from the restored firstnumber, just as
            // after a fresh deal.
            base1.SendMessage("ApplyNumber", firstnumber - 1);
            base2.SendMessage("ApplyNumber", firstnumber - 1);
            base3.SendMessage("ApplyNumber", firstnumber - 1);
            base4.SendMessage("ApplyNumber", firstnumber - 1);

            GameObject tempnb = Instantiate(numbermarkpref, base1.transform.position, Quaternion.LookRotation(-Vector3.up));
            tempnb.transform.position = new Vector3(base1.transform.position.x, base1.transform.position.y, base1.transform.position.z - 0.8f);
            tempnb.transform.parent = base1.transform;
            if (UISettings.mobileCardset)
            {
                numbermaterial[firstnumber - 1].SetColor("_TintColor", numberColorMobile[UISettings.selectionSet]);
            }
            else
            {
                numbermaterial[firstnumber - 1].SetColor("_TintColor", numberColor[UISettings.selectionSet]);
            }
            tempnb.GetComponent<Renderer>().material = numbermaterial[firstnumber - 1];

            GameObject tempnb2 = Instantiate(numbermarkpref, base2.transform.position, Quaternion.LookRotation(-Vector3.up));
            tempnb2.transform.position = new Vector3(base2.transform.position.x, base2.transform.position.y, base2.transform.position.z - 0.8f);
            tempnb2.transform.parent = base2.transform;
            tempnb2.GetComponent<Renderer>().material = numbermaterial[firstnumber - 1];

            GameObject tempnb3 = Instantiate(numbermarkpref, base3.transform.position, Quaternion.LookRotation(-Vector3.up));
            tempnb3.transform.position = new Vector3(base3.transform.position.x, base3.transform.position.y, base3.transform.position.z - 0.8f);
            tempnb3.transform.parent = base3.transform;
            tempnb3.GetComponent<Renderer>().material = numbermaterial[firstnumber - 1];

            GameObject tempnb4 = Instantiate(numbermarkpref, base4.transform.position, Quaternion.LookRotation(-Vector3.up));
            tempnb4.transform.position = new Vector3(base4.transform.position.x, base4.transform.position.y, base4.transform.position.z - 0.8f);
            tempnb4.transform.parent = base4.transform;
            tempnb4.GetComponent<Renderer>().material = numbermaterial[firstnumber - 1];

            GetComponent<AudioSource>().clip = intro;
            GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.9f, 1.2f);
            GetComponent<AudioSource>().volume = UISettings.volumeFX;
            GetComponent<AudioSource>().Play();

			UISettings.startNewGame=false;
			initDone= true;
			ControlCardCanfield.checklenght=true;
        }
        catch (Exception ex)
        {
            // The game does not continue from a broken save. Reloading Game with startNewGame set
            // deals a fresh random game.
            Debug.Log("Error reading saved game. Restarting a new game.\n" + ex.Message);
			UISettings.savedGame="";
            UISettings.finishable = false;
			UISettings.startNewGame=true;
			Application.LoadLevel("Game");
        }
        // Cleared on both success and failure, so input unblocks and GetFinnishableGame can stop
        // waiting.
        dealing = false;
    }

    /// <summary>
    /// Writes the current state to PlayerPrefs under SavedGame. A finished game, or one waiting for
    /// a new deal, stores an empty string, so the next launch deals fresh.
    /// </summary>
    void SaveGame()
    {
        UISettings.savedGame = "";
        if (finished || UISettings.startNewGame)
        {
            PlayerPrefs.SetString("SavedGame", UISettings.savedGame);
            PlayerPrefs.Save();
            return;
        }
        // Kept in UISettings.savedGame as well, so Start restores from it if the level is loaded
        // again.
        UISettings.savedGame = GetGameState();


        PlayerPrefs.SetString("SavedGame", UISettings.savedGame);
    }

    /// <summary>
    /// Serializes the table into the pipe-separated string that CreateSavedGame reads. Cards are
    /// identified by their index in CardsArray, so the same list order is needed on both sides.
    /// </summary>
    string GetGameState()
    {
        ControlCardCanfield tempccc = null;
        string tempstring = "";
        for (int i = 0; i < 52; i++)
        {
            tempccc = (ControlCardCanfield)CardsArray[i].card.GetComponent(typeof(ControlCardCanfield));
            tempstring += tempccc.mynumber + ",";
            tempstring += tempccc.mysuite + ",";
            tempstring += tempccc.mycolor + ",";
            tempstring += BoolChar(tempccc.thelast) + ",";
            tempstring += BoolChar(tempccc.flipable) + ",";
            tempstring += BoolChar(tempccc.thebase) + ",";
            tempstring += BoolChar(tempccc.playing) + ",";
            tempstring += BoolChar(tempccc.helper) + ",";
            tempstring += BoolChar(tempccc.reserve) + ",";
            tempstring += CardsArray[i].card.layer + ",";
            // RoundTwo keeps the string short, and the invariant culture fixes the decimal point
            // as a dot for float.Parse later.
            tempstring += RoundTwo(CardsArray[i].card.transform.position.x).ToString(CultureInfo.InvariantCulture) + ",";
            tempstring += RoundTwo(CardsArray[i].card.transform.position.y).ToString(CultureInfo.InvariantCulture) + ",";
            tempstring += RoundTwo(CardsArray[i].card.transform.position.z).ToString(CultureInfo.InvariantCulture) + ",";
            tempstring += RoundTwo(CardsArray[i].card.transform.eulerAngles.x).ToString(CultureInfo.InvariantCulture) + ",";
            tempstring += RoundTwo(CardsArray[i].card.transform.eulerAngles.y).ToString(CultureInfo.InvariantCulture) + ",";
            tempstring += RoundTwo(CardsArray[i].card.transform.eulerAngles.z).ToString(CultureInfo.InvariantCulture) + ",";
            string parentp = "N";
            // Bases are checked first. Only when no base is the parent are the cards searched, so
            // a card on a base is always written as B and never as C.
            for (int j = 0; j < 9; j++)
            {
                if (CardsArray[i].card.transform.parent == BasesArray[j].transform)
                {
                    parentp = "B" + j;
                }
            }
            if (parentp == "N")
            {
                for (int j = 0; j < 52; j++)
                {
                    if (CardsArray[i].card.transform.parent == CardsArray[j].card.transform)
                    {
                        parentp = "C" + j;
                    }
                }
            }
            tempstring += parentp;
            tempstring += "|";
        }
        // Starter rank, used to rebuild the foundation numbers and marks.
        tempstring += firstnumber + "|";

        // The slots are matched by GameObject against CardsArray, giving an index, or -1 when the
        // slot is empty.
        int tempnumber = -1;
        for (int i = 0; i < 52; i++)
        {
            if (card1 != null && card1.card == CardsArray[i].card)
            {
                tempnumber = i;
            }
        }
        tempstring += tempnumber.ToString(CultureInfo.InvariantCulture) + "|";

        tempnumber = -1;
        for (int i = 0; i < 52; i++)
        {
            if (card2 != null && card2.card == CardsArray[i].card)
            {
                tempnumber = i;
            }
        }
        tempstring += tempnumber.ToString(CultureInfo.InvariantCulture) + "|";

        tempnumber = -1;
        for (int i = 0; i < 52; i++)
        {
            if (card3 != null && card3.card == CardsArray[i].card)
            {
                tempnumber = i;
            }
        }
        tempstring += tempnumber.ToString(CultureInfo.InvariantCulture) + "|";

        // Written as D followed by the count, so the reader knows how many index fields follow.
        tempstring += "D" + DeckArray.Count + "|";
        // ToArray lists the stack top first, so walking j downward writes bottom first. For stock
        // 33 (top) ... 0, it writes 0 first and 33 last.
        for (int j = DeckArray.Count - 1; j > -1; j--)
        {
            for (int k = 0; k < 52; k++)
            {
                if ((DeckArray.ToArray()[j] as CardClass).card == CardsArray.ToArray()[k].card)
                {
                    tempstring += k + "|";
                    break;
                }
            }
        }

        // The helper stack is written in the same bottom-first way as the stock.
        tempstring += "H" + HelperArray.Count + "|";
        for (int j = HelperArray.Count - 1; j > -1; j--)
        {
            for (int k = 0; k < 52; k++)
            {
                if ((HelperArray.ToArray()[j] as CardClass).card == CardsArray.ToArray()[k].card)
                {
                    tempstring += k + "|";
                    break;
                }
            }
        }
        // Trailer that Start checks with Contains to tell a saved state from none.
        tempstring += "Canfield";
        return tempstring;
    }

    /// <summary>
    /// Only the exact text T gives true, matching BoolChar.
    /// </summary>
    bool ParseBool(string str)
    {
        if (str == "T")
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    string BoolChar(bool bol)
    {
        if (bol)
        {
            return "T";
        }
        else
        {
            return "F";
        }
    }

    /// <summary>
    /// Rounds to two decimals. For example, 13.8499 becomes Mathf.Round(1384.99) / 100 = 13.85.
    /// </summary>
    float RoundTwo(float num)
    {
        return Mathf.Round(num * 100) / 100;
    }

    // Update is called once per frame
    void Update()
    {
		// Honored even before initDone, so other scripts can ask for a save at any point.
		if(saveGame){
			saveGame=false;
			SaveGame();
		}

        if (!initDone)
        {
            return;
        }
        // Once single-card dealing is seen, the game is not uploaded as a finishable deal, even if
        // the setting is switched back.
        if (UISettings.singleCard)
        {
            singleCardSwitched = true;
        }

        // On leaving the Game level the persistent cards and bases are hidden, because this object
        // stays alive in the other level.
        if (prevlevel != Application.loadedLevelName && Application.loadedLevelName != "Game")
        {
            for (int i = 0; i < 52; i++)
            {
                if (CardsArray[i].card)
                {
                    CardsArray[i].card.SetActive(false);
                }
            }
            for (int i = 0; i < 9; i++)
            {
                if (BasesArray[i])
                {
                    BasesArray[i].SetActive(false);
                }
            }
        }
        // On return to Game with no new game asked, the objects are shown again and Start
        // reapplies materials for the current card set.
        if (prevlevel != Application.loadedLevelName && Application.loadedLevelName == "Game" && !UISettings.startNewGame)
        {
            for (int i = 0; i < 52; i++)
            {
                CardsArray[i].card.SetActive(true);
            }
            for (int i = 0; i < 9; i++)
            {
                BasesArray[i].SetActive(true);
            }
            Start();
        }
        prevlevel = Application.loadedLevelName;

        // Rigidbodies are counted recursively, including the base's own, so more than 13 means the
        // base plus 13 chained cards. That happens only when a foundation is complete.
        if (checkgame == true && !finished)
        {
            int l1 = base1.GetComponentsInChildren(typeof(Rigidbody)).Length;
            int l2 = base2.GetComponentsInChildren(typeof(Rigidbody)).Length;
            int l3 = base3.GetComponentsInChildren(typeof(Rigidbody)).Length;
            int l4 = base4.GetComponentsInChildren(typeof(Rigidbody)).Length;
            if (l1 > 13 && l2 > 13 && l3 > 13 && l4 > 13)
            {
                finished = true;
                // Uploads only random deals that were not served by the server, were never played
                // with single-card dealing, and have a real recorded state.
                if ((initialGame.Length>500) && (!UISettings.finishable)&&(!singleCardSwitched))
                {
                    StartCoroutine(UploadFinnishableGame());    
                }
                GetComponent<AudioSource>().clip = finish;
                GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.9f, 1.2f);
                GetComponent<AudioSource>().volume = UISettings.volumeFX;
                GetComponent<AudioSource>().Play();

                GameOver.showGameOver = true;
                // Set before SaveGame, so an empty save is stored and the next start deals fresh.
                UISettings.startNewGame = true;
                SaveGame();
                for (int i = 0; i < 52; i++)
                {
                    // Chains are broken and physics is turned on for the finishing explosion. With
                    // all cards detached, each flies on its own.
                    CardsArray[i].card.transform.DetachChildren();
                    CardsArray[i].card.GetComponent<Rigidbody>().useGravity = true;
                    CardsArray[i].card.GetComponent<Rigidbody>().isKinematic = false;
                    CardsArray[i].card.GetComponent<Rigidbody>().freezeRotation = false;
                    CardsArray[i].card.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
                    CardsArray[i].card.GetComponent<Rigidbody>().AddExplosionForce(500.0f, new Vector3(25.0f, -8.0f, 25.0f), 50.0f, 3.0f);
                }

                for (int i = 0; i < 52; i++)
                {
                    // DetachChildren left the cards at the scene root. Reparenting keeps them
                    // under the persistent object.
                    CardsArray[i].card.transform.parent = this.transform;
                }
            }
            else
            {
                if (UISettings.autoPlay)
                {
                    AutoPlay();
                }
            }
            checkgame = false;
            // From the 20th move on, the game goes on only if UIAbout.unlocked is set or koins
            // remain. The koin check runs once, on exactly the 20th move, when no koin has been
            // charged yet.
            if (movescounter > 19)
            {
                if (UIAbout.unlocked == true || UIAbout.koins > 0)
                {
                    if (!UIAbout.coincharged && UIAbout.koins >0 && movescounter == 20)
                    {
                        StartCoroutine(checkPPPRegister());
                    }
                }
                else
                {
                    // Neither is set, so the saved game is dropped and the About level is loaded.
                    StartCoroutine(GoToAbout());
                }
            }
        }

        // A slot is kept only while its card stays on layer 11. Once another script moves the card
        // off that layer, the slot forgets it.
        if (card1 != null && card1.card.layer != 11)
        {
            card1 = null;
        }
        if (card2 != null && card2.card.layer != 11)
        {
            card2 = null;
        }
        if (card3 != null && card3.card.layer != 11)
        {
            card3 = null;
        }

        // Control on Windows and Command on macOS both enable the Z undo shortcut.
        bool iscontrolKeydown = (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand) ||
                                     Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl));

        // Undo is blocked during deals, drags and animations, so it never runs halfway through a
        // card motion.
        if (!finished && !dealing && Application.loadedLevelName == "Game" && !ControlCardCanfield.grabbing && !GameController.animating)
        {
            if (CameraControl.doubletap||Input.GetKeyDown("u") ||(Input.GetKeyDown("z") && iscontrolKeydown))
            {
                UndoAtUpdate();
            }
        }

        if (UnityEngine.Input.GetKeyUp("space") || UnityEngine.Input.GetKeyUp("return"))
        {
            if (!GameController.animating && !dealing)
            {
                // The key clicks the stock base, so the deal is recorded for undo as a click is.
                BasesArray[0].SendMessage("OnMouseUpPR");
            }
        }
        //Deal 3
        if (deal3)
        {
            // Set before the coroutine starts, so a second request cannot start another deal
            // before DealThree finishes.
            dealing = true;
            StartCoroutine(DealThree());
            deal3 = false;
        }
    }

    /// <summary>
    /// Pauses autoplay for two seconds after an undo, so it does not replay the card that was just
    /// taken back.
    /// </summary>
    IEnumerator HaltAutoPlay()
    {
        UISettings.autoPlay = false;
        yield return new WaitForSeconds(2.0f);  //wait until undo animation finish
        UISettings.autoPlay = true;
    }

    /// <summary>
    /// Turns over up to three cards from the stock, or one in single-card mode. It first moves the
    /// previous face-up cards to HelperArray, and it refills the stock from HelperArray when the
    /// stock is empty.
    /// </summary>
    IEnumerator DealThree()
    {
        float tempfloat;
        Vector3 tempPos;
        // Waits one frame before changing the stacks, so the frame that set deal3 finishes first.
        yield return null;

        // Slot cards still on layer 11 were not played elsewhere. They become helper cards and
        // drop 4 units, so the new deal lies above them.
        if (card1 != null && card1.card.layer == 11)
        {
            HelperArray.Push(card1);
            card1.card.transform.parent = transform;
            // card2 hangs under card1 and card3 under card2, so detaching breaks the chain before
            // the cards are moved separately.
            card1.card.transform.DetachChildren();
            tempfloat = card1.card.transform.position.y - 4.0f;
            tempPos = card1.card.transform.position;
            tempPos.y = tempfloat;
           card1.card.transform.position = tempPos;  
            card1 = null;
        }
        if (card2 != null && card2.card.layer == 11)
        {
            HelperArray.Push(card2);
            card2.card.transform.parent = transform;
            card2.card.transform.DetachChildren();
            tempfloat = card2.card.transform.position.y - 4.0f;
            tempPos = card2.card.transform.position;
            tempPos.y = tempfloat;
            card2.card.transform.position = tempPos;
            card2 = null;
        }
        if (card3 != null && card3.card.layer == 11)
        {
            HelperArray.Push(card3);
            card3.card.transform.parent = transform;
            tempfloat = card3.card.transform.position.y - 4.0f;
            tempPos = card3.card.transform.position;
            tempPos.y = tempfloat;
            card3.card.transform.position = tempPos;
            card3 = null;
        }

        // Stock empty: the helper cards go back to the stock. This action deals no cards, so it
        // turns a pile over instead of dealing.
        if (DeckArray.Count < 1)
        {
            int count = HelperArray.Count;
            // Popping and pushing reverses the order. Helper A, B, C (C on top) becomes stock C,
            // B, A with A on top, so the first helper card is dealt first again.
            for (int j = 0; j < count; j++)
            {
                DeckArray.Push(HelperArray.Pop());
            }
            GetComponent<AudioSource>().clip = intro;
            GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.9f, 1.2f);
            GetComponent<AudioSource>().volume = UISettings.volumeFX;
            GetComponent<AudioSource>().Play();

            // j = 0 is the stock's top card and is placed lowest at y 0.025. Each card is
            // flattened to x 90 and y 0 rotation, its motion is stopped, and it is marked as no
            // longer face up.
            for (int j = 0; j < DeckArray.Count; j++)
            {
                (DeckArray.ToArray()[j] as CardClass).card.transform.parent = transform;
                (DeckArray.ToArray()[j] as CardClass).card.transform.DetachChildren();
                (DeckArray.ToArray()[j] as CardClass).card.transform.position = new Vector3(20.45f - 3 * spacing, (j + 1) * 0.025f, (20 - offy));

                int thex = 90;
                Quaternion tempquat = (DeckArray.ToArray()[j] as CardClass).card.transform.rotation;
                Vector3 tempRot = tempquat.eulerAngles;
                tempRot.x = thex;
                tempquat.eulerAngles = tempRot;
                (DeckArray.ToArray()[j] as CardClass).card.transform.rotation = tempquat;

                int they = 0;
                tempquat = (DeckArray.ToArray()[j] as CardClass).card.transform.rotation;
                tempRot = tempquat.eulerAngles;
                tempRot.y = they;
                tempquat.eulerAngles = tempRot;
                (DeckArray.ToArray()[j] as CardClass).card.transform.rotation = tempquat;
				(DeckArray.ToArray()[j] as CardClass).card.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
				(DeckArray.ToArray()[j] as CardClass).card.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
                (DeckArray.ToArray()[j] as CardClass).card.SendMessage("MakeHelper", false);
                (DeckArray.ToArray()[j] as CardClass).card.SendMessage("MakePlaying", false);
                (DeckArray.ToArray()[j] as CardClass).card.SendMessage("MakeLast", false);
            }
        }
        else
        {
            //CART1
            if (DeckArray.Count > 0)
            {
                // The card is lifted to y 1.5 first so it passes over the stacks, sent to the
                // first slot at x 16.05, then lowered to 0.2 once animations end.
                card1 = (CardClass)DeckArray.Pop();
                tempfloat = 1.5f;
                tempPos = card1.card.transform.position;
                tempPos.y=tempfloat;
                card1.card.transform.position = tempPos;
                card1.card.SendMessage("MoveCard", new Vector3(20.45f - 3 * spacing + spacing * 1, 1.5f, (20 - offy)));
                card1.card.SendMessage("FlipCard");
                card1.card.SendMessage("MakeHelper", true);
                card1.card.SendMessage("MakePlaying", true);
                while (GameController.animating)
                {
                    yield return null;
                }
                card1.card.SendMessage("MoveCard", new Vector3(20.45f - 3 * spacing + spacing * 1, 0.2f, (20 - offy)));
            }

            // Single-card mode stops after card1, leaving card2 and card3 null.
            if (!UISettings.singleCard)
            {
                //CART2
                if (DeckArray.Count > 0)
                {
                    // card2 goes to x 17.15, one half column right of card1. It waits for the
                    // motion to end, then hangs under card1 and falls 0.1.
                    card2 = (CardClass)DeckArray.Pop();
                    tempfloat = 2.0f;
                    tempPos = card2.card.transform.position;
                    tempPos.y = tempfloat;
                    card2.card.transform.position = tempPos;
                    card2.card.SendMessage("MoveCard", new Vector3(20.45f - 3 * spacing + spacing * 1.5f, 2.0f, (20 - offy)));
                    card2.card.SendMessage("FlipCard");
                    card2.card.SendMessage("MakeHelper", true);
                    card2.card.SendMessage("MakePlaying", true);
                    while (GameController.animating)
                    {
                        yield return null;
                    }
                    card2.card.transform.parent = card1.card.transform;
                    // Only the top card of the fan counts as last, so card1 loses the flag when
                    // card2 covers it.
                    card1.card.SendMessage("MakeLast", false);
                    card2.card.SendMessage("MoveCardFalling", new Vector3(card2.card.transform.position.x, card2.card.transform.position.y - 0.1f, card2.card.transform.position.z));
                }

                //CART3
                if (DeckArray.Count > 0)
                {
                    // card3 goes to x 18.25 and is marked last at once, because nothing is dealt
                    // on top of it.
                    card3 = (CardClass)DeckArray.Pop();
                    tempfloat = 2.5f;
                    tempPos = card3.card.transform.position;
                    tempPos.y = tempfloat;
                    card3.card.transform.position = tempPos;
                    card3.card.SendMessage("MoveCard", new Vector3(20.45f - 3 * spacing + spacing * 2, 2.5f, (20 - offy)));
                    card3.card.SendMessage("FlipCard");
                    card3.card.SendMessage("MakeHelper", true);
                    card3.card.SendMessage("MakePlaying", true);
                    card3.card.SendMessage("MakeLast", true);
                    while (GameController.animating)
                    {
                        yield return null;
                    }
                    card3.card.transform.parent = card2.card.transform;
                    card2.card.SendMessage("MakeLast", false);
                    card3.card.SendMessage("MoveCardFalling", new Vector3(card3.card.transform.position.x, card3.card.transform.position.y - 0.1f, card3.card.transform.position.z));
                }
            }
        }
        if (UISettings.autoPlay)
        {
            StartCoroutine(StartAutoPlay());
        }
        dealing = false;
    }

    /// <summary>
    /// Stops all motion on every base and card. All nine BasesArray slots must be filled and each
    /// must have a Rigidbody.
    /// </summary>
    public static void StopCards()
    {
        for (int i = 0; i < 9; i++)
        {
			BasesArray[i].GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
			BasesArray[i].GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        }
        for (int j = 0; j < 52; j++)
        {
			CardsArray[j].card.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
			CardsArray[j].card.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Finds the first card, in CardsArray order, that can go onto a foundation, and asks it to
    /// move with TryAutoPlay. At most one card is sent per call. The next call comes when checkgame
    /// is raised again after the move.
    /// </summary>
    void AutoPlay()
    {
        // The child count includes the base, so a base holding only the starter gives 2. Example:
        // starter 5 gives (2 + 5 - 1) % 13 = 6, so a 6 is wanted next. Starter 13 gives 14 % 13 =
        // 1, an ace.
        int number1 = ((base1.GetComponentsInChildren(typeof(Rigidbody)).Length + firstnumber) - 1) % 13;
        int number2 = ((base2.GetComponentsInChildren(typeof(Rigidbody)).Length + firstnumber) - 1) % 13;
        int number3 = ((base3.GetComponentsInChildren(typeof(Rigidbody)).Length + firstnumber) - 1) % 13;
        int number4 = ((base4.GetComponentsInChildren(typeof(Rigidbody)).Length + firstnumber) - 1) % 13;

        if (number1 == 0)
        {
            number1 = 13;
            //porque el modulo de 13 de 12 + 1 es 0, aunque es 13.
        }
        if (number2 == 0)
        {
            number2 = 13;
            //porque el modulo de 13 de 12 + 1 es 0, aunque es 13.
        }
        if (number3 == 0)
        {
            number3 = 13;
            //porque el modulo de 13 de 12 + 1 es 0, aunque es 13.
        }
        if (number4 == 0)
        {
            number4 = 13;
            //porque el modulo de 13 de 12 + 1 es 0, aunque es 13.
        }
        for (int i = 0; i < 52; i++)
        {
            ControlCardCanfield cscc = (ControlCardCanfield)CardsArray[i].card.GetComponent(typeof(ControlCardCanfield));

            // The card must match the wanted rank and suit, be marked last, and have no card on
            // top of it.
            if (CardsArray[i].number == number1 && CardsArray[i].suite == 1 && cscc.thelast && CardsArray[i].card.transform.childCount == 0)
            {

                // A dealt-slot card may move only if it is one of card1 to card3. This keeps
                // covered helper cards out, even when they are marked last.
                if (!cscc.helper || (cscc.helper && (((card1 != null && CardsArray[i].number == card1.number) && CardsArray[i].suite == card1.suite) ||
                                                      ((card2 != null && CardsArray[i].number == card2.number) && CardsArray[i].suite == card2.suite) ||
                                                      ((card3 != null && CardsArray[i].number == card3.number) && CardsArray[i].suite == card3.suite))))
                {
                    if (Application.loadedLevelName == "Game")
                    {
                        // Outside the Game level nothing is sent, but the search still ends at the
                        // first match.
                        CardsArray[i].card.SendMessage("TryAutoPlay");
                    }
                    return;
                }
            }

            if (CardsArray[i].number == number2 && CardsArray[i].suite == 2 && cscc.thelast && CardsArray[i].card.transform.childCount == 0)
            {
                if (!cscc.helper || (cscc.helper && (((card1 != null && CardsArray[i].number == card1.number) && CardsArray[i].suite == card1.suite) ||
                                                      ((card2 != null && CardsArray[i].number == card2.number) && CardsArray[i].suite == card2.suite) ||
                                                      ((card3 != null && CardsArray[i].number == card3.number) && CardsArray[i].suite == card3.suite))))
                {
                    if (Application.loadedLevelName == "Game")
                    {
                        CardsArray[i].card.SendMessage("TryAutoPlay");
                    }
                    return;
                }
            }

            if (CardsArray[i].number == number3 && CardsArray[i].suite == 3 && cscc.thelast && CardsArray[i].card.transform.childCount == 0)
            {

                if (!cscc.helper || (cscc.helper && (((card1 != null && CardsArray[i].number == card1.number) && CardsArray[i].suite == card1.suite) ||
                                                      ((card2 != null && CardsArray[i].number == card2.number) && CardsArray[i].suite == card2.suite) ||
                                                      ((card3 != null && CardsArray[i].number == card3.number) && CardsArray[i].suite == card3.suite))))
                {
                    if (Application.loadedLevelName == "Game")
                    {
                        CardsArray[i].card.SendMessage("TryAutoPlay");
                    }
                    return;
                }
            }

            if (CardsArray[i].number == number4 && CardsArray[i].suite == 4 && cscc.thelast && CardsArray[i].card.transform.childCount == 0)
            {
                if (!cscc.helper || (cscc.helper && (((card1 != null && CardsArray[i].number == card1.number) && CardsArray[i].suite == card1.suite) ||
                                                      ((card2 != null && CardsArray[i].number == card2.number) && CardsArray[i].suite == card2.suite) ||
                                                      ((card3 != null && CardsArray[i].number == card3.number) && CardsArray[i].suite == card3.suite))))
                {
                    if (Application.loadedLevelName == "Game")
                    {
                        CardsArray[i].card.SendMessage("TryAutoPlay");
                    }
                    return;
                }
            }

        }
    }

    /// <summary>
    /// Runs AutoPlay one frame later.
    /// </summary>
    IEnumerator DelayedAutoPlay()
    {
        yield return null;
        AutoPlay();
    }

    /// <summary>
    /// Runs AutoPlay two seconds later, after the deal or undo has settled.
    /// </summary>
    IEnumerator StartAutoPlay()
    {
        yield return new WaitForSeconds(2.0f);
        AutoPlay();
	}
	
	/// <summary>
	/// Drops the saved game so the next entry deals fresh. It waits for animations to end before
	/// loading About.
	/// </summary>
	IEnumerator GoToAbout(){
        UISettings.startNewGame = true;
        UISettings.savedGame = "";
        PlayerPrefs.SetString("SavedGame", UISettings.savedGame);
        PlayerPrefs.Save();
		while(GameController.animating){
			yield return null;
		}
        Application.LoadLevel("About");
	}
	
    /// <summary>
    /// Posts the stored KeyCode to UIAbout.thepaddress. The reply text is stripped of &lt;br and
    /// split on &gt; to get an identifier and a user level. If the identifier matches this machine
    /// and the level is at least 1, a second post is made, and on success UIAbout.koins is set to
    /// level - 1.
    /// </summary>
    IEnumerator checkPPPRegister()
    {
        int userLevel = 0;
        string tempstring = "";
        WWWForm form = new WWWForm();
        form.AddField("id", "null");
        form.AddField("Key", PlayerPrefs.GetString("KeyCode", ""));
        UnityWebRequest www1 = UnityWebRequest.Post(UIAbout.thepaddress, form);
        yield return www1.SendWebRequest();
        if (!string.IsNullOrEmpty(www1.error))
        {
            tempstring = "Error";
        }
        else
        {
            tempstring = www1.downloadHandler.text;
            // The reply must have at least three >-separated parts. For example, id>ABC>3 gives
            // the identifier ABC and level 3.
            if (tempstring != null)
            {
                if (tempstring != "")
                {
                    tempstring = tempstring.Replace("<br", "");
                    string[] elconta = tempstring.Split(">"[0]);
                    tempstring = elconta[1];
                    userLevel = int.Parse(elconta[2]);
                }
            }
        }

        // tempstring is null here only when the first reply body was null. One retry follows after
        // two seconds.
        if (tempstring == null)
        {
            yield return new WaitForSeconds(2.0f);
            UnityWebRequest www12 = UnityWebRequest.Post(UIAbout.thepaddress, form);
            yield return www12.SendWebRequest();
            if (!string.IsNullOrEmpty(www12.error))
            {
                tempstring = "Error";
            }
            else
            {
                tempstring = www12.downloadHandler.text;
                if (tempstring != null)
                {
                    if (tempstring != "")
                    {
                        tempstring = tempstring.Replace("<br", "");
                        string[] elconta = tempstring.Split(">"[0]);
                        tempstring = elconta[1];
                        userLevel = int.Parse(elconta[2]);
                    }
                }
            }
        }
        // A failed request leaves no koins.
        if (tempstring == "Error")
        {
            UIAbout.koins = 0;
        }
        string[] thissplit = null;

        // On mobile the array holds one null entry, so only the device identifier comparison below
        // can match.
        if (PlayIntroSound.mobile)
        {
            thissplit = new string[1];
        }
        else
        {
            thissplit = MacFinder.GetMacAddress();
        }

        // The identifier is upper-cased before it is compared with the list from
        // MacFinder.GetMacAddress. The device identifier comparison uses the text as received.
        if (Containss(thissplit, tempstring.ToUpper()) || tempstring == SystemInfo.deviceUniqueIdentifier)
        {
            if (userLevel < 1)
            {
                UIAbout.koins = 0;
            }
            else
            {
                WWWForm formp1 = new WWWForm();
                formp1.AddField("id", "null");
                formp1.AddField("Key", PlayIntroSound.thecode);
                UnityWebRequest www13 = UnityWebRequest.Post(UIAbout.theppaddress, formp1);
                yield return www13.SendWebRequest();

                if (string.IsNullOrEmpty(www13.error))
                {
                    // The level is reduced by one, and coincharged stops the check from running
                    // again this game.
                    UIAbout.koins = userLevel - 1;
                    UIAbout.coincharged = true;
                    GetComponent<AudioSource>().clip = koin;
                    GetComponent<AudioSource>().volume = UISettings.volumeFX;
                    GetComponent<AudioSource>().Play();
                }
            }
        }
    }

    /// <summary>
    /// Returns true when any entry equals palabra. It scans the whole array without stopping early.
    /// </summary>
    private bool Containss(string[] arreglo, string palabra)
    {
        bool existe = false;
        for (int i = 0; i < arreglo.Length; i++)
        {
            if (arreglo[i] == palabra)
            {
                existe = true;
            }
        }
        return existe;
    }

    /// <summary>
    /// Sends the starting state of a won random deal to the server, together with the device
    /// identifier and an Md5.Md5Sum of it joined with a fixed suffix. The result is only logged.
    /// </summary>
    IEnumerator UploadFinnishableGame()
    {
        WWWForm form = new WWWForm();
        string uid = SystemInfo.deviceUniqueIdentifier;
        string hash = Md5.Md5Sum(uid + "Klondike");
        form.AddField("hash", hash);
        form.AddField("mac", uid);
        form.AddField("game", "Canfield");
        form.AddField("finishable", initialGame);

        UnityWebRequest www2 = UnityWebRequest.Post("https://www.cardgames.example/Solitaire/registerFinishable.php", form);
        yield return www2.SendWebRequest();
        if (www2.result != UnityWebRequest.Result.Success)
        {
            Debug.Log("Error:" + www2.error);
        }
        else
        {
            Debug.Log("Response: " + www2.downloadHandler.text);
        }
        www2.Dispose();
    }

    /// <summary>
    /// Asks the server for a deal in the saved-state format. Start has already built the stock
    /// base, foundations and 52 cards but returned before dealing, so this coroutine either fills
    /// them from the reply or discards them and deals at random.
    /// </summary>
    IEnumerator GetFinnishableGame()
    {
        WWWForm form = new WWWForm();
        string uid = SystemInfo.deviceUniqueIdentifier;
        string hash = Md5.Md5Sum(uid + "Klondike");
        form.AddField("hash", hash);
        form.AddField("mac", uid);
        form.AddField("game", "Canfield");

        UnityWebRequest www2 = UnityWebRequest.Post("https://www.cardgames.example/Solitaire/getFinishable.php", form);
        yield return www2.SendWebRequest();
        if (www2.result != UnityWebRequest.Result.Success)
        {
            Debug.Log("Error:" + www2.error);
            // Cleared so that the Start call below takes the random-shuffle path.
            UISettings.finishable = false;
            // The cards and bases made for the fetched deal give way to those of a random one.
            for (int i = 0; i < 52; i++)
            {
                // Only bases 0 to 4 exist on this path, because the tableau bases are made later
                // in the deal. Destroy takes effect at the end of the frame while Start builds new
                // objects.
                Destroy(CardsArray[i].card);
            }
            for (int i = 0; i < 5; i++)
            {
                Destroy(BasesArray[i]);
            }
            Start();
        }
        else
        {
            // The reply is handled like a saved game. A reply that does not parse sends
            // CreateSavedGame to its reload fallback.
            UISettings.savedGame = www2.downloadHandler.text;
            CreateSavedGame();
            // CreateSavedGame clears dealing when it ends, so this wait is a single pass. Autoplay
            // then starts as after a random deal.
            while (dealing)
            {
                yield return null;
            }
            if (UISettings.autoPlay)
            {
                StartCoroutine(StartAutoPlay());
            }
        }
        www2.Dispose();
    }

    /// <summary>
    /// Takes back the last recorded move at table level, restoring the stock, helper stack and the
    /// card1 to card3 slots. The per-card scripts undo their own part when UndoMove calls them.
    /// </summary>
    public void UndoAtUpdate()
    {

        if (MovesArray.Count > 0)
        {
            if (UISettings.autoPlay)
            {
                StartCoroutine(HaltAutoPlay());
            }

            // True marks a stock action. Either DealThree dealt cards, or it moved the whole
            // helper stack back into the stock.
            if (MovesArray.Pop())
            {

                // With no helper cards and no slots, the last action turned the helper stack back
                // into the stock. Popping it all into HelperArray reverses that, restoring the old
                // order.
                if (HelperArray.Count == 0 && card1 == null && card2 == null && card3 == null)
                {
                    int cuantos = DeckArray.Count;
                    for (int contt = 0; contt < cuantos; contt++)
                    {
                        HelperArray.Push(DeckArray.Pop());
                    }

                }
                else
                {
                    // The dealt cards go back onto the stock in the order card3, card2, card1.
                    // card1, popped first when dealt, ends on top again.
                    if (card3 != null)
                    {
                        DeckArray.Push(card3);
                        card3.card.SendMessage("MakeHelper", false);
                        card3.card.SendMessage("MakePlaying", false);
                        card3.card.SendMessage("MakeLast", false);
                        card3 = null;
                    }
                    if (card2 != null)
                    {
                        DeckArray.Push(card2);
                        card2.card.SendMessage("MakeHelper", false);
                        card2.card.SendMessage("MakePlaying", false);
                        card2 = null;
                    }
                    if (card1 != null)
                    {
                        DeckArray.Push(card1);
                        card1.card.SendMessage("MakeHelper", false);
                        card1.card.SendMessage("MakePlaying", false);
                        card1 = null;
                    }

                }
                // The previous slots come back from the snapshots. Each one that is not null was
                // pushed onto HelperArray by the deal, so one helper entry is removed per restored
                // slot.
                card1 = (CardClass)Card1Array.Pop();
                card2 = (CardClass)Card2Array.Pop();
                card3 = (CardClass)Card3Array.Pop();

                if (card3 != null)
                {
                    if (HelperArray.Count > 0)
                    {
                        HelperArray.Pop();
                    }
                }
                if (card2 != null)
                {
                    if (HelperArray.Count > 0)
                    {
                        HelperArray.Pop();
                    }
                }
                if (card1 != null)
                {
                    if (HelperArray.Count > 0)
                    {
                        HelperArray.Pop();
                    }
                }
            }
            else
            {
                // Not a deal: the slots before the move come back, and their cards return to layer
                // 11, so Update keeps them as slot cards.
                card1 = (CardClass)Card1Array.Pop();
                card2 = (CardClass)Card2Array.Pop();
                card3 = (CardClass)Card3Array.Pop();

                if (card1 != null)
                {
                    card1.card.layer = 11;
                }
                if (card2 != null)
                {
                    card2.card.layer = 11;
                }
                if (card3 != null)
                {
                    card3.card.layer = 11;
                }
            }
            GetComponent<AudioSource>().clip = undosound;
            // The pitch rises with the moves left. For example, 10 moves left gives a pitch of
            // 1.1.
            float tempP = (float)MovesArray.Count * 0.01f;
            GetComponent<AudioSource>().pitch = 1.0f + tempP;
            GetComponent<AudioSource>().volume = UISettings.volumeFX;
            GetComponent<AudioSource>().Play();
        }

    }

    // Undo the last move. Called from movements and undo.
    public void UndoMove()
    {
        // The table-level state is restored first. Then each card starts its own UndoMove
        // coroutine, and those card scripts restore the card's own position and flags.
        UndoAtUpdate();
        for (int i = 0; i < 52; i++)
        {
            ControlCardCanfield scc = (ControlCardCanfield)CardsArray[i].card.GetComponent(typeof(ControlCardCanfield));
            scc.StartCoroutine(scc.UndoMove());
        }
    }
}
