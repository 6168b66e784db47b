/*
 * Drives the shared menu bar across the Game, Settings, Instructions and About scenes. It labels
 * and highlights the four navigation toggles from the active scene name, loads scenes on clicks
 * and writes settings to PlayerPrefs. In the Game scene, Update handles the p and l key toggles
 * and disables the Settings, Instructions and About toggles while GameController.animating is set;
 * DelayedActivate restores them. On the macOS player and editor, EndOfFrameUpdate lowers the
 * render rate while the Game screen is unchanged. Quitting passes through OnApplicationQuit and
 * SavePrefs so that settings are saved first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UINavigation : MonoBehaviour 
{	
	public GameObject buttonGame;
	public GameObject buttonSetting;
	public GameObject buttonInstructions;
	public GameObject buttonAbout;
	/// <summary>
	/// Pixels from the previous end-of-frame grab; starts empty so the first comparison always
	/// fails.
	/// </summary>
	Color[] prevPixels = new Color[0];

	public GameObject scrollbarVertical;
	public GameObject scrollbarHorizontal;

	int currentLanguage;
	
	/// <summary>
	/// Handle size forced back onto both scrollbars whenever their value changes.
	/// </summary>
	float sizeScroll = 0.3f;
	string sceneName;
	
	bool changeLanguage;
	bool loadedScene;

	/// <summary>
	/// 0 when no key message is pending, 1 after p, 2 after l; while it is nonzero, further p and l
	/// presses are ignored until DelayedHide clears it one second later.
	/// </summary>
	int showsign;
	public Text tempMessage;
	/// <summary>
	/// Set while DelayedActivate is pending, so Update does not start another one every frame.
	/// </summary>
	bool activating;
	/// <summary>
	/// Marks that the first quit request has already been intercepted.
	/// </summary>
	bool quitting;

	void Start() 
	{
		sceneName = SceneManager.GetActiveScene().name;
		
		if(sceneName!="Game")
		{
			Cursor.visible = true;
		}

		// Every scene with this component logs a load event; only the Game scene also counts a
		// session.
		StartCoroutine(Analytiks.LogEvent("Load Scene"));
		
		if(sceneName=="Game")
		{
			Analytiks.session++;
			Analytiks.totalsessions++;
		}
		
		SetLanguageButttons();
		InitializeInterfaz();
		loadedScene = true;

		Application.targetFrameRate = 60;
	
		if(Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
		{
			StopCoroutine(EndOfFrameUpdate());
			// The screen-comparison loop only runs on the macOS player and editor.
			StartCoroutine(EndOfFrameUpdate());
		}
	}

	/// <summary>
	/// Runs at the end of every frame from Start on. In the Game scene with no mouse or touch input it
	/// grabs the screen and compares it with the last grab, rendering every 10th frame when the two
	/// are identical.
	/// </summary>
	IEnumerator EndOfFrameUpdate()
	{
		yield return new WaitForEndOfFrame();

		// Capture the rendered image
		if (Input.GetMouseButton(0) || Input.touchCount > 0) 
		{
			// User interacted with either mouse or touch input
			OnDemandRendering.renderFrameInterval = 1; // Render frame for every VSync (full frequency)
		}
		else if (sceneName=="Game") 
		{
			// User did not interact
			Texture2D image = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			// ReadPixels reads the active render target, so it runs after WaitForEndOfFrame, once
			// the frame is complete.
			image.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			image.Apply();

			Color[] pixels = image.GetPixels(0);
			bool identityCheck = true;

			// The lengths differ on the first pass, while prevPixels is empty, or after a
			// resolution change, and either case counts as changed.
			if (pixels.Length == prevPixels.Length) 
			{
				for (int i = 0;i < pixels.Length;i++) 
				{
					if (pixels[i] != prevPixels[i]) 
					{
						identityCheck = false;
						break;
					}
				}
			}
			else 
			{
				identityCheck = false;
			}

			if (identityCheck) 
			{
				OnDemandRendering.renderFrameInterval = 10; // Render every 10th frame
			}
			else 
			{
				OnDemandRendering.renderFrameInterval = 1;
			}

			prevPixels = pixels;
		}
		else
		{
			OnDemandRendering.renderFrameInterval = 1;
		}
		// Restarts itself as a new coroutine for the next frame rather than looping.
		StartCoroutine(EndOfFrameUpdate());
	}

	void Update()
	{
		if(sceneName=="Settings")
		{
			SetLanguageButttons();
		}

		if(sceneName=="Game")
		{
			if(Input.GetKeyDown("p") && showsign == 0)
			{
				UISettings.autoPlay = !UISettings.autoPlay;
				showsign = 1;
				StartCoroutine(DelayedHide());
			}
			
			// The l key toggles singleCard only in games 0 and 4, the same games where UISettings
			// shows that option.
			if(UISettings.selectedGame == 0 || UISettings.selectedGame == 4)
			{
				if(Input.GetKeyDown("l") && showsign == 0)
				{
					UISettings.singleCard = !UISettings.singleCard;
					showsign = 2;
					StartCoroutine(DelayedHide());
				}
			}

			if(GameController.animating)
			{
				// The Settings toggle's interactable state stands for all three, so they are
				// disabled once per animation rather than every frame.
				if(buttonSetting.GetComponent<Toggle>().interactable)
					{
						buttonSetting.GetComponent<Toggle>().interactable = false;
						buttonInstructions.GetComponent<Toggle>().interactable = false;
						buttonAbout.GetComponent<Toggle>().interactable = false;
					}
			}
			else if(!buttonSetting.GetComponent<Toggle>().interactable && !activating)
			{
				StartCoroutine(DelayedActivate());
			}
		}

		// Strange as it may seem, checking both after Start seems to eliminate some phantom flickering
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 30;
	}

	IEnumerator DelayedActivate()
	{
		activating = true;
		// WaitForSeconds uses scaled time, so multiplying by timeScale keeps the real delay at 0.5
		// s: at timeScale 2 it waits 1 scaled second, which is 0.5 real seconds.
		yield return new WaitForSeconds(0.5f*Time.timeScale);

		// Checked again after the wait, so the toggles stay disabled if a new animation started in
		// the meantime.
		if(!GameController.animating)
		{
			buttonSetting.GetComponent<Toggle>().interactable = true;
			buttonInstructions.GetComponent<Toggle>().interactable = true;
			buttonAbout.GetComponent<Toggle>().interactable = true;
		}

		activating = false;
	}

	IEnumerator DelayedHide()
	{
		yield return new WaitForSeconds(1*Time.timeScale);
		showsign = 0;

		if(tempMessage)
		tempMessage.text = "";
	}

	void InitializeInterfaz()
	{
		if(sceneName!="Game")
		{
			// Inside this branch the scene is never Game, so the Game toggle is always switched
			// off and the toggle for the current scene is switched on.
			buttonGame.GetComponent<Toggle>().isOn = (sceneName=="Game");
			buttonSetting.GetComponent<Toggle>().isOn = (sceneName=="Settings");
			buttonInstructions.GetComponent<Toggle>().isOn = (sceneName=="Instructions");
			buttonAbout.GetComponent<Toggle>().isOn = (sceneName=="About");
		}
	}
	
	void SetLanguageButttons()
	{
		// Outside Settings the labels are rewritten on every call. In Settings they are rewritten
		// only on the call after loadedLang changes: one call records the new language and sets
		// changeLanguage, and the next call relabels.
		if(changeLanguage || sceneName!="Settings" )
		{
			buttonGame.GetComponentsInChildren<Text>()[0].text = (sceneName=="Game") ? LanguageManager.GetText("New Game") : LanguageManager.GetText("Game");
			buttonSetting.GetComponentsInChildren<Text>()[0].text = LanguageManager.GetText("Settings");
			buttonInstructions.GetComponentsInChildren<Text>()[0].text = LanguageManager.GetText("Instructions");
			buttonAbout.GetComponentsInChildren<Text>()[0].text = LanguageManager.GetText("About");

			changeLanguage = false;
		}
		
		if(currentLanguage != LanguageManager.loadedLang)
		{
			currentLanguage = LanguageManager.loadedLang;
			changeLanguage = true;
		}
	}
	
	public void OnClickButtonGame()
	{
		if(loadedScene)
		{
			// SceneManager.LoadScene switches scenes after this frame, so SavePrefs below still
			// runs.
			SceneManager.LoadScene("Game");
		}

		SavePrefs(false);
	}
	
	public void OnClickButtonNewGame()
	{
		if(loadedScene)
		{
			SceneManager.LoadScene("Game");
			// These flags are set after the load request but before the Game scene starts, so that
			// scene begins a fresh game.
			UISettings.startNewGame = true;
			UISettings.savedGame = "";
		}
	}
	
	public void OnClickButtonSettings()
	{
		// Skips the load when already on Settings; sceneName is empty until Start has run.
		if(!string.IsNullOrEmpty(sceneName) && sceneName!="Settings" )
		{
			SceneManager.LoadScene("Settings");
		}

		SavePrefs(false);
	}
	
	public void OnClickButtonInstructions()
	{
		if(!string.IsNullOrEmpty(sceneName) && sceneName!="Instructions")
		{
			SceneManager.LoadScene("Instructions");
		}

		SavePrefs(false);
	}
	
	public void OnClickButtonAbout()
	{
		if(!string.IsNullOrEmpty(sceneName) && sceneName!="About")
		{
			SceneManager.LoadScene("About");
		}

		SavePrefs(false);
	}
	
	public void OnValueChangeSizeScrollbarVertical()
	{
		// Resets the handle to sizeScroll on each change, which keeps its size fixed.
		scrollbarVertical.GetComponent<Scrollbar>().size = sizeScroll;
	}
	
	public void OnValueChangeSizeScrollbarHorizontal()
	{
		scrollbarHorizontal.GetComponent<Scrollbar>().size = sizeScroll;
	}

	/// <summary>
	/// The first quit is cancelled so the analytics event can be started and settings saved;
	/// SavePrefs(true) then calls Application.Quit itself, and that quit goes through.
	/// </summary>
	void OnApplicationQuit()
    {
		if(quitting)
		{
			return;
		}
		quitting = true;
        Application.CancelQuit();
		StartCoroutine(Analytiks.LogEvent("Quit Game"));
		SavePrefs(true);
    }

	/// <summary>
	/// The quitting parameter hides the field of the same name; passing true ends the application
	/// after saving.
	/// </summary>
	void SavePrefs(bool quitting)
	{
		PlayerPrefs.SetInt("TotalSessions", Analytiks.totalsessions);
		PlayerPrefs.SetFloat("VolumeFX", UISettings.volumeFX);
		PlayerPrefs.SetFloat("VolumeBG", UISettings.volumeBG);
		PlayerPrefs.SetInt("Level", UISettings.selectedGame);
		PlayerPrefs.SetInt("TileSet", UISettings.selectionSet);
		// Booleans are stored as 1 for true and 0 for false.
		PlayerPrefs.SetInt("ShowTable", UISettings.showTable ? 1 : 0);
		PlayerPrefs.SetInt("Finishable", UISettings.finishable ? 1 : 0);
		PlayerPrefs.SetInt("MobileCardset", UISettings.mobileCardset ? 1 : 0);
		PlayerPrefs.SetInt("FasterRender", UISettings.fasterRender ? 1 : 0);
		PlayerPrefs.SetInt("TwoSuits", UISettings.twoSuits ? 1 : 0);
		PlayerPrefs.SetInt("AutoPlay", UISettings.autoPlay ? 1 : 0);
		PlayerPrefs.SetInt("SingleCard", UISettings.singleCard ? 1 : 0);

		PlayerPrefs.SetInt("Language", UISettings.defaultLanguage);
		PlayerPrefs.SetString("LangVersions", UISettings.langsVersions);

		// Writes the values to storage now rather than waiting for shutdown.
		PlayerPrefs.Save();

		if(quitting)
		{
			Application.Quit();
		}
	}
}
