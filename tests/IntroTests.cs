/*
 * Drives the Intro scene through the Harness into the Game scene and checks what the start
 * restores and records. Values written to PlayerPrefs before the start come back in UISettings and
 * in the chosen language. Offline analytics events are appended to a text queue in the logs
 * folder. InputManager reports nothing until SetPad finds a connected pad. Tests that write prefs
 * first call NewRun, then pass keepFiles: true so those saved prefs are read by the start.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The start: the intro restores the settings and the language, logs analytics, maps a pad.</summary>
[Collection("Engine")]
public class IntroTests
{
	[Fact]
	public void IntroRestoresSavedSettingsAndOpensTheGameScene()
	{
		Harness.NewRun();
		// Level 3 is read back as selectedGame 3, and the Cruel(Clone) check below ties that index
		// to the Cruel variant.
		PlayerPrefs.SetInt("Level", 3);
		PlayerPrefs.SetFloat("VolumeFX", 0.25f);
		PlayerPrefs.SetInt("ShowTable", 0);
		PlayerPrefs.SetInt("AutoPlay", 1);
		PlayerPrefs.SetInt("Language", 2);
		PlayerPrefs.Save();

		Harness.StartToGame(keepFiles: true);

		Assert.Equal("Game", Application.loadedLevelName);
		Assert.Equal(3, UISettings.selectedGame);
		Assert.Equal(0.25f, UISettings.volumeFX);
		Assert.False(UISettings.showTable);
		Assert.True(UISettings.autoPlay);
		Assert.NotNull(GameObject.Find("Cruel(Clone)"));
		Assert.Equal(LanguageManager.GetText("Settings"), GameObject.Find("Settings").GetComponentInChildren<UnityEngine.UI.Text>().text);
		// This check guards the label assertion above: it proves language 2 gives a translated
		// Settings text, so the label match is not just the key itself.
		Assert.NotEqual("Settings", LanguageManager.GetText("Settings"));
	}

	[Fact]
	public void OfflineEventsQueueInTheLogsFolder()
	{
		Harness.StartToGame();
		string queue = Path.Combine(Analytiks.logspath, "EventAnalytics.txt");
		string[] events = File.ReadAllText(queue).Split('\n');
		// Two entries means each event is one line and the queue ends without a trailing newline;
		// the Intro's event is written before the Game scene's.
		Assert.Equal(2, events.Length);
		Assert.Contains("|Intro|Start Game|", events[0]);
		Assert.Contains("|Game|Load Scene|", events[1]);

		// The quit goes through, and a culture writing dates its own way still queues MM/dd/yyyy|HH:mm:ss.
		Harness.InCulture("de-DE", () => Harness.Do("quit"));
		Assert.True(Application.isQuitting);
		// The field after the time is matched by [^|]* and may be empty; only the date and time
		// layout and the Quit Game record are checked.
		Assert.Matches(@"\|\d\d/\d\d/\d{4}\|\d\d:\d\d:\d\d\|[^|]*\|Game\|Quit Game\|", File.ReadAllText(queue));
	}

	[Fact]
	public void APadPicksItsProfileAndNoPadAnswersNeutral()
	{
		Harness.NewRun();
		// With no joystick names, SetPad returns false and axes read 0, so input stays neutral.
		Assert.False(InputManager.SetPad());
		Assert.Equal(0f, InputManager.GetAxis("LX", 1));

		// Assigning Input.joystickNames simulates a connected pad, and SetPad chooses its mapping
		// from that name; under this profile butA is the A button and the third axis is LT.
		Input.joystickNames = new[] { "XBOX 360 For Windows" };
		Assert.True(InputManager.SetPad());
		Input.QueueKeyPress(InputManager.butA);
		Input.HoldAxis("3rd axis", 0.8f);
		// Queued keys and held axes are seen only after Engine.Frame advances a frame.
		Engine.Frame();
		Assert.True(InputManager.GetButton("A", 1));
		Assert.Equal(0.8f, InputManager.GetAxis("LT", 1));

		// A pad with digital triggers: the lower shoulder button is down once and up on its release.
		Input.joystickNames = new[] { "PLAYSTATION(R)3 Controller" };
		InputManager.SetPad();
		Input.QueueKeyPress(InputManager.leftBottom);
		// Three frames are sampled. Down is expected only on the first frame and up only on the
		// third, so the press and the release are never reported in the same frame.
		bool[] down = new bool[3], up = new bool[3];
		for (int i = 0; i < 3; i++)
		{
			Engine.Frame();
			(down[i], up[i]) = (InputManager.GetButtonDown("SLB", 1), InputManager.GetButtonUp("SLB", 1));
		}
		Assert.Equal(new[] { true, false, false }, down);
		Assert.Equal(new[] { false, false, true }, up);
	}
}
