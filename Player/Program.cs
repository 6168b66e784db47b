using System;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: a console player that does Unity's part. It builds the scenes, opens the Intro, and
/// reads typed commands (from a file named on the command line, else standard input) that run
/// frames and stand in for the devices. At the end of the input it quits as the player would.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Scenes.RegisterAll();
		// A gamepad plugged in before the start (UNITY_JOYSTICK names it), listed when InputManager wakes.
		if (Environment.GetEnvironmentVariable("UNITY_JOYSTICK") is string pad && pad != "") Input.joystickNames = new[] { pad };
		Engine.LoadScene("Intro");
		TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		string line;
		while ((line = input.ReadLine()) != null)
		{
			if (args.Length > 0) Console.WriteLine("> " + line);
			try
			{
				if (!Devices.Run(line, Console.Write)) return 0;
			}
			catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
			{
				Console.WriteLine("cannot do that: " + e.Message);
			}
		}
		Engine.Quit();
		return 0;
	}
}
