/*
 * A push attack. The actor turns, locks the front, leans back 0.1, and at pose attack2 lunges 0.2
 * and hits the front character with heavy-attribute damage. The slide is reset after the
 * animation, and the mutex is waited on before TryGrowAttack.
 */
using System.Collections;
using UnityEngine;

public class PushCommand : SingletonBehaviour<PushCommand>, IActionCommand {

	public string Name { 
		get { return "おす"; } 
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
		return condition.CanDo( actor, context );
	}

	public IEnumerator Fire( ThinkingChara actor, ActionContext context )
	{
		actor.Rotate( context.dir );

		var frontMutex = new FrontIdlingMutex();
		yield return frontMutex.LockFront( actor, context.dir );

		actor.Slide( context.dir, -0.1f );
		yield return actor.ActionAsync( CharaAction.attack, 0f, ( pose ) => {
			if( pose == CharaAnimator.Pose.attack2 ) {
				actor.Slide( context.dir, 0.2f );

				ThinkingChara target = frontMutex.Chara;
				// Damage and camera shake happen only for a front character that is not knocked
				// down.
				if( target != null ) {
					if( !target.IsKnockDown ) {
						// Example: "power" 8 in the param gives hp 8; with no key the hit deals 5.
						int power = context.param.TryGet<int>( "power", out power ) ? power : 5;

						var damage = new Damage( actor ) { hp = power, 
							attr = Damage.Attribute.heavy }; 
						frontMutex.AddDamage( damage );
						target.Receive( damage, context.dir );

						DungeonEngine.ctrl.VibrateCamara( 0.1f, 1f );
					}
				}
			}
		});
		actor.ResetSlide();

		yield return frontMutex.Wait();
		actor.TryGrowAttack();
	}
}
