/*
 * Inspector context-menu commands that write the serialized SaveData field to the named file, or
 * read it back, through SaveDataIO.
 */
using UnityEngine;

public class SaveDataEditor : MonoBehaviour
{
	[SerializeField] private string SavePath = "data1.bin";
	[SerializeField] private SaveData data;

	[ContextMenu( "Save to local" )]
	void Save()
	{
		SaveDataIO.Save( SavePath, data );
	}

	[ContextMenu( "Load from local" )]
	void Load()
	{
		SaveDataIO.Load( SavePath, out data );
	}
}
