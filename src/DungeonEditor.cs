/*
 * Editor helper that saves the dungeon field to a UTF-8 JSON file, or fills it from one, through
 * the component's context menu. It uses Unity's JsonUtility and the path jsonPath + jsonName +
 * ".json".
 */
using System.IO;
using System.Text;
using UnityEngine;

public class DungeonEditor : MonoBehaviour
{
    public string jsonName;
    public DungeonData dungeon;

    public string jsonPath = "Assets/Resources/dungeons/";

    [ContextMenu("Save to Asset")]
    private void Save()
    {
        var json = JsonUtility.ToJson(dungeon);
        // Overwrites any existing file. The folder must already exist, or the write throws.
        File.WriteAllText(jsonPath + jsonName + ".json", json, Encoding.UTF8);
        Debug.Log("Save dungeon: " + jsonPath + jsonName + ".json");
    }

    [ContextMenu("Load from Asset")]
    private void Load()
    {
        var json = File.ReadAllText(jsonPath + jsonName + ".json", Encoding.UTF8);
        // Replaces the whole dungeon object with a newly parsed one.
        dungeon = JsonUtility.FromJson<DungeonData>(json);
        Debug.Log("Load dungeon: " + jsonPath + jsonName + ".json");
    }
}
