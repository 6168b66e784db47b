/*
 * Opens the menu scenes from the Game scene by clicking their buttons, then checks what they show
 * and change. It covers the variant and option choices in Settings, the Instructions text for each
 * variant, the About dialog, and relabelling by language. The later tests check the rules these
 * scenes rely on. One of them checks that every literal key passed to LanguageManager.GetText in
 * the source has non-blank text in every language file. OpenSettings is the shared entry point and
 * fails at once if the Settings scene did not load.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The Settings, Instructions and About scenes as the Player opens them, and the languages.</summary>
[Collection("Engine")]
public class SceneTests
{
	static void OpenSettings()
	{
		Harness.StartToGame();
		Harness.Do("wait 3\nclick Settings\nwait 0.5");
		Assert.Equal("Settings", Application.loadedLevelName);
	}

	/// <summary>
	/// CallerFilePath is filled in at compile time with this source file's path, so Here is the
	/// tests folder of the source tree, not of the build output.
	/// </summary>
	static string Here([CallerFilePath] string file = "") => Path.GetDirectoryName(file);

	/// <summary>
	/// GameObject.Find returns null for a missing or inactive object, so this throws when the named
	/// object is not shown.
	/// </summary>
	static string Label(string name) => GameObject.Find(name).GetComponentInChildren<Text>().text;

	[Fact]
	public void ChoosingAVariantAndAnOptionInSettingsDealsANewGameOfIt()
	{
		OpenSettings();
		// The sounds slider (XRDebugSlider) follows a pointer that presses and drags it at a screen point.
		GameObject sounds = GameObject.Find("Sounds Volume");
		// Pressing at x 50 sets the volume to 0.75, and dragging to x -50 sets it to 0.25. The two
		// points are 100 screen points apart and differ by 0.5 in volume.
		EventSystem.Send(sounds, "down", new PointerEventData { position = new Vector2(50, 10) });
		Assert.Equal(0.75f, UISettings.volumeFX, 3);
		EventSystem.Send(sounds, "drag", new PointerEventData { position = new Vector2(-50, 10) });
		Assert.Equal(0.25f, UISettings.volumeFX, 3);
		// The script's slider values must end up in VolumeFX and VolumeBG; they are checked after
		// the Game scene has dealt Spider.
		Harness.Do("click Spider\nwait 0.2\nclick Two Suits\nslider 0.3 Sounds Volume\nslider 0.8 Music Volume\nclick Game\nwait 3");

		Assert.Equal("Game", Application.loadedLevelName);
		Assert.NotNull(GameObject.Find("Spider(Clone)"));
		Assert.Null(GameObject.Find("Klondike(Clone)"));
		// With Two Suits chosen, all Spider cards together show exactly two distinct suits.
		Assert.Equal(2, CreateCardsSpider.CardsArray.Select(c => c.suite).Distinct().Count());
		Assert.Equal(0.3f, PlayerPrefs.GetFloat("VolumeFX"), 3);
		Assert.Equal(0.8f, PlayerPrefs.GetFloat("VolumeBG"), 3);
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void InstructionsShowTheSelectedVariantsRules()
	{
		Harness.StartToGame();
		// selectedGame is set directly after the start; index 4 shows Canfield's rules, as the
		// CANFIELD assertion below confirms.
		UISettings.selectedGame = 4;
		Harness.Do("wait 3\nclick Instructions\nwait 0.5");

		// The Instructions text is three keys joined by blank lines, and the middle key is the
		// variant's own rules.
		string rules = LanguageManager.GetText("Instructions1VR") + "\n\n" + LanguageManager.GetText("Instructions6") + "\n\n" + LanguageManager.GetText("Instructions8");
		Assert.Equal(rules, Label("Instructions Text"));
		Assert.StartsWith("CANFIELD", LanguageManager.GetText("Instructions6"));
	}

	[Fact]
	public void TheAboutDialogShowsAndHidesClearingTheMessage()
	{
		Harness.StartToGame();
		// A message is set before opening About; closing the dialog must clear it.
		UIAbout.messageString = "The trial game has ended.";
		Harness.Do("wait 3\nclick About\nwait 0.5");
		// The texts command lists every shown label as path: text; only the presence of the title
		// is checked.
		Assert.Contains("About Dialog/Title: ", Harness.Do("texts"));

		Harness.Do("click Close\nwait 0.2");
		Assert.Null(GameObject.Find("About Dialog"));
		Assert.Equal("", UIAbout.messageString);

		Harness.Do("click About\nwait 0.2");
		Assert.NotNull(GameObject.Find("About Dialog"));
	}

	[Fact]
	public void SwitchingLanguageRelabelsTheMenuAndArabicSwitchesTheFont()
	{
		OpenSettings();
		Harness.Do("click Arabic\nwait 0.2");

		// Arabic is language index 10 and switches the labels to their own font.
		Assert.Equal(10, LanguageManager.loadedLang);
		Assert.Equal("الإعدادات", Label("Settings"));
		Assert.Equal("الألعاب", Label("Games"));
		Assert.Equal("Arabic Font", GameObject.Find("Settings").GetComponentInChildren<Text>().font.name);

		Harness.Do("click Game\nwait 1");
		Assert.Equal("تراجع", Label("Undo"));
	}

	// ---- the rules the scenes rest on ----

	[Fact]
	public void OnlyTheirVariantsShowSingleCardAndTwoSuits()
	{
		OpenSettings();
		for (int i = 0; i < 6; i++)
		{
			// The buttons are clicked in gameNames order, so index i must become selectedGame i.
			// The hidden options are not found by GameObject.Find, so their absence reads as null.
			Harness.Do("click " + UISettings.gameNames[i] + "\nwait 0.1");
			Assert.Equal(i, UISettings.selectedGame);
			Assert.Equal(i == 0 || i == 4, GameObject.Find("Single Card") != null);
			Assert.Equal(i == 2, GameObject.Find("Two Suits") != null);
		}
	}

	[Fact]
	public void CardsAndTableCyclesSixSetsAndBack()
	{
		OpenSettings();
		for (int k = 1; k <= 6; k++)
		{
			Harness.Do("click Cards & Table\nwait 0.1");
			// Six clicks cycle selectionSet through 1, 2, 3, 4, 5 and then 0. Exactly one of Cards
			// 1..6 is shown, numbered selectionSet + 1, so the sixth click wraps back to Cards 1.
			Assert.Equal(k % 6, UISettings.selectionSet);
			Assert.Equal(new[] { "Cards " + (k % 6 + 1) }, Enumerable.Range(1, 6).Select(n => "Cards " + n).Where(n => GameObject.Find(n)));
			Assert.NotNull(GameObject.Find("Table " + (k % 6 + 1)));
		}
	}

	[Fact]
	public void ALanguageOutsideTheListSelectsEnglish()
	{
		Harness.NewRun();
		// Language 1 is read at start, and the Settings label is expected in French.
		PlayerPrefs.SetInt("Language", 1);
		PlayerPrefs.Save();
		Harness.StartToGame(keepFiles: true);
		Assert.Equal("Réglages", Label("Settings"));

		// An index outside the language list is set after the start. Opening Settings must reset
		// it to 0, turn the English toggle on and relabel in English.
		UISettings.defaultLanguage = 12;
		Harness.Do("wait 3\nclick Settings\nwait 0.5");

		Assert.True(GameObject.Find("English").GetComponent<Toggle>().isOn);
		Assert.Equal(0, UISettings.defaultLanguage);
		Assert.Equal("Settings", Label("Settings"));
	}

	[Fact]
	public void EveryLanguageFileHoldsEveryKeyTheCodeAsksFor()
	{
		string src = Path.Combine(Here(), "..", "src");
		// Every literal key in a GetText("...") call in the source files is collected, plus the
		// variant names. The Instructions7 check proves the scan found literal keys at all.
		var keys = Directory.GetFiles(src, "*.cs").SelectMany(f => Regex.Matches(File.ReadAllText(f), "GetText\\(\"([^\"]+)\"\\)"))
			.Select(m => m.Groups[1].Value).Concat(UISettings.gameNames).Distinct().ToList();
		Assert.Contains("Instructions7", keys);

		foreach (string lang in LanguageManager.langNames)
		{
			var lines = File.ReadAllLines(Path.Combine(Application.streamingAssetsPath, "Languages", lang + ".txt"));
			// Each file is read as key=text lines. Lines with no '=' or with '=' first are
			// skipped, and the text is everything after the first '=', so it may contain '='. A
			// duplicate key makes ToDictionary throw.
			var texts = lines.Where(l => l.IndexOf('=') > 0).ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
			Assert.All(keys, k => Assert.False(string.IsNullOrWhiteSpace(texts.GetValueOrDefault(k)), lang + " lacks " + k));
		}
	}
}
