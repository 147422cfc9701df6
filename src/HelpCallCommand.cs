/*
 * Has a character call for help, as long as it passes the shared condition and is not asleep.
 */
using UnityEngine;

public class HelpCallCommand : SingletonBehaviour<HelpCallCommand>, IActionCommand
{
    public string Name => "たすけて";
    public bool UseTurn => true;
    protected static ActionCommandCondition condition = new ActionCommandCondition(true, ActionCommandCondition.Physical.deact);

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context))
            return false;

        if (actor.IsSleep)
            return false;

        return true;
    }

    public System.Collections.IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        var player = actor as PlayerChara;

        var talk = MessageType.Help;
        bool poseReset = true;

        // A "talkType" parameter replaces the help call only if it is an SOS type, and then the
        // current pose is kept. Any other value is ignored.
        if (context.param.TryGet<MessageType>("talkType", out MessageType talkType) && talkType.IsSOS())
        {
            talk = talkType;
            poseReset = false;
        }

        yield return player.Call(talk, poseReset);
    }
}
