/*
 * Digs at the actor's feet. CanDo turns down water tiles and any object other than a mine trap
 * that has not been found. Fire then checks what lies on the tile in a fixed order: mined goal,
 * mined item, item object, other trap, bare tile. Depending on what it finds, it reveals a goal,
 * hands an item to PickUpCommand.PickUpItem, springs a trap, or reports that nothing was found. If
 * nothing turns up once the turn is over, the actor drops through a fall trap made on the spot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DigCommand : SingletonBehaviour<DigCommand>, IActionCommand
{
	protected static ActionCommandCondition condition
		= new ActionCommandCondition(true, ActionCommandCondition.Physical.move);

	public string Name
	{
		get
		{
			return "ほる";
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
		if (context.under.tile.Type.IsWater()) return false;
		if (context.under.obj != null)
		{
			// Only mine traps may lie under the digger, and a hidable one counts only while it is
			// still unfound.
			if (!(context.under.obj is IMineTrap)) return false;
			var hidable = context.under.obj as IHidableTrap;
			if (hidable != null && hidable.IsTrapFound) return false;
		}

		return true;
	}

	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		var player = actor as PlayerChara;
		player.Action(CharaAction.footing);
		DungeonEngine.se.Ring(actor, "gasagasa");
		yield return player.VibrateAnimation(1, 14);

		// FriendsAraisan fails half the time, before the tile is looked at.
		if (player is FriendsAraisan)
		{
			if (FriendsUtil.RandBool(50))
			{
				DungeonEngine.ui.NotifyAsync(NoticeType.NoDigged, player);
				yield return new WaitForSeconds(0.2f);
				yield break;
			}
		}

		var lying = DungeonEngine.ctrl.GetLyingAt(context.posQ.x, context.posQ.y);
		var goalMissFound = lying as TrapMineGoal;
		if (goalMissFound != null)
		{
			// The buried goal is swapped for a real trap built from MinedGoal in the same cell,
			// and that trap is then marked as found.
			var found = SingletonMonoBehaviour<TrapFactory>.Instance.CreateTrap(goalMissFound.MinedGoal);
			DungeonEngine.ctrl.RemoveObject(goalMissFound);
			DungeonEngine.ctrl.TryPut(found, context.posQ.x, context.posQ.y);

			found.OnBeFound(actor);

			DungeonEngine.se.Ring(actor, "happy");
			yield return new WaitForSeconds(0.1f);
			DungeonEngine.ui.NotifyAsync(NoticeType.FoundGoal, player);
			yield return new WaitForSeconds(0.1f);
			yield return actor.HappyJumpAnimation();

			yield break;
		}

		Item foundItem = null;

		var missed = lying as TrapMineItem;
		if (missed != null) foundItem = missed.MinedItem;
		else
		{
			var item = lying as ItemObject;
			if (item != null) foundItem = item.Item;
			else
			{
				var trap = lying as TrapObject;
				if (trap != null)
				{
					trap.OnBeFound(actor);

					var stepOnEventable = trap as IStepOnEventable;
					if (stepOnEventable != null)
					{
						// A trap that reacts to being stepped on fires its event, and that ends
						// the dig. Any other trap falls through with no item and leads to the
						// no-dig notice.
						yield return stepOnEventable.FireEvent(player, true, true);
						yield break;
					}
				}
				else if (lying == null)
				{
					var foundId = FindTileItem(context.under.tile.Type);
					if (foundId != null)
					{
						// Whatever Rand returns from 0 to 4, the modulo keeps enhance between 1
						// and 3. For example, 3 gives 1 and 4 gives 2.
						foundItem = new Item
						{
							id = foundId.Value,
							enhance = FriendsUtil.Rand(0, 4) % 3 + 1,
						};
					}
				}
			}
		}
		if (foundItem == null)
		{
			// When the turn is over and nothing was found, the dig turns into a fall.
			if (DungeonEngine.ctrl.IsTurnOver)
			{
				yield return DigFall(player);
				yield break;
			}

			DungeonEngine.ui.NotifyAsync(NoticeType.NoDigged, player);
			yield return new WaitForSeconds(0.15f);
			yield break;
		}

		// If the pickup fails because of fear of fire or a full pocket, the callback puts the
		// found item on the tile as an object and removes whatever was lying there, such as the
		// mine trap.
		yield return PickUpCommand.Instance.PickUpItem(player, foundItem, lying, false, () =>
		{
			var replace = SingletonMonoBehaviour<ItemFactory>.Instance.CreateObject(foundItem);
			if (replace != null)
			{
				DungeonEngine.ctrl.RemoveObject(lying);
				DungeonEngine.ctrl.TryPut(replace, context.posQ.x, context.posQ.y);
			}
		});
	}

	private ItemID? FindTileItem(TileType type)
	{
		// Each tile type has a percent chance of a stone ball. Snow always gives a snowball, and
		// any other tile gives null.
		switch(type)
		{
		case TileType.Ground:
		case TileType.Green:
		case TileType.Wet:
			return FriendsUtil.RandBool(40) ? ItemID.StoneBall : default(ItemID?);

		case TileType.Grass:
			return FriendsUtil.RandBool(65) ? ItemID.StoneBall : default(ItemID?);
		case TileType.Rocky:
		case TileType.Gravel:
			return FriendsUtil.RandBool(80) ? ItemID.StoneBall : default(ItemID?);

		case TileType.StoneB:
		case TileType.BrickB:
		case TileType.SnowG:
		case TileType.DtileB:
		case TileType.ServerB:
			return FriendsUtil.RandBool(30) ? ItemID.StoneBall : default(ItemID?);

		case TileType.Snow:
			return ItemID.SnowBall;
		}
		return null;
	}

	private IEnumerator DigFall(PlayerChara chara)
	{
		var trapObj = SingletonMonoBehaviour<TrapFactory>.Instance.CreateTrap(new Trap { id = TrapID.Fall });
		trapObj.SetPosQ(chara.posQ);
		var trap = trapObj.GetComponent<TrapFall>();
		trap.OnBeFound(chara);
		// The fall trap's event enumerator is returned for the caller to run, so the trap goes off
		// at the actor's position.
		return trap.FireEvent(chara, true, true);
	}
}
