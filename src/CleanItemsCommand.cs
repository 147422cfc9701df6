/*
 * Uses up a skill item, plays a ring of particles around the user, and then clears one bad state
 * from the other items in the user's pocket and in the pocket of the character the user carries.
 * Fire takes a turn and yields once per frame, so callers run it as a coroutine. The used item is
 * erased first, and CleanAll also skips it by reference.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CleanItemsCommand : SingletonBehaviour<CleanItemsCommand>, IActionCommand
{
	protected static ActionCommandCondition condition = new ActionCommandCondition(true, ActionCommandCondition.Physical.skill);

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

		var from = player.posQ;
		player.Action(CharaAction.happy);
		DungeonEngine.se.Ring(player, "bukubuku");

		// The ring starts at the angle the user faces. MoveTowards adds PI/9 each frame until it
		// reaches 3*PI, so a start of 0 takes 27 frames and goes round the 0.4 radius one and a
		// half times.
		var radian = Mathf.Atan2(player.Dir.C(), player.Dir.R());
		var pos = from;
		while (radian < Mathf.PI * 3)
		{
			pos.x = from.x + 0.4f * Mathf.Cos(radian);
			pos.y = from.y + 0.4f * Mathf.Sin(radian);
			var sandstar = SandstarFactory.Instance.PopSandStar(pos, SandstarSize.Large);
			sandstar.life = 2f;
			sandstar.speed = 1f;

			radian = Mathf.MoveTowards(radian, Mathf.PI * 3, Mathf.PI / 9f);
			yield return null;
		}
		DungeonEngine.se.Ring(player, "bukubuku");

		CleanAll(player, item);
		// The as cast gives null when the carried character is not a PlayerChara, and CleanAll
		// returns early for null.
		CleanAll(player.GetLiftingChara() as PlayerChara, item);

		yield return new WaitForSeconds(0.5f);
		DungeonEngine.ui.NotifyAsync(NoticeType.ItemAllWashed, player);
	}

	private void CleanAll(PlayerChara player, Item item)
	{
		if (player == null) return;

		player.Pocket.ForEach((index, target) =>
		{
			if (target == null || target == item) return;

			// Only one flag is cleared per item on each use. An item that is both dirty and cursed
			// loses only the dirt and stays cursed.
			if (target.IsDirty) target.IsDirty = false;
			else if (target.IsCursed) target.IsCursed = false;
		});
	}
}
