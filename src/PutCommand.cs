/*
 * Puts a pocket item down on the empty tile under the actor. CanDo needs nothing on the tile and
 * an item that is not a friend and did not come from the tile itself. Fire hands equipped cursed
 * items to EquipOffCommand's alert and keeps them. Any other item is erased from the pocket and
 * put on the tile as a new object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PutCommand : SingletonBehaviour<PutCommand>, IActionCommand
{
	protected static ActionCommandCondition condition = new ActionCommandCondition(true, ActionCommandCondition.Physical.move);

	public string Name
	{
		get
		{
			return "置く";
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

		if (context.under.obj != null) return false;
		if (context.item == null || context.item.id.IsFriends()) return false;
		if (context.itemOwner == ActionContext.ItemOwner.under) return false;

		return true;
	}

	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		var player = actor as PlayerChara;
		player.Action(CharaAction.footing);

		yield return new WaitForSeconds(0.25f);

		// This check runs after the wait, and a cursed equipped item stays in the pocket.
		if (context.item.IsCursedEquiped)
		{
			yield return EquipOffCommand.Instance.AlertCurseOff(actor, context.item);
			yield break;
		}

		player.PocketErase(context.item);

		var obj = SingletonMonoBehaviour<ItemFactory>.Instance.CreateObject(context.item);
		if (!DungeonEngine.ctrl.TryPut(obj, context.posQ.x, context.posQ.y))
		{
			Debug.Log("object count is deleted.");
		}
	}
}
