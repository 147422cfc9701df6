/*
 * Opens a bottle item held by a player. It plays a give animation with the bottle in hand, then,
 * if the opening succeeds, runs the bottle's effect by passing the same actor and context to the
 * matching command singleton. The whole sequence runs while an ObjectIdlingMutex is locked on the
 * phase timer. The lock is released before the player's TryGrowLife is called.
 */
using System.Collections;
using UnityEngine;

public class BombFireCommand : SingletonBehaviour<BombFireCommand>, IActionCommand
{
    protected static ActionCommandCondition condition = new ActionCommandCondition(
        playerOnly: true,
        physical: ActionCommandCondition.Physical.skill
    );

    public string Name { get => "ビンを開ける"; }
    public bool UseTurn { get => true; }

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context)) { return false; }

        // Needs an item, and it must be a bottle; playerOnly in the condition is what lets Fire's
        // cast to PlayerChara succeed.
        if (context.item == null || !context.item.id.IsBottle()) { return false; }

        return true;
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context) {
        PlayerChara player = actor as PlayerChara;

        ObjectIdlingMutex mutex = new ObjectIdlingMutex();
        yield return mutex.Lock(DungeonEngine.ctrl.PhaseTimer);

        yield return player.ActionAsync(CharaAction.give, 0, (CharaAnimator.Pose pose) => {
            if (pose == CharaAnimator.Pose.give) {
                // The bottle appears in hand only when the animation reaches the give pose.
                player.SetHaveItem(context.item);
            }
        });

        actor.Action(CharaAction.givekeep, true);

        yield return new WaitForSeconds(0.1f);
        // After 0.1 seconds of holding, the pose stops and the hand is emptied before the outcome
        // is evaluated.
        player.Action(CharaAction.stop, false);
        player.SetHaveItem(null);

        // A failed opening only shows a notice naming the item; no effect runs and the item is not
        // marked known.
        if (!DungeonCalculator.EvalBottleOpen(actor, context.item)) {
            DungeonEngine.ui.NotifyAsync(NoticeType.DirtyBottle, actor, context.item.id.Name());
        }
        else {
            DungeonEngine.ctrl.SetItemKnown(player, context.item);
            // Sub-commands are fired directly, so their own CanDo is not checked here; Warpman and
            // any id not listed run nothing.
            switch (context.item.id) {
                case ItemID.Warpman: break;
                case ItemID.SandstarBomb: yield return StarShowerCommand.Instance.Fire(actor, context); break;
                case ItemID.BlackHoleBomb: yield return PullAllCommand.Instance.Fire(actor, context); break;
                case ItemID.SleepBomb: yield return SleepAroundCommand.Instance.Fire(actor, context); break;
                case ItemID.LightBomb: yield return LightUpCommand.Instance.Fire(actor, context); break;
                case ItemID.TornadeBomb: yield return TornadeCommand.Instance.Fire(actor, context); break;
                case ItemID.LampBottle: yield return ReleaseLampCommand.Instance.Fire(actor, context); break;
                case ItemID.CleanBomb: yield return CleanItemsCommand.Instance.Fire(actor, context); break;
                case ItemID.SmellBomb: yield return SmellBombCommand.Instance.Fire(actor, context); break;
                case ItemID.InspireBomb: yield return InspireBombCommand.Instance.Fire(actor, context); break;
                case ItemID.JoinOilBomb: yield return JoinOilBombCommand.Instance.Fire(actor, context); break;
                case ItemID.EmptyBomb: yield return EmptyBombCommand.Instance.Fire(actor, context); break;
            }
        }

        // TryGrowLife runs only after unlocking has been waited out, which comes after the chosen
        // effect has finished.
        yield return mutex.UnlockAndWait();
        player.TryGrowLife();
    }
}
