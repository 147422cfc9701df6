/*
 * A skill item that only the main character may use. Fire uses it up, waits for a bulb effect, and
 * then makes every secret item known in the user's pocket and in the carried character's pocket,
 * skipping the used item.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InspireBombCommand : SingletonBehaviour<InspireBombCommand>, IActionCommand
{
	protected static ActionCommandCondition condition = new ActionCommandCondition(true, ActionCommandCondition.Physical.skill);

	public string Name
	{
		get
		{
			return "しきべつ";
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
		// Any other character, such as the partner, cannot use this item.
		if (actor != DungeonEngine.ctrl.GetMainChara()) return false;

		return condition.CanDo(actor, context);
	}

	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		return Fire(actor as PlayerChara, context.item);
	}

	public IEnumerator Fire(PlayerChara player, Item item)
	{
		player.PocketErase(item);
		DungeonEngine.se.Ring(player, "pikon");
		yield return EffectFactory.Instance.PopEffect(AnimationEffect.Bulb, player.R, player.C, player.H + 1);

		KnownAll(player, item);
		// A carried character that is not a PlayerChara becomes null here and is skipped by
		// KnownAll.
		KnownAll(player.GetLiftingChara() as PlayerChara, item);

		DungeonEngine.ui.NotifyAsync(NoticeType.SetAllKnown, player);
	}

	private void KnownAll(PlayerChara player, Item item)
	{
		if (player == null) return;
		player.Pocket.ForEach((index, target) =>
		{
			if (target == null || target == item) return;
			// Only items still secret are passed to SetItemKnown.
			if (!target.IsSecret) return;

			DungeonEngine.ctrl.SetItemKnown(target);
		});
	}
}
