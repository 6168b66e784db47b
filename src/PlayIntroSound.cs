/*
 * Runs the intro scene. It plays the attached sound, loads saved settings, picks the language and
 * decides whether the game is unlocked before loading the "Game" scene. Awake records the store
 * type on UIAbout. Start launches the InitializeGame coroutine, which reads the stored email and
 * key code, checks them against a web service and leaves its outcome in messageString,
 * UIAbout.unlocked or UIAbout.koins. It sets allchecks and checkDownload when it finishes. Each
 * frame, Update waits on allchecks, the sound and LanguageManager.allDone to change scene, and
 * UpdatetInterface shows the message and a one-time download button.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Networking;
using Steamworks;

/// <summary>
/// The AudioSource it uses must be on the same GameObject, because every access goes through
/// GetComponent.
/// </summary>
public class PlayIntroSound : MonoBehaviour{	
	
	[Header("Controls interface")]
	public Text textMessage;
	/// <summary>
	/// Filled by the validation coroutine with localized text. UpdatetInterface shows the label
	/// whenever this is non-empty.
	/// </summary>
	string messageString="";
	public GameObject buttonDownload;
	
	[Header("Parameters")]
	public AppStore appStore;

	/// <summary>
	/// Static, so the Update fallback and other scenes can read the email and key code loaded
	/// during validation.
	/// </summary>
	public static string theemail="";
	public static string thecode="";

	public static string gameversion="5.0.0.0";
	/// <summary>
	/// Start seeds these from the built-in versions. On the Web store they are replaced by the
	/// downloaded version files, and UpdatetInterface compares publmayorversion with mayorversion.
	/// </summary>
	public static string publishedversion;
	public static string mayorversion;
	public static string publmayorversion;

	public static bool mobile=false;

	public static string gameNameKEY="Solitaire";
	public static string gameNameURL="Solitaire";
	public static string gameNameZIP ="Solitaire";

	/// <summary>
	/// Stays false until the coroutine reaches its end, or one of the store branches sets it early.
	/// Update will not load the game on the normal path before that.
	/// </summary>
	public static bool allchecks;
	string theresult;
	/// <summary>
	/// Set once at the end of InitializeGame, so the download button is evaluated a single time.
	/// </summary>
	bool checkDownload;
	
	void Awake(){
		
		// unibill is true for every store except the five listed. The key-code branch uses it to
		// decide whether to show the missing-key message.
		if(appStore != AppStore.Web && appStore != AppStore.Oculus && appStore != AppStore.MacAppStore && appStore != AppStore.Steam && appStore != AppStore.Unlocked){
			UIAbout.unibill=true;
		}else{
			UIAbout.unibill=false;
		}
		UIAbout.appStore=appStore;
		
	}

    void Start()
    {
       				
		
		// Android and iOS count as mobile. On mobile the coroutine skips the MAC address lookup.
		if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
		   	mobile=true;
		}  

		// Resets the statics on every scene start, so values left from an earlier load do not
		// carry over.
		gameversion="5.0.0.0";
		mayorversion="20";
		allchecks=false;
		
		StartCoroutine(InitializeGame());
		InitInterface();
    }

	/// <summary>
	/// Runs across several frames. Each store branch and each web request yields, and allchecks
	/// becomes true only at the end, which holds back Update's normal scene change.
	/// </summary>
	IEnumerator InitializeGame(){
		
		// Plays the intro sound once. Update later waits for it to finish before loading the game.
		if(!GetComponent<AudioSource>().isPlaying){
			GetComponent<AudioSource>().Play();
		}
		
		//Version validation
		
		publishedversion = gameversion;
		publmayorversion = mayorversion;
		
		UIAbout.coincharged = false;		
		
		//Get Email
		theemail="";
		thecode="";
		
		//FILL PLAYERPREFS
		UISettings.volumeFX = PlayerPrefs.GetFloat("VolumeFX", 1.0f);
		UISettings.volumeBG = PlayerPrefs.GetFloat("VolumeBG", 0.5f);
		UISettings.fasterRender = PlayerPrefs.GetInt("FasterRender", 0)==1?true:false;
		UISettings.selectedGame = PlayerPrefs.GetInt("Level", 0);
		UISettings.selectionSet = PlayerPrefs.GetInt("TileSet", 0);
		UISettings.showTable = PlayerPrefs.GetInt("ShowTable", 1)==1?true:false;
		UISettings.lockCamera = true;
		UISettings.autoPlay = PlayerPrefs.GetInt("AutoPlay", 0)==1?true:false;
		UISettings.twoSuits = PlayerPrefs.GetInt("TwoSuits", 0)==1?true:false;
		UISettings.finishable = PlayerPrefs.GetInt("Finishable", 0)==1?true:false;
		UISettings.mobileCardset = PlayerPrefs.GetInt("MobileCardset", 0)==1?true:false;
		UISettings.singleCard = PlayerPrefs.GetInt("SingleCard", 0)==1?true:false;
		UISettings.savedGame = PlayerPrefs.GetString("SavedGame", "");
		
		// The run counter is incremented and saved on every launch, so the first launch stores 1.
		Analytiks.runs = PlayerPrefs.GetInt("Runs", 0);
		Analytiks.runs++;
		PlayerPrefs.SetInt("Runs", Analytiks.runs);
		Analytiks.totalsessions = PlayerPrefs.GetInt("TotalSessions", 0);
				
		//SET LANGUAGE
		int deflang = 0;
		// The search keeps the last matching index among the first 12 names and defaults to 0. A
		// saved "Language" preference always overrides it.
		string sysLanguage = Application.systemLanguage.ToString();
		for(int i=0;i<12;i++){
			if(LanguageManager.langNames[i]==sysLanguage){
				deflang=i;
			}
		}
		UISettings.defaultLanguage = PlayerPrefs.GetInt("Language", deflang);
		
		//Check language updates
		string defaultLangsVersions = "Arabic,1\n"+
											"Chinese,1\n"+
												"English,1\n"+
													"French,1\n"+
														"German,1\n"+
															"Hindi,1\n"+
																"Italian,1\n"+
																	"Japanese,1\n"+
																		"Korean,1\n"+
																			"Portuguese,1\n"+
																				"Russian,1\n"+
																					"Spanish,1";
		UISettings.langsVersions = PlayerPrefs.GetString("LangVersions",defaultLangsVersions);
		// Any stored list shorter than 50 characters is replaced by the built-in list of twelve
		// "Name,1" lines.
		if(UISettings.langsVersions.Length<50){
			UISettings.langsVersions=defaultLangsVersions;
		}
		if(UISettings.langsVersions==null){
			UISettings.langsVersions=defaultLangsVersions;
		}
		
		
		//SET PREMIUM
		if(appStore==AppStore.Unlocked){
			// The yield only waits one frame. Execution then continues into the checks below.
			UIAbout.unlocked=true;
			allchecks=true;
			yield return null;
		}
		
	        //Steam
			if(appStore==AppStore.Steam){
            bool tradInit;
            // SteamAPI.Init is followed by a two-frame wait. Ownership comes from BIsSubscribedApp
            // only when init succeeded, and otherwise the game stays locked.
            tradInit = SteamAPI.Init();
            yield return null;
            yield return null;
            if (tradInit)
            {
                Debug.Log("Steam API Initialized");
                UInt32 uiGameId = Convert.ToUInt32(0);//Steam app id
                UIAbout.unlocked = SteamApps.BIsSubscribedApp(new AppId_t(uiGameId));
            }
            else
            {
                Debug.Log("Steam API not Initialized");
                UIAbout.unlocked = false;
            }
            allchecks = true;
            yield return null;
			}
			
			//Oculus
			if(appStore==AppStore.Oculus){
				UIAbout.unlocked=true;
				allchecks=true;
				yield return null;
			}
			
			//Subscription
			theemail = PlayerPrefs.GetString("Email", "");
			thecode = PlayerPrefs.GetString("KeyCode", "");
			
			// WaitForSeconds counts scaled time, so multiplying by timeScale gives about one real
			// second at any constant non-zero scale.
			yield return new WaitForSeconds(1.0f*Time.timeScale);
			
			//SUBSCRIPTION VALIDATION
			if(theemail.Length>6){
				string thepassword=UIAbout.generatePassword(theemail,"Subscription");
				string initialDateStr="";
				string expirationDate="";
				
				string[] mac;
				
				// On mobile, and on desktops where the two characters of the OS string at index 8
				// (Windows) or 9 (others) parse above 11, mac is a one-slot array holding null.
				// Then only deviceUniqueIdentifier can match.
				if(mobile){
					mac= new string[1];
				}else{			
					int nch=9;
					if(Application.platform==RuntimePlatform.WindowsPlayer){//Windows
						nch=8;
					}
					if(int.Parse(UnityEngine.SystemInfo.operatingSystem.Substring(nch,2))>11){
						mac= new string[1];
					}else{
						mac = MacFinder.GetMacAddress();
					}
				}
				
				// A subscription key must equal the password generated from the email and
				// "Subscription".
				if(thepassword==thecode){
                    WWWForm form = new WWWForm();
					form.AddField("id","null");
					form.AddField("Key",thecode);
					
					UnityWebRequest w = UnityWebRequest.Post(UIAbout.thesaddress, form);

					yield return w.SendWebRequest();
					if (w.result == UnityWebRequest.Result.ConnectionError || w.result == UnityWebRequest.Result.ProtocolError)
					{
						theresult = "Error";
					}
					else
					{
						theresult = w.downloadHandler.text;

						if (theresult != null && theresult != "")
						{
							// Removing "<br" and splitting on '>' turns "<br>AB12>start>VALID"
							// into ["", "AB12", "start", "VALID"]. Index 1 is the registered
							// machine, 2 the start date and 3 the status.
							theresult = theresult.Replace("<br", "");
							string[] partes = theresult.Split(">"[0]);
							theresult = partes[1];
							initialDateStr = partes[2];
							expirationDate = partes[3];
						}
					}
					w.Dispose();
					// The retry is sent only when the first attempt left theresult null. It waits
					// about two real seconds first.
					if (theresult == null)
					{
						w = UnityWebRequest.Post(UIAbout.thesaddress, form);

						//first retry
						yield return new WaitForSeconds(2.0f * Time.timeScale);
						yield return w.SendWebRequest();
						if (w.result == UnityWebRequest.Result.ConnectionError || w.result == UnityWebRequest.Result.ProtocolError)
						{
							theresult = "Error";
						}
						else
						{
							theresult = w.downloadHandler.text;

							if (theresult != null && theresult != "")
							{
								theresult = theresult.Replace("<br", "");
								string[] partes = theresult.Split(">"[0]);
								theresult = partes[1];
								initialDateStr = partes[2];
								expirationDate = partes[3];
							}
						}
						w.Dispose();
					}
                    // An empty reply means not registered. "Error" means the request itself
                    // failed.
                    if (theresult == "")
					{
						messageString = LanguageManager.GetText("IntroNotRegistered");
					}
		            if (theresult == "Error")
					{
		                messageString = LanguageManager.GetText("IntroValidate");
					}
					// The reply must name this machine, either as one of its MAC addresses in
					// upper case or as its device identifier. "EXPIRED" only sets a message, while
					// "VALID" unlocks and stores the start date in UIAbout.expiration.
					if (Containss(mac, theresult.ToUpper()) || theresult == SystemInfo.deviceUniqueIdentifier)
					{
			           	if (expirationDate == "EXPIRED")
						{
			              	messageString = LanguageManager.GetText("IntroExpired");
						}
			        }
					if (Containss(mac, theresult.ToUpper()) || theresult == SystemInfo.deviceUniqueIdentifier)
					{
			            if (expirationDate == "VALID")
						{
			               	UIAbout.unlocked = true;
			               	UIAbout.expiration = initialDateStr;
			            }
			        }
					// A reply naming some other machine, anything except empty, "Error" or
					// "Unassigned", sets the message that the key belongs to another computer.
					if (theresult != null && theresult != "Error" && !Containss(mac, theresult.ToUpper()) && theresult != SystemInfo.deviceUniqueIdentifier && theresult != "" && theresult != "Unassigned")
					{
			            messageString = LanguageManager.GetText("IntroComputer");
			        }
                   Debug.Log("Subscription Unlocked: "+UIAbout.unlocked);
					w = null;
					form = null;
				}else{
					// Coins are cleared before the pay-per-play check, so a key that does not
					// match leaves zero coins.
					UIAbout.koins=0;
				
					string thepassword2=UIAbout.generatePassword(theemail,"PayPerPlay");
					int Kns = 0;
					if(thepassword2==thecode){
                        Debug.Log("1");
                        WWWForm form = new WWWForm();
						form.AddField("id","null");
						form.AddField("Key",thecode);
						
						UnityWebRequest w = UnityWebRequest.Post(UIAbout.thepaddress, form);
							
						yield return w.SendWebRequest();
						if (w.result == UnityWebRequest.Result.ConnectionError || w.result == UnityWebRequest.Result.ProtocolError)
						{
							theresult = "Error";
						}
						else
						{
							theresult = w.downloadHandler.text;
							if (theresult != null && theresult != "")
							{
								Debug.Log("2");
								theresult = theresult.Replace("<br", "");
								string[] partes = theresult.Split(">"[0]);
								theresult = partes[1];
								// For pay-per-play, the third field is the remaining coin count
								// parsed as an integer.
								Kns = int.Parse(partes[2]);
							}
						}
						w.Dispose();
						if (theresult == null)
						{
							w = UnityWebRequest.Post(UIAbout.thepaddress, form);

							//first retry
							yield return new WaitForSeconds(2.0f * Time.timeScale);
							yield return w.SendWebRequest();
							if (w.result == UnityWebRequest.Result.ConnectionError || w.result == UnityWebRequest.Result.ProtocolError)
							{
								theresult = "Error";
							}
							else
							{
								theresult = w.downloadHandler.text;
								if (theresult != null && theresult != "")
								{
									theresult = theresult.Replace("<br", "");
									string[] partes = theresult.Split(">"[0]);
									theresult = partes[1];
									Kns = int.Parse(partes[2]);
								}
							}
							w.Dispose();
						}
                                if (theresult == "")
						{
							messageString = LanguageManager.GetText("IntroNotRegistered");
						}
                        if (theresult == "Error")
						{
                            messageString = LanguageManager.GetText("IntroValidate");
						}
						Debug.Log(expirationDate);
						// Coins are granted only when the reply names this machine. A count below
						// 1 shows the coins-finished message and forces 0.
						if (Containss(mac, theresult.ToUpper()) || theresult == SystemInfo.deviceUniqueIdentifier)
						{
							Debug.Log("3");
                            UIAbout.koins = Kns;
							if(Kns<1){
								messageString=LanguageManager.GetText("IntroCoinsFinished");
								UIAbout.koins = 0;
							}
                        }
						if (theresult != null && theresult != "Error" && !Containss(mac, theresult.ToUpper()) && theresult != SystemInfo.deviceUniqueIdentifier && theresult != "" && theresult != "Unassigned")
						{
                            messageString = LanguageManager.GetText("IntroComputer");
						}

                        Debug.Log("Koins Unlocked: "+UIAbout.koins);
						w = null;
						form = null;
					}else{
					
					
					
						//KEY VALIDATION
						//Full version Key
						if(UIAbout.generatePassword(theemail,gameNameKEY) == thecode){
						
							// The full-version request also sends the game name along with the
							// key.
							WWWForm form = new WWWForm();
							form.AddField("id","null");
							form.AddField("Game",gameNameKEY);							
							form.AddField("Key",thecode);
							
							UnityWebRequest w = UnityWebRequest.Post(UIAbout.themaddress, form);
							
							        yield return w.SendWebRequest();
							        if (w.result == UnityWebRequest.Result.ConnectionError || w.result == UnityWebRequest.Result.ProtocolError)
							        {
										theresult = "Error";
									}else{
										theresult = w.downloadHandler.text;
									}
									w.Dispose();
                            if (theresult == null)
							{
									w = UnityWebRequest.Post(UIAbout.themaddress, form);
									
									//first retry
									yield return w.SendWebRequest();
									if (w.result == UnityWebRequest.Result.ConnectionError || w.result == UnityWebRequest.Result.ProtocolError)
									{
										theresult = "Error";
									}else{
										theresult = w.downloadHandler.text;
									}												
									w.Dispose();
									
									
							}
                            // Here an empty reply locks the game, while a request error unlocks
                            // it. A matching machine unlocks it, and a different machine locks it
                            // with a message.
                            if (theresult == "")
							{
								messageString = LanguageManager.GetText("IntroNotRegistered");
								UIAbout.unlocked = false;
							}
							if (theresult == "Error")
							{
								UIAbout.unlocked = true;
							}
							if (Containss(mac, theresult.ToUpper()) || theresult == SystemInfo.deviceUniqueIdentifier)
							{
								UIAbout.unlocked = true;
							}
							if (theresult != null && theresult != "Error" && !Containss(mac, theresult.ToUpper()) && theresult != SystemInfo.deviceUniqueIdentifier && theresult != "" && theresult != "Unassigned")
							{
								messageString = LanguageManager.GetText("IntroComputer");
								UIAbout.unlocked = false;
							}
							w = null;
							form = null;
						}else{
							// When no key type matches, the game is locked. The email and key
							// prompt is shown only on stores where unibill is false.
							UIAbout.unlocked=false;
							if(!UIAbout.unibill){
								messageString = LanguageManager.GetText("IntroEmailKeyCode");
							}
						}//email key code
						
					}//PayPerPlay
				}//Subscriptions
			}//Email

			//Version validation
			if (appStore == AppStore.Web)
			{
				// Only the Web build downloads the published version files. On failure the local
				// values copied earlier stay in place.
				UnityWebRequest www = UnityWebRequest.Get("https://www.gamemaker.example/" + gameNameURL + "/downloads/version.txt");
				yield return www.SendWebRequest();
				if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
				{
				}
				else
				{
					publishedversion = www.downloadHandler.text;
					
				}
				www.Dispose();
				
				//Mayor Version
				www = UnityWebRequest.Get("https://www.gamemaker.example/" + gameNameURL + "/downloads/mayorversion.txt");
				yield return www.SendWebRequest();
				if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
				{
				}
				else
				{
					publmayorversion = www.downloadHandler.text;
				}
				www.Dispose();

				www = null;
			}
		// Signals Update that checks are done, and makes UpdatetInterface evaluate the download
		// button once.
		allchecks=true;
		
		checkDownload=true;
	}

	/// <summary>
	/// With a constant timeScale, the normal path loads the game once the sound has stopped, checks
	/// and languages are done, and about 7 seconds have passed.
	/// </summary>
	void Update(){	
		if (!GetComponent<AudioSource>().isPlaying && allchecks && LanguageManager.allDone)
		{
			//Load Game Scene		
			if (Time.time>7.0f*Time.timeScale){
				SceneManager.LoadScene("Game");
			}
		} 
		//Emergency way in
		if (Time.time>15.0f*Time.timeScale){
			// At about 15 seconds the scene loads no matter what. A full-version key that matches
			// the email still unlocks the game here, even if validation never finished.
			if(!UIAbout.unlocked && theemail.Length>6){
				if(UIAbout.generatePassword(theemail,gameNameKEY)==thecode){
		    		UIAbout.unlocked=true;
		      	}
		  	}
			SceneManager.LoadScene("Game");
		}  
		// Called every frame, so message changes from the coroutine show up on the next frame.
		UpdatetInterface();
    }//Update
	
	/// <summary>
	/// Both controls start hidden. UpdatetInterface reveals them later.
	/// </summary>
	public void InitInterface(){
	    textMessage.gameObject.SetActive(false);
	    buttonDownload.gameObject.SetActive(false);
	}//
	
	public void UpdatetInterface(){
	    
		//Label message
        if(!string.IsNullOrEmpty(messageString)){
			textMessage.text = messageString;
			textMessage.gameObject.SetActive(true);
		}else{
			textMessage.gameObject.SetActive(false);
		}
		
		//Button New Version
		if(checkDownload){
			// The button appears only on the Web store and only when the downloaded major version
			// text differs exactly from the local one.
			if(appStore==AppStore.Web && publmayorversion!=mayorversion){
				buttonDownload.GetComponentInChildren<Text>(true).text=LanguageManager.GetText("Download New Version");
				buttonDownload.gameObject.SetActive(true);
			}else{
				buttonDownload.gameObject.SetActive(false);
			}
			// Clearing the flag keeps the button's state fixed after the first check.
			checkDownload=false;
		}
		
	}//
	
	/// <summary>
	/// Opens the archive for the current desktop platform. On any other platform the click does
	/// nothing.
	/// </summary>
	public void OnClickButtonDownload(){			
			Debug.Log("Donwload...");
			if(Application.platform==RuntimePlatform.OSXPlayer){//Mac
				Application.OpenURL("https://www.gamemaker.example/" + gameNameURL + "/downloads/MacOSX/" + gameNameZIP + ".zip");
			}
			if(Application.platform==RuntimePlatform.WindowsPlayer){//windows
				Application.OpenURL("https://www.gamemaker.example/" + gameNameURL + "/downloads/Windows/" + gameNameZIP + ".zip");
			}
			if(Application.platform==RuntimePlatform.LinuxPlayer){//linux
				Application.OpenURL("https://www.gamemaker.example/" + gameNameURL + "/downloads/Linux/" + gameNameZIP + ".zip");
			}
	}//
	
	/// <summary>
	/// Returns true when any element equals the word by string equality. A null element never
	/// equals a non-null word, and an empty array returns false.
	/// </summary>
	bool Containss(string[] arreglo,string palabra){
		bool conteiene=false;
		for(int i=0;i<arreglo.Length;i++){
			if(arreglo[i]==palabra){
				conteiene=true;
			}
		}
		return conteiene;
	}//
	
}
