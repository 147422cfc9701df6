/*
 * Builds weighted draw tables for items, enemies, traps and blocks from a dungeon table and
 * environment. Each draw becomes placement data with a placeholder posQ that DungeonPopper later
 * resolves. Tables for missing lists stay null or empty, so every Random method can return null.
 */
using System;
using System.Linq;
using System.Collections.Generic;

public class PopRecipe
{
	readonly Recipe<ItemID>  items;
	readonly Recipe<EnemyID> enemys;
	readonly Recipe<TrapID>  traps;
	readonly Recipe<BlockID> blocks;

	public PopRecipe(DungeonTable table, int level, FieldEnv? env = null)
	{
		if (table.items != null)
		{
			bool notSnow = env != FieldEnv.Snow;
			// SnowBall keeps its weight only in the Snow environment; elsewhere, including a null
			// env, it gets weight 0.
			items = new Recipe<ItemID>(Array.ConvertAll(table.items, (ItemID item) => (!notSnow || item != ItemID.SnowBall) ? (item.Rate(), item) : (0, item)));
			// Adds CoinBag weighted to about 10% of the new total, e.g. a sum of 90 gets 10.
			items.AddRate(0.1f, ItemID.CoinBag);
		}

		if (table.enemys != null)
		{
			enemys = new Recipe<EnemyID>(Array.ConvertAll(table.enemys, (EnemyID enemy) => (enemy.Rate(), enemy)));
		}

		// Traps come from the environment's default recipe only when table.traps is set; a null
		// env uses the default FieldEnv value.
		var trapRecipe = table.traps ? env.GetValueOrDefault().DefaultTrapRecipe() : null;
		var blockRecipe = env.GetValueOrDefault().DefaultBlockRecipe();

		// 地下式トラップを降格して配布
		if (table.lower)
		{
			if (trapRecipe != null)
			{
				int idxSand = trapRecipe.FindIndex((r) => r.Item2 == TrapID.SandstarPond);
				if (idxSand >= 0)
				{
					// Half the SandstarPond weight, rounded down, goes to LowerPond, e.g. 9 splits
					// into 5 and 4.
					int oriRate = trapRecipe[idxSand].Item1;
					int rate = oriRate / 2;
					trapRecipe.Add((rate, TrapID.LowerPond));
					trapRecipe[idxSand] = (oriRate - rate, TrapID.SandstarPond);
				}
			}

			if (blockRecipe != null)
			{
				int idxSand = blockRecipe.FindIndex((r) => r.Item2 == BlockID.SandstarBlock);
				if (idxSand >= 0)
				{
					int oriRate = blockRecipe[idxSand].Item1;
					// 70%, rounded up, moves to LowerBlock and half of that is added as
					// LowestBlock, e.g. 10 becomes 3, 7 and 3, raising the total to 13.
					int rate = UnityEngine.Mathf.CeilToInt(oriRate * 0.7f);
					blockRecipe.Add((rate, BlockID.LowerBlock));
					blockRecipe.Add((rate / 2, BlockID.LowestBlock));
					blockRecipe[idxSand] = (oriRate - rate, BlockID.SandstarBlock);
				}
			}
		}

		traps = new Recipe<TrapID>(trapRecipe?.ToArray());
		blocks = new Recipe<BlockID>(blockRecipe?.ToArray());
	}

	// アイテムはDraw待ちデータにしない(即時使用)
	public ItemData RandomItem()
	{
		var item = items?.SelectRandom();
		// An item that is not poppable gives null rather than a redraw.
		if ((item == null) || !item.Value.IsPoppable())
		{
			return null;
		}

		return new ItemData() { data = ItemFactory.MakeRandomData(item.Value), posQ = FriendsApp.NullPosQ };
	}
	
	// 敵はDraw待ちデータにしない(即時使用)
	public EnemyData RandomEnemy()
	{
		var enemy = enemys?.SelectRandom();
		if (enemy == null)
		{
			return null;
		}
				
		return new EnemyData()
		{
			id = enemy.Value,
			posQ = FriendsApp.NullPosQ,
			direction = DirectionExt.Rand(),
			parameter = enemy.Value.DefaultParameter(),
			item = enemy != null ? enemy.Value.DefaultItem() : null,
		};
	}

	// トラップはDraw待ちデータにしない(即時使用)
	public TrapData RandomTrap()
	{
		var trap = traps?.SelectRandom();
		if (trap == null)
		{
			return null;
		}

		return new TrapData() { data = TrapFactory.MakeRandomData(trap.Value), posQ = FriendsApp.NullPosQ };
	}

	// ブロックはDraw待ちデータにしない(即時使用)
	public BlockData RandomBlock()
	{
		var block = blocks?.SelectRandom();
		if (block == null)
		{
			return null;
		}

		return new BlockData() { data = BlockFactory.MakeRandomData(block.Value), posQ = FriendsApp.NullPosQ };
	}

	class Recipe<T> where T : struct
	{
		RateTable<T> candidates = new RateTable<T>();
		/// <summary>
		/// When set, SelectRandom returns this value instead of drawing.
		/// </summary>
		public T? inspector; // デバッグ

		public Recipe((int Item1, T Item2)[] candidates)
		{
			// A null candidate list leaves an empty table.
			if (candidates == null)
			{
				return;
			}

			foreach (var c in candidates)
			{
				this.candidates.Add(c.Item1, c.Item2);
			}
		}

		// 任意のものが出ないようにしたいわけではない
		public void AddRate(float rate, T element)
		{
			// A rate of 1 or more is ignored, since rate / (1 - rate) gives no finite weight
			// there.
			if (rate >= 1f)
			{
				return;
			}

			// rate = add / (add + sum)
			int add = UnityEngine.Mathf.CeilToInt(candidates.SumRate * rate / (1f - rate));
			// Rounding up keeps the element's share at or above rate.
			candidates.Add(add, element);
		}

		public T? SelectRandom()
		{
			if (inspector != null)
			{
				return inspector;
			}

			return candidates.Random();
		}
	}
}
