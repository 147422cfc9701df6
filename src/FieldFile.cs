/*
 * Saves and loads FieldData as UTF-8 JSON via JsonUtility, in files named after the asset under a
 * fixed folder path.
 */
using System.IO;
using System.Text;
using UnityEngine;

public static class FieldFile

{
	public static string path = "Assets/Resources/fields/";

	public static void Save(string asset_name, FieldData data)
	{
		string json = JsonUtility.ToJson(data);
		File.WriteAllText(path + asset_name + ".json", json, Encoding.UTF8);
		Debug.Log("Save field: " + path + asset_name + ".json");
	}

	public static FieldData Load(string asset_name)
	{
		// File.ReadAllText throws if the file is missing. The relative path is resolved against
		// the process's working directory.
		string dataJson = File.ReadAllText(path + asset_name + ".json", Encoding.UTF8);
		FieldData data = JsonUtility.FromJson<FieldData>(dataJson);
		Debug.Log("Load field: " + path + asset_name + ".json");
		return data;
	}
}
