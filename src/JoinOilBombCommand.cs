/*
 * A skill item that uses itself up, plays two overlapping jelly effects, and then runs Pocket.Join
 * on the user's pocket and on the carried character's pocket when that character is a PlayerChara.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JoinOilBombCommand : SingletonBehaviour<JoinOilBombCommand>, IActionCommand
{
	protected static ActionCommandCondition condition = new ActionCommandCondition(true, ActionCommandCondition.Physical.skill);

	public string Name
	{
		get
		{
			return "ごうせい";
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

		// The first effect runs without being waited on, and the second starts 0.2 seconds later
		// and is waited on. The two overlap, and Fire goes on when the second ends.
		player.StartCoroutine(EffectFactory.Instance.PopEffect(AnimationEffect.Jelly, player.R, player.C));
		yield return new WaitForSeconds(0.2f);
		yield return EffectFactory.Instance.PopEffect(AnimationEffect.Jelly, player.R, player.C);

		// The join runs after the used item has been erased, so that item is not part of it.
		player.Pocket.Join();
		var partner = player.GetLiftingChara() as PlayerChara;
		if (partner != null) partner.Pocket.Join();

		DungeonEngine.ui.NotifyAsync(NoticeType.JoinItem, player);
	}
}
