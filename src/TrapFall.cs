/*
 * Pit trap. On the first trigger it announces itself and holds the player for half a second. Then,
 * unless the trap is avoided, it opens, sinks the target by one unit of height, fades them out,
 * closes, and hands over to FallOut.
 */
using System.Collections;
using UnityEngine;

public class TrapFall : TrapObject, IStepOnEventable, IHidableTrap, IMineTrap {

    [SerializeField]
    private Sprite closeBind;
    [SerializeField]
    private Sprite openBind;

    public bool IsTrapFound => Trap.found;

    public override void SetSprites(System.Collections.Generic.List<Sprite> sprites) {
        // The first sprite is the closed pit and the second is the open one.
        if ((sprites?.Count ?? 0) >= 1) {
            closeBind = sprites[0];
            if ((sprites?.Count ?? 0) >= 2) {
                openBind = sprites[1];
            }
            Body.SetSprite(closeBind);
        }
    }

    public IEnumerator FireEvent(PlayerChara target, bool isFirst, bool force = false) {
        if (isFirst) {
            DungeonEngine.ui.NotifyAsync(NoticeType.FallTrapFound, target);
            target.Action(CharaAction.stop);
            yield return new WaitForSeconds(0.5f);
        }

        if (!force && DungeonCalculator.EvalTrapAvoid(target, isFirst)) {
            DungeonEngine.ui.NotifyAsync(NoticeType.TrapAvoid, target);
            yield break;
        }

        target.Action(CharaAction.damagekeep);
        DungeonEngine.se.Ring(target, "open");
        Body.SetSprite(openBind);

        yield return new WaitForSeconds(0.25f);
        DungeonEngine.se.Ring(target, "fall");

        target.FadeAnimation();
        int startH = target.H;
        float nextY = 0;
        // nextY moves from 0 to -1 by FriendsUtil.Dt(5) each frame, so the target's height slides
        // from startH down to startH - 1.
        while (nextY > -1) {
            nextY = Mathf.MoveTowards(nextY, -1, FriendsUtil.Dt(5));
            target.SetPosQ(null, null, startH + nextY);
            yield return null;
        }
        // The pit closes a quarter second after the fade, before FallOut runs.
        target.Fade(false);

        yield return new WaitForSeconds(0.25f);
        Body.SetSprite(closeBind);

        yield return DungeonEngine.ctrl.FallOut(target);
    }
}
