/*
 * Sets up the card table when the scene starts and forwards undo requests to whichever solitaire
 * variant is running. Start labels the undo button and clears the static animating flag. When
 * UISettings.startNewGame is set, it destroys any existing variant instances and spawns the one
 * named by gameNames[selectedGame]. When showTable is set, it then activates and sizes a table
 * chosen by selectionSet. UndoMovePR reads the variant classes' static state and calls UndoMove on
 * the live instance, finding it by name when this controller didn't spawn it.
 */
using UnityEngine;

[System.Serializable]
public class GameController : MonoBehaviour {

	/// <summary>
	/// Each pref field is a variant's prefab. The matching obj field caches that variant's live
	/// instance, set in Start or looked up later in UndoMovePR.
	/// </summary>
	public GameObject klondikepref;
	private GameObject klondikeobj;
	public GameObject freecellpref;
	private GameObject freecellobj;
	public GameObject spiderpref;
	private GameObject spiderobj;
	public GameObject cruelpref;
	private GameObject cruelobj;
	public GameObject canfieldpref;
	private GameObject canfieldobj;
	public GameObject tripeakpref;
	private GameObject tripeakobj;
	public GameObject[] Tables;    
	public GameObject[] TablesMobile;
	public UnityEngine.Light thelight;
    public static bool animating;
    /// <summary>
    /// Scratch holder used only while Start destroys older instances.
    /// </summary>
    private GameObject prevgame;
    public GameObject buttonUndo;

	// Use this for initialization
	void Start () {

        // The undo label is set through LanguageManager, so it follows the current language.
        buttonUndo.GetComponentInChildren<UnityEngine.UI.Text>().text = LanguageManager.GetText("Undo");

        animating = false;

        if (UISettings.startNewGame) {
            //Destroy any previous game
            prevgame = GameObject.Find("Klondike(Clone)");
            if (prevgame) Destroy(prevgame);
            prevgame = GameObject.Find("Freecell(Clone)");
            if (prevgame) Destroy(prevgame);
            prevgame = GameObject.Find("Spider(Clone)");
            if (prevgame) Destroy(prevgame);
            prevgame = GameObject.Find("Cruel(Clone)");
            if (prevgame) Destroy(prevgame);
            prevgame = GameObject.Find("Canfield(Clone)");
            if (prevgame) Destroy(prevgame);
            prevgame = GameObject.Find("Tripeak(Clone)");
            if (prevgame) Destroy(prevgame);

            // The names differ, so at most one of these branches runs. The spawned game is always
            // placed at (0, -2, 0).
            if (UISettings.gameNames[UISettings.selectedGame] == "Klondike")
                klondikeobj = Instantiate(klondikepref, new Vector3(0, -2, 0), Quaternion.identity);
            if (UISettings.gameNames[UISettings.selectedGame] == "Freecell")
                freecellobj = Instantiate(freecellpref, new Vector3(0, -2, 0), Quaternion.identity);
            if (UISettings.gameNames[UISettings.selectedGame] == "Spider")
                spiderobj = Instantiate(spiderpref, new Vector3(0, -2, 0), Quaternion.identity);
            if (UISettings.gameNames[UISettings.selectedGame] == "Cruel")
                cruelobj = Instantiate(cruelpref, new Vector3(0, -2, 0), Quaternion.identity);
            if (UISettings.gameNames[UISettings.selectedGame] == "Canfield")
                canfieldobj = Instantiate(canfieldpref, new Vector3(0, -2, 0), Quaternion.identity);
            if (UISettings.gameNames[UISettings.selectedGame] == "Tripeak")
                tripeakobj = Instantiate(tripeakpref, new Vector3(0, -2, 0), Quaternion.identity);
        }

        // The same index picks from either TablesMobile or Tables, so it must be in range for
        // whichever array mobileCardset selects.
        int selectionIndex = UISettings.selectionSet;    

		if (UISettings.showTable) {
            GameObject selectedTable;
            if (UISettings.mobileCardset)
                selectedTable = TablesMobile[selectionIndex]; 
            else
                selectedTable = Tables[selectionIndex];  //Activate the selected table
            selectedTable.SetActive(true);

            // Each direct child is switched on as well, because activating the parent does not
            // change the children's own active flags.
            foreach (Transform child in selectedTable.transform) {
                child.gameObject.SetActive(true);
            }

		    //Extend the table wideness for the game selected
		    if (UISettings.selectedGame == 2 || UISettings.selectedGame == 5) {
			    // Indices 2 and 5 (Spider and Tripeak in the order of UndoMovePR's arrays) get a 7
			    // by 7 table and a 60 degree spot. Every other game gets 5 by 5 and 40 degrees.
			    // Only x and z change; y keeps its scale.
			    Vector3 selTableScale = selectedTable.transform.localScale; 
			    selTableScale.x = 7;
			    selTableScale.z = 7;
			    selectedTable.transform.localScale = selTableScale;
			    thelight.spotAngle = 60;
		    }
		    else {
			    Vector3 selTableScale = selectedTable.transform.localScale; 
			    selTableScale.x = 5;
			    selTableScale.z = 5;
			    selectedTable.transform.localScale = selTableScale;
			    thelight.spotAngle = 40;
		    }
		}
        // The light is switched on even when no table is shown.
        thelight.gameObject.SetActive(true);
	}

	/// <summary>
	/// Undo runs only while a game is in progress in the "Game" scene and no card is being grabbed
	/// or dealt. Those checks read the running variant's own statics, in the order of gameNames.
	/// </summary>
	public void UndoMovePR() {
		// These arrays copy each variant's statics at call time, and selectedGame indexes them.
		// Their order therefore has to match the indices of gameNames.
		bool[] finished = { CreateCardsKlondike.finished, CreateCardsFreecell.finished, CreateCardsSpider.finished, CreateCardsCruel.finished, CreateCardsCanfield.finished, CreateCardsTripeak.finished };
		bool[] grabbing = { ControlCardKlondike.grabbing, ControlCardFreecell.grabbing, ControlCardSpider.grabbing, ControlCardCruel.grabbing, ControlCardCanfield.grabbing, ControlCardTripeak.grabbing };
		bool[] dealing = { CreateCardsKlondike.dealing, CreateCardsFreecell.dealing, CreateCardsSpider.dealing, CreateCardsCruel.dealing, CreateCardsCanfield.dealing, CreateCardsTripeak.dealing };
		if (!finished[UISettings.selectedGame]) {  //If a game is in play
			// Undo requests are ignored outside the scene named "Game".
			if (Application.loadedLevelName == "Game") {
				if (!grabbing[UISettings.selectedGame]) {
					if (!dealing[UISettings.selectedGame]) {
						if (UISettings.gameNames[UISettings.selectedGame] == "Klondike") {
							// Falls back to finding the clone by name when this controller didn't
							// spawn it, for example when startNewGame was false in Start.
							if (klondikeobj == null) klondikeobj = GameObject.Find("Klondike(Clone)");
							klondikeobj.GetComponent<CreateCardsKlondike>().UndoMove();
                        }
						if (UISettings.gameNames[UISettings.selectedGame] == "Freecell") {
							if (freecellobj == null) freecellobj = GameObject.Find("Freecell(Clone)");
							freecellobj.GetComponent<CreateCardsFreecell>().UndoMove();
                        }
						if (UISettings.gameNames[UISettings.selectedGame] == "Spider") {
							if (spiderobj == null) spiderobj = GameObject.Find("Spider(Clone)");
							spiderobj.GetComponent<CreateCardsSpider>().UndoMove();
						}
						if (UISettings.gameNames[UISettings.selectedGame] == "Cruel") {
							if (cruelobj == null) cruelobj = GameObject.Find("Cruel(Clone)");
							cruelobj.GetComponent<CreateCardsCruel>().UndoMove();
						}
						if (UISettings.gameNames[UISettings.selectedGame] == "Canfield") {
							if (canfieldobj == null) canfieldobj = GameObject.Find("Canfield(Clone)");
							canfieldobj.GetComponent<CreateCardsCanfield>().UndoMove();
						}
						if (UISettings.gameNames[UISettings.selectedGame] == "Tripeak") {
							if (tripeakobj == null) tripeakobj = GameObject.Find("Tripeak(Clone)");
							tripeakobj.GetComponent<CreateCardsTripeak>().UndoMove();
						}
					}
				}
			}
		}
	}
}
