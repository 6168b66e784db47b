/*
 * Runs the game against a separate server process that is started once for the whole class; its
 * console output and its analytics.log show what the game sent. StartOnline points the game at
 * this server through the SOLITAIRE_SERVER environment variable before loading the Intro. The
 * tests cover event sending, batching of the offline queue, finishable deals registered from a
 * saved game, the new-version download button and a rejected licence key. The constructor runs
 * before each test and deletes analytics.log, so Log sees only that test's requests.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>The game's servers through the server stand-in: analytics, finishable deals, the licence check.</summary>
[Collection("Engine")]
public class ServerTests : IClassFixture<ServerTests.Server>
{
	/// <summary>The server stand-in as built beside the tests, on a free port with its own data folder.</summary>
	public sealed class Server : IDisposable
	{
		/// <summary>
		/// Data is a fresh folder name under the temp path for each fixture; Url is assigned only
		/// after the server reports that it is listening.
		/// </summary>
		public readonly string Url, Data = Path.Combine(Path.GetTempPath(), "solitaire-server-" + Guid.NewGuid().ToString("N"));
		public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
		readonly Process process;

		public Server()
		{
			// Binding to port 0 lets the system pick a free port, and the listener is stopped at
			// once so the server process can bind it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			// tests/bin/<configuration>/<framework>/ -> stubs/Server/bin/<configuration>/<framework>/
			DirectoryInfo bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/', '\\'));
			// Four Parent steps climb from the test's bin folder to the folder above tests. The
			// configuration and framework folder names are reused, so the server built the same
			// way is run.
			string dll = Path.Combine(bin.Parent.Parent.Parent.Parent.FullName, "stubs", "Server", "bin", bin.Parent.Name, bin.Name, "SolitaireServer.dll");
			process = new Process { StartInfo = new ProcessStartInfo("dotnet") { ArgumentList = { dll, "--port", port.ToString(), "--data", Data }, RedirectStandardOutput = true } };
			ManualResetEventSlim listening = new ManualResetEventSlim();
			// Every output line is kept in Requests for later searches, and the listening line
			// releases the wait below; a null Data marks the end of output.
			process.OutputDataReceived += (s, e) => { if (e.Data == null) return; Requests.Enqueue(e.Data); if (e.Data.StartsWith("Server stand-in listening")) listening.Set(); };
			process.Start();
			process.BeginOutputReadLine();
			// Gives up after 30 seconds and puts the DLL path in the message.
			if (!listening.Wait(TimeSpan.FromSeconds(30))) throw new InvalidOperationException("server stand-in did not start: " + dll);
			Url = "http://127.0.0.1:" + port;
		}

		public void Dispose()
		{
			process.Kill();
			process.WaitForExit();
			// The data folder and everything in it are removed only after the process has exited.
			Directory.Delete(Data, true);
		}
	}

	readonly Server server;

	public ServerTests(Server server)
	{
		this.server = server;
		// File.Delete does nothing when the file does not exist, so the first test starts the same
		// way as the rest.
		File.Delete(Path.Combine(server.Data, "analytics.log"));
	}

	string[] Log(string path)
	{
		string file = Path.Combine(server.Data, "analytics.log");
		// Each log line begins with the request path and a tab; if the log file is missing, no
		// request has been made.
		return File.Exists(file) ? File.ReadAllLines(file).Where(l => l.StartsWith(path + "\t")).ToArray() : new string[0];
	}

	/// <summary>The Player's start with the server stand-in: the Intro, then the Game scene.</summary>
	void StartOnline(bool keepFiles = false, int seed = 1, string commands = "wait 9")
	{
		Harness.NewRun(keepFiles, seed);
		// The variable is set before the Intro loads, so every request of this start goes to the
		// local server.
		Environment.SetEnvironmentVariable("SOLITAIRE_SERVER", server.Url);
		Engine.LoadScene("Intro");
		Harness.Do(commands);
	}

	[Fact]
	public void EventsArriveAndTheDeviceIsReportedOnce()
	{
		// The first start quits and the second keeps its files. The device is reported by the
		// first start and must not be reported again by the second.
		StartOnline(commands: "wait 9\nquit");
		StartOnline(keepFiles: true);

		Assert.Single(Log("/analytics/adddevice.php"));
		string[] events = Log("/analytics/addevent.php");
		// Five events arrive: Start Game, Load Scene and Quit Game from the first start, then
		// Start Game and Load Scene from the second. The missing queue file shows nothing was left
		// offline.
		Assert.Equal(5, events.Length);
		Assert.Contains("scene=Intro\tevent=Start Game", events[0]);
		Assert.Contains("scene=Game\tevent=Load Scene", events[1]);
		Assert.Contains("scene=Game\tevent=Quit Game", events[2]);
		Assert.False(File.Exists(Path.Combine(Analytiks.logspath, "EventAnalytics.txt")));
	}

	[Fact]
	public void QueuedOfflineEventsGoAsOneBatchAndTheQueueIsRemoved()
	{
		Harness.StartToGame();
		Harness.Do("quit");
		string queue = Path.Combine(Analytiks.logspath, "EventAnalytics.txt");
		// Offline, three lines are queued: Start Game, Load Scene and Quit Game.
		Assert.Equal(3, File.ReadAllText(queue).Split('\n').Length);

		StartOnline(keepFiles: true);

		// The queue is sent in one addbatch request whose records are joined by a literal
		// backslash-n. Its four records are the three queued ones plus this start's Start Game,
		// which comes last. Load Scene alone then goes as a single event.
		string[] records = Assert.Single(Log("/analytics/addbatch.php")).Split("\\n");
		Assert.Equal(4, records.Length);
		Assert.Contains("|Game|Quit Game|", records[2]);
		Assert.Contains("|Intro|Start Game|", records[3]);
		Assert.False(File.Exists(queue));
		Assert.Contains("event=Load Scene", Assert.Single(Log("/analytics/addevent.php")));
	}

	/// <summary>Plays a seed-1 game of the variant to its table, quits, and registers the saved game as its finishable deal.</summary>
	string RegisterADeal(int level, string variant)
	{
		Harness.NewRun();
		PlayerPrefs.SetInt("Level", level);
		PlayerPrefs.Save();
		Harness.StartToGame(keepFiles: true);
		// The table is captured after 10 seconds so the deal has finished; quitting writes
		// SavedGame, which is then posted as the variant's finishable deal.
		string table = Harness.Do("wait 10\ntable");
		Harness.Do("quit");
		using (HttpClient client = new HttpClient())
		{
			FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> { ["game"] = variant, ["finishable"] = PlayerPrefs.GetString("SavedGame") });
			// HttpClient.Send is the synchronous call, and a non-success status fails the test
			// here.
			Assert.True(client.Send(new HttpRequestMessage(HttpMethod.Post, server.Url + "/Solitaire/registerFinishable.php") { Content = form }).IsSuccessStatusCode);
		}
		return table;
	}

	[Theory]
	[InlineData(0, "Klondike")]
	[InlineData(1, "Freecell")]
	[InlineData(2, "Spider")]
	[InlineData(3, "Cruel")]
	[InlineData(4, "Canfield")]
	[InlineData(5, "Tripeak")]
	public void WithFinishableOnANewGameDealsTheRegisteredDeal(int level, string variant)
	{
		string table = RegisterADeal(level, variant);
		// Seed 2 deals differently from seed 1, so an equal table proves the registered deal was
		// used.
		Harness.NewRun(seed: 2);
		PlayerPrefs.SetInt("Level", level);
		PlayerPrefs.SetInt("Finishable", 1);
		PlayerPrefs.Save();
		// The 19-second wait covers the fetch of the registered deal and the dealing.
		StartOnline(keepFiles: true, seed: 2, commands: "wait 19");

		Assert.Equal(table, Harness.Do("table"));
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void ANewerPublishedMajorVersionShowsTheIntrosDownloadButton()
	{
		// The server reads this file as the published major version. It is deleted even if the
		// start fails, so later tests see no newer version.
		string published = Path.Combine(server.Data, "mayorversion.txt");
		File.WriteAllText(published, "21");
		try { StartOnline(commands: "wait 3"); }
		finally { File.Delete(published); }
		Assert.Contains("Canvas/Download/Label: " + LanguageManager.GetText("Download New Version"), Harness.Do("texts"));
		// The click's OpenURL is written to the console, so Console.Out is captured around the
		// click and restored afterwards.
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try { Harness.Do("click Download"); }
		finally { Console.SetOut(console); }
		Assert.Contains("OpenURL https://www.gamemaker.example/Solitaire/downloads/Linux/Solitaire.zip", log.ToString());
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void FinishableSwitchedOnDuringATripeakGamePlaysTheRegisteredDeal()
	{
		string table = RegisterADeal(5, "Tripeak");
		Harness.NewRun(seed: 2);
		PlayerPrefs.SetInt("Level", 5);
		PlayerPrefs.Save();
		// Finishable is switched on in Settings during a seed-2 game, and returning to Game must
		// lay out the registered deal.
		StartOnline(keepFiles: true, seed: 2, commands: "wait 9\nclick Settings\nwait 2\ntoggle on Finishable\nwait 1\nclick Game\nwait 5");
		Assert.Equal(table, Harness.Do("table"));
		Assert.Equal(0, Engine.ExceptionCount);
	}

	[Fact]
	public void AStoredEmailWithAKeyTheGameDoesNotAcceptLeavesItLocked()
	{
		Harness.NewRun();
		// A stored email and key are written before the start; the Intro shows the key message and
		// the game then starts locked.
		PlayerPrefs.SetString("Email", "player@example.com");
		PlayerPrefs.SetString("KeyCode", "ABCD-EFGH-1234");
		PlayerPrefs.Save();
		StartOnline(keepFiles: true, commands: "wait 3");
		Assert.Contains("Message: " + LanguageManager.GetText("IntroEmailKeyCode"), Harness.Do("texts"));

		Harness.Do("wait 6");
		Assert.Equal("Game", Application.loadedLevelName);
		Assert.False(UIAbout.unlocked);
		// Twenty moves: the seed-1 deal's 6D, which has nowhere to go, picked up and put back.
		for (int i = 0; i < 20; i++) Harness.Do("ray right 13.85 0.1 15.5 1\nwait 0.2\ntrigger right 0\nwait 0.8");
		Harness.Do("wait 2");
		Assert.Equal("About", Application.loadedLevelName);
		// None of the subscription, pay-per-play or key-check paths appears in the server output,
		// so the key was rejected without asking the server.
		Assert.DoesNotContain(server.Requests, r => r.Contains("subscription") || r.Contains("payperplay") || r.Contains("keycheck"));
	}
}
