/*
 * Scatters enemies, items and traps over a given set of tiles. Each tile is rolled independently
 * for each kind against a rate, and any object TryPut refuses is removed. Placed enemies are set
 * to stalk the owner when one is given.
 */
using UnityEngine;

using System.Linq;
using System.Collections.Generic;
using QPos = System.ValueTuple<int, int>;

public class MonsterHouseFactory : SingletonBehaviour<MonsterHouseFactory>
{
	public void MakeBlackHoleHouse(HashSet<QPos> indexSet, PopRecipe popRecipe, PlayerChara owner)
	{
		MakeEnemyHouse(indexSet, FriendsData.PopRecipe, 0.3125f, owner);
		MakeItemHouse(indexSet, FriendsData.PopRecipe, 0.25f);
	}

	// 一定数の敵
	public void MakeMonsterHouse(HashSet<QPos> indexSet, PopRecipe popRecipe, PlayerChara owner)
	{
		// Small houses get denser: 50 tiles give scale 2 and an enemy rate of 0.375, while 100 or
		// more tiles clamp to 1 and 0.1875.
		float scale = Mathf.Clamp(100f / indexSet.Count, 1f, 2f);

		MakeEnemyHouse(indexSet, FriendsData.PopRecipe, scale * 3f / 16f, owner, 0.5f);
		MakeItemHouse(indexSet, FriendsData.PopRecipe, scale * 3f / 16f);
		MakeTrapHouse(indexSet, FriendsData.PopRecipe, scale * 2f / 16f);
	}

	void MakeEnemyHouse(HashSet<QPos> indexSet, PopRecipe popRecipe, float rate, PlayerChara owner, float levelDownRate = 0f)
	{
		foreach (var (r, c) in indexSet)
		{
			if (FriendsUtil.RandRatio() < rate)
			{
				var enemyData = popRecipe.RandomEnemy();
				if (enemyData == null)
				{
					continue;
				}

				// 敵数をへらす(けど強化)
				if ((enemyData.id.level > 0) && (levelDownRate > 0f) && (levelDownRate > FriendsUtil.RandRatio()))
				{
					enemyData.id.level--;
					enemyData.parameter = enemyData.id.DefaultParameter();
					enemyData.item = enemyData.id.DefaultItem();
				}

				// The TreasureHunter and MatatabiMember status flags are cleared on every house
				// enemy.
				enemyData.parameter.status &= ~(CharaStatus.TreasureHunter | CharaStatus.MatatabiMember);
				var enemy = SingletonMonoBehaviour<EnemyFactory>.Instance.CreateObject(enemyData);
				if (!DungeonEngine.ctrl.TryPut(enemy, r, c))
				{
					DungeonEngine.ctrl.RemoveObject(enemy);
				}
				else if (owner)
				{
					enemy.MovePattern.ChangeToStalking(owner, 1f);
				}
			}
		}
	}

	void MakeItemHouse(HashSet<QPos> indexSet, PopRecipe popRecipe, float rate)
	{
		foreach (var (r, c) in indexSet)
		{
			// Items and traps pass on a roll at or below rate, enemies only below it.
			if (FriendsUtil.RandRatio() <= rate)
			{
				var itemData = popRecipe.RandomItem();
				if (itemData == null)
				{
					continue;
				}

				var item = SingletonMonoBehaviour<ItemFactory>.Instance.CreateObject(itemData.data);
				if (!DungeonEngine.ctrl.TryPut(item, r, c))
				{
					DungeonEngine.ctrl.RemoveObject(item);
				}
			}
		}
	}

	void MakeTrapHouse(HashSet<QPos> indexSet, PopRecipe popRecipe, float rate)
	{
		foreach (var (r, c) in indexSet)
		{
			if (FriendsUtil.RandRatio() <= rate)
			{
				var trapData = popRecipe.RandomTrap();
				if (trapData == null)
				{
					continue;
				}

				var trap = SingletonMonoBehaviour<TrapFactory>.Instance.CreateTrap(trapData.data);
				if (!DungeonEngine.ctrl.TryPut(trap, r, c))
				{
					DungeonEngine.ctrl.RemoveObject(trap);
				}
			}
		}
	}
}
