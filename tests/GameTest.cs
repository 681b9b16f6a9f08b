// Shared setup of the tests: each test gets its own save and cloud folders and a fixed Random seed, and plays
// through the host's scenes (GameHost) as a player would.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
	protected readonly string Dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Application.persistentDataPath = Path.Combine(Dir, "save");
		GooglePlaySavedGamesManager.CloudFolder = Path.Combine(Dir, "cloud");
		GooglePlayConnection.SignInFailsForTest = false;
		AndroidInAppPurchaseManager.AnswerPaidForTest = false;
		FreshStatics();
		UnityEngine.Random.InitState(1);
	}

	// What a fresh process starts with, where an earlier run in this process left the game's statics set.
	protected static void FreshStatics()
	{
		UserManager._first = false;
		Tutorial._buttonDic.Clear();
		ObjectManager._currentPoint = 0;
	}

	public void Dispose()
	{
		Engine.Reset();
		try { Directory.Delete(Dir, true); } catch (IOException) { }
	}

	// Starts the game at LoadingScene and lets the logo play.
	protected void Boot()
	{
		GameHost.Boot();
		Wait(1);
	}

	// A first run: the new-game popup's Cancel, into the lobby (the tutorial shows there).
	protected void NewGame()
	{
		Boot();
		Tap("Cancel");
		Wait(1);
	}

	protected static void Wait(float seconds) { GameHost.Wait(seconds); }

	protected static void Tap(string name, int n = 1) { Assert.True(GameHost.Tap(name, n), "tap " + name); }

	protected static string Screen()
	{
		StringWriter w = new StringWriter();
		GameHost.Screen(w);
		return w.ToString();
	}

	protected string SavePath { get { return Path.Combine(Dir, "save", "save_v1.dat"); } }
}
