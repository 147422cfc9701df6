/*
 * Inspects the block in front of the actor. CanDo needs the shared condition, no darkness, and a
 * front block whose ReactableBlock is checkable. Fire stops the actor and hands off to the block's
 * OnChecked coroutine, which decides what happens next.
 */
using System.Collections;

/// <summary>
/// しらべる
/// </summary>
public class CheckCommand : SingletonBehaviour<CheckCommand>, IActionCommand
{
	protected static ActionCommandCondition condition
		= new ActionCommandCondition(
			determined:true,
			physical:ActionCommandCondition.Physical.act,
			front:ActionCommandCondition.Front.hand
		);

	public string Name { get { return "調べる"; } }
	public bool UseTurn { get { return true; } }
	public bool CanDo(ThinkingChara actor, ActionContext context)
	{
		if (!condition.CanDo(actor, context)) return false;
		if (actor.IsDark) return false;
		if (context.front.block == null) return false;

		var block = context.front.block.GetComponent<ReactableBlock>();
		if (block == null || !block.IsCheckable) return false;

		return true;
	}

	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		actor.Action(CharaAction.stop);
		// Fire is not an iterator, so the stop action runs as soon as Fire is called, before the
		// caller steps through the returned coroutine.
		return context.front.block.GetComponent<ReactableBlock>().OnChecked(actor, context.dir);
	}
}
