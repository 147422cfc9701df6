/*
 * Sets off a discovered, unbreakable trap under the player on purpose. The same condition as
 * BreakTrapCommand applies, but the trap must be unbreakable and have a step-on event. Fire plays
 * footing and the vibrate animation, then runs that event on the player.
 */
using System.Collections;

/// <summary>
/// ワナを動かす
/// </summary>
public class FireTrapCommand : SingletonBehaviour<FireTrapCommand>, IActionCommand
{
	protected static ActionCommandCondition condition
		= new ActionCommandCondition(
			determined:true,
			physical:ActionCommandCondition.Physical.move
		);

	public string Name { get { return "ワナを動かす"; } }
	public bool UseTurn { get { return true; } }
	public bool CanDo(ThinkingChara actor, ActionContext context)
	{
		if (!condition.CanDo(actor, context)) return false;

		var trap = context.under.obj as TrapObject;
		if (trap == null) return false;
		// The IsBreakable test is the inverse of BreakTrapCommand's, so the two commands never
		// both apply to one trap.
		if (!trap.Trap.found || trap.IsBreakable || !(trap is IStepOnEventable)) return false;

		return true;
	}

	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		var player = actor as PlayerChara;
		player.Action(CharaAction.footing);

		yield return player.VibrateAnimation();

		var otherTrap = context.under.obj as IStepOnEventable;
		if (otherTrap != null) yield return otherTrap.FireEvent(player);
	}
}
