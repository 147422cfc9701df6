/*
 * Swaps the selected item with an item lying underfoot. After a short footing pause, a fear
 * reaction from PickUpCommand or a cursed-equip alert can end the swap. Otherwise the pocket entry
 * is replaced by the floor item, that object is removed, a notice is shown, and the old item is
 * rebuilt as an object and put down.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 足元とこうかん
/// </summary>
public class ExchangeCommand : SingletonBehaviour<ExchangeCommand>, IActionCommand
{
	protected static ActionCommandCondition condition
		= new ActionCommandCondition(
			determined:true,
			physical:ActionCommandCondition.Physical.move
		);

	public string Name { get { return "足元とこうかん"; } }
	public bool UseTurn { get { return true; } }
	public bool CanDo(ThinkingChara actor, ActionContext context)
	{
		if (!condition.CanDo(actor, context)) return false;

		if (context.under.obj == null) return false;
		if (!(context.under.obj is ItemObject)) return false;
		// Friends items cannot be swapped, and neither can an item that is itself the one
		// underfoot.
		if (context.item == null || context.item.id.IsFriends()) return false;

		if (context.itemOwner == ActionContext.ItemOwner.under) return false;

		return true;
	}

	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		var player = actor as PlayerChara;
		var newItem = context.under.obj as ItemObject;
		player.Action(CharaAction.footing);
		yield return new WaitForSeconds(0.25f);

		// A non-null result means the player refuses the item; running it ends Fire with nothing
		// swapped.
		var enumerator = PickUpCommand.Instance.FearReaction(player, newItem.Item);
		if (enumerator != null)
		{
			yield return enumerator;
			yield break;
		}

		if (context.item.IsCursedEquiped)
		{
			// A cursed equipped item cannot leave the pocket, so only the alert runs.
			yield return EquipOffCommand.Instance.AlertCurseOff(actor, context.item);
			yield break;
		}

		player.Pocket.Replace(context.item, newItem.Item);
		DungeonEngine.ctrl.RemoveObject(newItem);

		DungeonEngine.se.Ring(player, "get");
		player.Action(CharaAction.happy);
		DungeonEngine.ui.NotifyAsync(NoticeType.ExchangeItem, player, newItem.Item.FullName());

		ItemObject newObj = null;
		newObj = ItemFactory.Instance.CreateObject(context.item);
		// The released item is put at context.posQ.
		DungeonEngine.ctrl.TryPut(newObj, context.posQ.x, context.posQ.y);

		yield return new WaitForSeconds(0.25f);
		actor.AchievePickUp(newItem.Item.id);
	}
}
