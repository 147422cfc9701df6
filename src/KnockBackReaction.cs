/*
 * Knocks a character away from a hit. TestBackType picks one outcome for the next tile: back moves
 * there, fall walks to height -3 after clearing occupancy, bound slides out and back with bounce
 * damage, and keep plays a resist animation in place. Fire holds the trigger damage busy for the
 * whole motion. PushTarget instead slides across free tiles up to maxDistance, and holds busy any
 * character it stops against.
 */
using System;
using System.Collections;
using UnityEngine;

public class KnockBackReaction : SingletonBehaviour<KnockBackReaction>, IReactionCommand {

	public string Name { 
		get { return "ノックバック"; } 
	}

	public bool UseTurn { get { return false; } }

	protected static ActionCommandCondition condition = new ActionCommandCondition(
		physical : ActionCommandCondition.Physical.alive
	);

	public bool CanDo(
		ThinkingChara actor, ActionContext context
	)
	{
		return condition.CanDo( actor, context );
	}

	/// <summary>
	/// The context overload passes a trigger with no attacker, which the three-argument Fire holds
	/// busy and a bounce reads as bouncing into nothing.
	/// </summary>
	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		return Fire( actor, new Damage(), context.dir );
	}

	public IEnumerator Fire(ThinkingChara actor, Damage trigger, Direction dir)
	{
		// Busy here and Idle at the end bracket every branch, so the trigger stays held until the
		// motion finishes.
		trigger.Busy();

		int r = actor.R + dir.R();
		int c = actor.C + dir.C();

		switch( TestBackType( actor, r, c ) ) {
		case BackType.back:
			// The destination tile is reserved before the walk animation starts.
			DungeonEngine.ctrl.ReserveMoveTarget( actor, r, c );
			yield return actor.WalkAnimation(
				new Vector3Int( r, c, DungeonEngine.ctrl.GetHeight( r, c ) ), trigger
			);
			actor.Achieve( PlayerAchieve.Type.KnockBack );
			break;
		case BackType.fall:
			// Falling clears the current tile's occupancy instead of reserving a new one, since
			// the walk ends at height -3, below a height-0 tile.
			DungeonEngine.ctrl.ClearOccupy( actor );
			yield return actor.WalkAnimation( 
				new Vector3Int( r, c, -3 ), trigger
			);
			actor.Achieve( PlayerAchieve.Type.KnockBack );
			break;
		case BackType.bound:
			yield return BoundDamage( actor, trigger, dir );
			actor.Achieve( PlayerAchieve.Type.KnockBack );
			break;
		case BackType.keep:
			// The actor nudges 0.1 toward the direction and returns, then shows sitkeep, a sound
			// and a RESIST popup.
			actor.Slide( dir, 0.1f );
			yield return new WaitForSeconds( 0.1f );
			actor.ResetSlide();
			actor.Action( CharaAction.sitkeep );
			DungeonEngine.se.Ring( actor, "kin" );
			yield return new WaitForSeconds( 0.25f );
			DungeonEngine.ui.PopDamage( actor, "RESIST" );
			actor.Action( CharaAction.stop );
			break;
		}

		trigger.Idle();
	}

	private enum BackType
	{
		back,
		fall,
		bound,
		keep,
	}

	private bool IsBackable( ThinkingChara actor )
	{
		// Only a player with Hippo equipped resists; every non-player is backable.
		if( actor is PlayerChara && ( actor as PlayerChara ).FindEquiped( ItemID.Hippo ) != null ) {
			return false;
		}

		return true;
	}

	private BackType TestBackType( ThinkingChara actor, int r, int c )
	{
		// Check order matters: an unbackable or bound actor keeps its place even facing a missing
		// tile. Example: with actor H 2, a tile of height 3 gives bound, and a puttable tile of
		// height 1 gives back.
		if( !IsBackable( actor ) ) {
			return BackType.keep;
		}
		if( actor.IsBind ) {
			return BackType.keep;
		}

		var tile = DungeonEngine.ctrl.GetTile( r, c );
		if( tile == null ) {
			return BackType.bound;
		}
		if( tile.height == 0 ) {
			return BackType.fall;
		}
		if( tile.height > actor.H ) {
			return BackType.bound;
		}
		if( !DungeonEngine.ctrl.IsPuttable( actor, r, c ) ) {
			return BackType.bound;
		}

		return BackType.back;
	}

	public IEnumerator BoundDamage( ThinkingChara actor, Damage trigger, Direction dir )
	{
		yield return actor.SlideAnimation( dir, 0.2f, 0f );
		yield return new WaitForSeconds( 0.05f );
		DungeonEngine.se.Ring( actor, "attack" );

		var damage = DungeonCalculator.EvalBoundDamage( trigger.attacker, actor );
		actor.Receive( damage );

		yield return actor.SlideAnimation( dir, 0f, 0.2f );

		yield return new WaitForSeconds( 0.1f );
		actor.ResetSlide();

		actor.Achieve( PlayerAchieve.Type.KnockBack );
	}

	public IEnumerator PushTarget( ThinkingChara actor, Direction dir, Damage trigger, int maxDistance )
	{
		if( !IsBackable( actor ) ) {
			yield break;
		}

		int r = actor.R, c = actor.C, h = actor.H;
		int dr = dir.R(), dc = dir.C();

		int distance = 0;

		IIdlingObject target = null;
		// distance ends as the last free step. Example: with maxDistance 3 and a block or
		// character at step 2, distance is 1; a character found there is kept in target.
		for( int i = 1; i <= maxDistance; ++i ) {
			int TR = r + dr * i, TC = c + dc * i;

			var tile = DungeonEngine.ctrl.GetTile( TR, TC );
			if( tile == null || tile.height > h ) {
				break;
			}

			var block = DungeonEngine.ctrl.GetBlockAt( TR, TC );
			if( block != null ) {
				break;
			}

			target = DungeonEngine.ctrl.GetCharaAt( TR, TC );
			if( target != null ) {
				break;
			}

			distance = i;
		}

		// With distance 0 these are the actor's own tile.
		int targetR = r + dr * distance, targetC = c + dc * distance;
		int targetH = DungeonEngine.ctrl.GetHeight( targetR, targetC );

		// A non-positive height means the push ends in a fall, so occupancy is cleared instead of
		// reserving; a failed reservation ends the push with nothing moved.
		if( targetH <= 0 ) {
			targetH = -3;
			DungeonEngine.ctrl.ClearOccupy( actor );
		}
		else if( !DungeonEngine.ctrl.ReserveMoveTarget( actor, targetR, targetC ) ) {
			yield break;
		}

		if( actor.IsBind ) {
			DungeonEngine.ctrl.UnbindTrap( actor );
		}

		actor.Action( CharaAction.damagekeep );

		if( target != null ) {
			target.Busy();
		}

		float fr, fc;
		// MoveTowards lands exactly on the target once within dt, so the equality test ends the
		// loop.
		do {
			float dt = FriendsUtil.CalmDt( 4 );
			fr = Mathf.MoveTowards( actor.posQ.x, targetR, dt );
			fc = Mathf.MoveTowards( actor.posQ.y, targetC, dt );
			actor.SetPosQ( r : fr, c : fc );
			yield return null;
		} while( fr != targetR || fc != targetC );

		// A height change finishes with a walk (including the fall to -3); stopping short at the
		// same height bounces, and a full-length push at the same height does neither.
		if( targetH != actor.H ) {
			yield return actor.WalkAnimation( new Vector3Int( targetR, targetC, targetH ), trigger );
		}
		else if( distance < maxDistance ) {
			yield return BoundDamage( actor, trigger, dir );
		}

		if( target != null ) {
			target.Idle();
		}
	}
}
