/*
 * Defines the per-run save record that SaveDataIO writes as JSON: level position, turn counters,
 * field data, both player characters and the item name mapping.
 */
using Id = System.String;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SaveData
{
	/// <summary>
	/// Filled from the app version at construction; JsonUtility replaces it with the stored value
	/// on load.
	/// </summary>
	public int version = FriendsApp.GetVersion();
	public Id dungeon_id;
	public int level;
	public int depth;
	public int totalTurn;
	public float light = -1;
	public int turn = -1;
	public bool is_fenec_mode = true;
	public bool is_fallen;
	public ClearState clear_state;
	public FieldData field;
	public FieldEnv env;
	public bool IsRandomGeneratedLevel = true;
	public bool IsCellienRoom;

	// キャラクターセーブデータ
	public PlayerCharaData fennecData;
	public PlayerCharaData araiData;

	public KnownMap.SerializableData knowns;

	// アイテムネームマップ
	public List<ItemMapping> itemDict;
}

[Serializable]
public class PlayerCharaData
{
	public Vector3 quarter;
	public Direction direction;
	public CharaParameter parameter;
	public MovePattern movePattern;
	public PlayerAchieves achieves;
	public ItemPocket items;
	public bool isLifted;
}

/// <summary>
/// One id-to-name pair; SaveData keeps a list of these because JsonUtility does not serialize
/// Dictionary.
/// </summary>
[Serializable]
public class ItemMapping
{
	public ItemID id;
	public string name;
}
