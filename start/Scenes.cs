using System;
using System.Linq;
using UnityEngine;

/// <summary>Every scene and prefab that the code loads by name, with its builder (what the scene files would be).</summary>
public static class Scenes
{
	public static readonly (string name, Action build)[] List = {
		("TitleScene", TitleScene.Build),
		("DungeonScene", DungeonScene.Build),
		("GameOverScene", GameOverScene.Build),
		("ModeMenu", ModeMenuScene.Build),
		("OptionMenu", OptionMenuScene.Build),
		("HelpMenu", HelpMenuScene.Build),
		("KeyConfigMenu", KeyConfigMenuScene.Build),
		("PauseMenu", PauseMenuScene.Build),
		("ResultMenu", ResultMenuScene.Build),
	};

	public static readonly (string path, Func<GameObject> build)[] PrefabList = {
		("prefabs/Curtain Canvas", Prefabs.Curtain),
		("prefabs/Sound Player", Prefabs.SoundPlayer),
	};

	public static void RegisterAll()
	{
		foreach (var (name, build) in List) Host.RegisterScene(name, build);
		foreach (var (path, build) in PrefabList.Concat(DungeonPrefabs.List)) Host.RegisterPrefab(path, build);
	}
}
