/*
 * A skill item that uses itself up, plays a fog effect at the user's position, and then makes
 * every ThinkingChara stalk the user and wakes any that are asleep. It also sets the enemy pop
 * rate to 1.5 before the notice is shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SmellBombCommand : SingletonBehaviour<SmellBombCommand>, IActionCommand
{
	protected static ActionCommandCondition condition = new ActionCommandCondition(true, ActionCommandCondition.Physical.skill);

	public string Name
	{
		get
		{
			return "においをはなつ";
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
		yield return null;

		DungeonEngine.se.Ring(player, "smoke");
		yield return EffectFactory.Instance.SmellFogEffect(player.posQ);

		DungeonEngine.ctrl.ForEachChara((obj) =>
		{
			// Characters that are not ThinkingChara are skipped.
			var npc = obj as ThinkingChara;
			if (npc != null)
			{
				npc.MovePattern.ChangeToStalking(player, 1f);
				if (npc.IsSleep) npc.IsSleep = false;
			}
		});
		// The rate is set to the fixed value 1.5, not multiplied, so using a second one gives the
		// same rate.
		DungeonEngine.ctrl.SetEnemyPopRate(1.5f);

		yield return new WaitForSeconds(0.5f);
		DungeonEngine.ui.NotifyAsync(NoticeType.EnemyFocused, player);
	}
}
