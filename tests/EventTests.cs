/*
 * Plays scripted events in a booted game and checks how EventParser splits and nests script lines.
 * The story test runs a seeded game through an event tile, the boss floor and the ending, reading
 * each talk through with Play's helpers and checking the printed lines. The parser test checks the
 * commands returned from a small script. The last test inserts a script into the running
 * EventPlayer and answers its prompts by typing.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Scripted events: the story's events as they play, and EventParser's rules on small scripts.</summary>
public class EventTests : Play
{
	DungeonEngine.DungeonController Ctrl => DungeonEngine.ctrl;
	PlayerChara Fennec => Ctrl.GetFenecChara();
	/// <summary>
	/// This is looked up on every read, because a floor change replaces the scene and its
	/// EventPlayer.
	/// </summary>
	EventPlayer Events => (EventPlayer)Object.FindObjectOfType(typeof(EventPlayer));

	/// <summary>
	/// Returns the first diagonal, in UL, UR, DL, DR order, for which fits is true; First throws if
	/// none fits. The predicate may act, as the boss placement below shows.
	/// </summary>
	static Direction Step(System.Func<Direction, bool> fits) => new[] { Direction.UL, Direction.UR, Direction.DL, Direction.DR }.First(fits);

	[Fact]
	public void Opening_then_the_boss_outro_clears_to_the_ending_and_its_staff_roll()
	{
		var shown = NewGame(false) + ReadThrough();
		Assert.Contains("[Voice] ここが ちかの アナの 入り口なのだ！", shown);
		Assert.Contains("[System] ゴールを 見つけて 下の階へ すすもう", shown);

		// An event tile runs the script its strInfo names: alt_clear clears the floor.
		var tile = TrapFactory.Instance.CreateTrap(new Trap { id = TrapID.Event, param = 2, strInfo = "alt_clear" });
		// The tile goes on a free cell that Fennec can step onto, so walking there sets it off.
		var dir = Step(d => Ctrl.IsFreeTile(Fennec.R + d.R(), Fennec.C + d.C()) && Fennec.IsMovable(Ctrl.GetTile(Fennec.R + d.R(), Fennec.C + d.C()), Fennec.H));
		Ctrl.TryPut(tile, Fennec.R + dir.R(), Fennec.C + dir.C());
		shown = Type(Key(dir), "return", "300");
		Assert.Contains("[System] ボスを たおした！", shown);
		Assert.Contains("[LevelCall] ちか 10m", shown);

		// The boss floor, entered as GoNext enters a floor (the demo limit keeps play from reaching it);
		// its opening is skipped by holding Menu.
		FriendsData.ChangeLevel(11);
		SceneManager.LoadSceneAsync("DungeonScene");
		shown = Type("300", "q 130");
		Assert.Contains("[Voice] なにか 大きいのが いるよー", shown);
		Assert.DoesNotContain("やっつけるのだ", shown);
		Assert.False(Events.IsPlaying);

		// The boss goes down: its outro clears the floor, and the next is the last, whose ending rolls.
		var boss = Ctrl.GetBossChara();
		boss.Parameter.HP.Reset(1);
		// TryPut runs inside the predicate, so the first diagonal that accepts the boss is also
		// where it now stands, and Fennec then turns to face it.
		dir = Step(d => Ctrl.TryPut(boss, Fennec.R + d.R(), Fennec.C + d.C(), true));
		Type("a+" + Key(dir));
		// Up to five swings are made, stopping once the boss is disabled.
		for (int i = 0; i < 5 && boss.enabled; i++) shown = Type("z");
		shown += ReadThrough();
		Assert.Contains("[Voice] アライさんたちの 大勝利なのだ！", shown);
		Assert.Equal(12, FriendsData.Level);
		Assert.Contains("[Voice] フェネックが いてくれたからなのだ！", shown);
		Assert.Contains("おしまい</color> /  / あそんでくれて ありがとう", shown);
		Assert.NotNull(Object.FindObjectOfType(typeof(ResultMenu)));
	}

	[Fact]
	public void Parser_joins_tab_lines_skips_comments_and_nests_If_Question_and_Skip_commands()
	{
		var events = EventParser.ParseEvent(new[] {
			"\tlost", "// note", "", "f.Talk\tA", "\tB\tC", "/*", "Clear", "*/",
			"If\tTrue", "\tcam.Vib\t1", "Question\tGO?", "\t<YES>", "\ta.Call\tY", "\t<NO>", "\tClear", "Skip\tbegin", "\tClear", "exit" });
		// Tab-led lines join the command above them, so these eighteen lines give five top-level
		// commands.
		Assert.Equal(new[] { EventAction.Talk, EventAction.If, EventAction.Question, EventAction.Skip, EventAction.Exit }, events.Select(e => e.action));
		Assert.Equal(EventChara.Fenec, events[0].chara);
		// Only the leading tab of the continuation line is removed, so its inner tab keeps B and C
		// together as one part.
		Assert.Equal(new[] { "f.Talk", "A", "B\tC" }, events[0].cmdLine);
		// An If's cmdLine holds its condition and then its body, and parsing from index 2 yields
		// the nested command.
		var nested = EventParser.ParseEvent(events[1].cmdLine, 2).Single();
		Assert.Equal((EventChara.Camera, EventAction.Vib), (nested.chara, nested.action));
		// Question keeps its answer markers and their lines as parts, each with its leading tab
		// removed.
		Assert.Equal(new[] { "Question", "GO?", "<YES>", "a.Call\tY", "<NO>", "Clear" }, events[2].cmdLine);
		Assert.Equal(EventAction.Clear, EventParser.ParseEvent(events[3].cmdLine, 2).Single().action);
		// An unknown action after a known chara prefix throws ArgumentException.
		Assert.Throws<System.ArgumentException>(() => EventParser.ParseEvent("f.Fly"));
	}

	[Fact]
	public void If_Question_and_Skip_run_their_commands_in_a_playing_scene()
	{
		NewGame(false);
		// This is a free neighbouring cell where the Skip block's ItemPut line places an item.
		var cell = Step(d => Ctrl.IsFreeTile(Fennec.R + d.R(), Fennec.C + d.C()));
		Events.InsertEvent(EventParser.ParseEvent(new[] {
			"If\tFalse", "\tCall\tNEVER", "If\tAliveTwo", "\tCall\tBOTH",
			"Question\tGO?", "\t<YES>", "\tCall\tSAID YES", "\t<NO>", "\tCall\tSAID NO",
			"Skip\tbegin", $"\tItemPut\t{Fennec.R + cell.R()}\t{Fennec.C + cell.C()}\tJapariman", "Call\tHOLD MENU" }));
		// Down moves the Question's cursor, so the NO branch is taken.
		var shown = Type("return", "return", "down", "return", "return");
		Assert.DoesNotContain("NEVER", shown);
		Assert.Contains("[System] BOTH", shown);
		Assert.Contains("[System] SAID NO", shown);
		Assert.DoesNotContain("SAID YES", shown);
		Assert.Contains("[System] HOLD MENU", shown);
		// Holding the menu key ends the event. The item check shows that the Skip block's ItemPut
		// still took effect, while the floor's opening notice never appears.
		shown = Type("q 130");
		Assert.False(Events.IsPlaying);
		Assert.DoesNotContain("ゴールを", shown);
		Assert.IsType<ItemObject>(Ctrl.GetLyingAt(Fennec.R + cell.R(), Fennec.C + cell.C()));
	}
}
