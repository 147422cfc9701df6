/*
 * Carries out the strike action and a practice swing that reuses it. CanDo checks the shared
 * condition, darkness, and whether the front holds an attackable character or a block whose
 * ReactableBlock is attackable. Fire locks the front cell, plays the attack animation, and at the
 * attack2 pose hits a character, hands the hit to a block, or, for the player only, reveals an
 * unfound trap. It then waits on the front lock and tries attack growth.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// たたく
/// </summary>
public class AttackCommand : SingletonBehaviour<AttackCommand>, IActionCommand
{
	/// <summary>
	/// Static, so every use of the command shares these settings; CanDo checks them before anything
	/// else.
	/// </summary>
	protected static ActionCommandCondition condition
		= new ActionCommandCondition(
			physical:ActionCommandCondition.Physical.act,
			front:ActionCommandCondition.Front.hand
		);

	public string Name { get { return "たたく"; } }
	public bool UseTurn { get { return true; } }
	public bool CanDo(ThinkingChara actor, ActionContext context)
	{
		if (!condition.CanDo(actor, context)) return false;
		if (actor.IsDark) return false;

		// Either kind of target is enough; the command is refused only when the front has neither
		// an attackable character nor an attackable block.
		if (!actor.IsAttackTarget(context.front.chara)
			&& !IsAttackBlock(context.front.block))
		{
			return false;
		}
		
		return true;
	}

	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		// The random direction replaces context.dir before frontR and frontC are computed, so the
		// lock, the rotation and the trap probe all use the new direction.
		if (actor.IsDrunk) context.dir = DirectionExt.Rand();

		int frontR = actor.R + context.dir.R();
		int frontC = actor.C + context.dir.C();

		// The target character and block are later read from this mutex, not from context.front,
		// so they come from the locked cell in the direction actually used.
		var frontMutex = new FrontIdlingMutex();
		yield return frontMutex.LockFront(actor, context.dir);
		actor.Rotate(context.dir);

		// Cleared before the swing so a value from an earlier action does not carry into this one.
		actor.DefeatedChara = null;

		yield return actor.ActionAsync(CharaAction.attack, 0,
			pose =>
			{
				// Every hit effect waits for the attack2 pose; other poses pass through with no
				// effect.
				if (pose == CharaAnimator.Pose.attack2)
				{
					actor.Slide(context.dir);
					var chara = frontMutex.Chara;
					// A knocked-down character is skipped, and control falls through to the block
					// and trap branches.
					if (chara != null && !chara.IsKnockDown)
					{
						var dmg = DungeonCalculator.EvalDamage(actor, chara);
						if (dmg != null) frontMutex.AddDamage(dmg);

						chara.Receive(dmg, context.dir);
						actor.AchieveAttack(chara);
						if (dmg.attr == Damage.Attribute.critical)
						{
							actor.Achieve(PlayerAchieve.Type.Critical);
						}

						// A player wearing BloodBat also receives a second damage value taken from
						// this hit, right after it lands.
						var bdmg = BloodsuckDamage(actor, dmg);
						if (bdmg != null)
						{
							frontMutex.AddDamage(bdmg);
							actor.Receive(bdmg);
						}
					}
					else if (frontMutex.Block != null)
					{
						//アクション中コルーチンで直接呼ぶとアニメーター内掘り
						frontMutex.Block.block.ActionCoroutine(frontMutex.Block.OnAttacked(actor, context.dir));
					}
					else if (actor is PlayerChara)
					{
						// Only the player probes an empty front; an unfound trap lying there is
						// revealed with a sound.
						var obj = DungeonEngine.ctrl.GetLyingAt(frontR, frontC) as TrapObject;
						if (obj != null && !obj.Trap.found)
						{
							DungeonEngine.se.Ring(obj, "bomun");
							obj.OnBeFound();
						}
					}
				}
			}
		);

		actor.ResetSlide();
		yield return frontMutex.Wait();
		actor.TryGrowAttack();
	}

	private bool IsAttackBlock(BlockObject block)
	{
		// A missing block, or one with no ReactableBlock, counts as not attackable.
		var reactBlock = block?.GetComponent<ReactableBlock>();
		if (reactBlock == null || !reactBlock.IsAttackable) return false;
		return true;
	}

	/// <summary>
	/// Returns null unless the actor is a player with BloodBat equipped and the hit has a positive
	/// hp. Example: hp 30 gives FriendsUtil.Rand(3, 11), and the result is negated; hp 2 gives
	/// Rand(1, 2), since both bounds have a floor of 1.
	/// </summary>
	private Damage BloodsuckDamage(ThinkingChara actor, Damage damage)
	{
		var player = actor as PlayerChara;
		if (player == null || player.FindEquiped(ItemID.BloodBat) == null) return null;
		if (!damage.hp.HasValue || damage.hp.Value <= 0) return null;

		var hp = -FriendsUtil.Rand(Mathf.Max(damage.hp.Value / 10, 1),
									Mathf.Max(damage.hp.Value / 3, 1) + 1);
		return new Damage(actor, hp)
		{
			attr = Damage.Attribute.bonus
		};
	}
}

/// <summary>
/// すぶり
/// </summary>
public class AttackSwingCommand : SingletonBehaviour<AttackSwingCommand>, IActionCommand
{
	/// <summary>
	/// Only the physical condition is required; there is no front or darkness check, so a swing is
	/// offered even when AttackCommand is refused.
	/// </summary>
	protected static ActionCommandCondition condition
		= new ActionCommandCondition(
			physical:ActionCommandCondition.Physical.act
		);

	public string Name { get { return "すぶり"; } }
	public bool UseTurn { get { return true; } }
	public bool CanDo(ThinkingChara actor, ActionContext context)
	{
		if (!condition.CanDo(actor, context)) return false;

		return true;
	}

	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		// Runs the same coroutine as the strike, so a swing still hits or reveals whatever is in
		// front when it fires.
		return AttackCommand.instance.Fire(actor, context);
	}
}
