/*
 * Eats the chosen item. The eat animation hands the item over at the give pose, then erases it
 * from the pocket with a sound at the eat pose. Fire then applies the item's effect to the eater,
 * records the achievement and marks the item known. Fireman also locks the front, breathes fire
 * forward and burns the locked character, and only that path waits on the mutex and tries life
 * growth.
 */
using System.Collections;
using UnityEngine;


/// <summary>
/// たべる
/// </summary>
public class EatCommand : SingletonBehaviour<EatCommand>, IActionCommand
{
	protected static ActionCommandCondition condition
		= new ActionCommandCondition(
			determined:true,
			physical:ActionCommandCondition.Physical.skill
		);

	public string Name { get { return "食べる"; } }
	public bool UseTurn { get { return true; } }
	public bool CanDo(ThinkingChara actor, ActionContext context)
	{
		if (!condition.CanDo(actor, context)) return false;

		if (context.item == null) return false;
		if (!context.item.id.IsEatable()) return false;

		return true;
	}

	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		var player = actor as PlayerChara;

		// Stays null for every item except Fireman; the later ?. and null check rely on this.
		FrontIdlingMutex frontMutex = null;
		if (context.item.id == ItemID.Fireman)
		{
			frontMutex = new FrontIdlingMutex();
			yield return frontMutex.LockFront(actor, context.dir);
		}

		yield return actor.ActionAsync(CharaAction.eat, 0f,
			pose =>
			{
				if (pose == CharaAnimator.Pose.give)
				{
					player.SetHaveItem(context.item);
				}
				else if (pose == CharaAnimator.Pose.eat)
				{
					player.SetHaveItem(null);
					player.PocketErase(context.item);
					DungeonEngine.se.Ring(actor, "eat");
				}
			}
		);

		if (context.item.id == ItemID.Fireman)
		{
			actor.Action(CharaAction.damagekeep);
			actor.ActionCoroutine(EffectFactory.Instance.FireEffect(actor.posQ, 1.5f, context.dir));
			// The first effect runs in the background while an identical second one is awaited
			// below, so the burn lands only after that second effect ends.
			yield return null;	//炎が出る前に炎攻撃しない
			yield return null;
			yield return EffectFactory.Instance.FireEffect(actor.posQ, 1.5f, context.dir);
			var chara = frontMutex?.Chara;
			if (chara != null)
			{
				// The target comes from the mutex locked before eating, not from context.front.
				var dmg = DungeonCalculator.EvalFireDamage(player, chara, null, 10);
				chara.Receive(dmg);
			}
		}
		// The eater is both source and target of the item's own effect.
		var damage = DungeonCalculator.EvalItemDamage(context.item, 0, player, player);
		player.Receive(damage);
		player.Achieve(PlayerAchieve.Type.EatFood);
		DungeonEngine.ctrl.SetItemKnown(player, context.item);

		if (frontMutex != null)
		{
			yield return frontMutex.Wait();
			player.TryGrowLife();
		}
	}
}
