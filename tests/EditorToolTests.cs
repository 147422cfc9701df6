/*
 * Drives the editor scene's tools with Inspector.Handle lines and checks what they write by
 * loading it back. Each instance gets its own temporary root. The constructor points
 * FRIENDS_RESOURCES and FRIENDS_DATA_PATH into that root, makes it the working directory and boots
 * EditorScene. Dispose restores the saved directory and variables, then deletes the root. Saved
 * dungeons and fields are compared as JsonUtility text, so anything a round trip loses shows up as
 * a string difference.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

// The editor tools run in the editor scene through the inspector's lines, with the working directory,
// Assets/Resources and the data folder in a temporary folder.
public class EditorToolTests : IDisposable
{
	/// <summary>
	/// A new Guid per instance keeps each test's root apart from any root left behind earlier.
	/// </summary>
	readonly string root = Path.Combine(Path.GetTempPath(), "editor-tools-" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// These three values are captured before the constructor changes them, so Dispose can put them
	/// back. Restoring a null variable through SetEnvironmentVariable removes it.
	/// </summary>
	readonly string cwd = Directory.GetCurrentDirectory();
	readonly string resources = System.Environment.GetEnvironmentVariable("FRIENDS_RESOURCES");
	readonly string data = System.Environment.GetEnvironmentVariable("FRIENDS_DATA_PATH");

	public EditorToolTests()
	{
		Directory.CreateDirectory(root + "/Assets/Resources/dungeons");
		Directory.CreateDirectory(root + "/Assets/Resources/fields");
		System.Environment.SetEnvironmentVariable("FRIENDS_RESOURCES", root + "/Assets/Resources");
		System.Environment.SetEnvironmentVariable("FRIENDS_DATA_PATH", root + "/data");
		// The tools use relative paths such as Assets/Resources/fields/room.json, which now
		// resolve inside the root.
		Directory.SetCurrentDirectory(root);
		Open();
	}

	/// <summary>
	/// Resets the host and boots the editor scene again. A test calls it a second time to start
	/// from an empty editor while the saved files stay on disk.
	/// </summary>
	static void Open()
	{
		Host.Reset();
		Inspector.RegisterEditorScene();
		Host.Boot("EditorScene");
		Host.Frame();
	}

	public void Dispose()
	{
		Host.Reset();
		Directory.SetCurrentDirectory(cwd);
		System.Environment.SetEnvironmentVariable("FRIENDS_RESOURCES", resources);
		System.Environment.SetEnvironmentVariable("FRIENDS_DATA_PATH", data);
		// The recursive delete removes every file the tools wrote under the root.
		Directory.Delete(root, true);
	}

	static void Typed(params string[] lines)
	{
		// Every line must be accepted, and the line itself is the failure message, so a failing
		// test names the line that Handle refused.
		foreach (var line in lines) Assert.True(Inspector.Handle(line), line);
	}

	/// <summary>
	/// Reads the component's non-public instance field named data by reflection, looking the
	/// component up twice.
	/// </summary>
	static object Data(string component) => Inspector.Find(component).GetType().GetField("data", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Inspector.Find(component));

	[Fact]
	public void DungeonEditorLoadsBackWhatItSaved()
	{
		// A whole dungeon is assigned as JSON, then one nested member is set by path. The save
		// therefore covers both kinds of assignment.
		Typed("DungeonEditor.jsonName = test",
			"DungeonEditor.dungeon = {\"name\":\"Test\",\"levels\":[{\"env\":\"Green\",\"size\":9,\"option\":{\"pop\":true},\"events\":[{\"file\":\"e\",\"turn\":0}],\"table\":{\"items\":[],\"enemys\":[]}}]}",
			"DungeonEditor.dungeon.levels[0].depth = 12",
			"DungeonEditor.Save to Asset");
		var editor = (DungeonEditor)Inspector.Find("DungeonEditor");
		// The JSON is taken right after saving, so the reload must reproduce it exactly.
		string saved = JsonUtility.ToJson(editor.dungeon);
		// Clearing the dungeon to {} first means a passing comparison can only come from Load from
		// Asset.
		Typed("DungeonEditor.dungeon = {}", "DungeonEditor.Load from Asset");
		Assert.Equal(saved, JsonUtility.ToJson(editor.dungeon));
		Assert.Equal(12, editor.dungeon.levels[0].depth);
	}

	[Fact]
	public void EditorFieldSavesAFieldThatALevelLoads()
	{
		Typed("EditorField.rows = 3", "EditorField.columns = 4");
		Host.Frame();
		Typed("EditorField.defaultType = Water", "EditorField.Fill Tile", "EditorField.fieldName = room", "EditorField.Save Field");
		var field = FieldFile.Load("room");
		Assert.Equal(4, field.columns);
		// 3 rows by 4 columns gives 12 tiles.
		Assert.Equal(12, field.types.Length);
		Assert.All(field.heights, h => Assert.Equal(1, h));
		Assert.All(field.types, t => Assert.Equal(TileType.Water, t));

		// The level's env names the saved field room, so the level loaded below must take its
		// floor from that file, as the IsRandomGeneratedLevel check confirms.
		Typed("DungeonEditor.jsonName = rooms",
			"DungeonEditor.dungeon = {\"name\":\"Rooms\",\"levels\":[{\"env\":\"room\",\"option\":{},\"table\":{}}]}",
			"DungeonEditor.Save to Asset");
		FriendsData.Initialize();
		FriendsData.LoadDungeon("rooms");
		FriendsData.ChangeLevel(0);
		Assert.False(FriendsData.IsRandomGeneratedLevel);
		Assert.Equal(JsonUtility.ToJson(field), JsonUtility.ToJson(FriendsData.CurrentField));
	}

	[Fact]
	public void EditorFieldDrawsTilesAndObjectsByTheirPathsAndLoadsThemBack()
	{
		Typed("EditorField.rows = 3", "EditorField.columns = 4");
		Host.Frame();
		// Tiles are reached by hierarchy path, row then column. The create lines add objects under
		// traps, items and charas before their members are set.
		Typed("EditorField/tiles/tile_0_0.EditorFieldTile.height = 32", "EditorField/tiles/tile_2_3.EditorFieldTile.height = 2",
			"EditorField/tiles/tile_2_3.EditorFieldTile.type = Rocky",
			"create EditorField/traps/Goal EditorFieldTrap", "EditorField/traps/Goal.EditorFieldTrap.trap.id = Goal",
			"EditorField/traps/Goal.QuarterObject.posQ = {\"x\":2,\"y\":1,\"z\":1}",
			"create EditorField/items/Bun EditorFieldItem", "EditorField/items/Bun.EditorFieldItem.item.id = Japariman",
			"EditorField/items/Bun.QuarterObject.posQ = {\"x\":1,\"y\":2,\"z\":1}",
			"create EditorField/charas/Ghost EditorFieldEnemy", "EditorField/charas/Ghost.EditorFieldEnemy.id.family = Ghost",
			"EditorField/charas/Ghost.EditorFieldEnemy.dir = UR", "EditorField/charas/Ghost.QuarterObject.posQ = {\"x\":2,\"y\":3,\"z\":2}",
			"EditorField.fieldName = room", "EditorField.Save Field");

		// Reopening gives an empty editor, so everything after this comes from room.json. The
		// second Load Field checks that loading twice does not duplicate objects.
		Open();
		// A second load replaces what the first one made.
		Typed("EditorField.fieldName = room", "EditorField.Load Field", "EditorField.Load Field");
		Host.Frame();
		// The loaded field is saved under a new name, and the two files must match as text,
		// showing the load kept everything.
		Typed("EditorField.fieldName = again", "EditorField.Save Field");
		var field = FieldFile.Load("again");
		Assert.Equal(File.ReadAllText("Assets/Resources/fields/room.json"), File.ReadAllText("Assets/Resources/fields/again.json"));
		// tile_0_0 is index 0 and tile_2_3 is 2 * 4 + 3 = 11; every other tile keeps height 1.
		Assert.Equal(new[] { 32, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2 }, field.heights);
		Assert.Equal(TileType.Rocky, field.types[11]);
		Assert.Equal((TrapID.Goal, new Vector3(2, 1, 1)), (field.traps[0].data.id, field.traps[0].posQ));
		Assert.Equal((ItemID.Japariman, new Vector3(1, 2, 1)), (field.items[0].data.id, field.items[0].posQ));
		Assert.Equal((EnemyFamily.Ghost, Direction.UR, new Vector3(2, 3, 2)), (field.enemys[0].id.family, field.enemys[0].direction, field.enemys[0].posQ));

		// Rows and columns swap: the 3 x 4 grid becomes 4 x 3.
		Typed("EditorField.Reverse RowCol", "EditorField.fieldName = turned", "EditorField.Save Field");
		field = FieldFile.Load("turned");
		Assert.Equal(3, field.columns);
		// The flat height order is unchanged after the swap; only columns becomes 3.
		Assert.Equal(new[] { 32, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2 }, field.heights);
	}

	[Fact]
	public void SaveDataEditorWritesAndReadsTheEncryptedFile()
	{
		Typed("SaveDataEditor.data.dungeon_id = story", "SaveDataEditor.data.level = 7", "SaveDataEditor.Save to local",
			"SaveDataEditor.data.level = 0", "SaveDataEditor.Load from local");
		// The level was typed as 0 before the load, so reading 7 proves the load replaced it.
		Assert.Equal(7, ((SaveData)Data("SaveDataEditor")).level);
		// The dungeon id must not appear in the written bytes as plain UTF-8 text.
		Assert.DoesNotContain("story", Encoding.UTF8.GetString(File.ReadAllBytes(root + "/data/data1.bin")));
		// SaveDataIO reads the same file without the editor, so the tool writes the game's own
		// format.
		Assert.True(SaveDataIO.Load("data1.bin", out SaveData save));
		Assert.Equal("story", save.dungeon_id);
	}

	[Fact]
	public void SystemSaveDataEditorWritesAndReadsTheEncryptedFile()
	{
		Typed("SystemSaveDataEditor.data.BgmVolume = 0.25", "SystemSaveDataEditor.data.ItemKnowns = Japariman", "SystemSaveDataEditor.Save to local",
			"SystemSaveDataEditor.data.BgmVolume = 1", "SystemSaveDataEditor.Load from local");
		Assert.Equal(0.25f, ((SystemSaveData.Body)Data("SystemSaveDataEditor")).BgmVolume);
		Assert.True(SaveDataIO.Load("systemdata.bin", out SystemSaveData.Body body));
		// The single name Japariman typed for ItemKnowns becomes an array of one ItemID.
		Assert.Equal(new[] { ItemID.Japariman }, body.ItemKnowns);
	}
}
