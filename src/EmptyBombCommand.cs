using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bomb with no effect: it is only removed from the pocket and still costs a turn.
/// </summary>
public class EmptyBombCommand : SingletonBehaviour<EmptyBombCommand>, IActionCommand
{
	protected static ActionCommandCondition condition = new ActionCommandCondition(true, ActionCommandCondition.Physical.skill);

	public string Name
	{
		get
		{
			return "からぶり";
		}
	}

	public bool UseTurn
	{
		get
		{
			return true;
		}
	}

	public bool CanDo(ThinkingChara actor, ActionContext context)
	{
		return condition.CanDo(actor, context);
	}

	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		return Fire(actor as PlayerChara, context.item);
	}

	public IEnumerator Fire(PlayerChara player, Item item)
	{
		player.PocketErase(item);
		DungeonEngine.se.Ring(player, "pon");

		// Returning null gives the caller no coroutine to run; the removal has already happened.
		return null;
	}
}
