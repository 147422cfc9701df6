/*
 * Tests the dungeon's HUD, balloons, pause menu, save and continue, achievements and sound, and
 * both ways a run ends, each starting from Play's seeded new game. An item is set up by putting it
 * in front of Fennec and turning her toward it, so a plain direction key then picks it up. Saves
 * are checked through the test's data folder: data0.bin for the run and systemdata.bin for
 * settings and known items.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The dungeon's menus, messages, endings and saves, one short test a job.</summary>
public class MenuSaveTests : Play
{
	DungeonEngine.DungeonController Ctrl => DungeonEngine.ctrl;
	PlayerChara Fennec => Ctrl.GetFenecChara();
	PlayerChara Araisan => Ctrl.GetAraisanChara();

	/// <summary>An item put in the cell in front of Fennec, which she faces.</summary>
	void PutInFront(ItemID id)
	{
		// FreeDir also requires an empty cell, so TryPut of the new item there is expected to
		// succeed.
		var dir = FreeDir();
		Assert.True(Ctrl.TryPut(ItemFactory.Instance.CreateObject(new Item { id = id }), Fennec.R + dir.R(), Fennec.C + dir.C()));
		// a with the direction turns her toward the item without stepping onto it.
		Type("a+" + Key(dir));
	}

	/// <summary>
	/// Lists the pocket's display names in slot order, for comparing pockets before and after a
	/// reload.
	/// </summary>
	System.Collections.Generic.List<string> Pocket() => Enumerable.Range(0, Fennec.Pocket.Count).Select(i => Fennec.Pocket.ItemAt(i).DisplayName()).ToList();


	[Fact]
	public void Hud_shows_hp_depth_the_pocket_and_the_bound_key_names()
	{
		var shown = NewGame();
		Assert.Contains("[HP] 20", shown);
		Assert.Contains("[Depth] ちか 0m", shown);
		Assert.Contains("[HandKey] z", shown);
		Assert.Contains("[ItemMenuKey] s", shown);
		Assert.Contains("[HelpHelp] ヘルプ", shown);
		PutInFront(ItemID.Japariman);
		// Stepping onto the item picks it up, after which the HUD shows its name.
		shown = Type(Key(Fennec.Dir));
		Assert.Contains("[ItemName] ジャパリまん", shown);
	}

	[Fact]
	public void A_saved_up_direction_turns_the_arrows_after_a_restart()
	{
		Boot();
		// The saved up direction DL must survive a restart and change which diagonal each arrow
		// key means.
		SystemSaveData.UpDirection = "DL";
		SystemSaveData.Save();
		// A restart: the key config starts again from the first direction.
		typeof(FriendsInputConfigure).GetProperty("UpDirection").SetValue(FriendsInput.config, Direction.UL);
		Host.Reset();
		NewGame();
		Type("a+right");
		// With DL as up, right reads as UR and left as DL.
		Assert.Equal(Direction.UR, Fennec.Dir);
		Type("a+left");
		Assert.Equal(Direction.DL, Fennec.Dir);
	}

	[Fact]
	public void Notices_and_system_messages_show_in_the_system_balloon()
	{
		Assert.Contains("[System] ゴールを 見つけて 下の階へ すすもう", NewGame());
		PutInFront(ItemID.Japariman);
		Assert.Contains("[System] ジャパリまん を ひろった", Type(Key(Fennec.Dir)));
		var shown = Type("d");
		Assert.Contains("[Title] ヘルプ", shown);
		// The pickup line is removed first, so this check needs another system line that comes
		// from the help.
		Assert.Contains("[System] ", shown.Replace("[System] ジャパリまん", ""));
		Assert.True(BalloonLayer.Instance.GetSystemBalloon().isActiveAndEnabled);
		Type("return");
		Assert.False(BalloonLayer.Instance.GetSystemBalloon().isActiveAndEnabled);
	}

	[Fact]
	public void Pause_menu_opens_help_and_option_closes_on_cancel_or_menu_and_retire_ends_in_game_over_then_title()
	{
		NewGame();
		// Opening the pause menu and the menus inside it must not spend a turn, which the Turn
		// check near the end confirms.
		var turn = FriendsData.Turn;
		var shown = Type("q");
		Assert.Contains("> てきずかん", shown);
		Assert.Contains("[FennecInfo.hpValueText] 20", shown);
		Type("escape");
		Assert.Null(Object.FindObjectOfType(typeof(PauseMenu)));
		// A second q closes the pause menu, as escape does.
		Type("q", "q");
		Assert.Null(Object.FindObjectOfType(typeof(PauseMenu)));
		Type("q");
		Assert.Contains("[ItemDesc]", Type("down", "return"));
		// Opening help from the pause menu's second entry sets its first tab to 1.
		Assert.Equal(1, HelpMenu.initTab);
		Assert.Contains("> どうぐずかん", Type("escape"));
		Assert.Contains("> BGM | 10", Type("down", "return"));
		Assert.Contains("> せってい", Type("escape"));
		Assert.Equal(turn, FriendsData.Turn);
		// The run save exists at this point, and retiring deletes it.
		Assert.True(File.Exists(DataFile("data0.bin")));
		Assert.Contains("[GameOver] ゲームオーバー", Type("down", "return"));
		Assert.Equal(FriendsScenes.GameOverScene, FriendsNavi.CurrentSceneName);
		Assert.False(File.Exists(DataFile("data0.bin")));
		Assert.Contains("> はじめる", Type("z"));
	}

	[Fact]
	public void Continue_resumes_the_same_floor_turn_friends_pockets_and_map_memory()
	{
		NewGame();
		// Floor 5 is the first dark one, where the map is remembered.
		FriendsData.ChangeLevel(4);
		DungeonEngine.navi.GoNext();
		Type("300");
		PutInFront(ItemID.StrFruits);
		Type(Key(Fennec.Dir), "a+c");
		// Everything the resume must restore is captured before the reset: level, turn, the field
		// as JSON, both friends' positions and HP, and the pocket.
		var (level, turn, field) = (FriendsData.Level, FriendsData.Turn, JsonUtility.ToJson(FriendsData.CurrentField));
		var (fennec, araisan) = ((Fennec.posQ, Fennec.Parameter.HP.Value), (Araisan.posQ, Araisan.Parameter.HP.Value));
		var pocket = Pocket();
		SaveDataIO.Load(FriendsDataIO.kSaveFilename, out SaveData saved);
		Assert.Contains("ちからの実", pocket[0]);
		SaveDataIO.Load("systemdata.bin", out SystemSaveData.Body system);
		Assert.Contains(ItemID.StrFruits, system.ItemKnowns);

		// The host and FriendsData are both reset, so the values checked next can only come from
		// the files.
		Host.Reset();
		FriendsData.Reset();
		Boot();
		Assert.Contains("> つづきから | フェネック 50m", Type("return"));
		var shown = Type("return", "300");
		Assert.Contains("[ItemName] " + pocket[0], shown);
		Assert.Equal((level, turn, field), (FriendsData.Level, FriendsData.Turn, JsonUtility.ToJson(FriendsData.CurrentField)));
		Assert.Equal((fennec, araisan), ((Fennec.posQ, Fennec.Parameter.HP.Value), (Araisan.posQ, Araisan.Parameter.HP.Value)));
		Assert.Equal(pocket, Pocket());
		SaveDataIO.Load(FriendsDataIO.kSaveFilename, out SaveData resumed);
		// The same cells are remembered; those in the friends' light again are lit afresh.
		Assert.Contains(saved.knowns.knowns, k => k > 0);
		// Relational operators bind before ==, so each cell must agree on being above 0 before and
		// after, and its remembered value may only stay the same or grow.
		Assert.All(saved.knowns.knowns.Zip(resumed.knowns.knowns), k => Assert.True(k.First > 0 == k.Second > 0 && k.Second >= k.First));
	}

	[Fact]
	public void Achievements_are_counted_saved_with_the_run_and_fire_a_talk_line()
	{
		NewGame();
		PutInFront(ItemID.StrFruits);
		Type(Key(Fennec.Dir), "a+c");
		// Starting in Fennec mode counts FennecModeStart once, and the fruit pickup counts
		// PickUpFruits once.
		Assert.Equal(1, Fennec.Achieves.Count(PlayerAchieve.Type.PickUpFruits));
		Assert.Equal(1, Fennec.Achieves.Count(PlayerAchieve.Type.FennecModeStart));
		SaveDataIO.Load(FriendsDataIO.kSaveFilename, out SaveData saved);
		Assert.Equal(1, saved.fennecData.achieves.Count(PlayerAchieve.Type.PickUpFruits));
		// Araisan is moved into the first diagonal cell beside Fennec that takes her, and Fennec
		// turns to face her.
		var dir = new[] { Direction.UL, Direction.UR, Direction.DL, Direction.DR }.First(d => Ctrl.TryPut(Araisan, Fennec.R + d.R(), Fennec.C + d.C(), true));
		Type("a+" + Key(dir));
		// v makes Fennec speak to Araisan and the pickup line plays; afterwards TryFired reports
		// false for PickupItem.
		var shown = Type("v");
		Assert.Contains("[Voice] なにか ひろったよー", shown);
		Assert.False(Fennec.Achieves.TryFired(PlayerAchieve.Type.PickupItem));
	}

	[Fact]
	public void Bgm_follows_the_scene_and_effects_ring_by_name()
	{
		NewGame();
		Assert.Equal("main", SoundPlayer.PlayingBGM());
		var channels = Object.FindObjectsOfType<SoundChannelSE>();
		foreach (var name in new[] { "ok", "cancel", "cursor", "get", "attack", "miss", "puyon", "voice", "landing" })
		{
			// Each named effect must have a clip on some SE channel.
			Assert.Contains(channels, c => c.HasClip(name));
		}
		// Retiring from the pause menu leads to the game-over scene, which has no BGM; a key then
		// brings the title and its music.
		Type("q", "up", "return");
		Assert.Equal("", SoundPlayer.PlayingBGM());
		Type("z");
		Assert.Equal("title", SoundPlayer.PlayingBGM());
	}

	[Fact]
	public void Ending_plays_the_staff_roll_then_the_result_shows_both_friends_and_turns_and_a_key_goes_to_title()
	{
		NewGame();
		// Two stays give the turn count of 2 that the result shows.
		Type("a+c", "a+c");
		DungeonEngine.navi.GoToEnging();
		var shown = Type("300") + ReadThrough() + Type("600");
		Assert.True(FriendsData.IsEndingLevel);
		Assert.True(SystemSaveData.FennecCleared);
		Assert.Contains("ぼうけんした フレンズ</color> /  / フェネック / アライさん", shown);
		Assert.Contains("おしまい</color> /  / あそんでくれて ありがとう", shown);
		Assert.Contains("[Turn] 2", shown);
		Assert.Contains("[FennecInfo.hpMaxText] 20", shown);
		Assert.Contains("[AraisanInfo.hpMaxText] 20", shown);
		// The run save is gone after the ending.
		Assert.False(File.Exists(DataFile("data0.bin")));
		Assert.Contains("> はじめる", Type("z", "300"));
	}

	[Fact]
	public void Demo_limit_ends_the_run_past_floor_10_in_the_game_over_scene()
	{
		NewGame();
		// The last floor of the demo, as a goal there would leave it; the check itself is GoNext's.
		FriendsData.ChangeLevel(FriendsApp.demoLevel);
		DungeonEngine.navi.GoNext();
		var shown = Type("300");
		Assert.Equal(FriendsScenes.GameOverScene, FriendsNavi.CurrentSceneName);
		Assert.Contains("[DemoLabel] 体験版はここまで", shown);
		Assert.DoesNotContain("[GameOver]", shown);
		// As with retiring, the run save is deleted.
		Assert.False(File.Exists(DataFile("data0.bin")));
	}
}
