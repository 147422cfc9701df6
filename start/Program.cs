using System;
using UnityEngine;

/// <summary>
/// The start: builds the scenes and prefabs that the code loads, boots the title, then reads typed keys
/// from standard input, one line at a time, until quit or the end of the input.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		Inspector.RegisterEditorScene();
		Runner.Boot(args.Length > 0 ? args[0] : "TitleScene");
		string line;
		while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
		{
			if (Console.IsInputRedirected) Console.WriteLine("< " + line);
			if (Inspector.Handle(line)) Runner.Idle();
			else if (!Runner.Line(line)) break;
		}
	}
}
