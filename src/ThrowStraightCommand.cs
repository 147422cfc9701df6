/*
 * Throws the selected item in a straight line. Fire turns the actor, locks an object mutex on the
 * phase timer, and lets a player speak a line if the context carries one. At the attack2 pose it
 * pops the item, places it just ahead and above, registers it and starts its flight. It waits on
 * every registered object before trying throw growth.
 */
using System.Collections;
using UnityEngine;


/// <summary>
/// 投げる
/// </summary>
public class ThrowStraightCommand : SingletonBehaviour<ThrowStraightCommand>, IActionCommand
{
	protected static ActionCommandCondition condition
		= new ActionCommandCondition(
			physical:ActionCommandCondition.Physical.skill
		);

	public string Name { get { return "投げる"; } }
	public bool UseTurn { get { return true; } }
	public bool CanDo(ThinkingChara actor, ActionContext context)
	{
		if (!condition.CanDo(actor, context)) return false;

		if (context.item == null || context.item.IsCursedEquiped) return false;
		if (context.item.id.IsFriends()) return false;

		return true;
	}

	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		actor.Rotate(context.dir);

		var mutex = new ObjectIdlingMutex();
		yield return mutex.Lock(DungeonEngine.ctrl.PhaseTimer);

		MessageType talk;
		// The line is spoken only when the "talk" parameter is present and the actor is a player.
		if (context.param.TryGet("talk", out talk))
		{
			var player = actor as PlayerChara;
			if (player != null)
			{
				yield return player.Call(talk, true, 0, true, CharaAction.stop);
			}
		}

		actor.DefeatedChara = null;

		yield return actor.ActionAsync(CharaAction.attack, 0,
			pose =>
			{
				if (pose == CharaAnimator.Pose.attack2)
				{
					DungeonEngine.se.Ring(actor, "throw");

					var item = PopThrowItem(actor, context.item);
					// Starts 0.45 of a cell forward and one unit up; facing R = 1, C = 0 moves
					// only x by 0.45.
					item.SetPosQ(
						context.posQ.x + context.dir.R() * 0.45f,
						context.posQ.y + context.dir.C() * 0.45f,
						context.posQ.z + 1
					);
					// Registered before the flight starts, so UnlockAndWait also covers the flying
					// object.
					mutex.Add(item);
					actor.ActionCoroutine(DungeonEngine.throwing.FlyStraight(item, context.dir, actor));
				}
			}
		);
		yield return mutex.UnlockAndWait();
		actor.TryGrowThrow();
	}
	
	/// <summary>
	/// 投げる事を想定してアイテムを取り出す
	/// </summary>
	public ItemObject PopThrowItem(ThinkingChara actor, Item item, bool forceAll = false)
	{
		// A separate-throw item loses one from enhance and a new one-count item with the same
		// dirtiness is thrown. The stack is erased only at zero: enhance 3 becomes 2 and stays,
		// while 1 becomes 0 and is erased. forceAll throws and erases the whole item.
		Item newItem = item;
		bool erase = true;
		if (item.id.IsSeparateThrow() && !forceAll)
		{
			item.enhance--;
			erase = item.enhance <= 0;
			newItem = new Item(){ id = item.id, enhance = 1, IsDirty = item.IsDirty };
		}
		if (erase)
		{
			var player = actor as PlayerChara;
			if (player != null)
			{
				player.PocketErase(item);
			}
			else
			{
				var enemy = actor as EnemyChara;
				// An enemy holds a single hand item, so clearing it is its erase.
				if (enemy != null) enemy.HandItem = null;
			}
		}

		return ItemFactory.Instance.CreateObject(newItem);
	}
}
