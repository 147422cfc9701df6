/*
 * Roars, then drops random enemies from above. The actor holds specialkeep, a sound and camera
 * shake play, and after 1.5 seconds the summons are popped. Each summon is woken, raised 32 units
 * and given a FallPop coroutine. UnlockAndWait waits on all of them.
 */
using System.Collections;
using UnityEngine;

public class SummonCommand : SingletonBehaviour<SummonCommand>, IActionCommand {

	public string Name { 
		get { return "よびだす"; } 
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
		yield return actor.ActionAsync( CharaAction.specialkeep, 0.5f );

		DungeonEngine.se.Ring( actor, "roar" );
		DungeonEngine.ctrl.VibrateCamara( 1f, 2f );

		yield return new WaitForSeconds( 1.5f );

		actor.Action( CharaAction.stop );

		// Example: "count" 2 plus the random term; a missing key counts as 1.
		int count = context.param.Get<int>( "count", 1 ) + FriendsUtil.Rand( 0, 2 );
		for( int i = 0; i < count; ++i ) {
			EnemyChara summon = DungeonEngine.ctrl.PopRandomEnemy( true );
			// A failed pop is skipped without retrying, so fewer enemies than count can appear.
			if( summon == null ) {
				continue;
			}

			mutex.Add( summon );
			summon.Action( CharaAction.stop );
			summon.IsSleep = false;
			summon.SetPosQ( h : 32 );
			summon.ActionCoroutine( summon.FallPop() );
		}

		yield return mutex.UnlockAndWait();
	}
}
