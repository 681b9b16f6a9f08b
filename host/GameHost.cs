// Does Unity's part for the game: declares the scenes and prefabs, runs the stand-in's frame loop at 50 frames a
// second, and turns a player's actions (the host commands of shared/design.md) into input. Used by Program and
// by the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class GameHost
{
	public const float FrameTime = 0.02f;

	// A fresh engine with the game's scenes and prefabs, LoadingScene loaded (built and awakened, not started).
	public static void Boot()
	{
		Engine.Reset();
		Scenes.Register();
		Prefabs.Register();
		SceneManager.LoadScene("LoadingScene");
		Engine.Frame(0f);
	}

	// Lets seconds of game time pass, a frame at a time; stops when the game has quit.
	public static void Wait(float seconds)
	{
		int frames = (int)Math.Round(seconds / FrameTime);
		for (int i = 0; i < frames && !Engine.QuitRequested; i++)
			Engine.Frame(FrameTime);
	}

	// Taps the n-th active button named name (hierarchy order) if it can be tapped; true when it did.
	public static bool Tap(string name, int n = 1)
	{
		Button b = FindButton(name, n);
		if (b == null || !CanTap(b)) return false;
		// As Unity's event system, an exception in a click handler is logged and the game goes on.
		try { b.onClick.Invoke(); }
		catch (Exception e) { Debug.LogError(e.ToString()); }
		return true;
	}

	// A finger down at screen point (x, y), or moved there; Untouch lifts it.
	public static void Touch(float x, float y) { Input.SetTouch(new Vector2(x, y)); }
	public static void Untouch() { Input.ClearTouch(); }

	// Holds the joystick at (x, z); (0, 0) lets go.
	public static void Move(float x, float z)
	{
		Input.SetAxis("Horizontal", x);
		Input.SetAxis("Vertical", z);
	}

	// The device's back key; the game sees it on the next frame.
	public static void Back() { Input.PressKey(KeyCode.Escape); }

	// Each active Text with its text and each active Button with whether it can be tapped, in hierarchy order.
	public static void Screen(TextWriter w)
	{
		foreach (GameObject go in ActiveObjects())
		{
			Text t = go.GetComponent<Text>();
			if (t != null && t.enabled)
				w.WriteLine("  " + go.name + ": " + (t.text ?? "").Replace("\n", " / "));
			Button b = go.GetComponent<Button>();
			if (b != null)
				w.WriteLine("  [" + go.name + "]" + (CanTap(b) ? "" : " (can't tap)"));
		}
	}

	// Runs one command line: wait S, tap NAME [N], touch X Y, untouch, move X Z, back, screen.
	public static void Command(string line, TextWriter w)
	{
		string[] a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (a.Length == 0 || a[0].StartsWith("#")) return;
		w.WriteLine("> " + string.Join(" ", a));
		try
		{
			switch (a[0])
			{
				case "wait":
					Wait(Num(a[1]));
					if (Engine.QuitRequested) w.WriteLine("  the game quit");
					break;
				case "tap":
					int n = a.Length > 2 ? int.Parse(a[2], CultureInfo.InvariantCulture) : 1;
					if (!Tap(a[1], n))
						w.WriteLine(FindButton(a[1], n) == null ? "  no active button " + a[1] + (n > 1 ? " " + n : "") : "  " + a[1] + " can't be tapped");
					break;
				case "touch": Touch(Num(a[1]), Num(a[2])); break;
				case "untouch": Untouch(); break;
				case "move": Move(Num(a[1]), Num(a[2])); break;
				case "back": Back(); break;
				case "screen": Screen(w); break;
				default: w.WriteLine("  unknown command"); break;
			}
		}
		catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
		{
			w.WriteLine("  bad arguments");
		}
	}

	static float Num(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	static bool CanTap(Button b) { return b.enabled && b.interactable; }

	static Button FindButton(string name, int n)
	{
		foreach (GameObject go in ActiveObjects())
		{
			if (go.name != name) continue;
			Button b = go.GetComponent<Button>();
			if (b != null && --n == 0) return b;
		}
		return null;
	}

	// Active objects of the scene and the DontDestroyOnLoad ones, depth first in hierarchy order.
	static List<GameObject> ActiveObjects()
	{
		var list = new List<GameObject>();
		foreach (GameObject root in Engine.Roots())
			Collect(root.transform, list);
		return list;
	}

	static void Collect(Transform t, List<GameObject> list)
	{
		if (!t.gameObject.activeSelf) return;
		list.Add(t.gameObject);
		for (int i = 0; i < t.childCount; i++)
			Collect(t.GetChild(i), list);
	}
}
