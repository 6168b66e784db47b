using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Holds the texts of the loaded language. Each language ships as a plain UTF-8 file,
/// StreamingAssets/Languages/&lt;name in langNames&gt;.txt, with one "key=value" line per text: the
/// key runs to the first '=', and "\n" in a value stands for a line break. Lines without '=' are
/// skipped. Placed in the Intro scene, this component makes the first load and then raises
/// allDone, which PlayIntroSound waits for before it leaves the intro.
/// </summary>
public class LanguageManager : MonoBehaviour
{
	/// <summary>
	/// SystemLanguage names, which PlayIntroSound compares with the system language, in the order of
	/// the language buttons in UISettings; ChangeFont relies on Arabic being 10 and Hindi 11.
	/// </summary>
	public static string[] langNames = new string[]{ "English", "French", "German", "Italian", "Portuguese", "Spanish", "Russian", "Japanese", "Chinese", "Korean", "Arabic", "Hindi" };

	/// <summary>
	/// Index in langNames of the texts in use, -1 until the first load. UINavigation relabels the
	/// menu when it changes.
	/// </summary>
	public static int loadedLang = -1;

	/// <summary>
	/// Set once the first load has finished.
	/// </summary>
	public static bool allDone = false;

	static Dictionary<string, string> texts = new Dictionary<string, string>();

	void Start()
	{
		StartCoroutine(FirstLoad());
	}

	/// <summary>
	/// PlayIntroSound sets UISettings.defaultLanguage in its own Start, so waiting one frame reads
	/// the saved choice whichever of the two Starts runs first.
	/// </summary>
	IEnumerator FirstLoad()
	{
		yield return null;
		Load(UISettings.defaultLanguage);
		allDone = true;
	}

	/// <summary>
	/// Loads the language with this index; an index outside 0 to 11 loads English. The file is read
	/// at once, so the new texts are in place when StartCoroutine returns.
	/// </summary>
	public static IEnumerator LoadLanguage(int lang)
	{
		Load(lang);
		yield break;
	}

	static void Load(int lang)
	{
		if(lang < 0 || lang >= langNames.Length)
		{
			lang = 0;
		}

		Dictionary<string, string> newTexts = new Dictionary<string, string>();
		string path = Path.Combine(Application.streamingAssetsPath, "Languages", langNames[lang] + ".txt");

		// A missing file leaves the table empty, so every text shows its key.
		if(File.Exists(path))
		{
			foreach(string line in File.ReadAllLines(path))
			{
				int separator = line.IndexOf('=');

				if(separator > 0)
				{
					newTexts[line.Substring(0, separator)] = line.Substring(separator + 1).Replace("\\n", "\n");
				}
			}
		}
		else
		{
			Debug.Log("Language file not found: " + path);
		}

		texts = newTexts;
		loadedLang = lang;
	}

	/// <summary>
	/// The text for this key in the loaded language. A key the file lacks, or any key before the
	/// first load, returns the key itself.
	/// </summary>
	public static string GetText(string key)
	{
		string text;

		if(key != null && texts.TryGetValue(key, out text))
		{
			return text;
		}

		return key;
	}
}
