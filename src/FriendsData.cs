/*
 * Keeps the current save state in one static SaveData plus the loaded dungeon, and exposes both
 * through properties. ChangeLevel needs a dungeon from LoadDungeon; it picks the level, loads or
 * generates its field, and resets turn and light. Characters are restored from the save with
 * Restore and written back with SaveCharaData or HandoverCharaData, and Save writes everything to
 * data0.bin. Most members read Data without a null check, so Initialize must follow Reset before
 * they are used.
 */
using UnityEngine;


public static class FriendsData
{
	// Data Accessors

	public static string DungeonID => Data.dungeon_id;
	public static string DungeonName => Dungeon?.name;
	public static int Level => Data.level;
	public static DungeonLevel CurrentLevel => Dungeon?.levels[Data.level];
	public static bool IsEndingLevel => (Dungeon?.levels.Length == Data.level + 1);
	public static bool IsRandomGeneratedLevel => Data.IsRandomGeneratedLevel;
	public static bool IsCellienRoom {
		get => Data.IsCellienRoom;
		set => Data.IsCellienRoom = value;
	}
	public static FieldData CurrentField => Data.field;
	public static FieldEnv CurrentEnv => Data.env;
	public static int Depth => Data.depth;
	public static float Light {
		// A negative stored light means "use the current level's light"; ChangeLevel stores -1 to
		// return to that default.
		get => (0.0f <= Data.light) ? Data.light : CurrentLevel.light;
		set => Data.light = value;
	}

	public static PopRecipe PopRecipe { get; private set; } = null;

	public static int Turn => Data.turn;
	public static int TotalTurn => Data.totalTurn;

	public static Mode Mode => Data.is_fenec_mode ? Mode.Fennec : Mode.Araisan;
	/// <summary>
	/// Tolerates a null Data, as after Reset, by falling back to SafeDown.
	/// </summary>
	public static ClearState ClearState => Data?.clear_state ?? ClearState.SafeDown;
	public static bool DownByFall => ClearState == ClearState.MainFall || ClearState == ClearState.DoubleFall;
	public static bool IsAraisanFallen => (Mode == Mode.Araisan) ? Data.is_fallen : false;

	public static ItemDictionary ItemDict { get; private set; } = null;

	// Restore / Initialize / Reset
	static SaveData Data = new SaveData();
	static DungeonData Dungeon = null;

	public static void Initialize()
	{
		FriendsData.Initialize( new SaveData() );
	}

	public static void Initialize( SaveData data )
	{
		FriendsData.Data = data;
		// The dictionary is rebuilt only when the save holds entries; otherwise ItemDict keeps
		// whatever it held before.
		if( FriendsData.Data.itemDict != null && 0 < FriendsData.Data.itemDict.Count )
		{
			FriendsData.ItemDict = new ItemDictionary();
			FriendsData.RestoreItemDictionary();
		}
	}

	public static void Reset()
	{
		FriendsData.Data = null;
		FriendsData.Dungeon = null;
		FriendsData.PopRecipe = null;
		FriendsData.ItemDict = null;
	}

	public static void SetGameMode( Mode mode )
	{
		FriendsData.Data.is_fenec_mode = mode.IsFennec();
		// Araisan mode starts a fresh hardMode dictionary, discarding any previous one; Fennec
		// mode drops it.
		if( mode.IsAraisan() && FriendsApp.AraisanUnknownEnable )
		{
			FriendsData.ItemDict = new ItemDictionary();
			FriendsData.ItemDict.Init( ItemDictionary.Category.hardMode );
		}
		else
		{
			FriendsData.ItemDict = null;
		}
	}

	// Dungeon

	public static DungeonData LoadDungeon( string dungeon_id, bool withSave = true )
	{
		string text = FriendsUtil.LoadText( $"dungeons/{dungeon_id}" );
		if( text == null )
		{
			Debug.LogError( $"Dungeon file [{dungeon_id}] is not found!" );
			return null;
		}

		// Passing withSave as false loads the dungeon without recording its id in the save.
		if( withSave )
		{
			FriendsData.Data.dungeon_id = dungeon_id;
		}

		FriendsData.Dungeon = JsonUtility.FromJson<DungeonData>(text);
		return FriendsData.Dungeon;
	}

	// Field

	static FieldData LoadField( string field_name, int size, LevelOption option )
	{
		FieldData field = null;
		FriendsData.Data.IsRandomGeneratedLevel = false;
		FriendsData.Data.IsCellienRoom = false;

		// A name that parses as a FieldEnv (case-insensitive) skips file loading and generates a
		// field for that env. Any other name is loaded as a resource under fields/, and TryParse
		// leaves field_env at its default for it.
		if( !System.Enum.TryParse( field_name, true, out FieldEnv field_env ) )
		{
			string text = FriendsUtil.LoadText( $"fields/{field_name}" );
			if( text != null )
			{
				field = JsonUtility.FromJson<FieldData>(text);

				if( field.enemys != null )
				{
					System.Array.ForEach( field.enemys, e => e.parameter = e.id.DefaultParameter() );
				}
			}
			else
			{
				Debug.LogWarning( $"Field file [{field_name}] is not found!" );
			}
		}

		FriendsData.InitPopRecipe( field_env );

		if( field == null )
		{
			if( size == 0 )
			{
				// System.Random.Next excludes the upper bound, so a random size falls between 9
				// and 15.
				size = FriendsUtil.Rand( 9, 16 );
			}

			// Also reached when a named field file is missing; the field is then generated with
			// the default env.
			field = FieldFactory.Instance.GenerateField( field_env, size, option );
			FriendsData.Data.IsRandomGeneratedLevel = true;
		}

		FriendsData.SetField( field, field_env );
		return field;
	}

	public static void ChangeLevel( int level )
	{
		if ( 0 <= level )
		{
			// A level above the last one is clamped to it, and a negative level selects the last
			// one.
			FriendsData.Data.level = System.Math.Min( level, FriendsData.Dungeon.levels.Length - 1 );
		}
		else
		{
			FriendsData.Data.level = FriendsData.Dungeon.levels.Length - 1;
		}

		// Depth comes from the level data only for interior levels, tested on the requested level.
		// With 5 levels, ChangeLevel(2) uses levels[2].depth, while 0, 4, 9 or -1 give depth 0.
		if ( 0 < level && level < FriendsData.Dungeon.levels.Length - 1 )
		{
			FriendsData.Data.depth = FriendsData.CurrentLevel.depth;
		}
		else
		{
			FriendsData.Data.depth = 0;
		}

		FriendsData.LoadField( FriendsData.CurrentLevel.env, FriendsData.CurrentLevel.size, FriendsData.CurrentLevel.option );
		// Sets the turn to -1 and the light to -1; a light of -1 means the level's own light is
		// used.
		FriendsData.SetTurn( -1 );
		FriendsData.Light = -1; //default setting
	}

	public static void InitPopRecipe( FieldEnv? env = null )
	{
		// Uses the current level's table and index; when no env is given, it uses the env saved by
		// SetField.
		FriendsData.PopRecipe = new PopRecipe( FriendsData.CurrentLevel.table, FriendsData.Level, env ?? FriendsData.Data.env );
	}

	public static void SetTurn( int turn )
	{
		FriendsData.Data.turn = turn;
	}

	public static void SetField( FieldData field, FieldEnv env )
	{
		FriendsData.Data.field = field;
		FriendsData.Data.env = env;
	}


	public static void SetAraisanFallen( bool fallen )
	{
		FriendsData.Data.is_fallen = fallen;
	}

	// Chara (Story)

	public static void Restore( FriendsFenec fenec, FriendsAraisan araisan )
	{
		FriendsData.Restore_( fenec, FriendsData.Data.fennecData );
		FriendsData.Restore_( araisan, FriendsData.Data.araiData );

		// Both characters are placed before a lift is re-applied, and the Fennec record is checked
		// first, so at most one lift is restored.
		if( FriendsData.Data.fennecData?.isLifted ?? false )
		{
			araisan.LiftOn( fenec );
		}
		else if( FriendsData.Data.araiData?.isLifted ?? false )
		{
			fenec.LiftOn( araisan );
		}
	}

	static void Restore_( PlayerChara chara, PlayerCharaData data ) 
	{
		Vector3 pos = new Vector3( FriendsApp.NullPos, FriendsApp.NullPos, FriendsApp.NullPos );
		Direction direction = Direction.DL;

		// With no saved record, the character keeps its parameters and goes to the null position
		// facing DL.
		if( data != null )
		{
			chara.InitParameter( data.parameter );

			if( data.movePattern != null )
			{
				chara.MovePattern = data.movePattern;
			}
			else
			{
				chara.ResetMovePattern();
			}

			chara.Achieves = data.achieves;
			chara.Pocket = data.items;

			pos = data.quarter;
			direction = data.direction;
		}

		chara.SetPosQ( pos );
		chara.Rotate( direction );
	}

	public static void HandoverCharaData( FriendsFenec fenec, FriendsAraisan araisan )
	{
		if( FriendsData.Data.fennecData == null )
		{
			FriendsData.Data.fennecData = new PlayerCharaData();
		}
		FriendsData.SaveCharaData_( fenec, FriendsData.Data.fennecData, false );

		if( FriendsData.Data.araiData == null )
		{
			FriendsData.Data.araiData = new PlayerCharaData();
		}
		FriendsData.SaveCharaData_( araisan, FriendsData.Data.araiData, false );

		// Set Clear State

		if( !fenec.IsFallDown && !araisan.IsFallDown ) // No One fall down
		{
			FriendsData.Data.clear_state = ClearState.SafeDown;
			return;
		}

		// Partial save: position, lift state and move pattern are cleared, while direction,
		// parameters, achieves and items carry over.
		if( fenec.IsFallDown && araisan.IsFallDown ) // Both fall down
		{
			FriendsData.Data.clear_state = ClearState.DoubleFall;
			return;
		}

		// Partner fall down, or Main fall down

		ThinkingChara partner_chara = (FriendsData.Mode.IsFennec()) ? araisan : fenec;
		if( partner_chara.IsFallDown )
		{
			FriendsData.Data.clear_state = ClearState.PartnerFall;
			return;
		}

		// Main fall down
		FriendsData.Data.clear_state = ClearState.MainFall;
	}

	public static void ResetClearState()
	{
		FriendsData.Data.clear_state = ClearState.None;
	}

	public static void ResetClearStateForEvent( PlayerChara chara )
	{
		// Clears IsStayAbove and raises HP to 1 if it is zero or below; clear_state is left as it
		// is.
		chara.IsStayAbove = false;

		if ( chara.Parameter.HP.Value <= 0 )
		{
			chara.Parameter.HP.Value = 1;
		}
	}

	public static void SaveCharaData( FriendsFenec fenec, FriendsAraisan araisan )
	{
		if( FriendsData.Data.fennecData == null )
		{
			FriendsData.Data.fennecData = new PlayerCharaData();
		}
		FriendsData.SaveCharaData_( fenec, FriendsData.Data.fennecData, true );

		if( FriendsData.Data.araiData == null )
		{
			FriendsData.Data.araiData = new PlayerCharaData();
		}
		FriendsData.SaveCharaData_( araisan, FriendsData.Data.araiData, true );
	}

	static void SaveCharaData_( PlayerChara chara, PlayerCharaData data, bool isFull = true )
	{
		// Full saves record position, lift state and move pattern; partial ones store the null
		// position, no lift and no pattern.
		if( isFull )
		{
			data.quarter = chara.posQ;
			data.isLifted = chara.IsLifted();
			data.movePattern = chara.MovePattern;
		}
		else
		{
			data.quarter.Set( FriendsApp.NullPos, FriendsApp.NullPos, FriendsApp.NullPos );
			data.isLifted = false;
			data.movePattern = null;
		}
		data.direction = chara.Dir;

		data.parameter = chara.Parameter;
		data.achieves = chara.Achieves;
		data.items = chara.Pocket;
	}

	// KnownMap
	public static void SaveKnownMap( KnownMap knownMap )
	{
		knownMap.ToSerializableData( out FriendsData.Data.knowns );
	}

	public static void RestoreKnownMap( KnownMap knownMap )
	{
		knownMap.FromSerializableData( FriendsData.Data.knowns );
	}

	// ItemDict

	public static void SaveItemDictionary()
	{
		// Stores null when there is no dictionary, which RestoreItemDictionary and Initialize
		// treat like an empty list.
		FriendsData.Data.itemDict = FriendsData.ItemDict?.DictList;
	}

	public static void RestoreItemDictionary()
	{
		// An empty or missing saved list clears ItemDict instead of keeping an empty one.
		if( FriendsData.Data.itemDict != null && 0 < FriendsData.Data.itemDict.Count )
		{
			if( FriendsData.ItemDict == null )
			{
				FriendsData.ItemDict = new ItemDictionary();
			}

			FriendsData.ItemDict.DictList = FriendsData.Data.itemDict;
		}
		else
		{
			FriendsData.ItemDict = null;
		}
	}

	// Save / Load

	public static void Save()
	{
		SaveDataIO.Save( FriendsDataIO.kSaveFilename, FriendsData.Data );
	}

	public static void ClearSave()
	{
		SaveDataIO.Delete( FriendsDataIO.kSaveFilename );
	}

	// Totals
	public static void AddTotalTurn()
	{
		FriendsData.Data.totalTurn++;
	}
}

public static class FriendsDataIO
{
	public static readonly string kSaveFilename = "data0.bin";

	public static SaveData TryLoad()
	{
		if( SaveDataIO.Load( FriendsDataIO.kSaveFilename, out SaveData data ) )
		{
			return data;
		}

		return null;
	}
}
