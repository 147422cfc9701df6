/*
 * A rolling charge. While the phase timer is locked, the actor rolls tile by tile until something
 * stops it, then Tackle slides into it. A missing or higher tile, a block, or a failed reservation
 * makes the actor hit itself for 1 HP. A ThinkingChara ahead takes tackle damage, with the
 * "tackle" attribute from the param when present.
 */
using System.Collections;
using UnityEngine;

public class TackleCommand : SingletonBehaviour<TackleCommand>, IActionCommand {

	public string Name { 
		get { return "とつげき"; } 
	}

	public bool UseTurn { get { return true; } }

	protected static ActionCommandCondition condition = new ActionCommandCondition(
		physical : ActionCommandCondition.Physical.skill
	);

	public bool CanDo(
		ThinkingChara actor, ActionContext context
	)
	{
		return condition.CanDo( actor, context );
	}

	public IEnumerator Fire( ThinkingChara actor, ActionContext context )
	{
		var mutex = new ObjectIdlingMutex();
		yield return mutex.Lock( DungeonEngine.ctrl.PhaseTimer );

		actor.Rotate( context.dir );

		var dstQ = new Vector3Int( actor.R, actor.C, actor.H );
		int dr = context.dir.R(), dc = context.dir.C();

		// HP snapshot; rolling stops as soon as HP drops below it or the actor falls.
		int hp = actor.Parameter.HP.Value;
		while( true ) {
			dstQ.x += dr;
			dstQ.y += dc;

			var tile = DungeonEngine.ctrl.GetTile( dstQ.x, dstQ.y );
			// Compared with the current height: from height 2, a height-3 tile stops the roll,
			// while a height-1 tile lets it roll down.
			if( tile == null || tile.height > dstQ.z ) {
				yield return Tackle( actor, actor, context.dir );
				break;
			}
			var block = DungeonEngine.ctrl.GetBlockAt( dstQ.x, dstQ.y );
			if( block != null ) {
				yield return Tackle( actor, actor, context.dir );
				break;
			}

			var chara = DungeonEngine.ctrl.GetCharaAt( dstQ.x, dstQ.y ) as ThinkingChara;
			if( chara != null ) {
				yield return Tackle( actor, chara, context.dir, context.param );
				break;
			}

			if( !DungeonEngine.ctrl.ReserveMoveTarget( actor, dstQ.x, dstQ.y ) ) {
				yield return Tackle( actor, actor, context.dir );
				break;
			}

			// Set only after reservation, so the next tile is compared with the height actually
			// reached.
			dstQ.z = tile.height;
			yield return actor.WalkAnimation( dstQ, null, CharaAction.rolling );
			if( actor.IsFallDown || actor.Parameter.HP.Value < hp ) {
				break;
			}
		}

		yield return mutex.UnlockAndWait();
		actor.TryGrowAttack();
	}

	private IEnumerator Tackle( ThinkingChara actor, ThinkingChara target, Direction dir, JudgeParam param = null )
	{
		Damage damage;
		if( actor == target ) {
			damage = new Damage( actor ) { hp = 1 };
		}
		else {
			damage = DungeonCalculator.EvalTackleDamage( actor, target );
			if( param != null ) {
				if( param.TryGet<Damage.Attribute>( "tackle", out var attribute ) ) {
					damage.attr = attribute;
				}
			}
		}
		actor.Action( CharaAction.attackkeep, true );

		yield return actor.SlideAnimation( dir, 0.2f, 0f );
		target.Receive( damage, dir );
		// The slide is reset only after the damage is released.
		yield return damage.WaitReleased();

		actor.ResetSlide();
	}
}
