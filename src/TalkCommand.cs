/*
 * Talks to the nearby partner. Fire locks the partner and, unless the actor is lifted, turns both
 * to face each other. The line comes from a "talkType" parameter, from a wake-up for a sleeping
 * partner, or from a random pick. Before a random line, TryPresent may have the partner give the
 * actor a rescue item instead, which ends the talk.
 */
using UnityEngine;

public class TalkCommand : SingletonBehaviour<TalkCommand>, IActionCommand
{
    public string Name => "話しかける";
    public bool UseTurn => true;

    protected static ActionCommandCondition condition = new ActionCommandCondition(true, ActionCommandCondition.Physical.act, canLift: true);

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context))
            return false;

        // search
        if (context.param != null && context.param.TryGet<MessageType>("talkType", out MessageType talkType) && talkType == MessageType.Search)
            return false;

        if (!ActionContextUtil.GetNearPartner(context, actor))
            return false;

        return true;
    }
    public System.Collections.IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        var player = actor as PlayerChara;
        var target = ActionContextUtil.GetNearPartner(context, player);

        var mutex = new ObjectIdlingMutex();
        yield return mutex.Lock(target);

        if (!player.IsLifted())
        {
            if (!player.IsKnockDown)
            {
                player.Rotate(context.dir);
                player.Action(CharaAction.stop, false);
            }
            if (!target.IsLifted() && !target.IsDontMove)
            {
                target.Rotate(context.dir.Inv());
                target.Action(CharaAction.stop, false);
            }
        }

        bool poseReset = true;
        bool wakeup = false;

        MessageType talk;

        // A talk type that was passed in keeps the current pose.
        if (context.param.TryGet<MessageType>("talkType", out talk))
        {
            poseReset = false;
        }
        else
        {
            if (target.IsSleep)
            {
                talk = MessageType.WakeUp;
                // The sleep flag is cleared before the call, and the wake-up pose and sound follow
                // after it.
                target.IsSleep = false;
                wakeup = true;
            }
            else
            {
                // Present is an iterator, so it does nothing until it is yielded below.
                var present = TryPresent(player, target as PlayerChara);
                if (present != null)
                {
                    yield return present;
                    yield return mutex.UnlockAndWait();
                    yield break;
                }

                talk = FriendsTalk.RandomTalk(player);
            }
        }

        if (player.FindEquiped(ItemID.Toki) != null)
            SingletonBehaviour<CallCommand>.Instance.FireTokiSound(player);

        // talk.Pose(true) picks the pose shown with the line.
        yield return player.Call(talk, poseReset, 0f, true, talk.Pose(true));

        if (wakeup)
        {
            if (!target.IsLifted())
                target.Action(CharaAction.stop, false);
            DungeonEngine.se.Ring(target, "kirakira");
            yield return new WaitForSeconds(0.25f);
        }

        yield return mutex.UnlockAndWait();
    }

    /// <summary>
    /// The talking actor arrives as target and the partner as presenter, so the partner is the
    /// giver. A present needs a partner that is not lifted, a non-empty pocket, a passed EvalClever
    /// check at 50, and a valid item from FindRescueItem.
    /// </summary>
    System.Collections.IEnumerator TryPresent(PlayerChara target, PlayerChara presenter)
    {
        if (presenter.IsLifted() || presenter.Pocket.Count <= 0)
            return null;

        if (!DungeonCalculator.EvalClever(presenter, 50))
            return null;

        var rescueItemIndex = SingletonBehaviour<RescueCommand>.Instance.FindRescueItem(presenter, target);
        if (!rescueItemIndex.HasValue)
            return null;

        var present = presenter.Pocket.ItemAt(rescueItemIndex.Value);
        if (present == null)
            return null;

        return SingletonBehaviour<GiveCommand>.Instance.Present(presenter, target, present, MessageType.Present);
    }
}
