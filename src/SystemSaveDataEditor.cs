/*
 * Inspector menu commands to save or load a settings Body. The default path is the same file
 * SystemSaveData uses, so saving overwrites the game's settings.
 */
using UnityEngine;

public class SystemSaveDataEditor : MonoBehaviour
{
	[SerializeField] private string SavePath = "systemdata.bin";
	[SerializeField] private SystemSaveData.Body data;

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
