/*
 * Drops a player character back into play beside its partner. The partner stays locked by an
 * ObjectIdlingMutex for the whole sequence. The actor leaves the stay-above state, is raised to at
 * least 5 HP and placed 32 height units above its tile, then falls in with a message before and
 * after. Both characters record the FallJoin achievement only after the lock is released and
 * waited on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JoinFallReaction : SingletonBehaviour<JoinFallReaction>, IReactionCommand {

	public string Name { 
		get { return "おりてくる"; } 
	}

	public bool UseTurn { get { return true; } }

	protected static ActionCommandCondition condition = new ActionCommandCondition(
		physical : ActionCommandCondition.Physical.alive
	);

	public bool CanDo(
		ThinkingChara actor, ActionContext context
	)
	{
		return condition.CanDo( actor, context );
	}

	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		// Only players can join, beside their partner. Any other actor gets a null coroutine.
		if( actor is PlayerChara ) {
			return Fire( actor as PlayerChara, DungeonEngine.ctrl.GetPartnerChara( actor as PlayerChara ) );
		}
		else {
			return null;
		}
	}

	public IEnumerator Fire(PlayerChara actor, PlayerChara partner)
	{
		var mutex = new ObjectIdlingMutex();
		yield return mutex.Lock( partner );

		actor.IsStayAbove = false;

		// Example: HP 2 becomes 5, while HP 8 stays 8.
		if( 5 > actor.Parameter.HP.Value ) {
			actor.Parameter.HP.Value = 5;
		}

		int h = DungeonEngine.ctrl.GetHeight( actor.R, actor.C );
		// Starts the actor 32 units above its tile's height so FallPop below can animate the
		// descent onto it.
		actor.SetPosQ( h : h + 32 );

		yield return actor.Call( MessageType.FallJoin, true );
		actor.Action( CharaAction.happy );
		actor.Fade( true );

		yield return actor.FallPop( null, null, true );

		var dir = actor.DirectionTo( partner );
		// Without a direction to the partner the actor keeps its current facing.
		if( dir.HasValue ) {
			actor.Rotate( dir.Value );
		}

		yield return actor.Call( MessageType.FallJoined, true, pose : CharaAction.happy );

		yield return mutex.UnlockAndWait();

		actor.Achieve( PlayerAchieve.Type.FallJoin );
		partner.Achieve( PlayerAchieve.Type.FallJoin );
	}
}
