using System;
using UnityEngine;

/// <summary>
/// The start: builds the scenes and prefabs that the code loads, boots the title, then reads typed keys
/// from standard input, one line at a time, until quit or the end of the input.
/// </summary>
public static class Program
{
	public static void Main()
	{
		Runner.Boot();
		string line;
		while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
		{
			if (Console.IsInputRedirected) Console.WriteLine("< " + line);
			if (!Runner.Line(line)) break;
		}
	}
}
