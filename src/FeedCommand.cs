/*
 * Feeds an edible item to a knocked-down partner standing in front. Fire shows the item passing
 * from the actor's hand to the target's and removes it from the actor's pocket. It then applies
 * the item's damage to the target and marks the item as known. The target is locked for the
 * feeding and released, then locked again for a thank-you only if it can still act.
 */
using UnityEngine;

public class FeedCommand : SingletonBehaviour<FeedCommand>, IActionCommand
{
    public string Name => "食べさせる";
    public bool UseTurn => true;
    protected static ActionCommandCondition condition = new ActionCommandCondition(true, ActionCommandCondition.Physical.skill, ActionCommandCondition.Front.hand);

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context))
            return false;

        // The item must exist and be eatable; the front check below then fixes the target as
        // context.front.chara.
        if (context.item == null || !context.item.id.IsEatable())
            return false;

        if (!ActionContextUtil.IsFrontPartner(context, actor))
            return false;

        var target = context.front.chara as PlayerChara;
        if (target == null || !target.IsKnockDown)
            return false;

        return true;
    }
    public System.Collections.IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        var player = actor as PlayerChara;
        var target = context.front.chara as PlayerChara;

        var mutex = new ObjectIdlingMutex();
        yield return mutex.Lock(target);

        // Checked again once the lock is held, because the target may have left the front square
        // while Fire waited. In that case the lock is released and nothing else happens.
        if (!ActionContextUtil.IsAtFront(context, target))
        {
            yield return mutex.UnlockAndWait();
            yield break;
        }

        player.Rotate(context.dir);
        player.Action(CharaAction.stop, false);

        MessageType talk;
        if (context.param.TryGet<MessageType>("talk", out talk))
            yield return player.Call(talk);

        target.Ear.Listen(player, MessageType.OnGive);

        // The item shows in the actor's hand only once the give pose is reached.
        yield return player.ActionAsync(CharaAction.give, 0f, (pose) =>
        {
            if (pose == CharaAnimator.Pose.give)
            {
                player.SetHaveItem(context.item);
            }
        });

        player.SetHaveItem(null);
        player.PocketErase(context.item);

        target.Action(CharaAction.sitkeep, false);
        target.SetHaveItem(context.item);
        yield return new WaitForSeconds(0.5f); // 並べて表情を見せつける

        target.SetHaveItem(null);
        DungeonEngine.se.Ring(target, "eat");
        yield return new WaitForSeconds(0.2f);

        var damage = DungeonCalculator.EvalItemDamage(context.item, 0f, player, target);
        target.Receive(damage);
        target.Achieve(PlayerAchieve.Type.EatFood);
        DungeonEngine.ctrl.SetItemKnown(target, context.item);

        // If the food did not end the knock-down, the target goes back into the down pose.
        if (target.IsKnockDown)
            target.Action(CharaAction.down, false);

        yield return mutex.UnlockAndWait();

        // The first lock is already released, so the thank-you takes a fresh lock, and only a
        // target that can act gets it.
        if (!target.IsDontAct)
        {
            target.Action(CharaAction.stop, false);

            yield return mutex.Lock(target);
            yield return new WaitForSeconds(0.5f);
            target.Rotate(context.dir.Inv());
            yield return target.Call(MessageType.Thank, false);
            yield return mutex.UnlockAndWait();
        }
    }
}
