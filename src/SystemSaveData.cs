/*
 * Keeps the game-wide settings and unlock records in one Body, loaded after the first scene and
 * written to its own encrypted file through SaveDataIO. Each setting property except FennecCleared
 * and AraisanCleared updates Body and notifies listeners through SystemSaveEventDispatcher.
 * Nothing is written until Save is called. If no readable file exists, a default Body with one
 * known item and one known enemy is created and saved at once.
 */
using Category = System.String;
using Value = System.Single;
using System.Collections.Generic;
using UnityEngine;

public static class SystemSaveData
{
	[System.Serializable]
	public class Body
	{
		public bool SaveDelete = false;
		public bool FennecCleared = false;
		public bool AraisanCleared = false;
		public float BgmVolume = 1;
		public float SeVolume = 1;
		public bool UseGamepad = false;
		public int WindowRatio = 2;
		public int UseHelp = 99;
		public bool ShowKeyBind = true;
		public string UpDirection = "UR";
		public int MessageSpeed = 2;
		public List<ItemID> ItemKnowns = new List<ItemID>();
		public List<EnemyID> EnemyKnowns = new List<EnemyID>();
	}
	private static readonly string filepath = "systemdata.bin";
	/// <summary>
	/// Null until Load runs, and every accessor below reads it directly.
	/// </summary>
	private static Body body;

	/// <summary>
	/// Runs after the first scene loads, so the window size and the up direction are applied from
	/// the saved settings before play begins.
	/// </summary>
	[RuntimeInitializeOnLoadMethod( RuntimeInitializeLoadType.AfterSceneLoad )]
	private static void OnRuntimeMethodLoad()
	{
		Load();
		FriendsApp.SetWindowSize( WindowRatio );
		// Parsed ignoring case; a string that names no Direction member makes Enum.Parse throw.
		FriendsInput.config.UpDirection = (Direction)System.Enum.Parse( typeof(Direction), UpDirection, true );
	}

	public static Value BgmVolume { get { return body.BgmVolume; } set { body.BgmVolume = value; Notify( "BgmVolume" ); } }
	public static Value SeVolume { get { return body.SeVolume; } set { body.SeVolume = value; Notify( "SeVolume" ); } }
	public static int WindowRatio { get { return body.WindowRatio; } set { body.WindowRatio = value; Notify( "WindowRatio" ); } }
	public static int UseHelp { get { return body.UseHelp; } set { body.UseHelp = value; Notify( "UseHelp" ); } }
	public static bool ShowKeyBind { get { return body.ShowKeyBind; } set { body.ShowKeyBind = value; Notify( "ShowKeyBind" ); } }
	public static Category UpDirection { get { return body.UpDirection; } set { body.UpDirection = value; Notify( "UpDirection" ); } }
	public static int MessageSpeed { get { return body.MessageSpeed; } set { body.MessageSpeed = value; Notify( "MessageSpeed" ); } }
	public static bool SaveDelete { get { return body.SaveDelete; } set { body.SaveDelete = value; Notify( "SaveDelete" ); } }
	public static bool FennecCleared { get { return body.FennecCleared; } set { body.FennecCleared = value; } }
	public static bool AraisanCleared { get { return body.AraisanCleared; } set { body.AraisanCleared = value; } }

	// =======================================================
	public static bool GetItemKnown( ItemID item ) { return body.ItemKnowns.Contains(item); }

	/// <summary>
	/// Adds each item only once, and the change stays in memory until Save.
	/// </summary>
	public static void SetItemKnown( ItemID item )
	{
		if( GetItemKnown( item ) ) return;
		body.ItemKnowns.Add(item);
	}

	// =======================================================
	public static bool GetEnemyKnown( EnemyID enemy ) { return body.EnemyKnowns.Contains(enemy); }

	public static void SetEnemyKnown( EnemyID enemy )
	{
		if( GetEnemyKnown( enemy ) ) return;
		body.EnemyKnowns.Add(enemy);
	}

	// =======================================================
	public static bool UseGamepad { get { return body.UseGamepad; } set { body.UseGamepad = value; Notify( "UseGamepad" ); } }

	// =======================================================
	public static void Save()
	{
		// Falls back to defaults, so saving before any load still writes a complete Body.
		if( body == null ) body = new Body();
		SaveDataIO.Save( filepath, body );
	}

	private static void Load()
	{
		// On a missing or unreadable file, SaveDataIO leaves body null, which triggers the
		// defaults below.
		SaveDataIO.Load( filepath, out body );

		if( body == null )
		{
			body = new Body();
			SetItemKnown(ItemID.Japariman);
			SetEnemyKnown(new EnemyID { family = EnemyFamily.Zako, level = 0 });
			Save();
		}
	}

	/// <summary>
	/// Listeners receive the property name, which SoundPlayer.OnChanged compares against
	/// "BgmVolume" and "SeVolume".
	/// </summary>
	private static void Notify( string name ) { SingletonBehaviour<SystemSaveEventDispatcher>.Instance.DispatchChanged( name ); }
}
