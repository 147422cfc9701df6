/*
 * Lets a character cheer a knocked-down partner nearby. CanDo needs the shared condition and a
 * partner from GetNearPartner who is knocked down. Fire plays the cheer call and then applies
 * whatever DungeonCalculator.EvalCheer returns to that partner, holding the partner locked
 * throughout.
 */
using UnityEngine;

public class CheerCommand : SingletonBehaviour<CheerCommand>, IActionCommand
{
    public string Name => "はげます";
    public bool UseTurn => true;

    protected static ActionCommandCondition condition = new ActionCommandCondition(true, ActionCommandCondition.Physical.act);

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context))
            return false;

        var target = ActionContextUtil.GetNearPartner(context, actor);
        if (!target || !target.IsKnockDown)
            return false;

        return true;
    }

    public System.Collections.IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        var player = actor as PlayerChara;
        var target = ActionContextUtil.GetNearPartner(context, actor);

        var mutex = new ObjectIdlingMutex();
        // The partner stays locked until the final UnlockAndWait, and Fire has no other way out
        // after this point.
        yield return mutex.Lock(target);

        player.Rotate(context.dir);
        player.Action(CharaAction.happy, false);

        var talk = MessageType.Cheer;
        bool poseReset = true;
        yield return player.Call(talk, poseReset);
        player.Action(CharaAction.stop, false);

        var cheerDamage = DungeonCalculator.EvalCheer(player, target);
        // EvalCheer can return null, and then the cheer ends after its animation with no effect on
        // the partner.
        if (cheerDamage != null)
        {
            if (!target.IsLifted())
                target.Action(CharaAction.sitkeep, false);
            yield return new WaitForSeconds(0.2f);
            target.Receive(cheerDamage);
        }

        yield return mutex.UnlockAndWait();
    }
}
