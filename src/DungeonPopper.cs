/*
 * Populates a dungeon floor with its goal, the two player characters, enemies, blocks, items and
 * traps. Each comes from the field's fixed data when present, or is drawn from the PopRecipe
 * otherwise. Positions come from PopMap, and every placement goes through SetPosition or
 * TryRandomPut into DungeonEngine.ctrl.TryPut; the created object is removed again when it cannot
 * be placed. The goal must come first: PutGoalTrap sets goalPos, feeds its reachability map to
 * popMap, and on random floors resets popScale, which sizes every later random batch.
 * PopRandomEnemy, TryRandomPut and TryPopHouse reuse the same helpers for spawns during play.
 */
using UnityEngine;

using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Collections.Concurrent;

using QPos = System.ValueTuple<int, int>;
using PopIdentifier = System.ValueTuple<PopIdentifierPublisher, int>;

public class DungeonPopper
{
	readonly PopRecipe recipe;

	/// <summary>
	/// Number of PopMap draws tried before a random placement gives up.
	/// </summary>
	const int kRetryMax = 20;
	/// <summary>
	/// A non-forced random enemy is rejected at a distance of 8 or less from either player
	/// character, so it must land farther away.
	/// </summary>
	static int popDistance = 8;

	PopMap popMap;
	/// <summary>
	/// Scale fed to the DungeonCalculator batch sizes. It starts as ceil(sqrt(cell count)), e.g.
	/// 400 cells give 20, and random floors replace it in PutGoalTrap.
	/// </summary>
	int popScale;

	/// <summary>
	/// Created on first use by CheckBlockConnection and re-parsed for every block check.
	/// </summary>
	MovableMap recalcMap;
	/// <summary>
	/// Stays null until PutGoalTrap places the goal; CheckBlockConnection reads it without a check,
	/// so random blocks must be placed after the goal.
	/// </summary>
	QPos? goalPos;

	public DungeonPopper(FieldData field, PopRecipe recipe)
	{
		// Tile arrays are flat and row-major, so e.g. 600 types over 30 columns give 20 rows.
		var rows = field.types.Length / field.columns;
		popMap = new PopMap(rows, field.columns, field.heights, field.metaTypes);
		popScale = Mathf.CeilToInt(Mathf.Sqrt(field.types.Length));
		this.recipe = recipe;
	}

	// 全部放る場合
	public void PutObjects(FieldData field, PlayerChara fennec, PlayerChara araisan, bool pop, bool hardGoal)
	{
		// ゴールは一番最初
		PutGoalTrap(field.traps, hardGoal);

		// プレイヤー位置はランダム抽選の事前にゲット
		PutFriendsChara(fennec);
		PutFriendsChara(araisan);

		// A non-null fixed list always wins; pop only decides whether random batches are drawn
		// when a list is null.
		PutEnemys(field.enemys, pop);
		PutBlocks(field.blocks, pop);
		PutItems(field.items, pop);
		PutTraps(field.traps, pop);
	}

	public void PutFriendsChara(PlayerChara chara)
	{
		// Lifted or far-away characters are left exactly where they are.
		if (chara.IsLifted())
		{
			return;
		}

		if (chara.IsFarAway)
		{
			return;
		}

		var keepHeight = chara.H;

		if (chara.R < 0 || chara.C < 0) // 座標情報が不正
		{
			// force lets the fallback scan every normal position once 20 random draws have failed.
			TryRandomPut(chara, PopMap.Area.normal, false, true);
		}
		else
		{
			var floorPos = Vector3Int.RoundToInt(chara.posQ);
			SetPosition(chara, floorPos, PopMap.Area.normal);
		}

		// 壁際補正される前のHを利用する
		if (keepHeight == FriendsApp.NullPos)
		{
			// With no stored height the character is set 32 above the tile's ground height.
			chara.SetPosQ(h: (float)(32 + DungeonEngine.ctrl.GetHeight(chara.R, chara.C)));
		}
		else
		{
			chara.SetPosQ(h: (float)keepHeight);
		}
		chara.ResetPose(null);
	}

	// リサイクル目的で返す
	public EnemyChara PopRandomEnemy(bool force = false)
	{
		if (recipe == null)
		{
			return null;
		}

		// Whether to spawn at all is decided from the row count, the current character count,
		// force and the rate set through SetEnemyPopRate.
		if (!DungeonCalculator.EvalRandomPop(DungeonEngine.ctrl.Rows, DungeonEngine.ctrl.GetCharaCount(), force, enemyPopRate))
		{
			return null;
		}

		var enemyData = recipe.RandomEnemy();
		if (enemyData == null)
		{
			return null;
		}

		// スイマー対策
		PopMap.Area area = PopMap.Area.ground;
		// Swimmers draw from water tiles only when the map has any; otherwise they use ground.
		if (enemyData.parameter.moveType.HasFlag(MoveType.Swim) && popMap.HasWaterPosition())
		{
			area = PopMap.Area.water;
		}

		var playerPos = DungeonEngine.ctrl.GetFenecChara().posQ;
		var araigumaPos = DungeonEngine.ctrl.GetAraisanChara().posQ;
		for (int i = 0; i < kRetryMax; ++i)
		{
			var pos = popMap.GetPosition(area);
			if (pos == null)
			{
				break;
			}
			int r = pos.Value.index;
			int c = pos.Value.order;
			int h = DungeonEngine.ctrl.GetHeight(r, c);
			// プレイヤーから遠く、ほとんど明かりが届いていない位置
			if (!force && ((FriendsUtil.CalcDistance(playerPos, r, c, h) <= popDistance) || (FriendsUtil.CalcDistance(araigumaPos, r, c, h) <= popDistance)) || (DungeonEngine.ctrl.GetLighting(r, c) > 0.1))
			{
				continue;
			}

			// プレイヤーのポップと違って通routeで検索してないので空いていればOKとする
			if (!DungeonEngine.ctrl.IsFreeTile(r, c))
			{
				continue;
			}
			// Giving posQ a real tile makes PutEnemy take SetPosition's fixed-coordinate path
			// instead of a second random draw.
			enemyData.posQ = new Vector3Int(r, c, h);

			return PutEnemy(enemyData);
		}

		return null;
	}

	float enemyPopRate = 1f;

	/// <summary>
	/// Stored here and read only by PopRandomEnemy's EvalRandomPop call.
	/// </summary>
	public void SetEnemyPopRate(float rate)
	{
		enemyPopRate = rate;
	}

	// リサイクル目的で返す
	public Item MakeRandomItem()
	{
		return recipe.RandomItem()?.data;
	}

	// リサイクル目的で返す
	public bool TryRandomPut(QuarterObject obj, bool with_clear)
	{
		// Players and unknown kinds use normal, enemies and blocks use ground, traps and items use
		// notwater. Unlike PutEnemy, swimmers get no water area here.
		if (obj is PlayerChara)
		{
			return TryRandomPut(obj, PopMap.Area.normal, with_clear);
		}

		if (obj is EnemyChara)
		{
			return TryRandomPut(obj, PopMap.Area.ground, with_clear);
		}

		if (obj is TrapObject)
		{
			return TryRandomPut(obj, PopMap.Area.notwater, with_clear);
		}

		if (obj is ItemObject)
		{
			return TryRandomPut(obj, PopMap.Area.notwater, with_clear);
		}

		if (obj is BlockObject)
		{
			return TryRandomPut(obj, PopMap.Area.ground, with_clear);
		}

		return TryRandomPut(obj, PopMap.Area.normal, with_clear);
	}

	void PutGoalTrap(TrapData[] traps, bool hardGoal)
	{
		var map = new MovableMap();
		TrapData goalData = null;
		var mover = new MappingMover(3, 2);
		if (traps != null) // 固定地形
		{
			// Fixed layouts map reachability from the listed goal; with no goal in the list the
			// method returns, leaving goalPos null and popMap unchanged.
			goalData = Array.Find(traps, t => t.data.id == TrapID.Goal) as TrapData;
			if (goalData == null)
			{
				return;
			}
			map.Parse(DungeonEngine.ctrl, mover, Mathf.RoundToInt(goalData.posQ.x), Mathf.RoundToInt(goalData.posQ.y));
		}
		else // ランダム生成
		{
			int cur = 0;
			int max = 0;
			// Up to 100 candidate tiles are tried. Each is accepted when the share of walkable
			// tiles reachable from it beats a bar falling linearly from 25%, e.g. i=0 needs over
			// 25% and i=60 over 10%.
			for (int c = 100, i = 0; i < c; ++i)
			{
				var place = popMap.GetPosition(PopMap.Area.normal);
				if (place == null)
				{
					break;
				}
				int r = place.Value.index;
				int q = place.Value.order;
				map.Parse(DungeonEngine.ctrl, mover, r, q);
				(cur, max) = map.WalkableCount();
				if ((float)cur / max > 0.25f * (c - i) / c)
				{
					goalData = new TrapData()
					{
						data = new Trap() { id = TrapID.Goal },
						posQ = new Vector3(r, q, DungeonEngine.ctrl.GetHeight(r, q)),
					};
					if (hardGoal)
					{
						goalData.data.param = 1;
					}
					break;
				}
			}
			// cur comes from the last parsed candidate, e.g. 150 reachable tiles give 1 + 13 = 14.
			popScale = 1 + Mathf.CeilToInt(Mathf.Sqrt(cur));
		}

		var goal = PutTrap(goalData);
		// popMap takes the goal's reachability map, which later block checks compare against.
		popMap.Update(map);

		goalPos = (goal.R, goal.C);

		if (traps == null)
		{
			// Only random floors get warp traps.
			PutWarpTrap(map);
		}
	}

	void PutEnemys(EnemyData[] enemys, bool pop)
	{
		if (enemys != null)
		{
			foreach (var c in enemys)
			{
				PutEnemy(c);
			}

			return;
		}

		if (pop)
		{
			// Integer division: a maximum of 7 yields 3 draws, and null draws are not retried, so
			// fewer enemies may appear.
			int max = DungeonCalculator.EvalPopMaxChara(popScale) / 2;
			for (int i = 0; i < max; ++i)
			{
				EnemyData data = recipe.RandomEnemy();
				if (data != null)
				{
					PutEnemy(data);
				}
			}
		}
	}

	void PutBlocks(BlockData[] blocks, bool pop)
	{
		if (blocks != null)
		{
			foreach (var data in blocks)
			{
				PutBlock(data);
			}

			return;
		}

		// 数を増やすと生成テーブルでハネられるやつが出る
		if (pop)
		{
			// Same step limits as the goal mapping, so block checks compare like with like.
			var mover = new MappingMover(3, 2);
			int max = DungeonCalculator.EvalPopMaxBlock(popScale);
			for (int i = 0; i < max; ++i)
			{
				var data = recipe.RandomBlock();
				if (data == null)
				{
					continue;
				}
				var block = PutBlock(data);
				if (block == null)
				{
					continue;
				}

				// ブロックはつないだ後で再計算する
				if (!CheckBlockConnection(DungeonEngine.ctrl, mover, block.R, block.C))
				{
					DungeonEngine.ctrl.RemoveObject(block);
					continue;
				}
				else
				{
					popMap.ExcludePosition(block.R, block.C);
				}
			}
		}
	}

	void PutItems(ItemData[] items, bool pop)
	{
		if (items != null)
		{
			foreach (var c in items)
			{
				PutItem(c);
			}

			return;
		}

		if (pop)
		{
			int max = DungeonCalculator.EvalPopMaxItem(popScale);
			for (int i = 0; i < max; ++i)
			{
				var data = recipe.RandomItem();
				if (data != null)
				{
					PutItem(data);
				}
			}

			PutIslandItems();
		}
	}

	void PutIslandItems()
	{
		int i = 0;
		foreach (var (r, c) in popMap.GetIslandPositions())
		{
			// Every fifth island position (5th, 10th, ...) is skipped, so four of each five get an
			// item draw.
			if (++i % 5 == 0)
			{
				continue;
			}

			var data = recipe.RandomItem();
			if (data != null)
			{
				// Coordinates are written directly so PutItem takes the fixed path.
				data.posQ.x = r;
				data.posQ.y = c;
				data.posQ.z = DungeonEngine.ctrl.GetHeight(r, c);
				PutItem(data);
			}
		}
	}

	void PutTraps(TrapData[] traps, bool pop)
	{
		if (traps != null)
		{
			foreach (var c in traps)
			{
				// PutGoalTrap already placed the goal, so placing it here would duplicate it.
				if (c.data.id == TrapID.Goal)
				{
					continue;
				}
				PutTrap(c);
			}

			return;
		}

		if (pop)
		{
			int max = DungeonCalculator.EvalPopMaxTrap(popScale);
			for (int i = 0; i < max; ++i)
			{
				var data = recipe.RandomTrap();
				if (data != null)
				{
					PutTrap(data);
				}
			}
		}
	}

	void PutWarpTrap(MovableMap map)
	{
		// checks is shared across the whole scan, so each tile is examined once and joins at most
		// one region.
		var checks = new HashSet<QPos>();
		var queue = new Queue<QPos>();
		var area = new List<QPos>();
		// Adds a neighbour to the current region if it is in bounds, unvisited, not water and
		// needs the same move skill in map.
		void CollectSameArea(int r, int i, MovableMap.MoveSkill skill)
		{
			if (r < 0 || r >= popMap.rows) { return; }
			if (i < 0 || i >= popMap.columns) { return; }
			if (checks.Contains((r, i))) { return; }
			if (DungeonEngine.ctrl.GetTile(r, i)?.Type == TileType.Water) { return; }
			if (map.RequiredSkill(r, i) != skill) { return; }

			area.Add((r, i));
			checks.Add((r, i));
			queue.Enqueue((r, i));
		}

		for (int r = 0; r < popMap.rows; ++r)
		{
			for (int c = 0; c < popMap.columns; ++c)
			{
				if (!checks.Add((r, c))) { continue; }
				if (DungeonEngine.ctrl.GetTile(r, c)?.Type == TileType.Water) { continue;}
				MovableMap.MoveSkill skill = map.RequiredSkill(r, c);
				// Walk and never regions get no warp. Every other region, found by 4-way flood
				// fill, gets one warp trap attempted on a random tile of it.
				switch (skill)
				{
				case MovableMap.MoveSkill.walk:
				case MovableMap.MoveSkill.never:
					continue;
				}

				area.Clear();
				area.Add((r, c));
				queue.Enqueue((r, c));
				while (queue.Count > 0)
				{
					var (r0, c0) = queue.Dequeue();
					CollectSameArea(r0 +1, c0, skill);
					CollectSameArea(r0 -1, c0, skill);
					CollectSameArea(r0, c0 +1, skill);
					CollectSameArea(r0, c0 -1, skill);
				}

				var next = area[FriendsUtil.Rand(0, area.Count)];
				var trapData = new TrapData()
				{
					data = new Trap() { id = TrapID.Warp, found = true },
					posQ = new Vector3(next.Item1, next.Item2, DungeonEngine.ctrl.GetHeight(next.Item1, next.Item2)),
				};
				PutTrap(trapData);
			}
		}
	}

	EnemyChara PutEnemy(EnemyData enemy)
	{
		var enemyChara = SingletonMonoBehaviour<EnemyFactory>.Instance.CreateObject(enemy);
		PopMap.Area area;
		// The area matters only when enemy.posQ has a negative row or column and SetPosition falls
		// back to a random draw.
		if (enemyChara.MoveType.HasFlag(MoveType.Swim) && popMap.HasWaterPosition())
		{
			area = PopMap.Area.water;
		}
		else
		{
			area = PopMap.Area.ground;
		}

		if (!SetPosition(enemyChara, Vector3Int.RoundToInt(enemy.posQ), area))
		{
			// On failure the just-created object is removed and null returned.
			DungeonEngine.ctrl.RemoveObject(enemyChara);
			return null;
		}
		enemyChara.ResetPose(null);
		return enemyChara;
	}

	BlockObject PutBlock(BlockData block)
	{
		var blockObj = SingletonMonoBehaviour<BlockFactory>.Instance.CreateObject(block.data);
		if (!SetPosition(blockObj, Vector3Int.RoundToInt(block.posQ), PopMap.Area.normal))
		{
			DungeonEngine.ctrl.RemoveObject(blockObj);
			return null;
		}
		return blockObj;
	}

	ItemObject PutItem(ItemData item) 
	{
		var itemObj = SingletonMonoBehaviour<ItemFactory>.Instance.CreateObject(item.data);
		if (!SetPosition(itemObj, Vector3Int.RoundToInt(item.posQ), PopMap.Area.notwater))
		{
			DungeonEngine.ctrl.RemoveObject(itemObj);
			return null;
		}
		return itemObj;
	}

	TrapObject PutTrap(TrapData trap)
	{
		var trapObj = SingletonMonoBehaviour<TrapFactory>.Instance.CreateTrap(trap.data);
		if (!SetPosition(trapObj, Vector3Int.RoundToInt(trap.posQ), PopMap.Area.notwater))
		{
			DungeonEngine.ctrl.RemoveObject(trapObj);
			return null;
		}
		return trapObj;
	}

	bool SetPosition(QuarterObject obj, Vector3Int pos, PopMap.Area area)
	{
		if (obj == null)
		{
			return false;
		}

		// 現在のポジに存在したなら、いて良い分の他の座標チェックを除外する
		if (obj.R >= 0 && obj.C >= 0)
		{
			// Releasing the current occupancy first keeps the object's own tile from blocking its
			// new placement.
			DungeonEngine.ctrl.ClearOccupy(obj);
		}

		bool ret = false;
		int r = pos.x;
		int c = pos.y;
		if (r < 0 || c < 0)
		{
			// A negative row or column means no fixed position, so a random tile of area is drawn.
			ret = TryRandomPut(obj, area);
		}
		else
		{
			ret = DungeonEngine.ctrl.TryPut(obj, r, c);
			// The full position, height included, is applied only when z is zero or below;
			// otherwise posQ is left as TryPut left it.
			if (pos.z <= 0)
			{
				obj.SetPosQ(pos);
			}
		}

		if (!ret)
		{
			Debug.LogWarning($"TryPut must be success. {obj} ({r},{c})");
		}

		return ret;
	}

	bool TryRandomPut(QuarterObject obj, PopMap.Area area, bool with_clear = false, bool force = false)
	{
		// Up to 20 random draws; with force, the fallback then tries every normal position in
		// order before giving up.
		for (int i = 0; i < kRetryMax; ++i)
		{
			var pos = popMap.GetPosition(area);
			if (pos == null)
			{
				break;
			}
			if (DungeonEngine.ctrl.TryPut(obj, pos.Value.index, pos.Value.order, with_clear))
			{
				return true;
			}
		}

		if (force)
		{
			foreach (var (r, c) in popMap.GetNormalPositions())
			{
				if (DungeonEngine.ctrl.TryPut(obj, r, c, with_clear))
				{
					return true;
				}
			}
		}

		Debug.LogWarning($"No place for {obj}");
		return false;
	}

	bool CheckBlockConnection(IDungeonFielder fielder, IQuarterMovable mover, int r, int c)
	{
		if (recalcMap == null)
		{
			recalcMap = new MovableMap();
		}

		// Reachability is re-parsed from the goal with the new block already standing.
		recalcMap.Parse(DungeonEngine.ctrl, mover, goalPos.Value.Item1, goalPos.Value.Item2);

		foreach (var dir in DirectionExt.EachDir(Direction.DL))
		{
			int r0 = r + dir.R();
			int c0 = c + dir.C();
			// Only in-bounds neighbours are compared with the skill popMap recorded there.
			if ((0 <= r0) && (r0 < fielder.Rows) && (0 <= c0) && (c0 < fielder.Columns))
			{
				var skill = recalcMap.RequiredSkill(r0, c0);
				if (!popMap.IsRequiredSkill(r0, c0, skill))
				{
					// 経路をひとつ失うブロックをツナがない
					return false;
				}
			}
		}

		return true;
	}

	public bool TryPopHouse(bool house, bool lost)
	{
		// EvalMonsterHouse decides whether a house forms; when it does, every normal position
		// becomes a candidate house tile.
		if (house && DungeonCalculator.EvalMonsterHouse(lost))
		{
			var houseIdx = new HashSet<QPos>(popMap.GetNormalPositions());
			SingletonBehaviour<MonsterHouseFactory>.Instance.MakeMonsterHouse(houseIdx, recipe, DungeonEngine.ctrl.GetMainChara());

			return true; 
		}
		else if (lost)
		{
			// Otherwise a lost floor forces three spawn attempts, each of which may still fail;
			// false tells the caller no house was made.
			for (int i = 0; i < 3; ++i)
			{
				PopRandomEnemy(force:true);
			}
		}

		return false;
	}

	class MappingMover : IQuarterMovable
	{
		/// <summary>
		/// Fixed walker that knows every tile and treats no trap as dangerous, used only for
		/// reachability mapping; up and down become UpStep and DownStep.
		/// </summary>
		public MappingMover(int up, int down) { UpStep = up; DownStep = down; }
		public int UpStep { get; }
		public int DownStep { get; }

		public int UpAttack => 2;
		public int DownAttack => 2;
		public MoveType MoveType => MoveType.Walk;
		public float GetKnown(int r, int c) => 1f;
		public bool IsDanger(Trap trap) => false;
	}
}

internal static class DungeonPopperExt
{
	// DungeonRouteScoreの2次元配列をIndex値で出す
	public static HashSet<int> ToValidIndex(this DungeonRouteScoreMap scores)
	{
		var set = new HashSet<int>();
		for (int r = 0; r < scores.rows; ++r)
		{
			for (int c = 0; c < scores.columns; ++c)
			{
				if (scores[r, c].turn != DungeonRouteScore.InvalidTurn)
				{
					// Flattens row-major, e.g. with 30 columns (2, 5) becomes 65; only cells whose
					// turn is valid are kept.
					set.Add(r * scores.columns + c);
				}
			}
		}
		return set;
	}
}
