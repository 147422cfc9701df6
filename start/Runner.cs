using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's loop: boots the first scene, turns typed lines into held keys and frames, and prints
/// what the screen shows (texts as they appear or change, and the selected menu item).
/// </summary>
public static class Runner
{
	public static TextWriter Out = Console.Out;
	/// <summary>Prints the current floor for a typed "map"; the dungeon scene's builder sets it.</summary>
	public static Action<TextWriter> Map;
	/// <summary>Prints what else the screen shows (the dungeon's damage numbers) each frame; true when it printed.</summary>
	public static Func<TextWriter, bool> Watch;
	/// <summary>The game waits for input once this many frames pass with nothing printed and no scene loading.</summary>
	public static int QuietFrames = 300, MaxFrames = 60 * 60;

	/// <summary>A text is printed once it has kept its value this many frames, so a typed-out line prints whole.</summary>
	public static int Settle = 6;
	static Dictionary<Text, (string text, int frames)> shown = new Dictionary<Text, (string, int)>();
	static string lastSelected, scenes;

	public static void Boot(string scene = "TitleScene")
	{
		shown.Clear();
		lastSelected = scenes = null;
		Scenes.RegisterAll();
		Host.Boot(scene);
		Flush();
		Idle();
	}

	/// <summary>
	/// Runs one typed line: keys joined with '+' held together, an optional count of frames to hold them,
	/// a plain number of frames to let pass, or "map". False when the program ends.
	/// </summary>
	public static bool Line(string line)
	{
		line = line.Trim();
		if (line == "quit") return false;
		if (line == "map")
		{
			if (Map != null) Map(Out); else Out.WriteLine("(no floor)");
			return true;
		}
		if (int.TryParse(line, out var n)) Frames(n);
		else if (line.Length > 0)
		{
			var cut = line.LastIndexOf(' ');
			if (Keys(line, out var keys)) n = 1;
			else if (cut < 0 || !int.TryParse(line.Substring(cut + 1), out n) || !Keys(line.Substring(0, cut), out keys))
			{
				Out.WriteLine("? " + line);
				return true;
			}
			Host.HoldKeys(keys);
			Frames(n);
			Host.HoldKeys(Array.Empty<KeyCode>());
		}
		Idle();
		return !Host.QuitRequested;
	}

	/// <summary>Runs frames until the game waits for input again.</summary>
	public static void Idle()
	{
		for (int i = 0, quiet = 0; i < MaxFrames && quiet < QuietFrames && !Host.QuitRequested; i++)
		{
			quiet = Frame() || Host.PendingSceneOperations > 0 || FriendsNavi.IsRunning ? 0 : quiet + 1;
		}
	}

	public static void Frames(int n)
	{
		for (int i = 0; i < n && !Host.QuitRequested; i++) Frame();
	}

	/// <summary>One frame, then what it showed; true when something was printed.</summary>
	public static bool Frame()
	{
		Host.Frame();
		return Flush();
	}

	/// <summary>
	/// Prints the texts that appeared or changed since the last frame,
	/// in scene order, then the selected menu item when it changed. True when something was printed.
	/// </summary>
	static bool Flush()
	{
		// A scene that came this frame is shown from the next one, once its objects have started.
		var loaded = string.Join(",", Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name));
		if (loaded != scenes)
		{
			scenes = loaded;
			return true;
		}
		bool printed = false;
		var now = new Dictionary<Text, (string, int)>();
		for (int i = 0; i < SceneManager.sceneCount; i++)
		{
			foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects())
			{
				foreach (var t in root.GetComponentsInChildren<Text>())
				{
					if (!Shown(t)) continue;
					var seen = shown.TryGetValue(t, out var was) && was.text == t.text ? (t.text, was.frames + 1) : (t.text, 0);
					now[t] = seen;
					if (seen.Item2 != Settle) continue;
					Out.WriteLine($"[{t.name}] {t.text.Replace("\n", " / ")}");
					printed = true;
				}
			}
		}
		shown = now;
		if (Watch != null && Watch(Out)) printed = true;

		var es = EventSystem.current;
		var selected = es != null && es.enabled ? es.currentSelectedGameObject : null;
		var view = selected == null ? null : View(selected);
		if (view != null && view != lastSelected)
		{
			Out.WriteLine("> " + view);
			printed = true;
		}
		lastSelected = view;
		return printed;
	}

	/// <summary>The selected item as shown: its visible texts, or its name.</summary>
	static string View(GameObject item)
	{
		var texts = item.GetComponentsInChildren<Text>().Where(Shown).Select(t => t.text.Replace("\n", " / ")).ToArray();
		return texts.Length > 0 ? string.Join(" | ", texts) : item.name;
	}

	/// <summary>A text is drawn when enabled, not clear and not empty (and active: GetComponentsInChildren finds only those).</summary>
	static bool Shown(Text t) => t.enabled && t.color.a > 0 && !string.IsNullOrEmpty(t.text);

	/// <summary>Key names as Unity spells them ("z", "up", "return", "left shift", "joystick button 0"), joined with '+'.</summary>
	static bool Keys(string line, out KeyCode[] keys)
	{
		var names = line.Split('+').Select(k => k.Trim().ToLowerInvariant()).ToArray();
		keys = new KeyCode[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			var n = names[i];
			if (n.Length == 1 && char.IsDigit(n[0])) n = "alpha" + n;
			else if (n == "up" || n == "down" || n == "left" || n == "right") n += "arrow";
			n = n.Replace("ctrl", "control").Replace(" ", "");
			if (int.TryParse(n, out _) || !Enum.TryParse(n, true, out keys[i])) return false;
		}
		return true;
	}
}
