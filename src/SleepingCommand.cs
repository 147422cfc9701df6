/*
 * A sleeping character talks in its sleep with the Sleeping message and keeps its current pose.
 * CanDo passes only for a character that is asleep and meets the shared condition.
 */
using UnityEngine;

public class SleepingCommand : SingletonBehaviour<SleepingCommand>, IActionCommand
{
    public string Name => "ねごと";
    public bool UseTurn => true;

    protected static ActionCommandCondition condition = new ActionCommandCondition(true, ActionCommandCondition.Physical.alive);

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context))
            return false;

        if (!actor.IsSleep)
            return false;

        return true;
    }

    public System.Collections.IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        var player = actor as PlayerChara;

        var talk = MessageType.Sleeping;
        bool poseReset = false;
        yield return player.Call(talk, poseReset);
    }
}
