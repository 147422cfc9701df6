/*
 * Picks up the item object under the actor. DigCommand also uses PickUpItem for dug items, passing
 * visibleItem as false and a failAction. The fear-of-fire check comes first, then the pocket add.
 * The lying owner is removed only when the add succeeds, and failAction runs on either kind of
 * failure.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PickUpCommand : SingletonBehaviour<PickUpCommand>, IActionCommand
{
	protected static ActionCommandCondition condition = new ActionCommandCondition(true, ActionCommandCondition.Physical.move);

	public string Name
	{
		get
		{
			return "拾う";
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
		if (!condition.CanDo(actor, context)) return false;

		if (context.under.obj == null) return false;
		if (!(context.under.obj is ItemObject)) return false;

		return true;
	}

	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		var player = actor as PlayerChara;
		var lying = context.under.obj as ItemObject;

		return PickUpItem(player, lying.Item, lying);
	}

	/// <summary>
	/// 拾う/ひらうアクションコマンド共通ルーチン
	/// </summary>
	public IEnumerator PickUpItem(PlayerChara player, Item item, LyingObject owner,
		bool visibleItem = true, System.Action failAction = null)
	{
		player.Action(CharaAction.footing);
		yield return new WaitForSeconds(0.18f);

		// A burning item is refused unless BrownBear is equipped. The owner stays on the tile, and
		// the caller's failAction runs before the fear reaction plays.
		var reaction = FearReaction(player, item);
		if (reaction != null)
		{
			failAction?.Invoke();
			yield return reaction;
			yield break;
		}

		if (player.Pocket.Add(item, true))
		{
			DungeonEngine.se.Ring(player, "get");
			player.Action(CharaAction.happy);

			DungeonEngine.ctrl.RemoveObject(owner);

			// Dug items (visibleItem false) use the found-item and found-but-full notices.
			DungeonEngine.ui.NotifyAsync(visibleItem ? NoticeType.GetItem : NoticeType.FoundItem,
				player, item.FullName());
			yield return new WaitForSeconds(0.2f);

			player.AchievePickUp(item.id);
		}
		else
		{
			// On a full pocket the owner also stays put, and failAction lets a caller such as
			// DigCommand put a replacement object there.
			failAction?.Invoke();
			DungeonEngine.ui.NotifyAsync(visibleItem ? NoticeType.FullPocket : NoticeType.FoundButFull,
				player, item.FullName());
		}
	}

	public IEnumerator FearReaction(PlayerChara player, Item item)
	{
		// Null means there is no fear, and PickUpItem reads it as permission to go on.
		if (item.GetFire() <= 0) return null;
		if (player.FindEquiped(ItemID.BrownBear) != null) return null;

		DungeonEngine.ui.NotifyAsync(NoticeType.AfraidOfFire, player);
		return player.ActionAsync(CharaAction.damagekeep, 0.5f);
	}
}
