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
		Assert.NotEqual("Settings", LanguageManager.GetText("Settings"));
	}

	[Fact]
	public void OfflineEventsQueueInTheLogsFolder()
	{
		Harness.StartToGame();
		string queue = Path.Combine(Analytiks.logspath, "EventAnalytics.txt");
		string[] events = File.ReadAllText(queue).Split('\n');
		Assert.Equal(2, events.Length);
		Assert.Contains("|Intro|Start Game|", events[0]);
		Assert.Contains("|Game|Load Scene|", events[1]);

		Harness.Do("quit");
		Assert.Contains("|Quit Game|", File.ReadAllText(queue));
	}

	[Fact]
	public void APadPicksItsProfileAndNoPadAnswersNeutral()
	{
		Harness.NewRun();
		Assert.False(InputManager.SetPad());
		Assert.Equal(0f, InputManager.GetAxis("LX", 1));

		Input.joystickNames = new[] { "XBOX 360 For Windows" };
		Assert.True(InputManager.SetPad());
		Input.QueueKeyPress(InputManager.butA);
		Engine.Frame();
		Assert.True(InputManager.GetButton("A", 1));
	}
}
