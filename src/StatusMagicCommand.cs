/*
 * Casts a status on the front character. CanDo needs the skill and hand conditions plus a
 * CharaStatus under "status". Fire turns the actor, locks the front, and at pose attack2 pops a
 * magic effect and applies a damage carrying that status.
 */
using System.Collections;
using UnityEngine;

public class StatusMagicCommand : SingletonBehaviour<StatusMagicCommand>, IActionCommand {

	public string Name { 
		get { return "びょうきにする"; } 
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

		if( !context.param.TryGet<CharaStatus>( "status", out var status ) ) {
			return false;
		}

		return true;
	}

	public IEnumerator Fire( ThinkingChara actor, ActionContext context )
	{
		actor.Rotate( context.dir );

		var frontMutex = new FrontIdlingMutex();
		yield return frontMutex.LockFront( actor, context.dir );

		// Example: an actor at (3,4) facing R() 1, C() 0 shows the effect at (3.48,4), just short
		// of the tile boundary.
		float effectR = actor.R + context.dir.R() * 0.48f;
		float effectC = actor.C + context.dir.C() * 0.48f;

		yield return actor.ActionAsync( CharaAction.attack, 0f, ( pose ) => {
			if( pose == CharaAnimator.Pose.attack2 ) {
				actor.ActionCoroutine( 
					EffectFactory.Instance.PopEffect( AnimationEffect.Magic, effectR, effectC )
				);

				ThinkingChara target = frontMutex.Chara;
				if( target != null ) {
					if( !target.IsKnockDown ) {
						var damage = new Damage( actor ) { 
							status = context.param.Get<CharaStatus>( "status", CharaStatus.Health ) }; 
						// A player wearing Magicllien gets Health, the same value Get falls back
						// to when the key is missing.
						if( target is PlayerChara && ( target as PlayerChara ).FindEquiped( ItemID.Magicllien ) != null ) {
							damage.status = CharaStatus.Health;
						}

						frontMutex.AddDamage( damage );
						target.Receive( damage, context.dir );
					}
				}
			}
		});

		yield return frontMutex.Wait();
	}
}
