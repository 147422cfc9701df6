/*
 * Breaks a discovered, breakable trap under the player's feet. Fire plays a footing pose with a
 * rustle sound and waits for the vibrate animation. DungeonCalculator then decides the outcome:
 * success removes the trap, and failure runs its step-on event if it has one.
 */
using System.Collections;

/// <summary>
/// ワナをこわす
/// </summary>
public class BreakTrapCommand : SingletonBehaviour<BreakTrapCommand>, IActionCommand
{
	protected static ActionCommandCondition condition
		= new ActionCommandCondition(
			determined:true,
			physical:ActionCommandCondition.Physical.move
		);

	public string Name { get { return "ワナをこわす"; } }
	public bool UseTurn { get { return true; } }
	public bool CanDo(ThinkingChara actor, ActionContext context)
	{
		if (!condition.CanDo(actor, context)) return false;

		var trap = context.under.obj as TrapObject;
		// A trap that is hidden or unbreakable refuses the command, so FireTrapCommand handles the
		// unbreakable case instead.
		if (trap == null || !trap.Trap.found || !trap.IsBreakable) return false;

		return true;
	}

	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		var player = actor as PlayerChara;
		player.Action(CharaAction.footing);
		DungeonEngine.se.Ring(actor, "gasagasa");

		yield return player.VibrateAnimation();

		var otherTrap = context.under.obj as TrapObject;
		var ostep = otherTrap as IStepOnEventable;
		if (DungeonCalculator.EvalTrapBreak(player, otherTrap))
		{
			DungeonEngine.se.Ring(otherTrap, "break");
			DungeonEngine.ctrl.RemoveObject(otherTrap);
		}
		else
		{
			// A failed attempt sets the trap off on the player, as if stepped on.
			if (ostep != null) yield return ostep.FireEvent(player);
		}
	}
}
