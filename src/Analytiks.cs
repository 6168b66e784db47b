/*
 * Keeps a local queue of analytics events and uploads events and device details as HTTP form
 * posts. Start chooses a log folder for each platform and sets the path separator, reads the run
 * count from PlayerPrefs, then starts two coroutines that run independently. One sends the device
 * hardware once per install, and the other logs a "Start Game" event through LogEvent. LogEvent
 * posts a single event when no queue file exists and writes the event to that file if the post
 * fails. When the file exists, it sends every queued event together with the new one as one batch.
 * Both requests identify the device by an Md5 of its identifier with a fixed suffix appended.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.IO;
using UnityEngine.SceneManagement;

public class Analytiks : MonoBehaviour
{
    /// <summary>
    /// Counters sent with every event: session starts at 1, runs is loaded in Start, and
    /// totalsessions is not assigned in this class.
    /// </summary>
    public static int session = 1;
	public static int totalsessions;
	public static int runs;			
	public static string gameName = "Solitaire";
	/// <summary>
	/// Rewritten on each LogEvent call and shared by its single-post and batch branches.
	/// </summary>
	public static string logDate;
	public static string timeZone;
   	public static bool uploadOk = false;
    /// <summary>
    /// Folder of the queue file and the separator used to join the file name to it; Start sets both
    /// and LogEvent reads them.
    /// </summary>
    public static string logspath;
    public static string separator;

    void Start()
    {
        // Forward slash is the default; only the Windows branch switches to a backslash.
        separator = "/";
	    if(Application.platform == RuntimePlatform.OSXEditor)
		{
			logspath =Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/Library/Application Support/quabeTix Games/" + Analytiks.gameName + "/Logs";
			if (!Directory.Exists(logspath))
			{
				System.IO.Directory.CreateDirectory(logspath);
			}
		}
		
	    if(Application.platform == RuntimePlatform.OSXPlayer)
		{
			logspath =Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/Library/Application Support/quabeTix Games/" + Analytiks.gameName + "/Logs";
			if (!Directory.Exists(logspath))
			{
				System.IO.Directory.CreateDirectory(logspath);
			}
		}

	    if (Application.platform == RuntimePlatform.IPhonePlayer)
	    {
		    // On iOS the log folder goes under Library/Caches in the personal folder instead of
		    // Application Support.
		    logspath = System.IO.Path.Combine ( System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal), "Library/Caches" ) + "/" + Analytiks.gameName + "/Logs";
		    if (!Directory.Exists(logspath))
		    {
			    System.IO.Directory.CreateDirectory(logspath);
		    }
	    }
	
        if (Application.platform == RuntimePlatform.Android)
        {
            logspath = Application.persistentDataPath + "/Logs";
            if (!Directory.Exists(logspath))
            {
                System.IO.Directory.CreateDirectory(logspath);
            }
        }
		
		if(Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
		{
			// Slashes are converted so the path uses one separator throughout, e.g.
			// C:/Game/Game_Data becomes C:\Game\Game_Data\Logs; Directory.CreateDirectory does
			// nothing when the folder already exists.
			logspath = Application.dataPath.Replace("/","\\") + "\\Logs";
			Analytiks.separator = "\\";
			System.IO.Directory.CreateDirectory(logspath);
		}
		
    	if(Application.platform == RuntimePlatform.LinuxPlayer)
        {
			logspath =Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/Library/Application Support/quabeTix Games/" + Analytiks.gameName + "/Logs";
			if (!Directory.Exists(logspath))
			{
				System.IO.Directory.CreateDirectory(logspath);
			}
		}
		
        // Read before the first event is logged so it carries the stored count; 0 when the key was
        // never saved.
        runs = PlayerPrefs.GetInt("Runs",0);

        StartCoroutine(LogEvent("Start Game"));
		
		StartCoroutine(reportDevice());
	}
	
	/// <summary>
	/// The PlayerPrefs flag is set only when the request ends without a protocol or connection
	/// error, so a failed report is sent again on the next Start.
	/// </summary>
	private static IEnumerator reportDevice() {
		if(PlayerPrefs.GetInt("AnalytiksDeviceReported",0) == 0) {
			// Capability flags are sent as the text TRUE or FALSE.
			string supportsAccelerometer = "FALSE";
			if (SystemInfo.supportsAccelerometer) {
                supportsAccelerometer = "TRUE";
            }

			string supportsGyroscope = "FALSE";
			if (SystemInfo.supportsGyroscope) {
                supportsGyroscope = "TRUE";
            }

			string supportsLocationService = "FALSE";
			if (SystemInfo.supportsLocationService) {
                supportsLocationService = "TRUE";
            }
		
			string supportsImageEffects = "FALSE";
			if (SystemInfo.supportsImageEffects) {
                supportsImageEffects = "TRUE";
            }

			string supportsShadows = "FALSE";
			if (SystemInfo.supportsShadows) {
                supportsShadows = "TRUE";
            }
			
			string website = "https://analytics.example/analytics/adddevice.php";
			string unhashed = SystemInfo.deviceUniqueIdentifier + "HASH_SALT_PLACEHOLDER";
			// Same id-plus-suffix Md5 that LogEvent computes, so both kinds of request carry the
			// same hash for a device.
			string hash = Md5.Md5Sum(unhashed);
			// The local offset from UTC is taken as the difference between local time and UTC,
			// rendered as TimeSpan text, padded so a whole offset such as 00:00:00 can be cut too.
			string timeZone = (DateTime.Now - DateTime.UtcNow).ToString().PadRight(9, '.').Substring(0, 9);
			// Example: a +2 hour offset prints as 02:00:00, is padded to 02:00:00. and trimmed
			// back; -05:00:00 is already nine characters and kept; 01:00:00.0000120 is cut to
			// 01:00:00. and trimmed.
			if (timeZone[8].ToString() == ".") {
				timeZone = timeZone.Substring(0, 8);
			}
			
			WWWForm form = new WWWForm();
			form.AddField("uniqueid", SystemInfo.deviceUniqueIdentifier);
			form.AddField("devicemodel", SystemInfo.deviceModel);
			form.AddField("systemmemorysize", SystemInfo.systemMemorySize);
			form.AddField("graphicsdevicename", SystemInfo.graphicsDeviceName);
			form.AddField("graphicsmemorysize", SystemInfo.graphicsMemorySize);
			form.AddField("graphicsshaderlevel", SystemInfo.graphicsShaderLevel);
			form.AddField("maxtexturesize", SystemInfo.maxTextureSize);
			form.AddField("processorcount", SystemInfo.processorCount);
			form.AddField("processortype", SystemInfo.processorType);
			form.AddField("accelerometer", supportsAccelerometer);
			form.AddField("gyroscope", supportsGyroscope);
			form.AddField("locationservice", supportsLocationService);
			form.AddField("imageeffects", supportsImageEffects);
			form.AddField("shadows", supportsShadows);
			form.AddField("timezone", timeZone);
			form.AddField("hash", hash);

			UnityWebRequest deviceLogPost = UnityWebRequest.Post(website, form);
			yield return deviceLogPost.SendWebRequest();
			if(deviceLogPost.result != UnityWebRequest.Result.ProtocolError && deviceLogPost.result != UnityWebRequest.Result.ConnectionError) {
				PlayerPrefs.SetInt("AnalytiksDeviceReported",1);
			}
			
			deviceLogPost.Dispose();
		}
	}

    /// <summary>
    /// Must run as a coroutine, after Start has set logspath, because the queue file name is built
    /// from it.
    /// </summary>
    public static IEnumerator LogEvent(string ev)
    {
        // The scene is read when the call starts, so the event is tagged with the scene it was
        // logged in.
        String scene = SceneManager.GetActiveScene().name;

        string website = "https://analytics.example/analytics/addevent.php";
        string filename = Analytiks.logspath + Analytiks.separator + "EventAnalytics.txt";
		string theplatform = "Unknown";
		string hash = Md5.Md5Sum(SystemInfo.deviceUniqueIdentifier + "HASH_SALT_PLACEHOLDER");
		string currentMemory = "";
		string website2 = "https://analytics.example/analytics/addbatch.php";
		string eventstext = "";
		
		// The Windows editor, the Linux editor and any unlisted platform keep the value Unknown.
		if(Application.platform == RuntimePlatform.OSXEditor)
		{
			theplatform = "Mac OSX Editor";
		}
		
		if(Application.platform == RuntimePlatform.OSXPlayer)
		{
			theplatform = "Mac OSX";
		}
		
		if(Application.platform == RuntimePlatform.WindowsPlayer)
		{
			theplatform = "Windows";
		}
		
		if(Application.platform == RuntimePlatform.LinuxPlayer)
		{
			theplatform = "Linux";
		}
		
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			theplatform = "iOS";
		}
		
		if(Application.platform == RuntimePlatform.Android)
		{
			theplatform = "Android";
		}

        // The date and time fields below are cut from fixed positions in the invariant-culture
        // DateTime text (MM/dd/yyyy HH:mm:ss): date at 0..9 and time at 11..18.
        logDate = System.DateTime.Now.ToString (System.Globalization.CultureInfo.InvariantCulture);
        timeZone = (System.DateTime.Now - System.DateTime.UtcNow).ToString().PadRight(9, '.').Substring(0, 9);
		// Same trimming as in reportDevice; the result is stored in the static field and used by
		// both branches.
		if (timeZone[8].ToString() == ".") {
			timeZone = timeZone.Substring(0, 8);
		}

        // No queue file means no earlier event is waiting, so this one is posted alone to the
        // single-event endpoint.
        if (!File.Exists(filename))
        {
            
			WWWForm loguploadform = new WWWForm();
			loguploadform.AddField("game", Analytiks.gameName);
			loguploadform.AddField("platform", theplatform);
			loguploadform.AddField("version", PlayIntroSound.gameversion);
			// Date is the first 10 characters of logDate and time the 8-character HH:mm:ss
			// starting at index 11.
			loguploadform.AddField("date", logDate.Substring(0,10));
			loguploadform.AddField("time", logDate.Substring(11,8));
			loguploadform.AddField("tinmezone", timeZone);
			loguploadform.AddField("scene", scene);
			loguploadform.AddField("event", ev);
			loguploadform.AddField("run", Analytiks.runs);
			loguploadform.AddField("session", Analytiks.session);
			loguploadform.AddField("totalsessions", Analytiks.totalsessions);
			loguploadform.AddField("osversion", SystemInfo.operatingSystem);
			loguploadform.AddField("language", LanguageManager.langNames[UISettings.defaultLanguage]);			
			loguploadform.AddField("devicetype", SystemInfo.deviceType.ToString());
			loguploadform.AddField("uniqueid", SystemInfo.deviceUniqueIdentifier);
			string store = UIAbout.appStore.ToString();
			loguploadform.AddField("store", store);
			loguploadform.AddField("hash", hash);


			UnityWebRequest logPost = UnityWebRequest.Post(website, loguploadform);
			yield return logPost.SendWebRequest();
			// On failure the same fields are kept as one pipe-separated line ending in a pipe, so
			// a later call can send it in a batch.
			if(logPost.result == UnityWebRequest.Result.ProtocolError || logPost.result == UnityWebRequest.Result.ConnectionError) {

                currentMemory = Analytiks.gameName + "|" +
                    theplatform + "|" +
                    PlayIntroSound.gameversion + "|" +
                    logDate.Substring(0, 10) + "|" +
                    logDate.Substring(11, 8) + "|" +
                    timeZone + "|" +
                    scene + "|" +
                    ev + "|" +
                    Analytiks.runs.ToString() + "|" +
                    Analytiks.session.ToString() + "|" +
                    Analytiks.totalsessions.ToString() + "|" +
                    SystemInfo.operatingSystem + "|" +
                    LanguageManager.langNames[UISettings.defaultLanguage] + "|" +
                    SystemInfo.deviceType.ToString() + "|" +
                    SystemInfo.deviceUniqueIdentifier + "|" +
					UIAbout.appStore + "|";

                // Appended, so an event queued while this post was pending is kept.
                System.IO.File.AppendAllText(filename, (File.Exists(filename) ? "\n" : "") + currentMemory);
            }
			
			logPost.Dispose();
        } else {
            // The stored lines are read and the file is replaced by them plus the new event, so
            // before the upload starts the file holds every unsent event.
            eventstext = System.IO.File.ReadAllText(filename);
            System.IO.File.Delete(filename);
            currentMemory = eventstext + "\n" + 
                Analytiks.gameName + "|" + 
                theplatform + "|" + 
                PlayIntroSound.gameversion + "|" + 
                logDate.Substring(0,10) + "|" + 
                logDate.Substring(11,8) + "|" + 
                timeZone + "|" +
                scene + "|" +
                ev + "|" +
                Analytiks.runs.ToString() + "|" +
                Analytiks.session.ToString() + "|" +
                Analytiks.totalsessions.ToString() + "|" +
                SystemInfo.operatingSystem + "|" +
                LanguageManager.langNames[UISettings.defaultLanguage] + "|" +
                SystemInfo.deviceType.ToString() + "|" +
                SystemInfo.deviceUniqueIdentifier + "|" +
			    UIAbout.appStore + "|" ;
			
            System.IO.File.WriteAllText(filename, currentMemory);

            // The batch post carries only the identifier, the full newline-separated text and the
            // hash.
            WWWForm loguploadform = new WWWForm();
			loguploadform.AddField("id", SystemInfo.deviceUniqueIdentifier);
			loguploadform.AddField("eventstext", currentMemory);
			loguploadform.AddField("hash", hash);

			UnityWebRequest logPost = UnityWebRequest.Post(website2, loguploadform);
			yield return logPost.SendWebRequest();
			// The file is removed only after a successful batch; on failure it keeps every event,
			// including this one, for the next call.
			if(logPost.result != UnityWebRequest.Result.ProtocolError && logPost.result != UnityWebRequest.Result.ConnectionError) {
				System.IO.File.Delete(filename);
			}
			
			logPost.Dispose();
        }
    }
}
