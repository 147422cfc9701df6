/*
 * Supplies help text through extension methods on game IDs, plus checks for what may be described.
 * Each table loads on its first lookup through MessageTextLoader and is cached in a static
 * dictionary. A key missing from its table returns the shared placeholder. Enemy hints are split
 * per family into per-level entries, and tile hints get a terrain-bonus line appended at load.
 */
using System.Collections.Generic;

public static class HelpExt
{
	/// <summary>
	/// Returned for any key that has no loaded text.
	/// </summary>
	private static string[] debugHelp = new string[]{
		"かりのヘルプですよ"
	};

	/// <summary>
	/// Situations with no ID of their own, looked up in the "helps" table.
	/// </summary>
	public enum ExtraHelp
	{
		Dark,
		OutOfRoom,
		Abyss,
		UnderStep,
		OverStep,
	}

	/// <summary>
	/// Each table stays null until the first Description call for its type, then holds the loaded
	/// data for the rest of the run.
	/// </summary>
	private static Dictionary<ExtraHelp, string[]> extraHelps = null;
	private static Dictionary<ItemID, string[]> itemHints = null;
	private static Dictionary<EnemyID, string[]> enemyHints = null;
	private static Dictionary<BlockID, string[]> blockHints = null;
	private static Dictionary<TrapID, string[]> trapHints = null;
	private static Dictionary<TileType, string[]> tileHints = null;

	public static string[] Description(this ExtraHelp help)
	{
		if (extraHelps == null)
		{
			extraHelps = MessageTextLoader.LoadHints<ExtraHelp>("helps");
		}
		if (!extraHelps.ContainsKey(help)) return debugHelp;
		return extraHelps[help];
	}

	public static string[] Description(this ItemID id)
	{
		if (itemHints == null)
		{
			itemHints = MessageTextLoader.LoadHints<ItemID>(
				"items"
			);
		}
		if (!itemHints.ContainsKey(id)) return debugHelp;
		return itemHints[id];
	}

	public static string[] Description(this EnemyID id)
	{
		if (enemyHints == null)
		{
			enemyHints = new Dictionary<EnemyID, string[]>();
			foreach (var arrays in MessageTextLoader.LoadHints<EnemyFamily>("enemys"))
			{
				foreach(var kv in MessageTextLoader.ArraySplit<EnemyID>(
					arrays.Value,
					line =>
					{
						// A line starting with "lv" opens a section for that family and level, so
						// "lv2" gives level 2; a suffix that is not an integer makes int.Parse
						// throw.
						if (!line.StartsWith("lv")) return null;
						int level = int.Parse(line.Substring(2));
						return (new EnemyID()
						{
							family = arrays.Key,
							level = level
						}, (string)null);
					},
					null)
				)
				{
					// Add throws if two sections share a family and level.
					enemyHints.Add(kv.Key, kv.Value);
				}
			}
		}
		if (!enemyHints.ContainsKey(id)) return debugHelp;
		return enemyHints[id];
	}

	public static bool Helpable(this ThinkingChara chara)
	{
		if (chara.IsGhost) return false;
		return true;
	}

	public static string[] Description(this BlockID id)
	{
		if (blockHints == null)
		{
			blockHints = MessageTextLoader.LoadHints<BlockID>(
				"blocks"
			);
		}
		if (!blockHints.ContainsKey(id)) return debugHelp;
		return blockHints[id];
	}

	public static string[] Description(this TrapID id)
	{
		if (trapHints == null)
		{
			trapHints = MessageTextLoader.LoadHints<TrapID>(
				"traps"
			);
		}
		if (!trapHints.ContainsKey(id)) return debugHelp;
		return trapHints[id];
	}

	public static bool Helpable(this TrapObject trap)
	{
		// Event and mine traps never get help; a hidable trap gets help only once it is found.
		switch (trap.Trap.id)
		{
		case TrapID.Event:
		case TrapID.MineItem:
		case TrapID.MineGoal:
			return false;
		}
		var hide = trap as IHidableTrap;
		if (hide != null && !hide.IsTrapFound) return false;
		return true;
	}

	public static string[] Description(this TileType type)
	{
		if (tileHints == null)
		{
			tileHints = MessageTextLoader.LoadHints<TileType>(
				"tiles"
			);
			foreach (var kv in tileHints)
			{
				// Runs once per load and edits each tile's last line in place. The format
				// "+#;-#;0" shows 10 as "+10%", -5 as "-5%" and 0 as "0%".
				kv.Value[kv.Value.Length - 1] += "\n地形ボーナス "
					+ TileExt.TileBonus(kv.Key).ToString("+#;-#;0") + "%";
			}
		}
		if (!tileHints.ContainsKey(type)) return debugHelp;
		return tileHints[type];
	}
}
