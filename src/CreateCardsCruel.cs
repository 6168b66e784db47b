/*
 * Sets up and runs one solitaire table. It builds five base spots and 52 card objects, then either
 * shuffles a new deal, fetches one from a server, or restores a saved one, and deals the cards
 * into twelve piles of four. After that, Update checks each frame for save requests, scene
 * changes, completion, undo and redeal. The card and pile lists are static so card scripts can
 * share them, and the object survives scene loads so the same cards are hidden and shown again.
 * GetGameState writes the whole table to one pipe-separated string, which CreateSavedGame reads
 * back and SaveGame stores in PlayerPrefs. The initDone flag holds back Update's game logic until
 * a deal or restore has finished.
 */
using UnityEngine.Networking;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;

[System.Serializable]

public class CreateCardsCruel : MonoBehaviour {

    /// <summary>
    /// Template cloned for every card. Start deactivates it, so only the clones appear on the
    /// table.
    /// </summary>
    public GameObject CardSample;
    public GameObject BaseSample;

    /// <summary>
    /// All 52 cards. A card's index here is what the save string uses for it, including the
    /// "C&lt;index&gt;" parent codes, so the order must match between saving and loading.
    /// </summary>
    public static List<CardClass> CardsArray;
    /// <summary>
    /// Stock waiting to be dealt, with the top card at index 0. DealCards always takes from the
    /// front.
    /// </summary>
    public static List<CardClass> DeckArray;
    /// <summary>
    /// Cards placed into piles by DealCards, in deal order. CreateSavedGame treats an empty list as
    /// a game saved before dealing finished.
    /// </summary>
    public static List<CardClass> HelperArray;
    /// <summary>
    /// Index 0 is the redeal spot and indexes 1 to 4 are the bases for suites 1 to 4. The parent
    /// codes "B&lt;index&gt;" refer to these slots.
    /// </summary>
    public static List<GameObject> BasesArray;

    /// <summary>
    /// Set elsewhere to ask Update for one completion check. Update clears it after each check.
    /// </summary>
    public static bool checkgame = false;
    /// <summary>
    /// Counts moves. At 20 or more moves, Update runs its unlock and koin checks.
    /// </summary>
    public static int movescounter = 0;
    public AudioClip intro;
    public AudioClip finish;
    public AudioClip koin;
    public static bool savepositions;
    public static bool redeal;
    public static bool dealing;
    public static int dealnum;
    /// <summary>
    /// Layout constants. A column's x is 20.45 - 3*spacing + spacing*n. With spacing 2.2, that puts
    /// the redeal spot at 13.85, base1 at 20.45 and base4 at 27.05; every base row sits at z = 20 -
    /// offy = 19.3.
    /// </summary>
    public static float spacing = 2.2f;
    public static float offy = 0.7f;
    /// <summary>
    /// Undo stacks. Each MovesArray entry says whether that move also saved HelperArray. When it is
    /// true, QuantArray holds a count and HelpingArray holds that many cards, and UndoAtUpdate pops
    /// them in that order.
    /// </summary>
    public static Stack<bool> MovesArray;
    public static Stack<CardClass> HelpingArray;
    public static Stack<System.Object> QuantArray;
    public static GameObject base1;
    public static GameObject base2;
    public static GameObject base3;
    public static GameObject base4;
    /// <summary>
    /// Scene name Update saw last frame. Comparing it with the current scene is how Update detects
    /// a scene change.
    /// </summary>
    private string prevlevel;
    public bool loaded = false;
    public static bool finished = false;
    /// <summary>
    /// Static request flag. Update performs the save on its next frame, even before initDone is
    /// set.
    /// </summary>
    public static bool saveGame = false;
    public AudioClip undosound;
    /// <summary>
    /// Table state captured once the first deal has settled. On a win it is uploaded only if it is
    /// longer than 500 characters.
    /// </summary>
    private string initialGame = "";
    /// <summary>
    /// A set number from 1 to 6 (UISettings.selectionSet + 1) that selects which material arrays
    /// are used. Any other value leaves the renderers' materials unchanged.
    /// </summary>
    private int matnumber;
    private GameObject cards;
    /// <summary>
    /// False while a deal or restore is in progress. Update returns early until it is true, and
    /// SetInitialGame waits on it.
    /// </summary>
    private bool initDone;
    void Awake()
    {
        // The component and its children (all bases and cards) persist across scene loads. Update
        // hides them outside the Game scene and shows them again on return.
        DontDestroyOnLoad(this);
    }
    /// <summary>
    /// Runs on first load and is called again by Update when the Game scene is re-entered and by
    /// GetFinnishableGame after a failed fetch. UISettings.startNewGame decides whether to build a
    /// new table or just reapply materials to the existing static cards.
    /// </summary>
    void Start()
    {

        initialGame = "";
        dealing = true;
        // Templates stay hidden; only their instantiated clones are shown.
        BaseSample.SetActive(false);
        CardSample.SetActive(false);
        savepositions = false;
        redeal = false;
        prevlevel = "Game";
        finished = false;

        // Chooses the scene object whose Cards component supplies the backs, faces and base
        // materials.
        if (UISettings.mobileCardset == true)
        {
            cards = GameObject.Find("CardsMobile");
        }
        else
        {
            cards = GameObject.Find("Cards");
        }

        Cards cardsinfo = (Cards)cards.GetComponent(typeof(Cards));

        // selectionSet is zero-based, so a value of 0 gives material set 1.
        matnumber = UISettings.selectionSet + 1;

        // Start new game
        if (UISettings.startNewGame == true)
        {

            // Keeps Update's game logic off until DealCards or CreateSavedGame sets initDone
            // again.
            initDone = false;

            UIAbout.coincharged = false;

            movescounter = 0;
            checkgame = false;
            // Five null slots are filled by index below, so index 0 is always the redeal spot.
            BasesArray = new List<GameObject>(5);
            int i;
            for (i = 0; i < 5; i++)
            {
                BasesArray.Add(null);
            }

            //BASE SPOT 1
            GameObject redealbase = null;
            // The redeal spot sits at x 13.85, z 19.3, the same place where the stock is stacked.
            redealbase = Instantiate(BaseSample, new Vector3(20.45f - 3f * spacing, 0f, 20f - offy), Quaternion.LookRotation(-Vector3.up));
            redealbase.transform.Rotate(0f, 180, 0f);
            if (matnumber == 1) { redealbase.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases1[0], cardsinfo.Bases1[0] }; }
            if (matnumber == 2) { redealbase.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases2[0], cardsinfo.Bases2[0] }; }
            if (matnumber == 3) { redealbase.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases3[0], cardsinfo.Bases3[0] }; }
            if (matnumber == 4) { redealbase.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases4[0], cardsinfo.Bases4[0] }; }
            if (matnumber == 5) { redealbase.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases5[0], cardsinfo.Bases5[0] }; }
            if (matnumber == 6) { redealbase.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases6[0], cardsinfo.Bases6[0] }; }

            BasesArray[0] = redealbase;
            redealbase.SetActive(true);
            redealbase.transform.parent = transform;
            // The redeal spot is marked with number -1, suite -1 and color 4. The four bases below
            // get number -1, color -1 and suites 1 to 4, which makes each one accept a single
            // suite.
            redealbase.SendMessage("MakeBase", true);
            redealbase.SendMessage("ApplyNumber", -1);
            redealbase.SendMessage("ApplySuite", -1);
            redealbase.SendMessage("ApplyColor", 4);

            //BASE SPOT 2
            base1 = Instantiate(BaseSample, new Vector3(20.45f - 3f * spacing + spacing * 3, 0f, 20f - offy), Quaternion.LookRotation(-Vector3.up));
            base1.transform.Rotate(0f, 180, 0f);
            // Material index 1 goes to base1; base2 to base4 use indexes 2 to 4 in the same way.
            if (matnumber == 1) { base1.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases1[1], cardsinfo.Bases1[1] }; }
            if (matnumber == 2) { base1.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases2[1], cardsinfo.Bases2[1] }; }
            if (matnumber == 3) { base1.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases3[1], cardsinfo.Bases3[1] }; }
            if (matnumber == 4) { base1.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases4[1], cardsinfo.Bases4[1] }; }
            if (matnumber == 5) { base1.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases5[1], cardsinfo.Bases5[1] }; }
            if (matnumber == 6) { base1.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases6[1], cardsinfo.Bases6[1] }; }
            BasesArray[1] = base1;
            base1.SetActive(true);
            base1.transform.parent = transform;
            base1.SendMessage("MakeBase", true);
            base1.SendMessage("ApplyNumber", -1);
            base1.SendMessage("ApplySuite", 1);
            base1.SendMessage("ApplyColor", -1);

            //BASE SPOT 3
            base2 = Instantiate(BaseSample, new Vector3(20.45f - 3f * spacing + spacing * 4, 0f, 20f - offy), Quaternion.LookRotation(-Vector3.up));
            base2.transform.Rotate(0f, 180, 0f);
            if (matnumber == 1) { base2.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases1[2], cardsinfo.Bases1[2] }; }
            if (matnumber == 2) { base2.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases2[2], cardsinfo.Bases2[2] }; }
            if (matnumber == 3) { base2.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases3[2], cardsinfo.Bases3[2] }; }
            if (matnumber == 4) { base2.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases4[2], cardsinfo.Bases4[2] }; }
            if (matnumber == 5) { base2.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases5[2], cardsinfo.Bases5[2] }; }
            if (matnumber == 6) { base2.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases6[2], cardsinfo.Bases6[2] }; }
            BasesArray[2] = base2;
            base2.SetActive(true);
            base2.transform.parent = transform;
            base2.SendMessage("MakeBase", true);
            base2.SendMessage("ApplyNumber", -1);
            base2.SendMessage("ApplySuite", 2);
            base2.SendMessage("ApplyColor", -1);

            //BASE SPOT 4
            base3 = Instantiate(BaseSample, new Vector3(20.45f - 3f * spacing + spacing * 5, 0f, 20f - offy), Quaternion.LookRotation(-Vector3.up));
            base3.transform.Rotate(0f, 180, 0f);
            if (matnumber == 1) { base3.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases1[3], cardsinfo.Bases1[3] }; }
            if (matnumber == 2) { base3.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases2[3], cardsinfo.Bases2[3] }; }
            if (matnumber == 3) { base3.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases3[3], cardsinfo.Bases3[3] }; }
            if (matnumber == 4) { base3.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases4[3], cardsinfo.Bases4[3] }; }
            if (matnumber == 5) { base3.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases5[3], cardsinfo.Bases5[3] }; }
            if (matnumber == 6) { base3.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases6[3], cardsinfo.Bases6[3] }; }
            BasesArray[3] = base3;
            base3.SetActive(true);
            base3.transform.parent = transform;
            base3.SendMessage("MakeBase", true);
            base3.SendMessage("ApplyNumber", -1);
            base3.SendMessage("ApplySuite", 3);
            base3.SendMessage("ApplyColor", -1);

            //BASE SPOT 5
            base4 = Instantiate(BaseSample, new Vector3(20.45f - 3f * spacing + spacing * 6, 0f, 20f - offy), Quaternion.LookRotation(-Vector3.up));
            base4.transform.Rotate(0f, 180, 0f);
            if (matnumber == 1) { base4.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases1[4], cardsinfo.Bases1[4] }; }
            if (matnumber == 2) { base4.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases2[4], cardsinfo.Bases2[4] }; }
            if (matnumber == 3) { base4.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases3[4], cardsinfo.Bases3[4] }; }
            if (matnumber == 4) { base4.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases4[4], cardsinfo.Bases4[4] }; }
            if (matnumber == 5) { base4.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases5[4], cardsinfo.Bases5[4] }; }
            if (matnumber == 6) { base4.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases6[4], cardsinfo.Bases6[4] }; }
            BasesArray[4] = base4;
            base4.SetActive(true);
            base4.transform.parent = transform;
            base4.SendMessage("MakeBase", true);
            base4.SendMessage("ApplyNumber", -1);
            base4.SendMessage("ApplySuite", 4);
            base4.SendMessage("ApplyColor", -1);

            //Create the cards and fill the array
            CardsArray = new List<CardClass>(52);

            for (i = 0; i < 52; i++)
            {
                CardsArray.Add(null);
            }
            for (i = 0; i < 52; i++)
            {
                CardsArray[i] = new CardClass();
                // The cards in each run of 13 get numbers 2 to 13 and then 1. For example, i = 0
                // gives (1 % 13) + 1 = 2, i = 11 gives 13 and i = 12 gives (13 % 13) + 1 = 1.
                CardsArray[i].number = (i + 1) % 13 + 1;
                // Integer division maps i = 0..12 to suite 1 and i = 39..51 to suite 4.
                CardsArray[i].suite = (int)Mathf.Floor(i / 13) + 1;
                // Suites 1 and 3 get color 2, and suites 2 and 4 get color 1.
                CardsArray[i].color = CardsArray[i].suite % 2 + 1;

                // All cards start stacked on the redeal spot, each one 0.025 higher than the one
                // before.
                CardsArray[i].card = Instantiate(CardSample, new Vector3(20.45f - 3f * spacing, (i + 1) * 0.025f, 20f - offy), Quaternion.LookRotation(-Vector3.up));
                CardsArray[i].card.SetActive(true);
                // The face material index is (suite-1)*13 + (number-1). For example, number 12 of
                // suite 2 uses index 24.
                if (matnumber == 1) { CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Backs[0], cardsinfo.Materials1[(CardsArray[i].suite - 1) * 13 + (CardsArray[i].number - 1)] }; }
                if (matnumber == 2) { CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Backs[1], cardsinfo.Materials2[(CardsArray[i].suite - 1) * 13 + (CardsArray[i].number - 1)] }; }
                if (matnumber == 3) { CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Backs[2], cardsinfo.Materials3[(CardsArray[i].suite - 1) * 13 + (CardsArray[i].number - 1)] }; }
                if (matnumber == 4) { CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Backs[3], cardsinfo.Materials4[(CardsArray[i].suite - 1) * 13 + (CardsArray[i].number - 1)] }; }
                if (matnumber == 5) { CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Backs[4], cardsinfo.Materials5[(CardsArray[i].suite - 1) * 13 + (CardsArray[i].number - 1)] }; }
                if (matnumber == 6) { CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Backs[5], cardsinfo.Materials6[(CardsArray[i].suite - 1) * 13 + (CardsArray[i].number - 1)] }; }

                CardsArray[i].card.transform.parent = transform;
                CardsArray[i].card.SendMessage("ApplyNumber", CardsArray[i].number);
                CardsArray[i].card.SendMessage("ApplySuite", CardsArray[i].suite);
                CardsArray[i].card.SendMessage("ApplyColor", CardsArray[i].color);
                // Layer 11 until a card is placed on a base or dealt, at which point it gets layer
                // 9.
                CardsArray[i].card.layer = 11;
            }

            // A saved string without the "Cruel" marker that GetGameState appends means there is
            // nothing to resume, so a new deal starts.
            if (!UISettings.savedGame.Contains("Cruel"))
            {
                if (UISettings.finishable == true)
                {
                    // The fetched deal arrives later. GetFinnishableGame either restores it or
                    // destroys these objects and calls Start again, so the rest of this branch is
                    // skipped.
                    StartCoroutine(GetFinnishableGame());
                    return;
                }
                else
                {
                    //Mix the Cards
                    for (i = 0; i < 1000; i++)
                    {
                        // The shuffle moves a random card to the end 1000 times.
                        int RandomCard = UnityEngine.Random.Range(0, 52);
                        CardClass TempCard = CardsArray[RandomCard];
                        CardsArray.Add(TempCard);
                        CardsArray.RemoveAt(RandomCard);
                    }

                    int firstcard = CardsArray[0].number;
                    int secondcard = CardsArray[1].number;
                    int thirdcard = CardsArray[2].number;

                    //Verify the top 3 cards
                    i = 0;
                    // Repeats while any of the top three cards is below 11 or the three are not in
                    // non-increasing order. Each pass moves card 0 or 1 to the end. After 1000
                    // tries it stops even if the condition still holds.
                    while ((firstcard < 11 || secondcard < 11 || thirdcard < 11 || secondcard > firstcard || thirdcard > secondcard) && i < 1000)
                    {
                        int RandomCard = UnityEngine.Random.Range(0, 2);
                        CardClass TempCard = CardsArray[RandomCard];
                        CardsArray.Add(TempCard);
                        CardsArray.RemoveAt(RandomCard);
                        i++;
                        firstcard = CardsArray[0].number;
                        secondcard = CardsArray[1].number;
                        thirdcard = CardsArray[2].number;
                    }

                    //Place any aces
                    int counter = 0;
                    // Each ace is placed on the base of its suite at x = 13.85 + 2.2*(suite+2).
                    // Suite 1 lands at 20.45, which is base1. The ace is then moved to the end of
                    // the list. Because counter cancels the shift, each of the 52 passes looks at
                    // one unvisited card, so moved aces are never seen again.
                    for (i = 0; i < 52; i++)
                    {
                        if (CardsArray[i - counter].number == 1)
                        {
                            float tempf = (20.45f - 3f * spacing + spacing * (CardsArray[i - counter].suite + 2));
                            CardsArray[i - counter].card.transform.position = new Vector3(tempf, 0.05f, 20f - offy);
                            CardsArray[i - counter].card.transform.Rotate(0f, 180, 0f);
                            CardsArray[i - counter].card.SendMessage("MakePlaying", true);
                            CardsArray[i - counter].card.SendMessage("MakeBase", true);
                            // Parenting the ace to its base makes it one of the Rigidbody children
                            // that the completion and autoplay counts include.
                            CardsArray[i - counter].card.transform.parent = BasesArray[CardsArray[i - counter].suite].transform;
                            CardsArray[i - counter].card.layer = 9;

                            //Take away
                            CardClass TempCard = CardsArray[i - counter];
                            CardsArray.RemoveAt(i - counter);
                            CardsArray.Add(TempCard);
                            counter++;
                        }
                    }

                    // Undo history and piles start empty for every new deal.
                    DeckArray = new List<CardClass>();
                    HelperArray = new List<CardClass>();
                    MovesArray = new Stack<bool>();
                    HelpingArray = new Stack<CardClass>();
                    QuantArray = new Stack<System.Object>();

                    // The aces now occupy the last four slots, so the first 48 entries are exactly
                    // the non-ace cards.
                    for (i = 0; i < 48; i++)
                    {
                        DeckArray.Add(CardsArray[i]);
                    }

                    for (i = 0; i < DeckArray.Count; i++)
                    {
                        // y = (Count-1-i)*0.025, so index 0 is the highest card in the stack. That
                        // matches DealCards taking from the front.
                        DeckArray[i].card.transform.position = new Vector3(20.45f - 3f * spacing, (DeckArray.Count - 1 - i) * 0.025f, 20f - offy);
                    }

                    StartCoroutine(DealCards());

                    // Clearing this flag first means later calls to Start and SaveGame treat the
                    // game as in progress.
                    UISettings.startNewGame = false;
                    StartCoroutine(SetInitialGame());
                }
            }
            else
            {
                // Resumes the stored game into the card objects just created above.
                CreateSavedGame();
            }
        }
        else //Load game
        {
            // The cards already exist from an earlier Start, so only the materials are reapplied,
            // in case the card set changed while away.
            for (int i = 0; i < 52; i++)
            {
                if (matnumber == 1) { CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Backs[0], cardsinfo.Materials1[(CardsArray[i].suite - 1) * 13 + (CardsArray[i].number - 1)] }; }
                if (matnumber == 2) { CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Backs[1], cardsinfo.Materials2[(CardsArray[i].suite - 1) * 13 + (CardsArray[i].number - 1)] }; }
                if (matnumber == 3) { CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Backs[2], cardsinfo.Materials3[(CardsArray[i].suite - 1) * 13 + (CardsArray[i].number - 1)] }; }
                if (matnumber == 4) { CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Backs[3], cardsinfo.Materials4[(CardsArray[i].suite - 1) * 13 + (CardsArray[i].number - 1)] }; }
                if (matnumber == 5) { CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Backs[4], cardsinfo.Materials5[(CardsArray[i].suite - 1) * 13 + (CardsArray[i].number - 1)] }; }
                if (matnumber == 6) { CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Backs[5], cardsinfo.Materials6[(CardsArray[i].suite - 1) * 13 + (CardsArray[i].number - 1)] }; }
            }
            for (int i = 0; i < 5; i++)
            {
                if (matnumber == 1) { BasesArray[i].GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases1[i], cardsinfo.Bases1[i] }; }
                if (matnumber == 2) { BasesArray[i].GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases2[i], cardsinfo.Bases2[i] }; }
                if (matnumber == 3) { BasesArray[i].GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases3[i], cardsinfo.Bases3[i] }; }
                if (matnumber == 4) { BasesArray[i].GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases4[i], cardsinfo.Bases4[i] }; }
                if (matnumber == 5) { BasesArray[i].GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases5[i], cardsinfo.Bases5[i] }; }
                if (matnumber == 6) { BasesArray[i].GetComponent<Renderer>().materials = new Material[] { cardsinfo.Bases6[i], cardsinfo.Bases6[i] }; }
            }
            initDone = true;
        }

        // Autoplay begins two seconds after setup, through StartAutoPlay.
        if (UISettings.autoPlay == true) { StartCoroutine(StartAutoPlay()); }

        dealing = false;
    }

    /// <summary>
    /// Waits until the deal is done and every animation has stopped, then records the table as the
    /// initial state that UploadFinnishableGame may send after a win.
    /// </summary>
    IEnumerator SetInitialGame()
    {
        while (initDone == false) { yield return null; }
        while (GameController.animating == true) { yield return null; }
        initialGame = GetGameState();

    }

    /// <summary>
    /// Saves only when the table is at rest, so the state is never written mid-deal, mid-drag or
    /// mid-animation.
    /// </summary>
    void OnApplicationQuit()
    {
        if (dealing == false && ControlCardCruel.grabbing == false && GameController.animating == false)
        {
            SaveGame();
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Rebuilds the table from UISettings.savedGame. The string holds 52 records separated by "|",
    /// each with 16 comma fields: number, suite, color, five T/F flags, layer, position x y z,
    /// Euler x y z and a parent code. After those come the HelperArray indices and a final "Cruel"
    /// token. Any parse or index error drops to the catch block, which clears the save and reloads
    /// the Game scene for a new deal.
    /// </summary>
    void CreateSavedGame()
    {

        //To resume game

        try
        {
            dealing = false;
            DeckArray = new List<CardClass>();
            HelperArray = new List<CardClass>();
            MovesArray = new Stack<bool>();
            HelpingArray = new Stack<CardClass>();
            QuantArray = new Stack<System.Object>();
            // A split on the character '|'. For example, "...|3|17|Cruel" gives record entries,
            // then "3", "17" and "Cruel".
            string[] thestring = UISettings.savedGame.Split("|"[0]);
            ControlCardCruel thecard = null;
            Cards cardsinfo = (Cards)cards.GetComponent(typeof(Cards));
            for (int i = 0; i < 52; i++)
            {
                // Record i is written onto the existing CardsArray[i] object, both to its
                // ControlCardCruel fields and to its CardClass entry.
                thecard = (ControlCardCruel)CardsArray[i].card.GetComponent(typeof(ControlCardCruel));
                string[] thetemp = thestring[i].Split(","[0]);
                thecard.mynumber = int.Parse(thetemp[0]);
                CardsArray[i].number = thecard.mynumber;
                thecard.mysuite = int.Parse(thetemp[1]);
                CardsArray[i].suite = thecard.mysuite;
                thecard.mycolor = int.Parse(thetemp[2]);
                CardsArray[i].color = thecard.mycolor;
                thecard.thelast = ParseBool(thetemp[3]);
                thecard.flipable = ParseBool(thetemp[4]);
                thecard.thebase = ParseBool(thetemp[5]);
                thecard.playing = ParseBool(thetemp[6]);
                thecard.helper = ParseBool(thetemp[7]);
                CardsArray[i].card.layer = int.Parse(thetemp[8]);
                // Floats are parsed with the invariant culture to match how GetGameState wrote
                // them, so '.' works on every locale.
                CardsArray[i].card.transform.position = new Vector3(float.Parse(thetemp[9], CultureInfo.InvariantCulture), CardsArray[i].card.transform.position.y, CardsArray[i].card.transform.position.z);
                CardsArray[i].card.transform.position = new Vector3(CardsArray[i].card.transform.position.x, float.Parse(thetemp[10], CultureInfo.InvariantCulture), CardsArray[i].card.transform.position.z);
                CardsArray[i].card.transform.position = new Vector3(CardsArray[i].card.transform.position.x, CardsArray[i].card.transform.position.y, float.Parse(thetemp[11], CultureInfo.InvariantCulture));
                CardsArray[i].card.transform.eulerAngles = new Vector3(float.Parse(thetemp[12], CultureInfo.InvariantCulture), CardsArray[i].card.transform.eulerAngles.y, CardsArray[i].card.transform.eulerAngles.z);
                CardsArray[i].card.transform.eulerAngles = new Vector3(CardsArray[i].card.transform.eulerAngles.x, float.Parse(thetemp[13], CultureInfo.InvariantCulture), CardsArray[i].card.transform.eulerAngles.z);
                CardsArray[i].card.transform.eulerAngles = new Vector3(CardsArray[i].card.transform.eulerAngles.x, CardsArray[i].card.transform.eulerAngles.y, float.Parse(thetemp[14], CultureInfo.InvariantCulture));
                if (matnumber == 1) { CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Backs[0], cardsinfo.Materials1[(CardsArray[i].suite - 1) * 13 + (CardsArray[i].number - 1)] }; }
                if (matnumber == 2) { CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Backs[1], cardsinfo.Materials2[(CardsArray[i].suite - 1) * 13 + (CardsArray[i].number - 1)] }; }
                if (matnumber == 3) { CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Backs[2], cardsinfo.Materials3[(CardsArray[i].suite - 1) * 13 + (CardsArray[i].number - 1)] }; }
                if (matnumber == 4) { CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Backs[3], cardsinfo.Materials4[(CardsArray[i].suite - 1) * 13 + (CardsArray[i].number - 1)] }; }
                if (matnumber == 5) { CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Backs[4], cardsinfo.Materials5[(CardsArray[i].suite - 1) * 13 + (CardsArray[i].number - 1)] }; }
                if (matnumber == 6) { CardsArray[i].card.GetComponent<Renderer>().materials = new Material[] { cardsinfo.Backs[5], cardsinfo.Materials6[(CardsArray[i].suite - 1) * 13 + (CardsArray[i].number - 1)] }; }
            }

            // Parents are set in a second pass, once every card has its restored transform.
            // Assigning transform.parent keeps the world position set above. "B<j>" means base j,
            // "C<j>" means card j, and "N" leaves the parent unchanged.
            for (int i = 0; i < 52; i++)
            {
                string temppos = thestring[i].Split(","[0])[15];
                // Compares the code's first character.
                if (temppos[0] != "N"[0])
                {
                    if (temppos[0] == "B"[0])
                    {
                        CardsArray[i].card.transform.parent = BasesArray[int.Parse(temppos.Substring(1))].transform;
                    }
                    if (temppos[0] == "C"[0])
                    {
                        CardsArray[i].card.transform.parent = CardsArray[int.Parse(temppos.Substring(1))].card.transform;
                    }
                }
            }

            // Reads the entries after the 52 records and stops before the final "Cruel" token.
            // Each entry is a CardsArray index; "-1" is skipped.
            for (int i = 52; i < thestring.Length - 1; i++)
            {
                if (thestring[i] != "-1")
                {
                    HelperArray.Add(CardsArray[int.Parse(thestring[i])]);
                }
            }

            GetComponent<AudioSource>().clip = intro;
            GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.9f, 1.2f);
            GetComponent<AudioSource>().volume = UISettings.volumeFX;
            GetComponent<AudioSource>().Play();

            // An empty HelperArray means no pile was recorded, so the stock is rebuilt and dealt
            // again.
            if (HelperArray.Count == 0)
            {
                //Game was saved while dealing, so redeal the cards left in the stock, top first
                for (int i = 0; i < 52; i++) { if (CardsArray[i].card.transform.parent == transform) { DeckArray.Add(CardsArray[i]); } }
                DeckArray.Sort((a, b) => b.card.transform.position.y.CompareTo(a.card.transform.position.y));
                StartCoroutine(DealCards());
            }
            UISettings.startNewGame = false;
            initDone = true;
        }
        catch (Exception e)
        {
            Debug.Log("Error reading saved game. Restarting a new game.\n" + e.Message);
            UISettings.savedGame = "";
            UISettings.finishable = false;
            UISettings.startNewGame = true;
            Application.LoadLevel("Game");
        }
        // Also reached after the catch block, so the flag is cleared whichever way the restore
        // went.
        dealing = false;
    }

    /// <summary>
    /// Writes the current state to PlayerPrefs. A finished game, or one waiting for a new deal,
    /// stores an empty string, so the next Start deals fresh. Only that empty path calls
    /// PlayerPrefs.Save itself.
    /// </summary>
    void SaveGame()
    {
        UISettings.savedGame = "";
        // Start sets startNewGame to false only after a deal has begun, so a save taken before
        // that is stored empty.
        if (finished || UISettings.startNewGame)
        {
            PlayerPrefs.SetString("SavedGame", UISettings.savedGame);
            PlayerPrefs.Save();
        }
        else
        {
            UISettings.savedGame = GetGameState();
            PlayerPrefs.SetString("SavedGame", UISettings.savedGame);
        }
    }

    /// <summary>
    /// Serializes all 52 cards in CardsArray order into the format CreateSavedGame reads, then
    /// appends HelperArray as indices and ends with "Cruel". String concatenation in a loop
    /// rebuilds the string once per piece.
    /// </summary>
    string GetGameState()
    {
        ControlCardCruel thecard = null;
        string tempstring = "";
        for (int i = 0; i < 52; i++)
        {
            thecard = (ControlCardCruel)CardsArray[i].card.GetComponent(typeof(ControlCardCruel));
            tempstring += thecard.mynumber + ",";
            tempstring += thecard.mysuite + ",";
            tempstring += thecard.mycolor + ",";
            tempstring += BoolChar(thecard.thelast) + ",";
            tempstring += BoolChar(thecard.flipable) + ",";
            tempstring += BoolChar(thecard.thebase) + ",";
            tempstring += BoolChar(thecard.playing) + ",";
            tempstring += "" + BoolChar(thecard.helper) + ",";
            tempstring += CardsArray[i].card.layer + ",";
            // Values are rounded to two decimals and written with the invariant culture. For
            // example, 1.2345 becomes Round(123.45) / 100 = 1.23.
            tempstring += RoundTwo(CardsArray[i].card.transform.position.x).ToString(CultureInfo.InvariantCulture) + ",";
            tempstring += RoundTwo(CardsArray[i].card.transform.position.y).ToString(CultureInfo.InvariantCulture) + ",";
            tempstring += RoundTwo(CardsArray[i].card.transform.position.z).ToString(CultureInfo.InvariantCulture) + ",";
            tempstring += RoundTwo(CardsArray[i].card.transform.eulerAngles.x).ToString(CultureInfo.InvariantCulture) + ",";
            tempstring += RoundTwo(CardsArray[i].card.transform.eulerAngles.y).ToString(CultureInfo.InvariantCulture) + ",";
            tempstring += RoundTwo(CardsArray[i].card.transform.eulerAngles.z).ToString(CultureInfo.InvariantCulture) + ",";
            // Bases are checked first. The 52 cards are scanned only if no base is the parent, and
            // "N" means neither, including a parent of this object.
            string tempparent = "N";
            for (int j = 0; j < 5; j++)
            {
                if (CardsArray[i].card.transform.parent == BasesArray[j].transform)
                {
                    tempparent = "B" + j;
                }
            }
            if (tempparent == "N")
            {
                for (int j = 0; j < 52; j++)
                {
                    if (CardsArray[i].card.transform.parent == CardsArray[j].card.transform)
                    {
                        tempparent = "C" + j;
                    }
                }
            }
            tempstring += tempparent;
            tempstring += "|";
        }
        // Each helper card is written as the index of the CardsArray entry holding the same
        // GameObject. This works even for CardClass wrappers created by ReDeal, because those
        // share the GameObject.
        for (int j = 0; j < HelperArray.Count; j++)
        {
            for (int c = 0; c < 52; c++)
            {
                if (HelperArray[j].card == CardsArray[c].card)
                {
                    tempstring += c + "|";
                    break;
                }
            }
        }

        // This marker is what Start's Contains("Cruel") test looks for.
        tempstring += "Cruel";
        return tempstring;
    }

    /// <summary>
    /// Only "T" counts as true, so an unexpected value reads as false and does not throw.
    /// </summary>
    bool ParseBool(string str)
    {
        if (str == "T") { return true; }
        return false;
    }
    string BoolChar(bool bol)
    {
        if (bol == true) { return "T"; }
        return "F";
    }
    /// <summary>
    /// Rounds to two decimal places, for example 3.14159 becomes 3.14.
    /// </summary>
    float RoundTwo(float num)
    {
        return Mathf.Round(num * 100f) / 100f;
    }

    /// <summary>
    /// Deals up to 48 cards into 3 rows of 4 piles, four cards per pile, always taking from the
    /// front of DeckArray. Within a pile, each later card is parented to the one before it, so
    /// moving the pile's first card carries the whole chain. At the end, every card gets
    /// DelayedCheck and initDone is set, which unblocks Update and SetInitialGame.
    /// </summary>
    IEnumerator DealCards()
    {
        // Marks an animation as running so that Update's undo and redeal input, OnApplicationQuit
        // and SetInitialGame wait until it is cleared.
        GameController.animating = true;
        GetComponent<AudioSource>().clip = intro;
        GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.9f, 1.2f);
        GetComponent<AudioSource>().volume = UISettings.volumeFX;
        GetComponent<AudioSource>().Play();
        yield return new WaitForSeconds(1f);

        // Kinematic bodies are not moved by physics while the piles are arranged.
        for (int i = 0; i < 52; i++)
        {
            CardsArray[i].card.GetComponent<Rigidbody>().isKinematic = true;
        }

        Transform tempparent = null;

        // Pile j of row i ends at x = 13.2 + 4.4j and z = 15.8 - 3.5i. So j = 0 to 3 gives x 13.2,
        // 17.6, 22.0 and 26.4, and rows sit at z 15.8, 12.3 and 8.8.
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 4; j++)
            {

                // The pile's first card is remembered before the four cards are taken, because it
                // is the one moved and flipped below.
                CardClass tempmain = null;
                if (DeckArray.Count > 0)
                {
                    tempmain = DeckArray[0];
                }

                for (int k = 0; k < 4; k++)
                {
                    float posx = (19.8f - 3f * spacing + spacing * 2 * j + k * 0.4f);
                    if (DeckArray.Count > 0)
                    {
                        CardClass tempcard = DeckArray[0];
                        tempcard.number = DeckArray[0].number;
                        DeckArray.RemoveAt(0);
                        // Lays the four cards in a fan, each one 0.4 further left and 0.05 lower,
                        // starting at height 1.5.
                        tempcard.card.transform.position = new Vector3(tempcard.card.transform.position.x - k * 0.4f, 1.5f - 0.05f * k, tempcard.card.transform.position.z);
                        tempcard.card.SendMessage("MakePlaying", true);

                        // The first card keeps its current parent. Cards 1 to 3 hang under the
                        // previous card, forming the chain.
                        if (k > 0)
                        {
                            tempcard.card.transform.parent = tempparent;
                        }

                        HelperArray.Add(tempcard);

                        // MakeLast is sent only to the fourth card of a pile.
                        if (k == 3)
                        {
                            tempcard.card.SendMessage("MakeLast", true);
                        }
                        tempcard.card.layer = 9;
                        tempparent = tempcard.card.transform;
                    }
                }
                // With a short stock after a redeal, later piles get fewer cards. A pile that gets
                // none leaves tempmain null and is skipped.
                float posx2 = (19.8f - 3f * spacing + spacing * 2 * j);
                if (tempmain != null)
                {
                    // The move and flip happen at height 1.5. The coroutine then waits while
                    // GameController.animating is true before lowering the pile to 0.2.
                    tempmain.card.SendMessage("MoveCard", new Vector3(posx2, 1.5f, 16.5f - offy - 3.5f * i));
                    tempmain.card.SendMessage("FlipCard");
                    while (GameController.animating == true) { yield return null; }
                    tempmain.card.SendMessage("MoveCard", new Vector3(posx2, 0.2f, 16.5f - offy - 3.5f * i));
                }
                tempmain = null;
            }
        }

        dealing = false;

        // Every card is rechecked after the deal, including cards on the bases.
        for (int i = 0; i < 52; i++)
        {
            CardsArray[i].card.SendMessage("DelayedCheck");
        }
        // Lets Update resume its game logic and lets SetInitialGame capture the initial state.
        initDone = true;

    }

    /// <summary>
    /// Per-frame driver. It handles save requests, hides or restores the table on scene changes,
    /// checks for completion and koin rules, and reads undo, redeal and debug keys. Everything
    /// after the save request waits for initDone.
    /// </summary>
    void Update()
    {

        // Handled before the initDone check, so a save requested during a deal still happens.
        if (saveGame)
        {
            saveGame = false;
            SaveGame();
        }

        // Skips the rest of the frame while a deal or restore is in progress.
        if (!initDone) { return; }

        // The objects persist across scenes, so they are hidden whenever another scene is loaded.
        // The null checks guard against destroyed objects.
        if (prevlevel != Application.loadedLevelName && Application.loadedLevelName != "Game")
        {
            for (int i = 0; i < 52; i++)
            {
                if (CardsArray[i].card)
                {
                    CardsArray[i].card.SetActive(false);
                }
            }
            for (int i = 0; i < 5; i++)
            {
                if (BasesArray[i])
                {
                    BasesArray[i].SetActive(false);
                }
            }
        }

        // Back in the Game scene with a game in progress, the table is shown again. Start then
        // reapplies materials through its load branch.
        if (prevlevel != Application.loadedLevelName && Application.loadedLevelName == "Game" && !UISettings.startNewGame)
        {
            for (int i = 0; i < 52; i++)
            {
                CardsArray[i].card.SetActive(true);
            }
            for (int i = 0; i < 5; i++)
            {
                BasesArray[i].SetActive(true);
            }

            // Start sets prevlevel to "Game", and the line below sets it again, so this runs once
            // per return.
            Start();

        }
        // Updated after both checks, so each scene change triggers exactly one of them.
        prevlevel = Application.loadedLevelName;

        //CheckGame
        if (checkgame && !finished)
        {

            // GetComponentsInChildren also counts the base's own Rigidbody, so a full base gives 1
            // + 13 = 14, which is why the test below is > 13.
            int total1 = base1.GetComponentsInChildren(typeof(Rigidbody)).Length;
            int total2 = base2.GetComponentsInChildren(typeof(Rigidbody)).Length;
            int total3 = base3.GetComponentsInChildren(typeof(Rigidbody)).Length;
            int total4 = base4.GetComponentsInChildren(typeof(Rigidbody)).Length;

            if (total1 > 13 && total2 > 13 && total3 > 13 && total4 > 13)
            {
                finished = true;

                // A short initial state, or a game that was itself fetched as finishable, is not
                // uploaded.
                if (initialGame.Length > 500 && UISettings.finishable == false)
                {
                    StartCoroutine(UploadFinnishableGame());
                }

                GetComponent<AudioSource>().clip = finish;
                GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(0.9f, 1.2f);
                GetComponent<AudioSource>().volume = UISettings.volumeFX;
                GetComponent<AudioSource>().Play();
                GameOver.showGameOver = true;
                // Setting startNewGame before SaveGame makes the save an empty string, so a
                // finished game cannot be resumed.
                UISettings.startNewGame = true;
                SaveGame();

                // Each card's children are detached and its physics is released so the explosion
                // scatters every card separately. The cards are then parented back to this object
                // so none stay under a base or another card.
                for (int i = 0; i < 52; i++)
                {
                    CardsArray[i].card.transform.DetachChildren();
                    CardsArray[i].card.GetComponent<Rigidbody>().useGravity = true;
                    CardsArray[i].card.GetComponent<Rigidbody>().isKinematic = false;
                    CardsArray[i].card.GetComponent<Rigidbody>().freezeRotation = false;
                    CardsArray[i].card.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
                    CardsArray[i].card.GetComponent<Rigidbody>().AddExplosionForce(500f, new Vector3(25f, -8f, 25f), 50f, 3f);
                }
                for (int i = 0; i < 52; i++)
                {
                    CardsArray[i].card.transform.parent = this.transform;
                }
            }
            else
            {
                // When the table is not complete, autoplay takes the next check as its chance to
                // move.
                if (UISettings.autoPlay == true)
                {
                    AutoPlay();
                }
            }


            checkgame = false;

            // Once at least 20 moves have been made: with no unlock and no koins, the save is
            // cleared and the About scene loads. Otherwise, if no koin has been charged this game,
            // the koin check runs exactly once, at move 20.
            if (movescounter > 19)
            {
                if (UIAbout.unlocked == false && UIAbout.koins <= 0)
                {
                    StartCoroutine(GoToAbout());
                }
                else
                {
                    if (UIAbout.coincharged == false)
                    {
                        if (UIAbout.koins > 0 && movescounter == 20)
                        {
                            StartCoroutine(checkPPPRegister());
                        }
                    }
                }
            }
        }

        // Either Control or Command key counts as the shortcut modifier.
        bool useshortcuts = Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.RightCommand) || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.LeftCommand);

        if (!finished && !dealing && Application.loadedLevelName == "Game" && ControlCardCruel.grabbing == false && GameController.animating == false)
        {
            // && binds tighter than ||, so a double tap or "u" alone undoes, while "z" needs the
            // modifier.
            if (CameraControl.doubletap || Input.GetKeyDown("u") || Input.GetKeyDown("z") && useshortcuts)
            {
                UndoAtUpdate();
            }
        }

        //Dealing
        if (Input.GetKeyUp("space") || Input.GetKeyUp("return"))
        {
            // Only when no animation or deal is running, so a redeal cannot start in the middle of
            // one.
            if (GameController.animating == false && dealing == false)
            {
                // The key clicks the redeal base, so the redeal is recorded for undo as a click is.
                BasesArray[0].SendMessage("OnMouseUpPR");
            }
        }

        // A redeal requested through the static flag starts once. dealing is set first so undo
        // input is blocked until DealCards finishes.
        if (redeal == true)
        {
            dealing = true;
            StartCoroutine(ReDeal());
            redeal = false;
        }

        // Debug key that logs how many cards are in HelperArray.
        if (Input.GetKeyUp("x"))
        {
            Debug.Log(HelperArray.Count);
        }
    }

    /// <summary>
    /// Turns autoplay off for two seconds after an undo, so Update does not call AutoPlay during
    /// that window, then turns it back on.
    /// </summary>
    IEnumerator HaltAutoPlay()
    {
        UISettings.autoPlay = false;
        yield return new WaitForSeconds(2f);
        UISettings.autoPlay = true;
    }

    /// <summary>
    /// Gathers every pile back into the stock and deals again. Each helper card whose parent is not
    /// a card clone starts a chain, and its child cards are followed one level at a time, so each
    /// pile is added from its first card to its last. The collected cards are restacked at the
    /// redeal spot, freed from their parents and dealt by DealCards.
    /// </summary>
    IEnumerator ReDeal()
    {

        // Waits one frame before touching the piles.
        yield return null;

        for (int i = 0; i < HelperArray.Count; i++)
        {
            // A card with no parent, or whose parent is a card clone, is skipped here and is only
            // reached while walking down from a chain start.
            if (HelperArray[i].card.transform.parent && HelperArray[i].card.transform.parent.name != "Card Cruel(Clone)")
            {
                Transform tempcard = HelperArray[i].card.transform;
                DeckArray.Add(HelperArray[i]);

                // Each step picks a direct child of the current card; if there are several, the
                // last one found is used.
                while (tempcard.childCount > 0)
                {
                    Component[] hijos = tempcard.GetComponentsInChildren(typeof(Transform));
                    Transform temptrans = null;
                    foreach (Transform hijo in hijos)
                    {
                        if (hijo.parent == tempcard)
                        {
                            temptrans = hijo;
                        }
                    }
                    tempcard = temptrans;

                    // A new CardClass wraps the child's GameObject. Its number, suite and color
                    // are copied from its ControlCardCruel when that component is present.
                    CardClass temp = new CardClass();
                    temp.trans = tempcard;
                    temp.card = tempcard.gameObject;
                    ControlCardCruel thecard = null;
                    thecard = (ControlCardCruel)tempcard.gameObject.GetComponent("ControlCardCruel");
                    if (thecard)
                    {
                        temp.number = thecard.mynumber;
                        temp.suite = thecard.mysuite;
                        temp.color = thecard.mycolor;
                    }

                    DeckArray.Add(temp);
                }
            }
        }

        // Cleared so that DealCards rebuilds it from the new stock.
        HelperArray.Clear();

        // Same stacking as a new deal, with index 0 on top. Each card is then reparented to this
        // object, its children are detached and it is turned 180 degrees about y.
        for (int i = 0; i < DeckArray.Count; i++)
        {
            DeckArray[i].card.transform.position = new Vector3(20.45f - 3f * spacing, (DeckArray.Count - 1 - i) * 0.025f, 20f - offy);
            DeckArray[i].card.transform.parent = this.transform;
            DeckArray[i].card.transform.DetachChildren();
            DeckArray[i].card.transform.Rotate(0f, 180, 0f);
        }

        StartCoroutine(DealCards());

        if (UISettings.autoPlay == true) { StartCoroutine(StartAutoPlay()); }
    }

    /// <summary>
    /// Zeroes the linear and angular velocity of every base and card so nothing keeps drifting. It
    /// uses the static lists, so it only works after Start has filled them.
    /// </summary>
    public static void StopCards()
    {
        for (int i = 0; i < 5; i++)
        {
            BasesArray[i].GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
            BasesArray[i].GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        }
        for (int i = 0; i < 52; i++)
        {
            CardsArray[i].card.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
            CardsArray[i].card.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Looks for the next card each base needs. A base's Rigidbody count includes itself, so it
    /// equals the number of cards on the base plus one. For example, a base holding only its ace
    /// counts 2, so the 2 of that suite qualifies if it is last in its pile and has no children.
    /// Only the first match is sent TryAutoPlay.
    /// </summary>
    void AutoPlay()
    {
        int total1 = base1.GetComponentsInChildren(typeof(Rigidbody)).Length;
        int total2 = base2.GetComponentsInChildren(typeof(Rigidbody)).Length;
        int total3 = base3.GetComponentsInChildren(typeof(Rigidbody)).Length;
        int total4 = base4.GetComponentsInChildren(typeof(Rigidbody)).Length;

        for (int i = 0; i < 52; i++)
        {
            ControlCardCruel thecard = (ControlCardCruel)CardsArray[i].card.GetComponent(typeof(ControlCardCruel));

            // A card qualifies only if it matches the suite and number, is the last card of its
            // pile and has no children.
            if (CardsArray[i].number == total1 && CardsArray[i].suite == 1 && thecard.thelast == true && CardsArray[i].card.transform.childCount == 0)
            {
                if (Application.loadedLevelName == "Game") { CardsArray[i].card.SendMessage("TryAutoPlay"); }
                // Schedules another search for the next frame, so moves continue one per frame
                // until nothing matches.
                StartCoroutine(DelayedAutoPlay());
                return;
            }
            if (CardsArray[i].number == total2 && CardsArray[i].suite == 2 && thecard.thelast == true && CardsArray[i].card.transform.childCount == 0)
            {
                if (Application.loadedLevelName == "Game") { CardsArray[i].card.SendMessage("TryAutoPlay"); }
                StartCoroutine(DelayedAutoPlay());
                return;
            }
            if (CardsArray[i].number == total3 && CardsArray[i].suite == 3 && thecard.thelast == true && CardsArray[i].card.transform.childCount == 0)
            {
                if (Application.loadedLevelName == "Game") { CardsArray[i].card.SendMessage("TryAutoPlay"); }
                StartCoroutine(DelayedAutoPlay());
                return;
            }
            if (CardsArray[i].number == total4 && CardsArray[i].suite == 4 && thecard.thelast == true && CardsArray[i].card.transform.childCount == 0)
            {
                if (Application.loadedLevelName == "Game") { CardsArray[i].card.SendMessage("TryAutoPlay"); }
                StartCoroutine(DelayedAutoPlay());
                return;
            }
        }
    }

    /// <summary>
    /// Runs the next autoplay search one frame later.
    /// </summary>
    IEnumerator DelayedAutoPlay()
    {
        yield return null;
        AutoPlay();
    }

    /// <summary>
    /// Waits two seconds after a deal or load before the first autoplay search.
    /// </summary>
    IEnumerator StartAutoPlay()
    {
        yield return new WaitForSeconds(2f);
        AutoPlay();
    }


    /// <summary>
    /// Clears the stored game so the next visit to Game starts fresh, waits for any animation to
    /// end, then loads the About scene.
    /// </summary>
    IEnumerator GoToAbout()
    {
        UISettings.startNewGame = true;
        UISettings.savedGame = "";
        PlayerPrefs.SetString("SavedGame", UISettings.savedGame);
        PlayerPrefs.Save();
        // Loading the scene is held back until the animation flag clears.
        while (GameController.animating == true) { yield return null; }
        Application.LoadLevel("About");
    }

    /// <summary>
    /// Posts the stored KeyCode to UIAbout.thepaddress and reads back an id and a count. If the id
    /// matches this device, it posts PlayIntroSound.thecode to UIAbout.theppaddress, and on success
    /// sets koins to count - 1 and marks the koin as charged for this game. A network error sets
    /// koins to 0.
    /// </summary>
    IEnumerator checkPPPRegister()
    {
        int reg = 0;
        string thisregged = "";

        // The form always sends the literal "null" as the id, along with the stored key.
        WWWForm form = new WWWForm();
        form.AddField("id", "null");
        form.AddField("Key", PlayerPrefs.GetString("KeyCode", ""));
        WWW w1 = new WWW(UIAbout.thepaddress, form);
        yield return w1;

        if (!string.IsNullOrEmpty(w1.error))
        {
            thisregged = "Error";
        }
        else
        {
            thisregged = w1.text;
            // The reply is parsed by removing "<br" and splitting on '>'. For example,
            // "<br>AB12>3" becomes ">AB12>3", which splits to ["", "AB12", "3"], giving the id
            // "AB12" and the count 3.
            if (thisregged != null && thisregged != "")
            {
                thisregged = thisregged.Replace("<br", "");
                string[] temp = thisregged.Split(">"[0]);
                thisregged = temp[1];
                reg = int.Parse(temp[2]);
            }
        }
        // A second request is made after two seconds, with the same form and parsing, only when
        // the id is still null.
        if (thisregged == null)
        {
            yield return new WaitForSeconds(2f);

            WWWForm form2 = new WWWForm();
            form2.AddField("id", "null");
            form2.AddField("Key", PlayerPrefs.GetString("KeyCode", ""));
            WWW w2 = new WWW(UIAbout.thepaddress, form2);
            yield return w2;

            if (!string.IsNullOrEmpty(w2.error))
            {
                thisregged = "Error";
            }
            else
            {
                thisregged = w2.text;
                if (thisregged != null && thisregged != "")
                {
                    thisregged = thisregged.Replace("<br", "");
                    string[] temp = thisregged.Split(">"[0]);
                    thisregged = temp[1];
                    reg = int.Parse(temp[2]);
                }
            }
        }

        // An error on the last request leaves koins at 0.
        if (thisregged == "Error")
        {
            UIAbout.koins = 0;
        }

        string[] macfind = null;

        // On mobile the list holds a single null entry, so only the device identifier can match.
        if (PlayIntroSound.mobile == true)
        {
            macfind = new string[1];
        }
        else
        {
            macfind = MacFinder.GetMacAddress();
        }
        // The returned id is compared, upper-cased, with each entry from MacFinder, and also
        // compared as-is with the device identifier.
        if (Containss(macfind, thisregged.ToUpper()) || thisregged == SystemInfo.deviceUniqueIdentifier)
        {
            // A count below 1 leaves no koins. Otherwise the charge request is sent.
            if (reg < 1) { UIAbout.koins = 0; }
            else
            {
                WWWForm form3 = new WWWForm();
                form3.AddField("id", "null");
                form3.AddField("Key", PlayIntroSound.thecode);
                WWW w3 = new WWW(UIAbout.theppaddress, form3);

                yield return w3;

                if (string.IsNullOrEmpty(w3.error))
                {

                    // One koin is taken from the count the server reported, and coincharged stops
                    // another check in this game.
                    UIAbout.koins = reg - 1;
                    UIAbout.coincharged = true;
                    GetComponent<AudioSource>().clip = koin;
                    GetComponent<AudioSource>().volume = UISettings.volumeFX;
                    GetComponent<AudioSource>().Play();
                }
            }
        }
    }

    /// <summary>
    /// Returns true if any entry equals palabra. It scans the whole array with no early exit, and
    /// an empty array gives false.
    /// </summary>
    bool Containss(string[] arreglo, string palabra)
    {
        bool isssinarreglo = false;
        for (int i = 0; i < arreglo.Length; i++)
        {
            if (arreglo[i] == palabra) { isssinarreglo = true; }
        }
        return isssinarreglo;
    }

    /// <summary>
    /// Posts the initial state of a game just won, together with the device identifier, a hash of
    /// that identifier joined with a fixed string, and the game name. The response or error is only
    /// logged.
    /// </summary>
    IEnumerator UploadFinnishableGame()
    {

        WWWForm form = new WWWForm();
        string macaddress = SystemInfo.deviceUniqueIdentifier;
        // Md5.Md5Sum is applied to the device identifier with a fixed suffix.
        string myhash = Md5.Md5Sum(macaddress + "Klondike");

        form.AddField("hash", myhash);
        form.AddField("mac", macaddress);
        form.AddField("game", "Cruel");
        form.AddField("finishable", initialGame);

        UnityWebRequest www = UnityWebRequest.Post("https://www.solitaire-server.example/Solitaire/registerFinishable.php", form);
        yield return www.SendWebRequest();
        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log("Error:" + www.error);
        }
        else
        {
            Debug.Log("Response: " + www.downloadHandler.text);
        }
        www.Dispose();
    }



    /// <summary>
    /// Requests a finishable deal for this device and game. If the request fails, finishable is
    /// turned off, the cards and bases just built are destroyed and Start runs again, which now
    /// shuffles a random deal because startNewGame is still set. If it succeeds, the reply is
    /// treated as a saved game string.
    /// </summary>
    IEnumerator GetFinnishableGame()
    {

        WWWForm form = new WWWForm();
        string macaddress = SystemInfo.deviceUniqueIdentifier;
        string myhash = Md5.Md5Sum(macaddress + "Klondike");

        form.AddField("hash", myhash);
        form.AddField("mac", macaddress);
        form.AddField("game", "Cruel");

        UnityWebRequest www = UnityWebRequest.Post("https://www.solitaire-server.example/Solitaire/getFinishable.php", form);
        yield return www.SendWebRequest();
        // Anything but success, including a non-2xx reply, takes the fallback path.
        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log("Error:" + www.error);
            UISettings.finishable = false;
            // The cards and bases made for the fetched deal give way to those of a random one.
            for (int i = 0; i < 52; i++) { Destroy(CardsArray[i].card); }
            for (int i = 0; i < 5; i++) { Destroy(BasesArray[i]); }
            Start();
        }
        else
        {
            // The reply must follow GetGameState's format. A malformed reply lands in
            // CreateSavedGame's catch block, which clears the save and reloads the Game scene.
            UISettings.savedGame = www.downloadHandler.text;
            CreateSavedGame();
            // Waits while dealing is set, so autoplay starts only after any deal has finished.
            while (dealing) { yield return null; }
            if (UISettings.autoPlay == true) { StartCoroutine(StartAutoPlay()); }
        }
        www.Dispose();
    }

    /// <summary>
    /// Pops one move from MovesArray. When that move saved pile state, HelperArray is rebuilt from
    /// that many cards popped from HelpingArray; this method does not change card positions. The
    /// undo sound rises in pitch with the moves still stored.
    /// </summary>
    public void UndoAtUpdate()
    {
        if (MovesArray.Count > 0)
        {

            if (UISettings.autoPlay == true)
            {
                StartCoroutine(HaltAutoPlay());
            }

            // A true entry means this move has a count on QuantArray and cards on HelpingArray,
            // and they must be popped in step, or the later stacks get out of line.
            if (MovesArray.Pop() == true)
            {
                int tempquant = (int)QuantArray.Pop();
                HelperArray.Clear();
                // Cards come back in the reverse order of how they were pushed.
                for (int i = 0; i < tempquant; i++)
                {
                    HelperArray.Add(HelpingArray.Pop());
                }
            }
            GetComponent<AudioSource>().clip = undosound;
            // Pitch rises 0.01 per remaining move, so with 30 moves left it is 1.3.
            float pitchRise = (MovesArray.Count * 0.01f);
            GetComponent<AudioSource>().pitch = 1f + pitchRise;
            GetComponent<AudioSource>().volume = UISettings.volumeFX;
            GetComponent<AudioSource>().Play();
        }
    }

    /// <summary>
    /// Restores the helper state first, then has every card run its own UndoMove coroutine.
    /// </summary>
    public void UndoMove()
    {
        UndoAtUpdate();
        for (int i = 0; i < 52; i++)
        {
            ControlCardCruel thecard = (ControlCardCruel)CardsArray[i].card.GetComponent(typeof(ControlCardCruel));
            // The coroutine is started on each card's own component, so it runs with that card's
            // object rather than this one.
            thecard.StartCoroutine(thecard.UndoMove());
        }
    }
}
