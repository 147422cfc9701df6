using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// A test drives the game as the start runs it: the start's builders and Runner, a fresh data folder,
/// typed lines and what they printed.
/// </summary>
public abstract class Play : IDisposable
{
	protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "friends-test-" + Guid.NewGuid().ToString("N"));
	readonly StringWriter output = new StringWriter();

	protected Play()
	{
		Host.Reset();
		Directory.CreateDirectory(DataPath);
		System.Environment.SetEnvironmentVariable("FRIENDS_DATA_PATH", DataPath);
		Runner.Out = output;
	}

	protected string DataFile(string name) => Path.Combine(DataPath, name);

	/// <summary>Boots the scene and returns what it printed.</summary>
	protected string Boot(string scene = "TitleScene")
	{
		Runner.Boot(scene);
		// Host.Reset destroyed the last test's sound player, which the game never does: let the
		// system-save dispatcher's weak reference to it go before a setting notifies it.
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		return Printed();
	}

	/// <summary>
	/// Title, start (no save: a new Fennec-mode game) on a floor 0 that the seeded random makes the same
	/// each time; with readThrough the opening talk is answered to its end. Returns what it printed.
	/// </summary>
	protected string NewGame(bool readThrough = true)
	{
		typeof(FriendsUtil).GetField("s_Rnd", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, new System.Random(7));
		UnityEngine.Random.InitState(7);
		Boot();
		var shown = Type("return", "300");
		return readThrough ? shown + ReadThrough() : shown;
	}

	/// <summary>Types return until the playing event ends, and returns what it printed.</summary>
	protected string ReadThrough()
	{
		// Found anew each time: the event may change the floor, and the scene with it.
		EventPlayer Events() => (EventPlayer)UnityEngine.Object.FindObjectOfType(typeof(EventPlayer));
		var shown = "";
		for (int i = 0; i < 12 && Events() && Events().IsPlaying; i++) shown += Type("return");
		return shown;
	}

	/// <summary>A diagonal way Fennec can walk: a free cell within her step, with nothing lying on it.</summary>
	protected static Direction FreeDir()
	{
		var ctrl = DungeonEngine.ctrl;
		var fennec = ctrl.GetFenecChara();
		return new[] { Direction.UL, Direction.UR, Direction.DL, Direction.DR }.First(d =>
			ctrl.IsFreeTile(fennec.R + d.R(), fennec.C + d.C()) && ctrl.GetLyingAt(fennec.R + d.R(), fennec.C + d.C()) == null
			&& fennec.IsMovable(ctrl.GetTile(fennec.R + d.R(), fennec.C + d.C()), fennec.H));
	}

	/// <summary>The typed keys of a diagonal direction.</summary>
	protected static string Key(Direction dir) => dir == Direction.UL ? "up+left" : dir == Direction.UR ? "up+right" : dir == Direction.DL ? "down+left" : "down+right";

	/// <summary>Runs the typed lines and returns what they printed.</summary>
	protected string Type(params string[] lines)
	{
		foreach (var line in lines) Runner.Line(line);
		return Printed();
	}

	string Printed()
	{
		var text = output.ToString();
		output.GetStringBuilder().Clear();
		return text;
	}

	public void Dispose()
	{
		Host.Reset();
		Runner.Out = Console.Out;
		Directory.Delete(DataPath, true);
	}
}
