/*
 * Washes a pocket item in water, and only FriendsAraisan can do it. CanDo needs a water tile
 * holding nothing or only a mine trap, and an item that is not a friend. Fire melts a snowball
 * away. Any other item is soaked, fruit and bottles become known, and dirt is cleared, with a
 * different notice and pose depending on whether the item was dirty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WashCommand : SingletonBehaviour<WashCommand>, IActionCommand
{
	protected static ActionCommandCondition condition = new ActionCommandCondition(true, ActionCommandCondition.Physical.move);

	public string Name
	{
		get
		{
			return "あらう";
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
		if (!(actor is FriendsAraisan))
		{
			return false;
		}

		if (!condition.CanDo(actor, context)) return false;
		if (context.item == null || context.item.id.IsFriends()) return false;
		if (context.under.obj != null && !(context.under.obj is IMineTrap)) return false;
		if (!context.under.tile.Type.IsWater()) return false;

		return true;
	}

	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		var player = actor as PlayerChara;
		player.Action(CharaAction.footing);
		DungeonEngine.se.Ring(actor, "wash");
		yield return player.VibrateAnimation(1, 30);

		var item = context.item;
		// A snowball is erased before Soak, and nothing else happens to it.
		if (item.id == ItemID.SnowBall)
		{
			player.PocketErase(item);
			DungeonEngine.ui.NotifyAsync(NoticeType.ItemMelt, actor, item.DisplayName());
			yield break;
		}

		// Every item other than a snowball is soaked, clean or not.
		item.Soak();

		if (item.id.IsFruits() || item.id.IsBottle())
		{
			// あらってしめったら素性わかるかなって
			// スケベ本とかそういうのは別
			item.secret = false;
		}

		// Unlike CleanItemsCommand, washing clears only dirt and leaves curses as they are.
		if (item.IsDirty)
		{
			item.IsDirty = false;
			DungeonEngine.ui.NotifyAsync(NoticeType.ItemWashed, actor, item.DisplayName());

			yield return player.ActionAsync(CharaAction.happy, 0.25f);
		}
		else
		{
			DungeonEngine.ui.NotifyAsync(NoticeType.ItemCleaned, actor, item.DisplayName());

			yield return player.ActionAsync(CharaAction.stop, 0.25f);
		}
	}
}
