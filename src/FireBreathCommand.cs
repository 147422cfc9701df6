/*
 * Breathes fire at the front tile. CanDo requires the skill and hand conditions plus an int
 * "power" in the context param. Fire turns the actor, locks the front, and plays the special
 * animation, spawning the fire effect at pose sp2. It then applies fire damage built from that
 * power to the locked character.
 */
using System.Collections;
using UnityEngine;

public class FireBreathCommand : SingletonBehaviour<FireBreathCommand>, IActionCommand {

	public string Name { 
		get { return "火吹き"; } 
	}

	public bool UseTurn { get { return true; } }

	protected static ActionCommandCondition condition = new ActionCommandCondition(
		physical : ActionCommandCondition.Physical.skill
	,	front : ActionCommandCondition.Front.hand
	);

	public bool CanDo(
		ThinkingChara actor, ActionContext context
	)
	{
		if( !condition.CanDo( actor, context ) ) {
			return false;
		}

		if( !context.param.TryGet<int>( "power", out var power ) ) {
			return false;
		}

		return true;
	}

	public IEnumerator Fire( ThinkingChara actor, ActionContext context )
	{
		actor.Rotate( context.dir );

		// Repeats the power check so the coroutine ends before locking or animating when the key
		// is absent.
		if( !context.param.TryGet<int>( "power", out var power ) ) {
			yield break;
		}

		var frontMutex = new FrontIdlingMutex();
		yield return frontMutex.LockFront( actor, context.dir );

		yield return actor.ActionAsync( CharaAction.special, 0f, ( pose ) => {
			if( pose == CharaAnimator.Pose.sp2 ) {
				actor.ActionCoroutine( 
					EffectFactory.Instance.FireEffect( actor.posQ, 0f, context.dir ) 
				);
			}
		});

		ThinkingChara target = frontMutex.Chara;
		// An empty front or a knocked-down target takes no damage, but the mutex is still waited
		// on in both paths.
		if( target == null || target.IsKnockDown ) {
			yield return frontMutex.Wait();
			yield break;
		}

		Damage damage = DungeonCalculator.EvalFireDamage( actor, target, power, 10 );
		target.Receive( damage );

		yield return frontMutex.Wait();
	}
}
