/// <summary>
/// Lifts the partner in front onto the actor. When the actor's pocket is full, Fire shows a notice
/// and stops, because LiftOn hands back a pocket index for the lifted partner. Otherwise it locks
/// the partner, checks that it is still in front, and slides the actor forward at half speed. An
/// angry partner that can act refuses with DenyLift. Any other partner is lifted, its square is
/// freed and the returned pocket slot is selected. In both cases the slide and speed are reset and
/// the lock is released.
/// </summary>
public class LiftOnCommand : SingletonBehaviour<LiftOnCommand>, IActionCommand
{
    public string Name => "おんぶ";
    public bool UseTurn => true;
    protected static ActionCommandCondition condition = new ActionCommandCondition(true, ActionCommandCondition.Physical.act, ActionCommandCondition.Front.hand);

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context))
            return false;

        if (!ActionContextUtil.IsFrontPartner(context, actor))
            return false;

        return true;
    }

    public System.Collections.IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        var player = actor as PlayerChara;
        if (player)
        {
            if (player.Pocket.IsFull())
            {
                // 持ち物がいっぱいでおんぶできません
                DungeonEngine.ui.NotifyAsync(NoticeType.FullPocketLift, actor);
                yield break;
            }
        }

        var target = context.front.chara as PlayerChara;

        var mutex = new ObjectIdlingMutex();
        yield return mutex.Lock(target);

        if (!ActionContextUtil.IsAtFront(context, target))
        {
            yield return mutex.UnlockAndWait();
            yield break;
        }

        target.Rotate(context.dir.Inv());
        if (!target.IsDontMove)
            target.Action(CharaAction.stop, false);
        actor.SetMoveSpeed(0.5f);
        yield return actor.SlideAnimation(context.dir, 0.2f);

        actor.Action(CharaAction.sitkeep, false);

        if (target.IsAngry && !target.IsDontAct)
        {
            target.Rotate(context.dir.Inv());
            yield return target.Call(MessageType.DenyLift, false);
        }
        else
        {
            yield return new UnityEngine.WaitForSeconds(0.2f);
            DungeonEngine.se.Ring(actor, "lift");
            DungeonEngine.ctrl.ClearOccupy(target);

            target.Ear.Listen(player, MessageType.OnLiftOn);
            int? lifterPocketIndex = player.LiftOn(target);
            // A null index compares as false here, so nothing is selected.
            if (lifterPocketIndex >= 0)
                player.Pocket.Select(lifterPocketIndex.Value);
        }

        actor.ResetSlide();

        actor.SetMoveSpeed(1f);
        yield return mutex.UnlockAndWait();
    }
}
