/*
 * Runs the Settings screen and holds the game's settings in static fields, which other scenes read
 * and the UI callbacks at the end write. Start snapshots the watched values into the prev fields,
 * and Update compares against them every frame. On a change it reloads the language, discards the
 * saved game when the game, two-suit or finishable choice changes, and switches shadows for faster
 * rendering. UpdateInterface shows the options that apply to the selected game, relabels
 * everything through LanguageManager and sets the controls from the static values; it runs at
 * Start and after a game or language change.
 */
using UnityEngine;

using UnityEngine.UI;

public class UISettings : MonoBehaviour 
{	
	[Header("Toggle Menu Games")]
	public Text textGames;
	public GameObject[] buttonSubGame;
	/// <summary>
	/// The index order matches selectedGame and buttonSubGame, and each name is also the
	/// LanguageManager key for its label.
	/// </summary>
	static public string[] gameNames = new string[]{ "Klondike", "Freecell", "Spider", "Cruel", "Canfield", "Tripeak" };
	static public int selectedGame = 0;
	
	[Header("Controls Volume")]
	public Text textSoundsVolume;
	public GameObject slideSoundsVolume;
	public Text textMusicVolume;
	public GameObject SlideMusicVolume;
	static public float volumeFX = 1f;
	static public float volumeBG = 0.5f;
	
	[Header("Center Buttons")]
	public GameObject buttonCardsTable;
	public GameObject buttonDownload;
	public static int widthLimit = 1280;

	[Header("Toggle Menu Options")]
	public GameObject optionFasterRender;
	public GameObject optionAutoPlay;
	public GameObject optionShowTable;
	public GameObject optionSingleCard;
	public GameObject spacerSingleCard;
	public GameObject optionTwoSuits;
	public GameObject optionFinishable;
	public GameObject optionMobileCardset;
	public static string username = "";
	public static bool lockCamera = true;
	public static bool showTable = true;
	public static bool finishable = true;
	public static bool startNewGame = true;
	public static string savedGame = "";

	public static int defaultLanguage;
	public static string langsVersions;

	public static bool fasterRender;
	public static bool autoPlay;
	public static bool twoSuits;
	public static bool mobileCardset;
	public static bool singleCard;

	/// <summary>
	/// Snapshots that Update compares against to detect changes; Start copies the current values
	/// into them so nothing counts as changed on the first frame.
	/// </summary>
	public static int prevSelectedGame;
	public static bool prevFasterRender;
	public static bool prevFinishable;
	public static bool prevTwoSuits;
	public static int selectionSet;
	
	[Header("Toggle Menu Language")]
	public GameObject buttonEnglish;
	public GameObject buttonFrench;
	public GameObject buttonGerman;
	public GameObject buttonItalian;
	public GameObject buttonPortuguese;
	public GameObject buttonSpanish;
	public GameObject buttonRussian;
	public GameObject buttonJapanese;
	public GameObject buttonChinese;
	public GameObject buttonKorean;
	public GameObject buttonArabic;
	public GameObject buttonHindi;
	public Light mainLight;
	public static bool autoOrientation = false;

	/// <summary>
	/// The language the interface currently shows; it also selects which language toggle
	/// UpdateInterface turns on.
	/// </summary>
	int prevLang;
	
	bool changeLanguage;

	void Start() 
	{
		prevLang = defaultLanguage;
		prevSelectedGame = selectedGame;
		prevFasterRender = fasterRender;
		prevFinishable = finishable;
		prevTwoSuits = twoSuits;
		UpdateInterface();
	}

	void Update()
	{
		// Relabeling happens one frame after the change is detected below, because the flag is set
		// after this check; LoadLanguage runs as a coroutine.
		if(changeLanguage)
		{
			UpdateInterface();
			changeLanguage = false;
		}
		
		if(defaultLanguage!=prevLang)
		{
			StartCoroutine(LanguageManager.LoadLanguage(defaultLanguage));
			prevLang = defaultLanguage;
			changeLanguage = true;
		}

		// A different game makes the next Game scene start fresh instead of restoring savedGame.
		if(selectedGame!=prevSelectedGame)
		{
			startNewGame = true;
			savedGame = "";

			UpdateInterface();
		}

		prevSelectedGame = selectedGame;
		
		if(prevTwoSuits!=twoSuits)
		{
			startNewGame = true;
			savedGame = "";
		}

		prevTwoSuits = twoSuits;

		// Shadows switch only when the option changes while this screen is open; the light's
		// starting shadow mode is left as it is.
		if(prevFasterRender!=fasterRender)
		{
			if(fasterRender)
			{
				mainLight.shadows = LightShadows.None;
			}
			else
			{
				mainLight.shadows = LightShadows.Soft;
			}
		}

		prevFasterRender = fasterRender;

		if(prevFinishable!=finishable)
		{
			startNewGame = true;
			savedGame = "";
		}

		prevFinishable = finishable;
	}
	
	public void UpdateInterface()
	{
        // Single Card shows for games 0 and 4 and Two Suits only for game 2; the spacer appears in
        // games 0, 2 and 4. A selectedGame outside 0 to 5 changes no visibility here.
        if (selectedGame == 0)
        {
			optionSingleCard.SetActive(true);
			optionTwoSuits.SetActive(false);
			spacerSingleCard.SetActive(true);
		}
		
		if(selectedGame == 1)
		{
			optionSingleCard.SetActive(false);
			optionTwoSuits.SetActive(false);
			spacerSingleCard.SetActive(false);
		}
		
		if(selectedGame == 2)
		{
			optionSingleCard.SetActive(false);
			optionTwoSuits.SetActive(true);
			spacerSingleCard.SetActive(true);
		}
		
		if(selectedGame == 3)
		{
			optionSingleCard.SetActive(false);
			optionTwoSuits.SetActive(false);
			spacerSingleCard.SetActive(false);
		}

		if(selectedGame == 4)
		{
			optionSingleCard.SetActive(true);
			optionTwoSuits.SetActive(false);
			spacerSingleCard.SetActive(true);
		}
		
		if(selectedGame == 5)
		{
			optionSingleCard.SetActive(false);
			optionTwoSuits.SetActive(false);
			spacerSingleCard.SetActive(false);
		}
		
		textGames.text = LanguageManager.GetText("Games");

		// buttonSubGame needs at least as many entries as gameNames.
		for (int i = 0; i < gameNames.Length; i++)
        {
			buttonSubGame[i].GetComponentInChildren<Text>().text = LanguageManager.GetText(gameNames[i]);
        }

		optionFasterRender.GetComponentInChildren<Text>().text = LanguageManager.GetText("Faster Render");
		optionAutoPlay.GetComponentInChildren<Text>().text = LanguageManager.GetText("Auto Play");
		optionShowTable.GetComponentInChildren<Text>().text = LanguageManager.GetText("Show Table");
		optionTwoSuits.GetComponentInChildren<Text>().text = LanguageManager.GetText("Two Suits");
		optionFinishable.GetComponentInChildren<Text>().text = LanguageManager.GetText("Finishable");
		optionMobileCardset.GetComponentInChildren<Text>().text = LanguageManager.GetText("Mobile Cardset");
		optionSingleCard.GetComponentInChildren<Text>().text = LanguageManager.GetText("Single Card");
		textSoundsVolume.text =  LanguageManager.GetText("Sounds Volume");
		textMusicVolume.text =  LanguageManager.GetText("Music Volume");
		buttonCardsTable.GetComponentInChildren<Text>().text = LanguageManager.GetText("Cards & Table");
		// selectedGame must be a valid index into buttonSubGame.
		buttonSubGame[selectedGame].GetComponent<Toggle>().isOn = true;

		// Language indices 0 to 11 each pick a toggle; any other value falls back to English.
		switch (prevLang)
		{
			case 0:
				buttonEnglish.GetComponent<Toggle>().isOn = true;
				break;
			case 1:
				buttonFrench.GetComponent<Toggle>().isOn = true;
				break;
			case 2:
				buttonGerman.GetComponent<Toggle>().isOn = true;
				break;
			case 3:
				buttonItalian.GetComponent<Toggle>().isOn = true;
				break;
			case 4:
				buttonPortuguese.GetComponent<Toggle>().isOn = true;
				break;
			case 5:
				buttonSpanish.GetComponent<Toggle>().isOn = true;
				break;
			case 6:
				buttonRussian.GetComponent<Toggle>().isOn = true;
				break;
			case 7:
				buttonJapanese.GetComponent<Toggle>().isOn = true;
				break;
			case 8:
				buttonChinese.GetComponent<Toggle>().isOn = true;
				break;
			case 9:
				buttonKorean.GetComponent<Toggle>().isOn = true;
				break;
			case 10:
				buttonArabic.GetComponent<Toggle>().isOn = true;
				break;
			case 11:
				buttonHindi.GetComponent<Toggle>().isOn = true;
				break;
			default:
				buttonEnglish.GetComponent<Toggle>().isOn = true;
				break;
		}
		
		// These only switch toggles on; a false setting leaves its toggle as it is.
		if(fasterRender)
		{
			optionFasterRender.GetComponent<Toggle>().isOn = true;
		}
		
		if(autoPlay)
		{
			optionAutoPlay.GetComponent<Toggle>().isOn = true;
		}
		
		if(showTable)
		{
			optionShowTable.GetComponent<Toggle>().isOn = true;
		}
		
		if(twoSuits)
		{
			optionTwoSuits.GetComponent<Toggle>().isOn = true;
		}

		if(finishable)
		{
			optionFinishable.GetComponent<Toggle>().isOn = true;
		}

		if(mobileCardset)
		{
			optionMobileCardset.GetComponent<Toggle>().isOn = true;
		}
		
		if(singleCard)
		{
			optionSingleCard.GetComponent<Toggle>().isOn = true;
		}

		slideSoundsVolume.GetComponent<Slider>().value = volumeFX;
		SlideMusicVolume.GetComponent<Slider>().value = volumeBG;
		
		// The download button appears when PlayIntroSound.publmayorversion differs from
		// PlayIntroSound.mayorversion and PlayIntroSound.mobile is false.
		if(PlayIntroSound.publmayorversion!=PlayIntroSound.mayorversion && !PlayIntroSound.mobile)
		{
			buttonDownload.GetComponentInChildren<Text>().text = LanguageManager.GetText("Download New Version");
			buttonDownload.gameObject.SetActive(true);
		}
		else
		{
			buttonDownload.gameObject.SetActive(false);
		}
	}
	
	public void OnClickButtonDownload()
	{
		Debug.Log("Donwload...");
		
		// Opens the archive for macOS, Windows (player or editor) or Linux; other platforms open
		// nothing.
		if(Application.platform == RuntimePlatform.OSXPlayer)
		{
			Application.OpenURL("https://www.cardgames.example/Solitaire/downloads/MacOSX/" + PlayIntroSound.gameNameZIP + ".zip");
		}
		
		if(Application.platform == RuntimePlatform.WindowsPlayer)
		{
			Application.OpenURL("https://www.cardgames.example/Solitaire/downloads/Windows/" + PlayIntroSound.gameNameZIP + ".zip");
		}
		
		if(Application.platform == RuntimePlatform.WindowsEditor)
		{
			Application.OpenURL("https://www.cardgames.example/Solitaire/downloads/Windows/" + PlayIntroSound.gameNameZIP + ".zip");
		}
		
		if(Application.platform == RuntimePlatform.LinuxPlayer)
		{
			Application.OpenURL("https://www.cardgames.example/Solitaire/downloads/Linux/" + PlayIntroSound.gameNameZIP + ".zip");
		}
	}
	
	public void OnClickButtonCardsTable()
	{
		// Cycles through sets 0 to 5: from 5 the value goes to 6 and wraps back to 0.
		selectionSet++;
		
		if(selectionSet>5)
		{
				selectionSet = 0;
		}
	}

	/// <summary>
	/// This slider callback and the toggle callbacks below only copy the control's value into the
	/// static field; Update reacts to the ones it watches on its next run.
	/// </summary>
	public void OnChangeValueSlideSoundsVolume()
	{
		volumeFX = slideSoundsVolume.GetComponent<Slider>().value;
	}

	public void OnChangeValueSlideMusicVolume()
	{
		volumeBG = SlideMusicVolume.GetComponent<Slider>().value;
	}

	public void OnClickOptionFasterRender()
	{
		fasterRender = optionFasterRender.GetComponent<Toggle>().isOn; 
	}
	
	public void OnClickOptionAutoPlay()
	{
		autoPlay = optionAutoPlay.GetComponent<Toggle>().isOn; 
	}
	
	public void OnClickOptionShowTable()
	{
		showTable = optionShowTable.GetComponent<Toggle>().isOn; 
	}
	
	public void OnClickOptionSingleCard()
	{
		singleCard = optionSingleCard.GetComponent<Toggle>().isOn; 
	}
	
	public void OnClickOptionTwoSuits()
	{
		twoSuits = optionTwoSuits.GetComponent<Toggle>().isOn; 
	}
	
	public void OnClickOptionMobileCardset()
	{
		mobileCardset = optionMobileCardset.GetComponent<Toggle>().isOn; 
	}

	public void OnClickOptionFinishable()
	{
		finishable = optionFinishable.GetComponent<Toggle>().isOn; 
	}
	
	public void OnClickbuttonSubGame(int subGame)
	{
		// Update sees the new index on the next frame, resets the saved game and refreshes the
		// interface.
		selectedGame = subGame;
	}

	public void OnClickButtonLanguage(int lang)
	{
		// Update notices the change on the next frame and starts LoadLanguage.
		defaultLanguage = lang;
	}
}
