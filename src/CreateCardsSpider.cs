/*
 * Builds, deals, saves, restores and scores a two-deck Spider solitaire table of 104 cards, 8
 * foundation bases and 10 tableau bases, all kept in static collections that the card and UI
 * scripts share. Start either makes a fresh shuffled deal, asks a server for a deal, or rebuilds a
 * saved one through CreateSavedGame; GetGameState and CreateSavedGame use the same text format, so
 * a saved or downloaded string round-trips. Update runs every frame: it saves on request, hides or
 * re-shows the table on scene changes, checks for a win, handles undo and deal keys, and starts
 * the DealTen coroutine. DeckArray, HelperArray and MovesArray together let UndoAtUpdate put dealt
 * cards back on the stock.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;

/// <summary>
/// Persists across scene loads and owns every card and base object as a child, so the whole table
/// survives a trip to another scene and is only hidden there.
/// </summary>
[System.Serializable]
public class CreateCardsSpider : MonoBehaviour {

    #region Declarations
    /// <summary>
    /// Inactive template cloned once per card; Start deactivates it so only the clones show.
    /// </summary>
    public GameObject CardSample;
    /// <summary>
    /// Inactive template cloned for all 18 bases, foundations and tableau alike.
    /// </summary>
    public GameObject BaseSample;
    /// <summary>
    /// All 104 cards in one list; the index is the identity used by the save format ("C" parent
    /// codes and stock indices), so order matters once a game is saved.
    /// </summary>
    public static List<CardClass> CardsArray;
    /// <summary>
    /// Stock of undealt cards, holding CardClass values typed as object; Peek is the next card to
    /// deal.
    /// </summary>
    public static Stack<System.Object> DeckArray;
    /// <summary>
    /// Cards taken off the stock by DealTen, newest on top, so an undo can push the last ten back
    /// onto DeckArray.
    /// </summary>
    public static Stack<System.Object> HelperArray;
    /// <summary>
    /// Fixed 18 slots: 0 to 7 are the foundation bases (base1 to base8), 8 to 17 are the ten
    /// tableau columns left to right.
    /// </summary>
    public static List<GameObject> BasesArray;
    /// <summary>
    /// Set by other scripts after a move; Update runs the win and autoplay check once and clears
    /// it.
    /// </summary>
    public static bool checkgame = false;
    /// <summary>
    /// Moves made in this game; at 20 the coin check or the About redirect is triggered.
    /// </summary>
    public static int movescounter = 0;
    public AudioClip intro;
    public AudioClip finish;
    public AudioClip koin;
    public static bool savepositions = false;
    /// <summary>
    /// Request flag read by Update, which starts DealTen and clears it the same frame.
    /// </summary>
    public static bool deal10 = false;
    /// <summary>
    /// Index into CardsArray of the next card to deal; counts down from 103 during the initial
    /// deal.
    /// </summary>
    public static int dealnum = 0;
    /// <summary>
    /// Horizontal distance between columns; every base and card x position is derived from it.
    /// </summary>
    public static float spacing = 2.2f;
    /// <summary>
    /// Shifts all z positions; 20 - offy gives 20.4 for the foundation row and 16.5 - offy gives
    /// 16.9 for the tableau row.
    /// </summary>
    public static float offy = -0.4f;
    /// <summary>
    /// One entry per recorded move; true marks a ten-card deal that undo must reverse on the
    /// stacks.
    /// </summary>
    public static Stack<bool> MovesArray;
    public static GameObject base1;
    public static GameObject base2;
    public static GameObject base3;
    public static GameObject base4;
    public static GameObject base5;
    public static GameObject base6;
    public static GameObject base7;
    public static GameObject base8;
    /// <summary>
    /// Scene name seen on the previous frame, compared in Update to detect a scene change.
    /// </summary>
    private string prevlevel;
    public bool loaded = false;
    public static bool finished = false;
    /// <summary>
    /// Number of bases from index 4 to 17 that hold no card, recounted every frame in Update.
    /// </summary>
    public static int emptybases = 4;
    /// <summary>
    /// While true, undo and space or return deals are ignored; DealTen and the setup paths clear
    /// it.
    /// </summary>
    public static bool dealing;
    /// <summary>
    /// Request flag for Update to write the game state to PlayerPrefs on the next frame.
    /// </summary>
    public static bool saveGame;
    public AudioClip undosound;
    /// <summary>
    /// State string captured right after a random deal; stays empty for saved or downloaded games,
    /// which keeps them from being uploaded on a win.
    /// </summary>
    private string initialGame;
    /// <summary>
    /// Card set number 1 to 6, picking which Bases, Backs and Materials arrays of the Cards
    /// component are used.
    /// </summary>
    private int matnumber;
    private GameObject cards;
    /// <summary>
    /// Guards Update so nothing touches the card lists until a deal or restore has finished.
    /// </summary>
    private bool initDone;

    #endregion

    #region Dealing Events

    /// <summary>
    /// Keeping this object alive lets the table, its child cards and the static lists carry over
    /// when another scene loads.
    /// </summary>
    public void Awake() {
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Builds or refreshes the table. With startNewGame set it creates all objects and then deals,
    /// restores or fetches a game; otherwise the objects already exist and only their materials are
    /// reapplied for the current card set. It is also called again from Update when the Game scene
    /// is re-entered and from GetFinnishableGame after a failed download.
    /// </summary>
    public void Start() {
        initialGame = "";
        dealing = true;

        // Templates stay hidden; clones are activated one by one.
        BaseSample.SetActive(false);
        CardSample.SetActive(false);
        savepositions = false;
        deal10 = false;
        prevlevel = "Game";
        finished = false;
        // The mobile and desktop card sets live on different scene objects, both read through the
        // same Cards component.
        if (UISettings.mobileCardset) {
            cards = GameObject.Find("CardsMobile");
        } else {
            cards = GameObject.Find("Cards");
        }
        Cards deck = (Cards)cards.GetComponent(typeof(Cards));

        emptybases = 4;
        // selectionSet is zero-based, so selection 0 maps to matnumber 1 and the Bases1, Backs[0]
        // and Materials1 arrays.
        matnumber = UISettings.selectionSet + 1;
        if (UISettings.startNewGame) {
            initDone = false;
            UIAbout.coincharged = false;
            movescounter = 0;
            checkgame = false;
            //INSTANTIATE ALL CARDS
            BasesArray = new List<GameObject>(18);
            for(int ij = 0; ij < 18; ij++) {
                BasesArray.Add(null);
            }
            // Foundation k sits at x = 20.45 - 3.5*spacing + spacing*k; with spacing 2.2, base1 is
            // at 14.95 and base8 at 30.35, all at z 20.4. The rotation makes it face up.
            base1 = Instantiate(BaseSample, new Vector3((20.45f - (3.5f * spacing) + spacing * 1), 0, 20 - offy), Quaternion.LookRotation(-Vector3.up));
            base1.transform.Rotate(0,180,0);

            // Exactly one of the six branches matches; both material slots get the same foundation
            // texture, index 1 for suit 1.
            if (matnumber == 1) {
                base1.GetComponent<Renderer>().materials = new Material[] { deck.Bases1[1], deck.Bases1[1] };
            }
            if (matnumber == 2) {
                base1.GetComponent<Renderer>().materials = new Material[] { deck.Bases2[1], deck.Bases2[1] };
            }
            if (matnumber == 3) {
                base1.GetComponent<Renderer>().materials = new Material[] { deck.Bases3[1], deck.Bases3[1] };
            }
            if (matnumber == 4) {
                base1.GetComponent<Renderer>().materials = new Material[] { deck.Bases4[1], deck.Bases4[1] };
            }
            if (matnumber == 5) {
                base1.GetComponent<Renderer>().materials = new Material[] { deck.Bases5[1], deck.Bases5[1] };
            }
            if (matnumber == 6) {
                base1.GetComponent<Renderer>().materials = new Material[] { deck.Bases6[1], deck.Bases6[1] };
            }
            BasesArray[0] = base1;
            base1.SetActive(true);

            base1.transform.parent = gameObject.transform;
            // Each base is told it is a base with no number, its foundation suit and no color; the
            // base script receives these through SendMessage.
            base1.SendMessage("MakeBase", true);
            base1.SendMessage("ApplyNumber", -1);
            base1.SendMessage("ApplySuite", 1);
            base1.SendMessage("ApplyColor", -1);

            base2 = Instantiate(BaseSample, new Vector3((20.45f - (3.5f * spacing) + spacing * 2), 0, 20 - offy), Quaternion.LookRotation(-Vector3.up));
            base2.transform.Rotate(0, 180, 0);

            if (matnumber == 1) {
                base2.GetComponent<Renderer>().materials = new Material[] { deck.Bases1[2], deck.Bases1[2] };
            }
            if (matnumber == 2) {
                base2.GetComponent<Renderer>().materials = new Material[] { deck.Bases2[2], deck.Bases2[2] };
            }
            if (matnumber == 3) {
                base2.GetComponent<Renderer>().materials = new Material[] { deck.Bases3[2], deck.Bases3[2] };
            }
            if (matnumber == 4) {
                base2.GetComponent<Renderer>().materials = new Material[] { deck.Bases4[2], deck.Bases4[2] };
            }
            if (matnumber == 5) {
                base2.GetComponent<Renderer>().materials = new Material[] { deck.Bases5[2], deck.Bases5[2] };
            }
            if (matnumber == 6) {
                base2.GetComponent<Renderer>().materials = new Material[] { deck.Bases6[2], deck.Bases6[2] };
            }
            BasesArray[1] = base2;
            base2.SetActive(true);

            base2.transform.parent = gameObject.transform;
            base2.SendMessage("MakeBase", true);
            base2.SendMessage("ApplyNumber", -1);
            base2.SendMessage("ApplySuite", 2);
            base2.SendMessage("ApplyColor", -1);

            base3 = Instantiate(BaseSample, new Vector3((20.45f - (3.5f * spacing) + spacing * 3), 0, 20 - offy), Quaternion.LookRotation(-Vector3.up));
            base3.transform.Rotate(0, 180, 0);
            // Four-suit games use textures 3 and 4 for the third and fourth foundations; with two
            // suits they reuse 1 and 2, so foundations 1, 3, 5, 7 take suit 1 and 2, 4, 6, 8 take
            // suit 2.
            int colorNumber = 3;
            if (UISettings.twoSuits) {
                colorNumber = 1;
            }
            if (matnumber == 1) {
                base3.GetComponent<Renderer>().materials = new Material[] { deck.Bases1[colorNumber], deck.Bases1[colorNumber] };
            }
            if (matnumber == 2) {
                base3.GetComponent<Renderer>().materials = new Material[] { deck.Bases2[colorNumber], deck.Bases2[colorNumber] };
            }
            if (matnumber == 3) {
                base3.GetComponent<Renderer>().materials = new Material[] { deck.Bases3[colorNumber], deck.Bases3[colorNumber] };
            }
            if (matnumber == 4) {
                base3.GetComponent<Renderer>().materials = new Material[] { deck.Bases4[colorNumber], deck.Bases4[colorNumber] };
            }
            if (matnumber == 5) {
                base3.GetComponent<Renderer>().materials = new Material[] { deck.Bases5[colorNumber], deck.Bases5[colorNumber] };
            }
            if (matnumber == 6) {
                base3.GetComponent<Renderer>().materials = new Material[] { deck.Bases6[colorNumber], deck.Bases6[colorNumber] };
            }
            BasesArray[2] = base3;
            base3.SetActive(true);

            base3.transform.parent = gameObject.transform;
            base3.SendMessage("MakeBase", true);
            base3.SendMessage("ApplyNumber", -1);
            base3.SendMessage("ApplySuite", 3);
            // Sent after ApplySuite 3, so in two-suit mode this second message sets the suit to 1.
            if (UISettings.twoSuits) {
                base3.SendMessage("ApplySuite", 1);
            }
            base3.SendMessage("ApplyColor", -1);


            base4 = Instantiate(BaseSample, new Vector3((20.45f - (3.5f * spacing) + spacing * 4), 0, 20 - offy), Quaternion.LookRotation(-Vector3.up));
            base4.transform.Rotate(0, 180, 0);
            colorNumber = 4;
            if (UISettings.twoSuits) {
                colorNumber = 2;
            }
            if (matnumber == 1) {
                base4.GetComponent<Renderer>().materials = new Material[] { deck.Bases1[colorNumber], deck.Bases1[colorNumber] };
            }
            if (matnumber == 2) {
                base4.GetComponent<Renderer>().materials = new Material[] { deck.Bases2[colorNumber], deck.Bases2[colorNumber] };
            }
            if (matnumber == 3) {
                base4.GetComponent<Renderer>().materials = new Material[] { deck.Bases3[colorNumber], deck.Bases3[colorNumber] };
            }
            if (matnumber == 4) {
                base4.GetComponent<Renderer>().materials = new Material[] { deck.Bases4[colorNumber], deck.Bases4[colorNumber] };
            }
            if (matnumber == 5) {
                base4.GetComponent<Renderer>().materials = new Material[] { deck.Bases5[colorNumber], deck.Bases5[colorNumber] };
            }
            if (matnumber == 6) {
                base4.GetComponent<Renderer>().materials = new Material[] { deck.Bases6[colorNumber], deck.Bases6[colorNumber] };
            }
            BasesArray[3] = base4;
            base4.SetActive(true);

            base4.transform.parent = gameObject.transform;
            base4.SendMessage("MakeBase", true);
            base4.SendMessage("ApplyNumber", -1);
            base4.SendMessage("ApplySuite", 4);
            if (UISettings.twoSuits) {
                base4.SendMessage("ApplySuite", 2);
            }
            base4.SendMessage("ApplyColor", -1);

            // Foundations 5 to 8 repeat the suit pattern of 1 to 4, since two decks supply two
            // runs of each suit.
            base5 = Instantiate(BaseSample, new Vector3((20.45f - (3.5f * spacing) + spacing * 5), 0, 20 - offy), Quaternion.LookRotation(-Vector3.up));
            base5.transform.Rotate(0, 180, 0);

            if (matnumber == 1) {
                base5.GetComponent<Renderer>().materials = new Material[] { deck.Bases1[1], deck.Bases1[1] };
            }
            if (matnumber == 2) {
                base5.GetComponent<Renderer>().materials = new Material[] { deck.Bases2[1], deck.Bases2[1] };
            }
            if (matnumber == 3) {
                base5.GetComponent<Renderer>().materials = new Material[] { deck.Bases3[1], deck.Bases3[1] };
            }
            if (matnumber == 4) {
                base5.GetComponent<Renderer>().materials = new Material[] { deck.Bases4[1], deck.Bases4[1] };
            }
            if (matnumber == 5) {
                base5.GetComponent<Renderer>().materials = new Material[] { deck.Bases5[1], deck.Bases5[1] };
            }
            if (matnumber == 6) {
                base5.GetComponent<Renderer>().materials = new Material[] { deck.Bases6[1], deck.Bases6[1] };
            }
            BasesArray[4] = base5;
            base5.SetActive(true);

            base5.transform.parent = gameObject.transform;
            base5.SendMessage("MakeBase", true);
            base5.SendMessage("ApplyNumber", -1);
            base5.SendMessage("ApplySuite", 1);
            base5.SendMessage("ApplyColor", -1);

            base6 = Instantiate(BaseSample, new Vector3((20.45f - (3.5f * spacing) + spacing * 6), 0, 20 - offy), Quaternion.LookRotation(-Vector3.up));
            base6.transform.Rotate(0, 180, 0);

            if (matnumber == 1) {
                base6.GetComponent<Renderer>().materials = new Material[] { deck.Bases1[2], deck.Bases1[2] };
            }
            if (matnumber == 2) {
                base6.GetComponent<Renderer>().materials = new Material[] { deck.Bases2[2], deck.Bases2[2] };
            }
            if (matnumber == 3) {
                base6.GetComponent<Renderer>().materials = new Material[] { deck.Bases3[2], deck.Bases3[2] };
            }
            if (matnumber == 4) {
                base6.GetComponent<Renderer>().materials = new Material[] { deck.Bases4[2], deck.Bases4[2] };
            }
            if (matnumber == 5) {
                base6.GetComponent<Renderer>().materials = new Material[] { deck.Bases5[2], deck.Bases5[2] };
            }
            if (matnumber == 6) {
                base6.GetComponent<Renderer>().materials = new Material[] { deck.Bases6[2], deck.Bases6[2] };
            }
            BasesArray[5] = base6;
            base6.SetActive(true);

            base6.transform.parent = gameObject.transform;
            base6.SendMessage("MakeBase", true);
            base6.SendMessage("ApplyNumber", -1);
            base6.SendMessage("ApplySuite", 2);
            base6.SendMessage("ApplyColor", -1);

            base7 = Instantiate(BaseSample, new Vector3((20.45f - (3.5f * spacing) + spacing * 7), 0, 20 - offy), Quaternion.LookRotation(-Vector3.up));
            base7.transform.Rotate(0, 180, 0);
            colorNumber = 3;
            if (UISettings.twoSuits) {
                colorNumber = 1;
            }
            if (matnumber == 1) {
                base7.GetComponent<Renderer>().materials = new Material[] { deck.Bases1[colorNumber], deck.Bases1[colorNumber] };
            }
            if (matnumber == 2) {
                base7.GetComponent<Renderer>().materials = new Material[] { deck.Bases2[colorNumber], deck.Bases2[colorNumber] };
            }
            if (matnumber == 3) {
                base7.GetComponent<Renderer>().materials = new Material[] { deck.Bases3[colorNumber], deck.Bases3[colorNumber] };
            }
            if (matnumber == 4) {
                base7.GetComponent<Renderer>().materials = new Material[] { deck.Bases4[colorNumber], deck.Bases4[colorNumber] };
            }
            if (matnumber == 5) {
                base7.GetComponent<Renderer>().materials = new Material[] { deck.Bases5[colorNumber], deck.Bases5[colorNumber] };
            }
            if (matnumber == 6) {
                base7.GetComponent<Renderer>().materials = new Material[] { deck.Bases6[colorNumber], deck.Bases6[colorNumber] };
            }
            BasesArray[6] = base7;
            base7.SetActive(true);

            base7.transform.parent = gameObject.transform;
            base7.SendMessage("MakeBase", true);
            base7.SendMessage("ApplyNumber", -1);
            base7.SendMessage("ApplySuite", 3);
            if (UISettings.twoSuits) {
                base7.SendMessage("ApplySuite", 1);
            }
            base7.SendMessage("ApplyColor", -1);

            base8 = Instantiate(BaseSample, new Vector3((20.45f - (3.5f * spacing) + spacing * 8), 0, 20 - offy), Quaternion.LookRotation(-Vector3.up));
            base8.transform.Rotate(0, 180, 0);
            colorNumber = 4;
            if (UISettings.twoSuits) {
                colorNumber = 2;
            }
            if (matnumber == 1) {
                base8.GetComponent<Renderer>().materials = new Material[] { deck.Bases1[colorNumber], deck.Bases1[colorNumber] };
            }
            if (matnumber == 2) {
                base8.GetComponent<Renderer>().materials = new Material[] { deck.Bases2[colorNumber], deck.Bases2[colorNumber] };
            }
            if (matnumber == 3) {
                base8.GetComponent<Renderer>().materials = new Material[] { deck.Bases3[colorNumber], deck.Bases3[colorNumber] };
            }
            if (matnumber == 4) {
                base8.GetComponent<Renderer>().materials = new Material[] { deck.Bases4[colorNumber], deck.Bases4[colorNumber] };
            }
            if (matnumber == 5) {
                base8.GetComponent<Renderer>().materials = new Material[] { deck.Bases5[colorNumber], deck.Bases5[colorNumber] };
            }
            if (matnumber == 6) {
                base8.GetComponent<Renderer>().materials = new Material[] { deck.Bases6[colorNumber], deck.Bases6[colorNumber] };
            }
            BasesArray[7] = base8;
            base8.SetActive(true);

            base8.transform.parent = gameObject.transform;
            base8.SendMessage("MakeBase", true);
            base8.SendMessage("ApplyNumber", -1);
            base8.SendMessage("ApplySuite", 4);
            if (UISettings.twoSuits) {
                base8.SendMessage("ApplySuite", 2);
            }
            base8.SendMessage("ApplyColor", -1);

            // Filled with nulls first so cards can be assigned by index in the next loop.
            CardsArray = new List<CardClass>(104);
            for (int m = 0; m < 104; m++) {
                CardsArray.Add(null);
            }
            //-- create cards array
            for (int m = 0; m < 104; m++) {
                CardsArray[m] = new CardClass();
                // Numbers run 2, 3, ... 13, 1 inside every block of 13: m = 11 gives 13 and m = 12
                // gives (13 % 13) + 1 = 1, so each block holds one card of each rank.
                CardsArray[m].number = ((m + 1) % 13) + 1;
                if (UISettings.twoSuits) {
                    // Each block of 13 gets one suit; with two suits the blocks alternate 1, 2,
                    // giving four copies of each card, and with four suits the pattern 1 to 4
                    // repeats twice.
                    CardsArray[m].suite = (int)(Mathf.Floor(m / 13) % 2) + 1;
                } else {
                    CardsArray[m].suite = (int)(Mathf.Floor(m / 13) % 4) + 1;
                }
                // Suits 1 and 3 get color 2, suits 2 and 4 get color 1.
                CardsArray[m].color = (CardsArray[m].suite % 2) + 1;
                // All cards start as one pile left of the foundations at x 11.65, each 0.025
                // higher than the one before.
                CardsArray[m].card = Instantiate(CardSample, new Vector3((20.45f - (4 * spacing)), (m + 1) * 0.025f, 20 - offy), Quaternion.LookRotation(-Vector3.up));
                CardsArray[m].card.SetActive(true);

                if (matnumber == 1) {
                    // Slot 0 is the back, slot 1 the face; the face index is (suite - 1) * 13 +
                    // number - 1, so suit 2, number 13 picks entry 25.
                    CardsArray[m].card.GetComponent<Renderer>().materials = new Material[] { deck.Backs[0], deck.Materials1[((CardsArray[m].suite - 1) * 13) + CardsArray[m].number - 1] };
                }
                if (matnumber == 2) {
                    CardsArray[m].card.GetComponent<Renderer>().materials = new Material[] { deck.Backs[1], deck.Materials2[((CardsArray[m].suite - 1) * 13) + CardsArray[m].number - 1] };
                }
                if (matnumber == 3) {
                    CardsArray[m].card.GetComponent<Renderer>().materials = new Material[] { deck.Backs[2], deck.Materials3[((CardsArray[m].suite - 1) * 13) + CardsArray[m].number - 1] };
                }
                if (matnumber == 4) {
                    CardsArray[m].card.GetComponent<Renderer>().materials = new Material[] { deck.Backs[3], deck.Materials4[((CardsArray[m].suite - 1) * 13) + CardsArray[m].number - 1] };
                }
                if (matnumber == 5) {
                    CardsArray[m].card.GetComponent<Renderer>().materials = new Material[] { deck.Backs[4], deck.Materials5[((CardsArray[m].suite - 1) * 13) + CardsArray[m].number - 1] };
                }
                if (matnumber == 6) {
                    CardsArray[m].card.GetComponent<Renderer>().materials = new Material[] { deck.Backs[5], deck.Materials6[((CardsArray[m].suite - 1) * 13) + CardsArray[m].number - 1] };
                }
                CardsArray[m].card.transform.parent = gameObject.transform;
                CardsArray[m].card.SendMessage("ApplyNumber", CardsArray[m].number);
                CardsArray[m].card.SendMessage("ApplySuite", CardsArray[m].suite);
                CardsArray[m].card.SendMessage("ApplyColor", CardsArray[m].color);
                // Layer 11 marks cards not yet on the tableau; dealt cards move to layer 9.
                // Kinematic bodies stay where they are placed until the win animation.
                CardsArray[m].card.layer = 11;
                CardsArray[m].card.GetComponent<Rigidbody>().isKinematic = true;
            }
            // A saved game string always ends with the word appended by GetGameState, so its
            // absence means there is nothing to restore.
            if (!UISettings.savedGame.Contains("Spider")) {
                if (UISettings.finishable) {
                    // The deal will come from the server; Start returns here, leaving dealing and
                    // initDone for CreateSavedGame or the retry to set, and the tableau bases are
                    // not yet created.
                    StartCoroutine(GetFinnishableGame());
                    return;
                } else {
                    // Number of random swaps used to shuffle; two-suit games use more.
                    int cardsDealed = 700;
                    if (UISettings.twoSuits) {
                        cardsDealed = 1000;
                    }
                    for (int re = 0; re < cardsDealed; re++) {
                        // Moves a random card to the end of the list; Add before RemoveAt briefly
                        // makes 105 entries, and since the index is always below 104 the removed
                        // entry is the original, not the appended copy.
                        int rnd = UnityEngine.Random.Range(0, 104);
                        CardClass cco = CardsArray[rnd];
                        CardsArray.Add(cco);
                        CardsArray.RemoveAt(rnd);
                    }
                    // Cards are dealt from the end of the shuffled list downward.
                    dealnum = 103;
                    for (int kui = 0; kui < 10; kui++) {
                        // Column x = 20.45 - 4.5*spacing + spacing*kui, from 10.55 for column 0 to
                        // 30.35 for column 9, at z 16.9.
                        float coordx = (20.45f - (4.5f * spacing) + spacing * kui);
                        GameObject aqu = Instantiate(BaseSample, new Vector3(coordx, 0, 16.5f - offy), Quaternion.LookRotation(-Vector3.up));
                        aqu.transform.Rotate(0, 180, 0);

                        if (matnumber == 1) {
                            aqu.GetComponent<Renderer>().materials = new Material[] { deck.Bases1[0], deck.Bases1[0] };
                        }
                        if (matnumber == 2) {
                            aqu.GetComponent<Renderer>().materials = new Material[] { deck.Bases2[0], deck.Bases2[0] };
                        }
                        if (matnumber == 3) {
                            aqu.GetComponent<Renderer>().materials = new Material[] { deck.Bases3[0], deck.Bases3[0] };
                        }
                        if (matnumber == 4) {
                            aqu.GetComponent<Renderer>().materials = new Material[] { deck.Bases4[0], deck.Bases4[0] };
                        }
                        if (matnumber == 5) {
                            aqu.GetComponent<Renderer>().materials = new Material[] { deck.Bases5[0], deck.Bases5[0] };
                        }
                        if (matnumber == 6) {
                            aqu.GetComponent<Renderer>().materials = new Material[] { deck.Bases6[0], deck.Bases6[0] };
                        }
                        // Tableau columns fill BasesArray slots 8 to 17.
                        BasesArray[8 + kui] = aqu;
                        aqu.SetActive(true);

                        aqu.transform.parent = gameObject.transform;
                        aqu.SendMessage("MakeBase", true);
                        aqu.SendMessage("ApplyNumber", -1);
                        aqu.SendMessage("ApplySuite", -1);
                        // Tableau bases have no number or suit and color 3, unlike the
                        // foundations.
                        aqu.SendMessage("ApplyColor", 3);
                    }


                    // Tracks the last card placed on each column so the next card can be parented
                    // to it, forming one chain per column.
                    Transform[] lastcardonbase = new Transform[10];
                    int times = 10;
                    for (int va = 0; va < 6; va++) {
                        // Rows 0 to 4 go to all ten columns and row 5 only to columns 0 to 3: 54
                        // cards, six in the first four columns and five in the rest.
                        if (va > 4) { times = 4; }
                        for (int kui = 0; kui < times; kui++) {
                            float coordx = (20.45f - (4.5f * spacing) + spacing * kui);
                            // Each row sits 1 unit lower in z and 0.05 higher in y than the row
                            // above.
                            CardsArray[dealnum].card.transform.position = new Vector3(coordx, (va + 1) * 0.05f, 16.5f - offy - va);
                            CardsArray[dealnum].card.SendMessage("MakeFlipable", true);
                            // The bottom card of every column is turned face up: row 5 for columns
                            // 0 to 3, row 4 for columns 4 to 9. Turned cards are no longer
                            // flippable and are marked as last.
                            if (va == 5 || (va == 4 && kui > 3)) {
                                CardsArray[dealnum].card.transform.transform.Rotate(0, 180, 0);
                                CardsArray[dealnum].card.SendMessage("MakeFlipable", false);
                                CardsArray[dealnum].card.SendMessage("MakeLast", true);
                            }
                            CardsArray[dealnum].card.SendMessage("MakePlaying", true);

                            // The first row hangs from the column base, later rows from the card
                            // above, so moving a card moves everything under it.
                            if (va == 0) {
                                CardsArray[dealnum].card.transform.parent = BasesArray[8 + kui].transform;
                            } else {
                                CardsArray[dealnum].card.transform.parent = lastcardonbase[kui];
                            }
                            CardsArray[dealnum].card.layer = 9;
                            lastcardonbase[kui] = CardsArray[dealnum].card.transform;
                            dealnum--;
                        }
                    }
                    //--- create deck and moves stacks
                    DeckArray = new Stack<object>();
                    HelperArray = new Stack<object>();
                    MovesArray = new Stack<bool>();
                    // After 54 cards dealnum is 49, so CardsArray[0..49], 50 cards, form the stock
                    // with CardsArray[49] pushed last and on top.
                    for (int n = 0; n < dealnum + 1; n++) {
                        DeckArray.Push(CardsArray[n]);
                    }
                    GetComponent<AudioSource>().clip = intro;
                    GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.9f, 1.2f);
                    GetComponent<AudioSource>().volume = UISettings.volumeFX;
                    GetComponent<AudioSource>().Play();
                    UISettings.startNewGame = false;
                    // Restacks the stock heights in steps of 0.025 following ToArray order, which
                    // is pop order; the stock spans 0 to 1.225.
                    for (int n = 0; n < DeckArray.Count; n++) {
                        float y = n * 0.025f + 0;
                        Vector3 corrector = ((CardClass)DeckArray.ToArray()[n]).card.transform.position;
                        corrector.y = y;
                        ((CardClass)DeckArray.ToArray()[n]).card.transform.position = corrector;
                    }

                    //--( end of creating deck and moves stacks
                }
                // Only a fresh random or restored-at-start deal reaches this point; the snapshot
                // taken next is what a later win uploads.
                initDone = true;
                initialGame = GetGameState();
            } else {
                CreateSavedGame();
            }
        } else {
            // Objects already exist from an earlier Start, so this branch only reapplies textures
            // in case the card set changed.
            for (int m = 0; m < 104; m++) {
                if (matnumber == 1) {
                    CardsArray[m].card.GetComponent<Renderer>().materials = new Material[] { deck.Backs[0], deck.Materials1[((CardsArray[m].suite - 1) * 13) + CardsArray[m].number - 1] };
                }
                if (matnumber == 2) {
                    CardsArray[m].card.GetComponent<Renderer>().materials = new Material[] { deck.Backs[1], deck.Materials2[((CardsArray[m].suite - 1) * 13) + CardsArray[m].number - 1] };
                }
                if (matnumber == 3) {
                    CardsArray[m].card.GetComponent<Renderer>().materials = new Material[] { deck.Backs[2], deck.Materials3[((CardsArray[m].suite - 1) * 13) + CardsArray[m].number - 1] };
                }
                if (matnumber == 4) {
                    CardsArray[m].card.GetComponent<Renderer>().materials = new Material[] { deck.Backs[3], deck.Materials4[((CardsArray[m].suite - 1) * 13) + CardsArray[m].number - 1] };
                }
                if (matnumber == 5) {
                    CardsArray[m].card.GetComponent<Renderer>().materials = new Material[] { deck.Backs[4], deck.Materials5[((CardsArray[m].suite - 1) * 13) + CardsArray[m].number - 1] };
                }
                if (matnumber == 6) {
                    CardsArray[m].card.GetComponent<Renderer>().materials = new Material[] { deck.Backs[5], deck.Materials6[((CardsArray[m].suite - 1) * 13) + CardsArray[m].number - 1] };
                }
            }
            for (int m = 0; m < 8; m++) {
                // Foundations 0 to 7 get textures 1, 2, 3, 4, 1, 2, 3, 4 in this branch.
                int nro = (m % 4) + 1;
                if (matnumber == 1) {
                    BasesArray[m].GetComponent<Renderer>().materials = new Material[] { deck.Bases1[nro], deck.Bases1[nro] };
                }
                if (matnumber == 2) {
                    BasesArray[m].GetComponent<Renderer>().materials = new Material[] { deck.Bases2[nro], deck.Bases2[nro] };
                }
                if (matnumber == 3) {
                    BasesArray[m].GetComponent<Renderer>().materials = new Material[] { deck.Bases3[nro], deck.Bases3[nro] };
                }
                if (matnumber == 4) {
                    BasesArray[m].GetComponent<Renderer>().materials = new Material[] { deck.Bases4[nro], deck.Bases4[nro] };
                }
                if (matnumber == 5) {
                    BasesArray[m].GetComponent<Renderer>().materials = new Material[] { deck.Bases5[nro], deck.Bases5[nro] };
                }
                if (matnumber == 6) {
                    BasesArray[m].GetComponent<Renderer>().materials = new Material[] { deck.Bases6[nro], deck.Bases6[nro] };
                }
            }
            for (int m = 8; m < 18; m++) {
                if (matnumber == 1) {
                    BasesArray[m].GetComponent<Renderer>().materials = new Material[] { deck.Bases1[0], deck.Bases1[0] };
                }
                if (matnumber == 2) {
                    BasesArray[m].GetComponent<Renderer>().materials = new Material[] { deck.Bases2[0], deck.Bases2[0] };
                }
                if (matnumber == 3) {
                    BasesArray[m].GetComponent<Renderer>().materials = new Material[] { deck.Bases3[0], deck.Bases3[0] };
                }
                if (matnumber == 4) {
                    BasesArray[m].GetComponent<Renderer>().materials = new Material[] { deck.Bases4[0], deck.Bases4[0] };
                }
                if (matnumber == 5) {
                    BasesArray[m].GetComponent<Renderer>().materials = new Material[] { deck.Bases5[0], deck.Bases5[0] };
                }
                if (matnumber == 6) {
                    BasesArray[m].GetComponent<Renderer>().materials = new Material[] { deck.Bases6[0], deck.Bases6[0] };
                }
            }
            initDone = true;
        }
        dealing = false;
    }

    /// <summary>
    /// Skips saving while a card is being dragged or animated, so a half-finished move is never
    /// written.
    /// </summary>
    private void OnApplicationQuit() {
        if (!ControlCardSpider.grabbing && !GameController.animating) {
            SaveGame();
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Rebuilds a game from UISettings.savedGame, which holds 104 card records, then stock indices,
    /// split by '|'. Card fields are set first, parents second, stock last. Any parse or index
    /// failure drops the save and reloads the Game scene as a new random game. Used for saved games
    /// and for deals fetched from the server.
    /// </summary>
    private void CreateSavedGame() {
        try {
            int w = 0;
            float coordx = 0;
            Cards deck = (Cards)cards.GetComponent(typeof(Cards));
            // The ten tableau bases are made here because the save references them as B8 to B17.
            for (w = 0; w < 10; w++) {
                coordx = (20.45f - (4.5f * spacing) + spacing * w);
                GameObject go = Instantiate(BaseSample, new Vector3(coordx, 0, 16.5f - offy), Quaternion.LookRotation(-Vector3.up));
                go.transform.Rotate(0, 180, 0);
                if (matnumber == 1) {
                    go.GetComponent<Renderer>().materials = new Material[] { deck.Bases1[0], deck.Bases1[0] };
                }
                if (matnumber == 2) {
                    go.GetComponent<Renderer>().materials = new Material[] { deck.Bases2[0], deck.Bases2[0] };
                }
                if (matnumber == 3) {
                    go.GetComponent<Renderer>().materials = new Material[] { deck.Bases3[0], deck.Bases3[0] };
                }
                if (matnumber == 4) {
                    go.GetComponent<Renderer>().materials = new Material[] { deck.Bases4[0], deck.Bases4[0] };
                }
                if (matnumber == 5) {
                    go.GetComponent<Renderer>().materials = new Material[] { deck.Bases5[0], deck.Bases5[0] };
                }
                if (matnumber == 6) {
                    go.GetComponent<Renderer>().materials = new Material[] { deck.Bases6[0], deck.Bases6[0] };
                }
                BasesArray[8 + w] = go;
                go.SetActive(true);

                go.transform.parent = gameObject.transform;
                go.SendMessage("MakeBase", true);
                go.SendMessage("ApplyNumber", -1);
                go.SendMessage("ApplySuite", -1);
                go.SendMessage("ApplyColor", 3);
            }

            // Undo history is not part of the save, so a restored game starts with empty helper
            // and move stacks.
            DeckArray = new Stack<object>();
            HelperArray = new Stack<object>();
            MovesArray = new Stack<bool>();
            string[] savedcards = UISettings.savedGame.Split('|');
            ControlCardSpider cnt = null;
            for (w = 0; w < 104; w++) {
                cnt = (ControlCardSpider)CardsArray[w].card.GetComponent(typeof(ControlCardSpider));
                // Record fields: number, suit, color, five T/F flags, layer, position x, y, z,
                // Euler angles x, y, z, then the parent code.
                string[] cardproperties = savedcards[w].Split(',');
                cnt.mynumber = int.Parse(cardproperties[0]);
                CardsArray[w].number = cnt.mynumber;
                cnt.mysuite = int.Parse(cardproperties[1]);
                CardsArray[w].suite = cnt.mysuite;
                cnt.mycolor = int.Parse(cardproperties[2]);
                CardsArray[w].color = cnt.mycolor;
                cnt.thelast = ParseBool(cardproperties[3]);
                cnt.flipable = ParseBool(cardproperties[4]);
                cnt.thebase = ParseBool(cardproperties[5]);
                cnt.playing = ParseBool(cardproperties[6]);
                cnt.helper = ParseBool(cardproperties[7]);
                CardsArray[w].card.layer = int.Parse(cardproperties[8]);
                // Parsed with the invariant culture to match how GetGameState writes them, so a
                // comma decimal locale does not break loading.
                float x = float.Parse(cardproperties[9], CultureInfo.InvariantCulture);
                Vector3 corrector = CardsArray[w].card.transform.position;
                corrector.x = x;
                CardsArray[w].card.transform.position = corrector;

                float y = float.Parse(cardproperties[10], CultureInfo.InvariantCulture);
                corrector = CardsArray[w].card.transform.position;
                corrector.y = y;
                CardsArray[w].card.transform.position = corrector;

                float z = float.Parse(cardproperties[11], CultureInfo.InvariantCulture);
                corrector = CardsArray[w].card.transform.position;
                corrector.z = z;
                CardsArray[w].card.transform.position = corrector;

                x = float.Parse(cardproperties[12], CultureInfo.InvariantCulture);
                corrector = CardsArray[w].card.transform.eulerAngles;
                corrector.x = x;
                CardsArray[w].card.transform.eulerAngles = corrector;

                y = float.Parse(cardproperties[13], CultureInfo.InvariantCulture);
                corrector = CardsArray[w].card.transform.eulerAngles;
                corrector.y = y;
                CardsArray[w].card.transform.eulerAngles = corrector;

                z = float.Parse(cardproperties[14], CultureInfo.InvariantCulture);
                corrector = CardsArray[w].card.transform.eulerAngles;
                corrector.z = z;
                CardsArray[w].card.transform.eulerAngles = corrector;

                // Textures are reapplied because number and suit may differ from the ones set at
                // creation.
                if (matnumber == 1) {
                    CardsArray[w].card.GetComponent<Renderer>().materials = new Material[] { deck.Backs[0], deck.Materials1[((CardsArray[w].suite - 1) * 13) + CardsArray[w].number - 1] };
                }
                if (matnumber == 2) {
                    CardsArray[w].card.GetComponent<Renderer>().materials = new Material[] { deck.Backs[1], deck.Materials2[((CardsArray[w].suite - 1) * 13) + CardsArray[w].number - 1] };
                }
                if (matnumber == 3) {
                    CardsArray[w].card.GetComponent<Renderer>().materials = new Material[] { deck.Backs[2], deck.Materials3[((CardsArray[w].suite - 1) * 13) + CardsArray[w].number - 1] };
                }
                if (matnumber == 4) {
                    CardsArray[w].card.GetComponent<Renderer>().materials = new Material[] { deck.Backs[3], deck.Materials4[((CardsArray[w].suite - 1) * 13) + CardsArray[w].number - 1] };
                }
                if (matnumber == 5) {
                    CardsArray[w].card.GetComponent<Renderer>().materials = new Material[] { deck.Backs[4], deck.Materials5[((CardsArray[w].suite - 1) * 13) + CardsArray[w].number - 1] };
                }
                if (matnumber == 6) {
                    CardsArray[w].card.GetComponent<Renderer>().materials = new Material[] { deck.Backs[5], deck.Materials6[((CardsArray[w].suite - 1) * 13) + CardsArray[w].number - 1] };
                }
            }
            // Parents are set only after every card has its saved world position, so attaching a
            // card does not drag children that were placed earlier.
            for (w = 0; w < 104; w++) {
                string[] cardproperties = savedcards[w].Split(',');
                string cardparent = cardproperties[15];
                // Parent codes: N for none, B plus a BasesArray index, C plus a CardsArray index.
                if (cardparent[0] != 'N') {
                    if (cardparent[0] == 'B') {
                        CardsArray[w].card.transform.parent = BasesArray[int.Parse(cardparent.Substring(1))].transform;
                    }
                    if (cardparent[0] == 'C') {
                        CardsArray[w].card.transform.parent = CardsArray[int.Parse(cardparent.Substring(1))].card.transform;
                    }
                }
            }
            // Entries after the 104 records are stock card indices, bottom first; the last entry
            // is the trailing marker and is skipped, as are "-1" and empty entries.
            for (w = 104; w < savedcards.Length - 1; w++) {
                if (savedcards[w] != "-1" && !string.IsNullOrEmpty(savedcards[w])) {
                    DeckArray.Push(CardsArray[int.Parse(savedcards[w])]);
                }
            }
            // Cleared so the same save is not restored again on the next Start.
            UISettings.savedGame = "";
            GetComponent<AudioSource>().clip = intro;
            GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.9f, 1.2f);
            GetComponent<AudioSource>().volume = UISettings.volumeFX;
            GetComponent<AudioSource>().Play();
            UISettings.startNewGame = false;
            initDone = true;
        } catch(System.Exception e) {
            // Falls back to a new random game: finishable is turned off so Start does not fetch
            // again, and reloading Game reruns the setup.
            Debug.Log("Error reading saved game. Restarting a new game.\n" + e.Message);
            UISettings.savedGame = "";
            UISettings.finishable = false;
            UISettings.startNewGame = true;
            Application.LoadLevel("Game");
        }
        dealing = false;
    }

    /// <summary>
    /// Writes an empty save when the game is over or a new one is pending, which makes the next
    /// start deal fresh. Otherwise it stores the current state; that branch does not call
    /// PlayerPrefs.Save, which OnApplicationQuit does afterward.
    /// </summary>
    private void SaveGame() {
        UISettings.savedGame = "";
        if (finished || UISettings.startNewGame) {
            PlayerPrefs.SetString("SavedGame", UISettings.savedGame);
            PlayerPrefs.Save();
        } else {
            UISettings.savedGame = GetGameState();
            PlayerPrefs.SetString("SavedGame", UISettings.savedGame);
        }
    }
    /// <summary>
    /// Serializes the table into the format CreateSavedGame reads: one comma-separated record per
    /// card ending in "|", then the stock from bottom to top as CardsArray indices, then a marker
    /// word. Card identity relies on CardsArray order not changing between save and load.
    /// </summary>
    private string GetGameState() {
        ControlCardSpider cnt = null;
        string saved = "";
        for (int w = 0; w < 104; w++) {
            cnt = (ControlCardSpider)CardsArray[w].card.GetComponent(typeof(ControlCardSpider));
            saved += cnt.mynumber + ",";
            saved += cnt.mysuite + ",";
            saved += cnt.mycolor + ",";
            saved += BoolChar(cnt.thelast) + ",";
            saved += BoolChar(cnt.flipable) + ",";
            saved += BoolChar(cnt.thebase) + ",";
            saved += BoolChar(cnt.playing) + ",";
            saved += BoolChar(cnt.helper) + ",";
            saved += CardsArray[w].card.layer + ",";
            // Rounded to two decimals and written with the invariant culture so the string parses
            // back the same in any locale.
            saved += RoundTwo(CardsArray[w].card.transform.position.x).ToString(CultureInfo.InvariantCulture) + ",";
            saved += RoundTwo(CardsArray[w].card.transform.position.y).ToString(CultureInfo.InvariantCulture) + ",";
            saved += RoundTwo(CardsArray[w].card.transform.position.z).ToString(CultureInfo.InvariantCulture) + ",";
            saved += RoundTwo(CardsArray[w].card.transform.eulerAngles.x).ToString(CultureInfo.InvariantCulture) + ",";
            saved += RoundTwo(CardsArray[w].card.transform.eulerAngles.y).ToString(CultureInfo.InvariantCulture) + ",";
            saved += RoundTwo(CardsArray[w].card.transform.eulerAngles.z).ToString(CultureInfo.InvariantCulture) + ",";
            string parentcd = "N";
            // A card under a base gets B plus the base index; card parents are only searched if no
            // base matched.
            for (int e = 0; e < 18; e++) {
                if (CardsArray[w].card.transform.parent == BasesArray[e].transform) {
                    parentcd = "B" + e;
                }
            }
            if (parentcd == "N") {
                for (int e = 0; e < 104; e++) {
                    if (CardsArray[w].card.transform.parent == CardsArray[e].card.transform) {
                        parentcd = "C" + e;
                    }
                }
            }
            saved += parentcd;
            saved += "|";
        }
        // ToArray lists the top card first, so walking from Count - 1 down writes the bottom card
        // first; pushing in that order on load puts the top card back on top.
        for (int w = DeckArray.Count - 1; w > -1; w--) {
            for (int e = 0; e < 104; e++) {
                if (((CardClass)DeckArray.ToArray()[w]).card == CardsArray.ToArray()[e].card) {
                    saved += e + "|";
                    break;
                }
            }
        }
        saved += "Spider";
        return saved;
    }

    /// <summary>
    /// Only "T" is true; any other text, including a malformed field, reads as false.
    /// </summary>
    private bool ParseBool(string str) {
        if(str == "T") {
            return true;
        } else {
            return false;
        }
    }
    private string BoolChar(bool bol) {
        if (bol) {
            return "T";
        } else {
            return "F";
        }
    }
    /// <summary>
    /// Keeps two decimals: 14.954 becomes 1495.4, rounds to 1495, and returns 14.95.
    /// </summary>
    private float RoundTwo(float num) {
        return Mathf.Round(num * 100) / 100;
    }

    #endregion

    #region Update

    /// <summary>
    /// Per-frame driver. The save request runs even before setup finishes; everything else waits
    /// for initDone. Order matters: scene changes are handled before the win check, and the deal
    /// request is handled last.
    /// </summary>
    private void Update() {
        if (saveGame) {
            saveGame = false;
            SaveGame();
        }
        if (!initDone) { return; }

        int w;
        // On leaving the Game scene the persistent cards and bases are hidden instead of
        // destroyed, so the game can resume.
        if (prevlevel != Application.loadedLevelName && Application.loadedLevelName != "Game") {
            for (w = 0; w < 104; w++) {
                
                if (CardsArray[w].card) {
                    CardsArray[w].card.SetActive(false);
                }
            }
            for (w = 0; w < 18; w++) {

                if (BasesArray[w]) {
                    BasesArray[w].SetActive(false);
                }
            }
        }
        // On returning, the objects are shown again and Start reruns in its refresh branch to
        // reapply the current card set.
        if (prevlevel != Application.loadedLevelName && Application.loadedLevelName == "Game") {
            if (UISettings.startNewGame) { return; }  // a new game replaces this object
            
            for (w = 0; w < 104; w++) {
                CardsArray[w].card.SetActive(true);
            }
            for (w = 0; w < 18; w++) {
                BasesArray[w].SetActive(true);
            }
            Start();
        }
        prevlevel = Application.loadedLevelName;


        // A base counts as empty when the only Rigidbody in its hierarchy is its own; slots 4 to
        // 17 are counted.
        emptybases = 0;
        for (w = 4; w < 18; w++) {
            if (BasesArray[w].GetComponentsInChildren(typeof(Rigidbody)).Length == 1) {
                emptybases++;
            }
        }

        if (checkgame && !finished) {
            int amounta = base1.GetComponentsInChildren(typeof(Rigidbody)).Length;
            int amountb = base2.GetComponentsInChildren(typeof(Rigidbody)).Length;
            int amountc = base3.GetComponentsInChildren(typeof(Rigidbody)).Length;
            int amountd = base4.GetComponentsInChildren(typeof(Rigidbody)).Length;
            int amounte = base5.GetComponentsInChildren(typeof(Rigidbody)).Length;
            int amountf = base6.GetComponentsInChildren(typeof(Rigidbody)).Length;
            int amountg = base7.GetComponentsInChildren(typeof(Rigidbody)).Length;
            int amounth = base8.GetComponentsInChildren(typeof(Rigidbody)).Length;
            // A foundation is full with more than 13 bodies, its own plus 13 cards; all eight full
            // means the game is won.
            if (amounta > 13 && amountb > 13 && amountc > 13 && amountd > 13 && amounte > 13 && amountf > 13 && amountg > 13 && amounth > 13) {
                finished = true;
                // Only a random four-suit deal with a recorded start state longer than 500
                // characters is uploaded.
                if(initialGame.Length > 500 && !UISettings.finishable && !UISettings.twoSuits) {
                    StartCoroutine(UploadFinnishableGame());
                }
                GetComponent<AudioSource>().clip = finish;
                GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.9f, 1.2f);
                GetComponent<AudioSource>().volume = UISettings.volumeFX;
                GetComponent<AudioSource>().Play();
                GameOver.showGameOver = true;
                // The game is marked over and saved as empty, so the next start deals a new one.
                UISettings.startNewGame = true;
                SaveGame();
                // Win effect: each card is freed from its chain, given physics and pushed outward
                // from a point below the table; all are then reparented to this object so none
                // stay attached to a base.
                for (w = 0; w < 104; w++) {
                    CardsArray[w].card.transform.DetachChildren();
                    CardsArray[w].card.GetComponent<Rigidbody>().useGravity = true;
                    CardsArray[w].card.GetComponent<Rigidbody>().isKinematic = false;
                    CardsArray[w].card.GetComponent<Rigidbody>().freezeRotation = false;
                    CardsArray[w].card.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
                    CardsArray[w].card.GetComponent<Rigidbody>().AddExplosionForce(500, new Vector3(25, -8, 25), 50, 3); 
                }
                for (w = 0; w < 104; w++) {
                    CardsArray[w].card.transform.parent = gameObject.transform;
                }
            } else if (UISettings.autoPlay) {
                AutoPlay();
            }
            checkgame = false;
            // From the twentieth move on, a player without unlock or coins is sent to About; with
            // coins, a single charge attempt happens at exactly 20 moves.
            if (movescounter > 19) {
                if (UIAbout.unlocked || UIAbout.koins > 0) {
                    if (!UIAbout.coincharged && UIAbout.koins > 0 && movescounter == 20) {
                        StartCoroutine(checkPPPRegister());
                    }
                } else {
                    StartCoroutine(GoToAbout());
                }
            }
        }
        // Control or Command on either side counts as the modifier for undo.
        bool control = Input.GetKey(KeyCode.LeftControl)
            || Input.GetKey(KeyCode.RightControl)
            || Input.GetKey(KeyCode.LeftCommand)
            || Input.GetKey(KeyCode.RightCommand);
        // Undo is accepted from a double tap, U, or the modifier with Z, only in the Game scene
        // and when nothing is dealing, animating or being dragged.
        if (!finished && !dealing && Application.loadedLevelName=="Game" && !ControlCardSpider.grabbing && !GameController.animating) {
            if (CameraControl.doubletap
                || Input.GetKeyDown("u")
                || (Input.GetKeyDown("z") && control)
                ) {
                UndoAtUpdate();
            }
        }
        if (Input.GetKeyUp("space") || Input.GetKeyUp("return")) {
            if (!GameController.animating && !dealing) {
                // The key clicks the top stock card, so the deal is recorded for undo as a click is.
                if (DeckArray.Count > 0) ((CardClass)DeckArray.Peek()).card.SendMessage("OnMouseUpPR");
            }
        }
        // The flag is cleared right away so the coroutine starts once per request; dealing stays
        // true until DealTen ends.
        if (deal10) {
            dealing = true;
            StartCoroutine(DealTen());
            deal10 = false;
        }
    }

    /// <summary>
    /// Turns autoplay off for two seconds after an undo, so it does not act on the table at once.
    /// </summary>
    private IEnumerator HaltAutoPlay() {
        UISettings.autoPlay = false;
        yield return new WaitForSeconds(2.0f);
        UISettings.autoPlay = true;
    }

    /// <summary>
    /// Deals one stock card onto the last card of each tableau column, one column at a time,
    /// waiting for each move animation. Every dealt card goes onto HelperArray so undo can return
    /// it. A column is skipped once the stock is empty.
    /// </summary>
    private IEnumerator DealTen() {
        yield return null;
        // Waits one frame first so the request is handled outside the Update that set it.
        for (int ia = 8; ia < 18; ia++) {
            if (DeckArray.Count > 0) {
                Vector3 targetloc = BasesArray[ia].transform.position;
                Transform targetcard = BasesArray[ia].transform;
                // The last transform with no children in the column's hierarchy becomes the
                // target; with an empty column that is the base itself at its own position.
                foreach (Transform point in BasesArray[ia].GetComponentsInChildren(typeof(Transform))) {
                    if (point.childCount == 0) {
                        targetcard = point;
                        targetloc = point.position;
                        if (point.parent.name == "Card Spider(Clone)") {
                            // Continues the column's offset: a leaf card at z 15.9 under a card at
                            // 16.9 gets a target z of 14.9.
                            targetloc.z = targetloc.z + targetloc.z - point.parent.position.z;
                        } else if (point.parent.name == "Base Spider(Clone)") {
                            // The first card on a base goes one unit below it in z, matching the
                            // spacing of the initial deal.
                            targetloc.z = targetloc.z - 1;
                        }
                    }
                }
                CardClass card = (CardClass)DeckArray.Pop();
                HelperArray.Push(card);
                // Lifted to y 2 and first moved at 1.5 so it travels above the columns, then
                // dropped to 0.2 above its target once the animation ends.
                float y = 2;
                Vector3 corrector = card.card.transform.position;
                corrector.y = y;
                card.card.transform.position = corrector;
                card.card.SendMessage("MoveCard", new Vector3(targetloc.x, 1.5f, targetloc.z));
                card.card.SendMessage("FlipCard");
                card.card.SendMessage("MakePlaying", true);
                while (GameController.animating) {
                    yield return null;
                }
                card.card.SendMessage("MoveCard", new Vector3(targetloc.x, targetloc.y + 0.2f, targetloc.z));
                // Parented after the move so the new card joins the column's chain and moves with
                // it.
                card.card.transform.parent = targetcard;
            }
        }
        if (UISettings.autoPlay) {
            StartCoroutine(StartAutoPlay());
        }
        // dealing stays true until the last card has finished moving, keeping undo and further
        // deals blocked.
        while (GameController.animating) {
            yield return null;
        }
        dealing = false;
    }
    #endregion
    #region AutoPlay
    //--- 
    //AUTOPLAY SECTION

    public static void StopCards() {
        for (int i = 0; i < 18; i++) {
            BasesArray[i].GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
            BasesArray[i].GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        }
        for (int i = 0; i < 104; i++) {
            CardsArray[i].card.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
            CardsArray[i].card.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        }
    }

    //--- AUTOPLAY

    private void AutoPlay() {
        for (int n = 0; n < 104; n++) {
            ControlCardSpider p = (ControlCardSpider)CardsArray[n].card.GetComponent(typeof(ControlCardSpider));
            if (CardsArray[n].number == 13 && p.thelast && p.playing && CardsArray[n].card.GetComponentsInChildren(typeof(Rigidbody)).Length == 13) {
                if (Application.loadedLevelName == "Game") {
                    CardsArray[n].card.SendMessage("TryAutoPlay");
                }
                StartCoroutine(DelayedAutoPlay());
                break;
            }
        }
    }

    /// <summary>
    /// Runs the next AutoPlay scan one frame later, after the previous run has started moving.
    /// </summary>
    private IEnumerator DelayedAutoPlay() {
        yield return null;
        AutoPlay();
    }

    /// <summary>
    /// Gives dealt cards two seconds to settle before autoplay looks for complete runs.
    /// </summary>
    private IEnumerator StartAutoPlay() {
        yield return new WaitForSeconds(2.0f);
        AutoPlay();
    }

    /// <summary>
    /// Clears the saved game and marks a new one before leaving, so returning to Game deals fresh
    /// instead of resuming; the scene change waits for any animation.
    /// </summary>
    private IEnumerator GoToAbout() {
        UISettings.startNewGame = true;
        UISettings.savedGame = "";
        PlayerPrefs.SetString("SavedGame", UISettings.savedGame);
        PlayerPrefs.Save();
        while (GameController.animating) {
            yield return null;
        }
        Application.LoadLevel("About");
    }
    #endregion
    #region Getting Coins

    /// <summary>
    /// Checks the stored key with the server at UIAbout.thepaddress and, if the reply names this
    /// machine and has points left, charges one through UIAbout.theppaddress. The reply is read by
    /// removing "&lt;br" and splitting on '&gt;': "a&lt;br&gt;ID&lt;br&gt;7" becomes
    /// "a&gt;ID&gt;7", giving the id "ID" and 7 points. A request error sets the coins to zero.
    /// </summary>
    IEnumerator checkPPPRegister() {
        WWWForm form = new WWWForm();
        form.AddField("id", "null");
        form.AddField("Key", PlayerPrefs.GetString("KeyCode", ""));

        string toid = "";

        WWW www = new WWW(UIAbout.thepaddress, form);
        int resultpts = 0;
        yield return www;
        if(!string.IsNullOrEmpty(www.error)) {
            toid = "Error";
        } else {
            toid = www.text;
            if(toid != null && toid != "") {
                toid = toid.Replace("<br", "");
                string[] resp = toid.Split('>');
                toid = resp[1];
                resultpts = int.Parse(resp[2]);
            }
        }
        while (toid == null) {
            yield return new WaitForSeconds(2.0f);
            www = new WWW(UIAbout.thepaddress, form);
            yield return www;
            if (!string.IsNullOrEmpty(www.error)) {
                toid = "Error";
            } else {
                toid = www.text;
                if (toid != null && toid != "") {
                    toid = toid.Replace("<br", "");
                    string[] resp = toid.Split('>');
                    toid = resp[1];
                    resultpts = int.Parse(resp[2]);
                }
            }
        }
        if(toid=="Error") {
            UIAbout.koins = 0;
        }
        // Desktop builds compare the returned id with this machine's MAC addresses; mobile builds
        // use a one-entry array, so only the device identifier comparison can match.
        string[] macaddress;
        if (PlayIntroSound.mobile) {
            macaddress = new string[1];
        } else {
            macaddress = MacFinder.GetMacAddress();
        }
        // The returned id is upper-cased before comparing with the MAC list.
        if (Containss(macaddress, toid.ToUpper()) || toid == SystemInfo.deviceUniqueIdentifier) {
            if (resultpts < 1) {
                UIAbout.koins = 0;
            } else {
                form = new WWWForm();
                form.AddField("id", "null");
                form.AddField("Key", PlayIntroSound.thecode);

                www = new WWW(UIAbout.theppaddress, form);
                resultpts = 0;
                yield return www;
                // On a successful charge request coincharged is set, so no second charge is tried
                // in this game, and the coin sound plays.
                if (string.IsNullOrEmpty(www.error)) {
                    UIAbout.koins = resultpts - 1;
                    UIAbout.coincharged = true;
                    GetComponent<AudioSource>().clip = koin;
                    GetComponent<AudioSource>().volume = UISettings.volumeFX;
                    GetComponent<AudioSource>().Play();
                }
            }
        }
    }

    /// <summary>
    /// Linear scan that returns true if any entry equals the word exactly; a null entry never
    /// matches a non-null word.
    /// </summary>
    private bool Containss(string[] arreglo, string palabra) {
        bool ret = false;

        for (int i = 0; i < arreglo.Length; i++) {
            if (arreglo[i] == palabra) {
                ret = true;
            }
        }

        return ret;
    }
    #endregion
    #region Initial Game Checker
    /// <summary>
    /// Sends the winning random deal, as captured in initialGame, to the server together with the
    /// device identifier and a hash of it; the result is only logged.
    /// </summary>
    IEnumerator UploadFinnishableGame() {
        Debug.Log("UploadFinnishableGame");
            WWWForm form = new WWWForm();
        string mac = SystemInfo.deviceUniqueIdentifier;
        string hash256 = Md5.Md5Sum(mac + "Klondike");
        form.AddField("hash", hash256);
        form.AddField("mac", mac);
        form.AddField("game", "Spider");
        form.AddField("finishable", initialGame);

        using (UnityWebRequest www = UnityWebRequest.Post("https://www.solitaire.example/Solitaire/registerFinishable.php", form)) {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success) {
                Debug.Log("Error:" + www.error);
            } else {
                Debug.Log("Response: " + www.downloadHandler.text);
            }
            www.Dispose();
        }
    }
    /// <summary>
    /// Requests a deal from the server. On success the reply is treated as a save string in
    /// GetGameState format and restored with CreateSavedGame; on failure finishable is turned off
    /// and the table is rebuilt as a random deal.
    /// </summary>
    IEnumerator GetFinnishableGame() {

        WWWForm form = new WWWForm();
        string mac = SystemInfo.deviceUniqueIdentifier;
        string hash256 = Md5.Md5Sum(mac + "Klondike");
        form.AddField("hash", hash256);
        form.AddField("mac", mac);
        form.AddField("game", "Spider");

        using (UnityWebRequest www = UnityWebRequest.Post("https://www.solitaire.example/Solitaire/getFinishable.php", form)) {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success) {
                Debug.Log("Error:" + www.error);
                UISettings.finishable = false;
                // The cards and bases made for the fetched deal give way to those of a random one.
                for (int m = 0; m < 104; m++) {
                    // Start will create new cards and foundations, so the old ones are destroyed
                    // first; tableau bases do not exist yet on this path, so only the eight
                    // foundations are removed.
                    Destroy(CardsArray[m].card);
                }
                for (int m = 0; m < 8; m++) {
                    Destroy(BasesArray[m]);
                }
                Start();
            } else {
                UISettings.savedGame = www.downloadHandler.text;
                CreateSavedGame();
            }
            www.Dispose();
        }
    }
    #endregion

    #region Undo
    /// <summary>
    /// Pops the last move; if it was a deal, up to ten cards go from HelperArray back to the stock.
    /// Only the stacks and the sound change here; card objects are handled elsewhere, as UndoMove
    /// does. Autoplay is paused so it does not repeat the undone move.
    /// </summary>
    public void UndoAtUpdate() {
        if (MovesArray.Count > 0) {
            if (UISettings.autoPlay) {
                StartCoroutine(HaltAutoPlay());
            }
            if (MovesArray.Pop()) {
                for (int iq = 0; iq < 10; iq++) {
                    if (HelperArray.Count > 0) {
                        DeckArray.Push(HelperArray.Pop());
                    }
                }
            }
            GetComponent<AudioSource>().clip = undosound;
            // Pitch rises by 0.01 per move still recorded: 30 remaining moves give a pitch of 1.3.
            float pitchRise = MovesArray.Count * 0.01f;
            GetComponent<AudioSource>().pitch = 1f + pitchRise;
            GetComponent<AudioSource>().volume = UISettings.volumeFX;
            GetComponent<AudioSource>().Play();
        }
    }

    /// <summary>
    /// Full undo: updates the stacks through UndoAtUpdate, then starts every card's own UndoMove
    /// coroutine on that card's component.
    /// </summary>
    public void UndoMove() {
        UndoAtUpdate();
        for (int i = 0; i < 104; i++) {
            ControlCardSpider control = (ControlCardSpider)CardsArray[i].card.GetComponent(typeof(ControlCardSpider));
            control.StartCoroutine(control.UndoMove());
        }
    }
    #endregion
}
