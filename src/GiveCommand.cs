/*
 * Hands an item to the partner in front. Fire locks the nearby partner and turns both characters
 * to face each other when the partner is on the front square. It passes any "talk" parameter to
 * Present, which TalkCommand also calls. Present runs the give and take animations and moves the
 * item between pockets at set poses. It ends with a thank-you chosen by the item's state.
 */
using UnityEngine;

public class GiveCommand : SingletonBehaviour<GiveCommand>, IActionCommand
{
    public string Name => "わたす";
    public bool UseTurn => true;
    protected static ActionCommandCondition condition = new ActionCommandCondition(true, ActionCommandCondition.Physical.act, ActionCommandCondition.Front.hand);

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context))
            return false;

        if (context.item == null || context.item.IsCursedEquiped)
            return false;
        if (context.item.id.IsFriends())
            return false;
        if (!ActionContextUtil.IsFrontPartner(context, actor))
            return false;

        return true;
    }

    public System.Collections.IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        var player = actor as PlayerChara;
        var target = ActionContextUtil.GetNearPartner(context, actor) as PlayerChara;

        var mutex = new ObjectIdlingMutex();
        yield return mutex.Lock(target);

        player.Rotate(context.dir);
        target.Ear.Listen(player, MessageType.OnGive);
        if (ActionContextUtil.IsAtFront(context, target))
        {
            target.Rotate(context.dir.Inv());
            target.Action(CharaAction.stop, false);
            player.Action(CharaAction.stop, false);
        }

        MessageType talk;
        MessageType? itemTalk = null;

        if (context.param.TryGet<MessageType>("talk", out talk))
        {
            itemTalk = talk;
        }

        yield return Present(player, target, context.item, itemTalk);

        yield return mutex.UnlockAndWait();
    }

    public System.Collections.IEnumerator Present(PlayerChara player, PlayerChara target, Item item, MessageType? talk)
    {
        if (talk != null)
        {
            yield return player.Call(talk.Value);
        }

        yield return player.ActionAsync(CharaAction.give, 0f, (pose) =>
        {
            if (pose == CharaAnimator.Pose.give)
            {
                player.SetHaveItem(item);
            }
        });

        // A pocket that is full for this item id ends the exchange here. The actor's hand is
        // cleared, but PocketErase never runs, so the item stays in the actor's pocket.
        if (target.Pocket.IsFull(item.id))
        {
            player.SetHaveItem(null);
            yield return target.Call(MessageType.FullPocket, false);
            yield break;
        }

        // At the give pose the item leaves the actor's pocket and hand and goes into the target's
        // hand. At the seek pose it moves from the target's hand into the target's pocket.
        yield return target.ActionAsync(CharaAction.take, 0f, (pose) =>
        {
            if (pose == CharaAnimator.Pose.give)
            {
                player.PocketErase(item);
                player.SetHaveItem(null);
                target.SetHaveItem(item);
            }
            else if (pose == CharaAnimator.Pose.seek)
            {
                target.SetHaveItem(null);
                target.Pocket.Add(item, true);
            }
        });

        // A secret item always gets a plain thank-you. When EvalItemKnown passes, a second line
        // follows with "$0" replaced by the item's name, and the item becomes known. A dirty item
        // gets its own reply instead.
        if (item.IsSecret)
        {
            yield return target.Call(MessageType.Thank, false);
            if (DungeonCalculator.EvalItemKnown(target, item))
            {
                string msg = FriendsTalk.Message(target, MessageType.ThankKnown).Replace("$0", item.id.Name());
                yield return target.Call(msg, MessageType.ThankKnown, false);
                DungeonEngine.ctrl.SetItemKnown(item);
            }
        }
        else if (item.IsDirty)
        {
            yield return target.Call(MessageType.ThankDirty, false);
        }
        else
        {
            yield return target.Call(MessageType.Thank, false);
        }
    }
}
