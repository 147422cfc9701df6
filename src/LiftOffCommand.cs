/*
 * Sets the lifted partner down on the empty square in front. The destination is reserved and the
 * partner marked busy before the slide animation runs. Then the lift is released and the partner
 * is placed at that square's height with a landing sound. Finally both characters go back to
 * normal speed and the partner goes idle.
 */
using UnityEngine;

public class LiftOffCommand : SingletonBehaviour<LiftOffCommand>, IActionCommand
{
    public string Name => "おろす";
    public bool UseTurn => true;
    protected static ActionCommandCondition condition = new ActionCommandCondition(true, ActionCommandCondition.Physical.act, ActionCommandCondition.Front.exists);

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context))
            return false;

        if (context.item == null || !context.item.id.IsFriends())
            return false;

        if (actor.GetLiftingChara() == null)
            return false;

        // The front square must hold neither a character nor a block.
        if (context.front.chara != null || context.front.block != null)
            return false;

        if (!actor.IsAttackableDirection(actor, context.dir))
            return false;

        return true;
    }
    public System.Collections.IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        var player = actor as PlayerChara;
        var offedChara = player.GetLiftingChara();

        // The destination is the actor's square plus the direction's row and column steps. For
        // example, from (3, 5) with R() of 0 and C() of 1, it is (3, 6).
        int targetR = context.posQ.x + context.dir.R();
        int targetC = context.posQ.y + context.dir.C();

        DungeonEngine.ctrl.ReserveMoveTarget(offedChara, targetR, targetC);
        offedChara.Busy();

        actor.SetMoveSpeed(0.5f);
        yield return actor.SlideAnimation(context.dir, 0.2f);
        actor.Action(CharaAction.sitkeep, false);
        yield return new WaitForSeconds(0.3f);

        player.LiftOff();
        offedChara.SetPosQ(targetR, targetC, DungeonEngine.ctrl.GetHeight(targetR, targetC));
        offedChara.RindLandingSe(true);

        actor.ResetSlide();
        offedChara.ResetSlide();

        actor.SetMoveSpeed(1f);
        offedChara.Idle();
    }
}
