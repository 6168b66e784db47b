using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>Every test that drives the engine shares its static state, so they run one at a time.</summary>
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection { }

/// <summary>
/// Starts the program as the Player does, once a test: no objects, the game's statics as at load,
/// this run's own home folder (logs) and PlayerPrefs file, and offline unless a test points
/// SOLITAIRE_SERVER at the server stand-in.
/// </summary>
public static class Harness
{
	static readonly List<(FieldInfo field, object value)> statics = new List<(FieldInfo, object)>();

	[ModuleInitializer]
	internal static void Snapshot()
	{
		foreach (Type t in typeof(GameController).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
		{
			RuntimeHelpers.RunClassConstructor(t.TypeHandle);
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				if (!f.IsLiteral && !f.IsInitOnly) statics.Add((f, f.GetValue(null)));
		}
	}

	public static string Home { get; private set; }

	/// <summary>A fresh start of the program; keepFiles keeps the last run's home and prefs (a restart).</summary>
	public static void NewRun(bool keepFiles = false, int seed = 1)
	{
		Engine.Reset();
		foreach (var (field, value) in statics) field.SetValue(null, value);
		if (!keepFiles || Home == null)
		{
			Home = Path.Combine(Path.GetTempPath(), "solitaire-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(Home, "Documents"));
		}
		Environment.SetEnvironmentVariable("HOME", Home);
		Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(Home, "prefs.txt"));
		Environment.SetEnvironmentVariable("SOLITAIRE_SERVER", null);
		PlayerPrefs.Reload();
		UnityEngine.Random.InitState(seed);
		Scenes.RegisterAll();
	}

	/// <summary>The Player's start: the Intro, run until it has opened the Game scene.</summary>
	public static void StartToGame(bool keepFiles = false, int seed = 1)
	{
		NewRun(keepFiles, seed);
		Engine.LoadScene("Intro");
		for (int i = 0; i < 2000 && Application.loadedLevelName != "Game"; i++) Engine.Frame();
		Engine.Run(1);
	}

	/// <summary>Player commands, one a line; returns what they print.</summary>
	public static string Do(string commands)
	{
		StringBuilder output = new StringBuilder();
		foreach (string line in commands.Split('\n')) Devices.Run(line, s => output.Append(s));
		return output.ToString();
	}

	/// <summary>Quits as the player does (the game saves) and starts again on the same files, on another
	/// seed so that a discarded save shows as another deal; culture names the locale both run under.</summary>
	public static void Restart(string culture = null) => InCulture(culture, () =>
	{
		Engine.Quit();
		StartToGame(keepFiles: true, seed: 2);
	});

	/// <summary>Runs the steps under the named locale (null: the current one) and restores the current one.</summary>
	public static void InCulture(string culture, Action steps)
	{
		CultureInfo was = CultureInfo.CurrentCulture;
		if (culture != null) CultureInfo.CurrentCulture = new CultureInfo(culture);
		try { steps(); }
		finally { CultureInfo.CurrentCulture = was; }
	}
}
