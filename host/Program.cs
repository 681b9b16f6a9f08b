// The host program: starts the game at LoadingScene and runs one command a line from standard input, until the
// end of input or Application.Quit.
using System;
using UnityEngine;

static class Program
{
	static void Main()
	{
		GameHost.Boot();
		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
			GameHost.Command(line, Console.Out);
	}
}
