using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Globalization;
using UnityEngine.Networking;

[Serializable]
public class CreateCardsTripeak : MonoBehaviour {

	public GameObject CardSample;
	public GameObject BaseSample;
	public static List<CardClass> CardsArray;
	public static Stack<object> DeckArray;
	public static Stack<object> HelperArray;
	public static bool checkgame;
	public static int movescounter=0;

	public AudioClip intro;
	public AudioClip finish;
	public AudioClip koin;

	public static bool deal1=false;
	public static bool dealing=true;
	public static float spacing=2.2f;
	public static int offy=1;

	public static Stack<bool> MovesArray;

	private string prevlevel;

	public static bool finished=false;

	public static bool saveGame=false;

	public AudioClip undosound;

	private string initialGame;

	private int matnumber;

	private GameObject cards;

	// Stock clicks not dealt yet; each true entry on MovesArray gets exactly one DealOne.
	private int pending=0;

	void Awake () {
		DontDestroyOnLoad(this);
	}

	private bool initDone=false;
	// Use this for initialization
	void Start () {
		dealing=true;
		if(BaseSample){
			BaseSample.SetActive(false);
		}
		CardSample.SetActive(false);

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
			initialGame="";
			UIAbout.coincharged=false;
			movescounter=0;
			checkgame=false;
			deal1=false;
			pending=0;
			// The stacks exist before any early return, because a card press reads them at once.
			DeckArray=new Stack<object>();
			HelperArray=new Stack<object>();
			MovesArray=new Stack<bool>();

			CardsArray=new List<CardClass>(52);
			for(int i=0;i<52;i++){
				CardClass nc=new CardClass();
				// Index i maps to number (i+1)%13+1, so each block of 13 holds the numbers 2..13
				// and then 1, one of each.
				nc.number=(i+1)%13+1;
				nc.suite=i/13+1;
				nc.color=(nc.suite%2)+1;
				// Every card starts face down on the stock spot.
				nc.card=Instantiate(CardSample,new Vector3(20.45f-4.5f*spacing+spacing*3.5f, (i+1)*0.025f, 11),Quaternion.LookRotation(-Vector3.up));
				ApplyMaterials(cs,nc);
				nc.card.transform.parent=transform;
				nc.card.SetActive(true);

				nc.card.SendMessage("ApplyNumber",nc.number);
				nc.card.SendMessage("ApplySuite",nc.suite);
				nc.card.SendMessage("ApplyColor",nc.color);
				nc.card.layer=11;
				nc.card.GetComponent<Rigidbody>().isKinematic=true;
				CardsArray.Add(nc);
			}
			if(!UISettings.savedGame.Contains("Tripeak")){
				if(UISettings.finishable){
					StartCoroutine(GetFinnishableGame());
					return;
				}
				DealGame();
			} else {
				CreateSavedGame();
			}
		} else {

			// Coming back to the scene with a game in progress only reapplies materials for the
			// selected set; the cards and stacks kept in static fields are reused.
			for(int bi=0;bi<52;bi++){
				ApplyMaterials(cs,CardsArray[bi]);
			}
			initDone=true;

		}
		if(UISettings.autoPlay){
			StartCoroutine(StartAutoPlay());
		}
		dealing=false;
	}

	/// <summary>
	/// Gives a card its back and face materials of the selected set; slot 1 must exist because a
	/// drop target tints it.
	/// </summary>
	void ApplyMaterials(Cards cs,CardClass c){
		int face=(c.suite-1)*13+c.number-1;
		Material front=null;
		if(matnumber==1){
			front=cs.Materials1[face];
		}
		if(matnumber==2){
			front=cs.Materials2[face];
		}
		if(matnumber==3){
			front=cs.Materials3[face];
		}
		if(matnumber==4){
			front=cs.Materials4[face];
		}
		if(matnumber==5){
			front=cs.Materials5[face];
		}
		if(matnumber==6){
			front=cs.Materials6[face];
		}
		c.card.GetComponent<Renderer>().materials = new Material[]{cs.Backs[matnumber-1],front};
	}

	/// <summary>
	/// Shuffles and lays out a new game: indices 51..24 form the three peaks, 23 starts the waste
	/// and 0..22 are the stock with 22 on top.
	/// </summary>
	void DealGame(){
		// Shuffle by moving a random card to the end of the list 1000 times; the list keeps
		// exactly 52 entries because each Add is paired with a RemoveAt.
		for(int bu=0;bu<1000;bu++){
			int tb=UnityEngine.Random.Range(0,52);
			CardClass t=CardsArray[tb];
			CardsArray.Add(t);
			CardsArray.RemoveAt(tb);
		}
		// The rows are dealt bottom up, so the two cards covering a card already exist when it is
		// dealt. On the ten-column grid row 3 holds columns 0..9, row 2 columns 0.5..8.5, row 1
		// columns 1,2,4,5,7,8 and row 0 (the tips) columns 1.5, 4.5 and 7.5; card j of a row is
		// covered by cards son and son+1 of the row below.
		int[] rowsize=new int[]{3,6,9,10};
		GameObject[] below=null;
		int dealnum=51;
		for(int r=3;r>-1;r--){
			GameObject[] row=new GameObject[rowsize[r]];
			for(int j=0;j<rowsize[r];j++){
				float col=j;
				int son=j;
				if(r==2){
					col=j+0.5f;
				}
				if(r==1){
					son=3*(j/2)+j%2;
					col=son+1;
				}
				if(r==0){
					son=2*j;
					col=3*j+1.5f;
				}
				GameObject pc=CardsArray[dealnum].card;
				// Each row is 1.25 nearer in z and 0.05 higher than the one it covers, so it
				// overlaps half of it and rests on top after an undo drops it.
				pc.transform.position=new Vector3(20.45f-4.5f*spacing+spacing*col,0.05f*(r+1),20-offy-1.25f*r);
				pc.layer=9;
				pc.SendMessage("MakePlaying",true);
				if(r==3){
					// Only the bottom row is uncovered, so only it is dealt face up.
					pc.transform.Rotate(0,180,0);
				} else {
					pc.SendMessage("MakeFlipable",true);
					pc.SendMessage("AssignLeft",below[son]);
					pc.SendMessage("AssignRight",below[son+1]);
				}
				row[j]=pc;
				dealnum--;
			}
			below=row;
		}
		// The waste starts with one face-up card; the top of its chain is the only drop target.
		GameObject waste=CardsArray[dealnum].card;
		waste.transform.position=new Vector3(20.45f-4.5f*spacing+spacing*5.5f,0.0238f,11);
		waste.transform.Rotate(0,180,0);
		waste.layer=9;
		waste.SendMessage("MakePlaying",true);
		waste.SendMessage("MakeBase",true);
		waste.GetComponent<Rigidbody>().freezeRotation=true;
		// Pushing indices 0..22 in order puts 22 on top; it is also the highest card of the pile.
		for(int i=0;i<dealnum;i++){
			CardsArray[i].card.transform.position=new Vector3(20.45f-4.5f*spacing+spacing*3.5f,(i+1)*0.025f,11);
			DeckArray.Push(CardsArray[i]);
		}

		GetComponent<AudioSource>().clip = intro;
		GetComponent<AudioSource>().pitch=UnityEngine.Random.Range(0.9f,1.2f);
		GetComponent<AudioSource>().volume=UISettings.volumeFX;
		GetComponent<AudioSource>().Play();
		UISettings.startNewGame=false;
		initDone=true;

		// The starting deal is captured before any move so that a win can later upload the deal
		// as played from its first state.
		initialGame = GetGameState();
	}

	void OnApplicationQuit()
	{
		// Saving while a card is dragged, animating or dealt would record a position in mid-move,
		// so the quit save is skipped then.
		if (initDone && !ControlCardTripeak.grabbing && !GameController.animating && !dealing)
		{
			SaveGame();
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Applies a saved state string; on any parse error it clears the save and reloads the scene
	/// as a new game.
	/// </summary>
	void CreateSavedGame(){
		try{
			Cards cs = (Cards)cards.GetComponent(typeof(Cards));
			DeckArray=new Stack<object>();
			HelperArray=new Stack<object>();
			MovesArray=new Stack<bool>();

			// The saved string holds 52 card records, then "D" with a count and the stock indices,
			// then "H" with a count and the dealt indices (-1 for a click on an empty stock), joined
			// by "|".
			String[] tempbag=UISettings.savedGame.Split ("|"[0]);
			ControlCardTripeak mycard=null;
			for(int i=0;i<52;i++){
				mycard=(ControlCardTripeak)CardsArray[i].card.GetComponent(typeof(ControlCardTripeak));

				// Each card record has 18 comma-separated fields: number, suite, color, five T/F
				// flags, layer, position x,y,z, euler x,y,z, the parent code and the indices of the
				// left and right covering cards.
				String[] tempbag2=tempbag[i].Split (","[0]);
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
				CardsArray[i].card.transform.position=new Vector3(ParseFloat(tempbag2[9]),ParseFloat(tempbag2[10]),ParseFloat(tempbag2[11]));
				// The angles are set together: a face-down card has x at 90, where setting y and z one
				// at a time would lose one of them.
				CardsArray[i].card.transform.eulerAngles=new Vector3(ParseFloat(tempbag2[12]),ParseFloat(tempbag2[13]),ParseFloat(tempbag2[14]));
				if(mycard.thebase){
					CardsArray[i].card.GetComponent<Rigidbody>().freezeRotation=true;
				}
				ApplyMaterials(cs,CardsArray[i]);
			}

			// Parents and covering cards are set in a second pass because they can point to a card
			// with a higher index.
			for(int i=0;i<52;i++){
				String[] tempbag2=tempbag[i].Split (","[0]);
				mycard=(ControlCardTripeak)CardsArray[i].card.GetComponent(typeof(ControlCardTripeak));
				// Parent code "N" leaves the card under this object and "C" plus index points to the
				// waste card below it.
				String parentofx=tempbag2[15];
				if(parentofx[0]=="C"[0]){
					CardsArray[i].card.transform.parent=CardsArray[Int32.Parse(parentofx.Substring(1))].card.transform;
				}
				mycard.leftson=CardOf(Int32.Parse(tempbag2[16]));
				mycard.rightson=CardOf(Int32.Parse(tempbag2[17]));
			}
			// The field after the card records begins with "D"; Substring(1) drops that letter to read
			// the count.
			int howMany=Int32.Parse(tempbag[52].Substring(1));
			for(int i=53;i<53+howMany;i++){
				// The stock indices are written bottom first, so pushing them in order restores the
				// original top.
				DeckArray.Push(CardsArray[Int32.Parse(tempbag[i])]);
			}
			int howMany2=Int32.Parse(tempbag[53+howMany].Substring(1));
			for(int i=54+howMany;i<54+howMany+howMany2;i++){
				int dealt=Int32.Parse(tempbag[i]);
				if(dealt<0){
					HelperArray.Push(null);
				} else {
					HelperArray.Push(CardsArray[dealt]);
				}
			}
			// Clearing the saved string prevents the same state being loaded again when Start runs
			// after a scene change.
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

	string GetGameState(){
		ControlCardTripeak bcard=null;
		string tempo="";
		for(int i=0;i<52;i++){
			bcard=(ControlCardTripeak)CardsArray[i].card.GetComponent(typeof(ControlCardTripeak));
			tempo+=bcard.mynumber.ToString()+",";
			tempo+=bcard.mysuite.ToString()+",";
			tempo+=bcard.mycolor.ToString()+",";
			tempo+=BoolChar(bcard.thelast)+",";
			tempo+=BoolChar(bcard.flipable)+",";
			tempo+=BoolChar(bcard.thebase)+",";
			tempo+=BoolChar(bcard.playing)+",";
			tempo+=BoolChar(bcard.helper)+",";
			tempo+=CardsArray[i].card.layer.ToString()+",";
			// Positions and angles are rounded to two decimals to keep the string short; a
			// restored card may move up to 0.005 units.
			tempo+=RoundTwo(CardsArray[i].card.transform.position.x).ToString(CultureInfo.InvariantCulture)+",";
			tempo+=RoundTwo(CardsArray[i].card.transform.position.y).ToString(CultureInfo.InvariantCulture)+",";
			tempo+=RoundTwo(CardsArray[i].card.transform.position.z).ToString(CultureInfo.InvariantCulture)+",";
			tempo+=RoundTwo(CardsArray[i].card.transform.eulerAngles.x).ToString(CultureInfo.InvariantCulture)+",";
			tempo+=RoundTwo(CardsArray[i].card.transform.eulerAngles.y).ToString(CultureInfo.InvariantCulture)+",";
			tempo+=RoundTwo(CardsArray[i].card.transform.eulerAngles.z).ToString(CultureInfo.InvariantCulture)+",";
			string parent="N";
			if(CardsArray[i].card.transform.parent){
				int parentofa=IndexOf(CardsArray[i].card.transform.parent.gameObject);
				if(parentofa>-1){
					parent="C"+parentofa.ToString();
				}
			}
			tempo+=parent+",";
			tempo+=IndexOf(bcard.leftson).ToString(CultureInfo.InvariantCulture)+",";
			tempo+=IndexOf(bcard.rightson).ToString(CultureInfo.InvariantCulture);
			tempo+="|";
		}
		// Stack.ToArray lists the top first, so walking from the end writes both piles bottom to
		// top, matching the push order on load.
		object[] piled=DeckArray.ToArray();
		tempo+="D"+piled.Length.ToString()+"|";
		for(int i=piled.Length-1;i>-1;--i){
			tempo+=IndexOf((piled[i] as CardClass).card).ToString()+"|";
		}
		piled=HelperArray.ToArray();
		tempo+="H"+piled.Length.ToString()+"|";
		for(int i=piled.Length-1;i>-1;--i){
			if(piled[i]==null){
				tempo+="-1|";
			} else {
				tempo+=IndexOf((piled[i] as CardClass).card).ToString()+"|";
			}
		}

		// The trailing "Tripeak" marks the string as a save of this game; Start checks for it
		// before restoring.
		tempo+="Tripeak";
		return tempo;
	}

	/// <summary>
	/// Returns the index of a card in CardsArray, or -1 for none.
	/// </summary>
	int IndexOf(GameObject go){
		if(go){
			for(int q=0;q<52;q++){
				if(CardsArray[q].card==go){
					return q;
				}
			}
		}
		return -1;
	}

	GameObject CardOf(int index){
		if(index<0){
			return null;
		}
		return CardsArray[index].card;
	}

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
	float ParseFloat(string str){
		return float.Parse(str,CultureInfo.InvariantCulture);
	}
	float RoundTwo(float num){
		return Mathf.Round(num*100)/100;
	}

	// Update is called once per frame
	void Update () {
		// The save request is handled before the initDone check so it works even while a deal is
		// still being set up.
		if(saveGame){
			saveGame=false;
			SaveGame();
		}
		if(!initDone){
			return;
		}

		// When another scene is loaded, the cards kept through DontDestroyOnLoad are hidden rather
		// than destroyed.
		if(prevlevel!=Application.loadedLevelName && Application.loadedLevelName!="Game"){
			for(int i=0;i<52;i++){
				if(CardsArray[i].card){
					CardsArray[i].card.SetActive(false);
				}
			}
		}
		// Returning to the Game scene shows them again and reruns Start to reapply the chosen card
		// set, unless a new game is replacing this object.
		if(prevlevel!=Application.loadedLevelName && Application.loadedLevelName=="Game" && !UISettings.startNewGame){
			for(int i=0;i<52;i++){
				CardsArray[i].card.SetActive(true);
			}
			Start();
		}
		prevlevel=Application.loadedLevelName;
		
		if(checkgame && !finished){
			// The game is won when no card is left in the peaks: every card still playing is on
			// the waste. The stock may still hold cards.
			bool won=true;
			for(int i=0;i<52;i++){
				ControlCardTripeak card=(ControlCardTripeak)CardsArray[i].card.GetComponent(typeof(ControlCardTripeak));
				if(card.playing && !card.thebase){
					won=false;
				}
			}
			if(won){
				finished=true;
				// Only deals with a recorded start state over 500 characters and not fetched from
				// the server are uploaded.
				if(initialGame.Length>500 && !UISettings.finishable){
					StartCoroutine(UploadFinnishableGame());
				}
				GetComponent<AudioSource>().clip = finish;
				GetComponent<AudioSource>().pitch=UnityEngine.Random.Range(0.9f,1.2f);
				GetComponent<AudioSource>().volume=UISettings.volumeFX;
				GetComponent<AudioSource>().Play();
				GameOver.showGameOver=true;
				UISettings.startNewGame=true;
				SaveGame();
				// Cards are detached from the waste chain before physics is enabled so each one
				// flies separately in the win explosion.
				for(int i=0;i<52;i++){
					CardsArray[i].card.transform.DetachChildren();
					CardsArray[i].card.GetComponent<Rigidbody>().useGravity=true;
					CardsArray[i].card.GetComponent<Rigidbody>().isKinematic=false;
					CardsArray[i].card.GetComponent<Rigidbody>().freezeRotation=false;
					CardsArray[i].card.GetComponent<Rigidbody>().constraints=RigidbodyConstraints.None;
					CardsArray[i].card.GetComponent<Rigidbody>().AddExplosionForce(500, new Vector3(25f,-8f,25f), 50f, 3.0f);
				}
				for(int i=0;i<52;i++){
					CardsArray[i].card.transform.parent=transform;
				}
			} else {
				if(UISettings.autoPlay){
					AutoPlay();
				}
			}
			checkgame=false;
			// From the twentieth checked move on, play needs the unlocked state or credits; one
			// credit is charged only when the counter is exactly 20.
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

		// The cards undo themselves on the same keys and under the same conditions
		// (ControlCardTripeak.Update), so only the stock is undone here.
		if(!GameController.animating){
			if(!finished && Application.loadedLevelName == "Game" && !ControlCardTripeak.grabbing && !dealing){
				if(CameraControl.doubletap || Input.GetKeyUp("u") || (Input.GetKeyUp("z") && (Input.GetKey("left cmd") || Input.GetKey("right cmd")))){
					UndoAtUpdate();
				}
			}
		}
		// A stock click has already saved the table and pushed true on MovesArray; it is dealt
		// here, one at a time. A click after the win is ignored.
		if(deal1){
			deal1=false;
			if(!finished){
				pending++;
			}
		}
		if(pending>0 && !dealing){
			pending--;
			dealing=true;
			StartCoroutine(DealOne());
		}
	}

	IEnumerator HaltAutoPlay(){
		UISettings.autoPlay=false;
		yield return new WaitForSeconds(2);
		UISettings.autoPlay=true;
	}

	/// <summary>
	/// Returns the top card of the waste, the only card that takes a drop.
	/// </summary>
	CardClass WasteTop(){
		for(int i=0;i<52;i++){
			ControlCardTripeak card=(ControlCardTripeak)CardsArray[i].card.GetComponent(typeof(ControlCardTripeak));
			if(card.thebase && card.playing && CardsArray[i].card.transform.childCount==0){
				return CardsArray[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Turns the top stock card onto the waste. An empty stock records a null deal so that undo
	/// stays in step with MovesArray.
	/// </summary>
	IEnumerator DealOne(){
		yield return null;
		if(DeckArray.Count<1){
			HelperArray.Push(null);
			dealing=false;
			yield break;
		}
		CardClass dealt=(CardClass)DeckArray.Pop();
		HelperArray.Push(dealt);
		CardClass top=WasteTop();
		dealt.card.transform.parent=top.card.transform;
		dealt.card.layer=9;
		dealt.card.SendMessage("MakePlaying",true);
		dealt.card.SendMessage("MakeBase",true);
		dealt.card.SendMessage("MakeFlipable",false);
		dealt.card.SendMessage("MakeHelper",false);
		dealt.card.GetComponent<Rigidbody>().freezeRotation=true;
		// One move and the flip run together, so animating stays set for the whole deal; the card
		// then falls onto the old top, which stops being the drop target.
		dealt.card.SendMessage("MoveCard",top.card.transform.position+new Vector3(0,1,0));
		dealt.card.SendMessage("FlipCard");
		while(GameController.animating){
			yield return null;
		}
		if(UISettings.autoPlay){
			StartCoroutine(StartAutoPlay());
		}
		dealing=false;
	}

	/// <summary>
	/// Plays at most one face-up peak card one rank above or below the waste top, K and A meeting;
	/// the check after that move calls it again.
	/// </summary>
	private void AutoPlay(){
		CardClass top=WasteTop();
		if(top==null){
			return;
		}
		for(int i=0;i<52;i++){
			ControlCardTripeak card=(ControlCardTripeak)CardsArray[i].card.GetComponent(typeof(ControlCardTripeak));
			int distance=Mathf.Abs(CardsArray[i].number-top.number);
			if(card.playing && !card.thebase && !card.flipable && (distance==1 || distance==12)){
				if(Application.loadedLevelName == "Game"){
					CardsArray[i].card.SendMessage("TryAutoPlay");
				}
				return;
			}
		}
	}

	IEnumerator StartAutoPlay(){
		yield return new WaitForSeconds(2);
		AutoPlay();
	}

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

	IEnumerator checkPPPRegister(){
		// Asks the server how many credits this key holds; the reply is split on ">" with field 1
		// as the device id and field 2 as the count.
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
			if(addr!=null && addr!=""){
				addr=addr.Replace("<br","");
				string[] newaddr=addr.Split (">"[0]);
				addr=newaddr[1];
				thevalue=Int32.Parse(newaddr[2]);
			}
		}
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
		if(PlayIntroSound.mobile){
			validaddress = new string[]{SystemInfo.deviceUniqueIdentifier};
		} else {
			validaddress = MacFinder.GetMacAddress();
		}
		// Credits are used only when the returned id matches this device's id or one of its MAC
		// addresses.
		if(Containss(validaddress,addr.ToUpper()) || addr == SystemInfo.deviceUniqueIdentifier){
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
	/// Returns true when any entry equals the word exactly; an empty array gives false.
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
	/// Sends the starting state of a won deal, with this device's id and its MD5 hash, so it can be
	/// given to other players.
	/// </summary>
	IEnumerator UploadFinnishableGame()
	{
		WWWForm form = new WWWForm();
		string deviceuniqueid=SystemInfo.deviceUniqueIdentifier;
		string originalms = Md5.Md5Sum (deviceuniqueid + "Klondike");
		form.AddField("hash",originalms);
		form.AddField("mac",deviceuniqueid);
		form.AddField("game","Tripeak");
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
	/// Fetches a deal known to be winnable; on failure it turns the option off and deals a random
	/// game on the cards Start already made.
	/// </summary>
	IEnumerator GetFinnishableGame()
	{
		WWWForm form = new WWWForm();
		string deviceuniqueid=SystemInfo.deviceUniqueIdentifier;
		string originalms = Md5.Md5Sum (deviceuniqueid + "Klondike");
		form.AddField("hash",originalms);
		form.AddField("mac",deviceuniqueid);
		form.AddField("game","Tripeak");
		using (UnityWebRequest www = UnityWebRequest.Post("https://www.cardgames-server.example/Solitaire/getFinishable.php", form)){
			yield return www.SendWebRequest();
			if (www.result != UnityWebRequest.Result.Success){
				Debug.Log("Error:" + www.error);
				UISettings.finishable=false;
				DealGame();
			}else{
				// The reply is used directly as a saved-state string, so it must follow the same
				// format CreateSavedGame reads.
				UISettings.savedGame = www.downloadHandler.text;
				CreateSavedGame();
			}
		}
		if(UISettings.autoPlay){
			StartCoroutine(StartAutoPlay());
		}
		dealing=false;
	}

	/// <summary>
	/// Undoes the stock side of the last move: a true entry is a stock click, whose dealt card goes
	/// back on the stock; a false entry is a press on a table card, which the cards undo alone.
	/// </summary>
	public void UndoAtUpdate(){
		if(MovesArray.Count>0){
			if(UISettings.autoPlay){
				StartCoroutine(HaltAutoPlay());
			}
			if(MovesArray.Pop()){
				// A click whose card is not dealt yet is cancelled instead of taking back an
				// earlier deal.
				if(deal1){
					deal1=false;
				} else if(pending>0){
					pending--;
				} else if(HelperArray.Count>0){
					object dealt=HelperArray.Pop();
					if(dealt!=null){
						DeckArray.Push(dealt);
					}
				}
			}
			GetComponent<AudioSource>().clip = undosound;
			// The undo sound rises in pitch by 0.01 per remaining move.
			float picher=(float)MovesArray.Count*0.01f;
			GetComponent<AudioSource>().pitch=1f+picher;
			GetComponent<AudioSource>().volume=UISettings.volumeFX;
			GetComponent<AudioSource>().Play();
		}
	}

	/// <summary>
	/// Undoes the stock state first, then lets every card undo its own last move.
	/// </summary>
	public void UndoMove(){
		UndoAtUpdate();
		for(int i= 0; i<52; i++){
			ControlCardTripeak au = (ControlCardTripeak)CardsArray[i].card.GetComponent(typeof(ControlCardTripeak));
			au.StartCoroutine(au.UndoMove());
		}
	}

}
