// Shared helpers of the rule tests (RuleTests*.cs): the rules, branches and error paths the jobs rest on, each
// checked in a booted game through the game's own statics and scenes.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public abstract class RuleTest : GameTest
{
	protected static WeaponData Weapon(string name) { return DataManager.GetWeaponData(name); }

	protected static string SavedXml { get { return Util.ReadStringFromFile("save_v1.dat"); } }

	// Active components of type T in the scene and the kept objects, in hierarchy order.
	protected static List<T> All<T>()
	{
		var list = new List<T>();
		foreach (GameObject root in Engine.Roots()) list.AddRange(root.GetComponentsInChildren<T>());
		return list;
	}

	protected static GameObject Find(string name)
	{
		foreach (Transform t in All<Transform>()) if (t.name == name) return t.gameObject;
		return null;
	}

	// The text of the first active Text named name under root.
	protected static string TextOf(Component root, string name)
	{
		foreach (Text t in root.GetComponentsInChildren<Text>()) if (t.name == name) return t.text;
		return null;
	}

	// A new game, then the battle scene with the given rounds: Start and the first frame have run.
	protected void Battle(int start = 0, int limit = 100)
	{
		NewGame();
		PlayScene.SetStageRound(start, limit);
		SceneManager.LoadScene("PlayScene");
		Wait(0.04f);
	}

	// From the lobby: a battle given up (Pause, Giveup, OK) with the score at points.
	protected static void GiveUpWithPoints(int points)
	{
		Tap("Play");
		Wait(0.5f);
		Tap("Pause");
		Tap("Giveup");
		ObjectManager.SetPoint(points);
		Tap("OK");
	}

	// Kills every live zombie, as a squad that never misses would.
	protected static void KillAll()
	{
		Unit u;
		while ((u = ObjectManager.FindNearTarget(TEAM.PLAYER, Vector3.zero)) != null) u.Damage(1e9f);
	}

	// Frames with every zombie killed before each, until done() or the limit; done() at the end.
	protected static bool Fight(System.Func<bool> done, float seconds)
	{
		for (int i = 0; i < seconds * 50 && !done(); i++)
		{
			KillAll();
			Wait(0.02f);
		}
		return done();
	}
}
