using UnityEngine;

/// <summary>
/// The editor scene: the tools that Unity's editor runs from the inspector in play mode, each on its own
/// object, with their serialized fields as the scene holds them (Unity fills a serializable class field
/// with a new instance). The field editor's tiles take their sprites from the TileFactory beside it.
/// </summary>
public static class EditorScene
{
	public static void Build()
	{
		var field = Make.Obj("EditorField");
		var tiles = Inspector.Show(field.AddComponent<TileFactory>());
		tiles.tileTexture = Make.Texture(400, 180);
		tiles.tileEdgeTexture = Make.Texture(20, 20);
		tiles.tileMaterial = new Material(Shader.Find("Sprites/Default"));
		Inspector.Show(field.AddComponent<EditorField>());

		Inspector.Show(Make.Obj<DungeonEditor>("DungeonEditor")).dungeon = new DungeonData();
		Make.Set(Inspector.Show(Make.Obj<SaveDataEditor>("SaveDataEditor")), "data", new SaveData());
		Make.Set(Inspector.Show(Make.Obj<SystemSaveDataEditor>("SystemSaveDataEditor")), "data", new SystemSaveData.Body());
	}
}
