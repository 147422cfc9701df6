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
	readonly string root = Path.Combine(Path.GetTempPath(), "editor-tools-" + Guid.NewGuid().ToString("N"));
	readonly string cwd = Directory.GetCurrentDirectory();
	readonly string resources = System.Environment.GetEnvironmentVariable("FRIENDS_RESOURCES");
	readonly string data = System.Environment.GetEnvironmentVariable("FRIENDS_DATA_PATH");

	public EditorToolTests()
	{
		Directory.CreateDirectory(root + "/Assets/Resources/dungeons");
		Directory.CreateDirectory(root + "/Assets/Resources/fields");
		System.Environment.SetEnvironmentVariable("FRIENDS_RESOURCES", root + "/Assets/Resources");
		System.Environment.SetEnvironmentVariable("FRIENDS_DATA_PATH", root + "/data");
		Directory.SetCurrentDirectory(root);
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
		Directory.Delete(root, true);
	}

	static void Typed(params string[] lines)
	{
		foreach (var line in lines) Assert.True(Inspector.Handle(line), line);
	}

	static object Data(string component) => Inspector.Find(component).GetType().GetField("data", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Inspector.Find(component));

	[Fact]
	public void DungeonEditorLoadsBackWhatItSaved()
	{
		Typed("DungeonEditor.jsonName = test",
			"DungeonEditor.dungeon = {\"name\":\"Test\",\"levels\":[{\"env\":\"Green\",\"size\":9,\"option\":{\"pop\":true},\"events\":[{\"file\":\"e\",\"turn\":0}],\"table\":{\"items\":[],\"enemys\":[]}}]}",
			"DungeonEditor.dungeon.levels[0].depth = 12",
			"DungeonEditor.Save to Asset");
		var editor = (DungeonEditor)Inspector.Find("DungeonEditor");
		string saved = JsonUtility.ToJson(editor.dungeon);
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
		Assert.Equal(12, field.types.Length);
		Assert.All(field.heights, h => Assert.Equal(1, h));
		Assert.All(field.types, t => Assert.Equal(TileType.Water, t));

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
	public void SaveDataEditorWritesAndReadsTheEncryptedFile()
	{
		Typed("SaveDataEditor.data.dungeon_id = story", "SaveDataEditor.data.level = 7", "SaveDataEditor.Save to local",
			"SaveDataEditor.data.level = 0", "SaveDataEditor.Load from local");
		Assert.Equal(7, ((SaveData)Data("SaveDataEditor")).level);
		Assert.DoesNotContain("story", Encoding.UTF8.GetString(File.ReadAllBytes(root + "/data/data1.bin")));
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
		Assert.Equal(new[] { ItemID.Japariman }, body.ItemKnowns);
	}
}
