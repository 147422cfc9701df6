/*
 * Exercises the title scene's menus and settings and the game-over scene through Play. Each test
 * boots into a fresh data folder and types key lines. Results are read from the printed text, from
 * files written into that folder such as systemdata.bin and keyconfig.txt, and from live objects
 * found in the scene.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The front end's jobs and the game-over scene, one short test a job.</summary>
public class FrontEndTests : Play
{
	[Fact]
	public void Boot_writes_system_data_and_key_config()
	{
		var shown = Boot();
		Assert.True(File.Exists(DataFile("systemdata.bin")));
		Assert.Contains("Hand = Z & Button0", File.ReadAllText(DataFile("keyconfig.txt")));
		Assert.Equal(640, Screen.width);
		Assert.Contains("[Version] DEMO MODE", shown);
		Assert.Contains("> はじめる", shown);
	}

	[Fact]
	public void Start_opens_the_mode_menu_and_escape_closes_it()
	{
		// A run save is written before boot, so the title offers to continue, and its Fennec mode
		// and depth 12 show on the mode menu's line.
		SaveDataIO.Save(FriendsDataIO.kSaveFilename, new SaveData { is_fenec_mode = true, depth = 12 });
		Boot();
		Assert.Contains("> つづきから | フェネック 12m", Type("return"));
		Assert.NotNull(Object.FindObjectOfType(typeof(ModeMenu)));
		Assert.Contains("> はじめる", Type("escape"));
		Assert.Null(Object.FindObjectOfType(typeof(ModeMenu)));
	}

	[Fact]
	public void Option_steps_a_value_and_saves_it()
	{
		// On a system that writes decimals with a comma, the volume steps the same.
		var culture = System.Globalization.CultureInfo.CurrentCulture;
		// The culture is switched before Boot so the option menu runs under it, and it is put back
		// at the end.
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		Boot();
		Assert.Contains("> BGM | 10", Type("down", "return"));
		// Left steps BGM down one, from 10 to 9, and the setting is saved as 0.9.
		Assert.Contains("> BGM | 9", Type("left"));
		SaveDataIO.Load("systemdata.bin", out SystemSaveData.Body saved);
		Assert.Equal(0.9f, saved.BgmVolume);
		var bgm = ((SoundPlayer)Object.FindObjectOfType(typeof(SoundPlayer))).GetComponentInChildren<SoundChannelBGM>();
		// The BGM channel plays at the setting times 0.8, here 0.72, compared to three decimal
		// places.
		Assert.Equal(0.9f * 0.8f, bgm.Volume, 3);
		Assert.Contains("> せってい", Type("escape"));
		System.Globalization.CultureInfo.CurrentCulture = culture;
	}

	[Fact]
	public void Key_config_rebinds_swaps_and_rewrites_the_file()
	{
		Boot();
		Type("down", "return", "up", "return");
		// Typing x binds the selected action to X, and the action that held X takes the old key Z;
		// the file shows both.
		var shown = Type("x");
		Assert.Contains("[HandKey] X", shown);
		Assert.Contains("[ItemKey] Z", shown);
		var file = File.ReadAllText(DataFile("keyconfig.txt"));
		Assert.Contains("Hand = X", file);
		Assert.Contains("Item = Z", file);
		// Typing z swaps the two back, and the config reports keyboard keys in lower case.
		Type("z");
		Assert.Equal("z", FriendsInput.config.Keyboard(FButton.Hand));
		Assert.Equal("x", FriendsInput.config.Keyboard(FButton.Item));
		foreach (var row in ((KeyConfigMenu)Object.FindObjectOfType(typeof(KeyConfigMenu))).GetComponentsInChildren<SelectableKeyConfig>())
		{
			// Every row except Help and Cancel can be rebound.
			Assert.Equal(row.name != "Help" && row.name != "Cancel", row.IsConfigurable);
		}
		Type("escape", "escape");
	}

	[Fact]
	public void Help_shows_known_names_and_question_marks()
	{
		Boot();
		var shown = Type("down", "down", "return");
		// On a fresh data folder Zako shows its name and Bomb shows ???; right moves to the item
		// tab.
		Assert.Contains("[Zako] " + EnemyFamily.Zako.Name(), shown);
		Assert.Contains("[Bomb] ???", shown);
		shown = Type("right");
		Assert.Contains("[Japariman] " + ItemID.Japariman.Name(), shown);
		Assert.Contains("[Torch] ???", shown);
		Type("escape");
	}

	[Fact]
	public void Held_keys_unlock_the_library_and_the_mode()
	{
		Boot();
		// Holding d, s and right marks Torch as known; holding d, v and left sets FennecCleared.
		// Both end up in the saved system data.
		Type("d+s+right 200");
		Assert.True(SystemSaveData.GetItemKnown(ItemID.Torch));
		Type("d+v+left 200");
		SaveDataIO.Load("systemdata.bin", out SystemSaveData.Body saved);
		Assert.True(saved.FennecCleared);
		Assert.Contains(ItemID.Torch, saved.ItemKnowns);
	}

	[Fact]
	public void Game_over_goes_back_to_the_title_on_any_key()
	{
		// The game-over scene is booted directly here, with no run before it, so the data is
		// initialized first.
		FriendsData.Initialize();
		Assert.Contains("[GameOver] ゲームオーバー", Boot("GameOverScene"));
		Assert.Contains("> はじめる", Type("z"));
		Assert.NotNull(Object.FindObjectOfType(typeof(TitleMenu)));
	}

	[Fact]
	public void Quit_ends_the_program()
	{
		Boot();
		Assert.Contains("> おわる", Type("up"));
		// Runner.Line returns false for the line that quits, and the host records the quit
		// request.
		Assert.False(Runner.Line("return"));
		Assert.True(Host.QuitRequested);
	}
}
