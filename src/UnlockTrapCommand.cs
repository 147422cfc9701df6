/*
 * Frees a partner caught in a fired bind trap in front. Fire locks the partner, checks that it is
 * still in front, slides forward at half speed and opens the trap on that partner. If the partner
 * is not knocked down, it then reacts happily and says thank you.
 */
using UnityEngine;

public class UnlockTrapCommand : SingletonBehaviour<UnlockTrapCommand>, IActionCommand
{
    public string Name => "ワナを外す";
    public bool UseTurn => true;
    protected static ActionCommandCondition condition = new ActionCommandCondition(true, ActionCommandCondition.Physical.act, ActionCommandCondition.Front.hand);

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context))
            return false;

        if (actor.IsDark)
            return false;

        var bind = context.front.obj as TrapBind;
        if (bind == null || !bind.IsFired)
            return false;

        return true;
    }
    public System.Collections.IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        var player = actor as PlayerChara;
        var target = context.front.chara as PlayerChara;

        var mutex = new ObjectIdlingMutex();
        yield return mutex.Lock(target);

        if (!ActionContextUtil.IsAtFront(context, target))
        {
            yield return mutex.UnlockAndWait();
            yield break;
        }

        player.SetMoveSpeed(0.5f);
        yield return player.SlideAnimation(context.dir, 0.2f);

        // The actor crouches when the front tile is no higher than its own z position, and
        // otherwise it stands.
        if (context.front.tile.height <= context.posQ.z)
            player.Action(CharaAction.sitkeep, false);
        else
            player.Action(CharaAction.stop, false);

        yield return new WaitForSeconds(0.3f);

        (context.front.obj as TrapBind).Open(target);

        player.ResetSlide();
        player.Action(CharaAction.stop, false);

        if (!target.IsKnockDown)
        {
            yield return target.ActionAsync(CharaAction.happy, 0.3f);

            target.Rotate(context.dir.Inv());
            target.Action(CharaAction.talk, false);

            yield return new WaitForSeconds(0.2f);
            yield return target.Call(MessageType.Thank, false);
        }

        yield return mutex.UnlockAndWait();

        // Speed is restored only on this path, and the early exit returns before the speed was
        // ever changed.
        player.SetMoveSpeed(1f);
    }
}
