/*
 * Bounce trap that warps the player to a random spot with a damage-keep action while a
 * sprite-cycle animation plays alongside. Each sprite given to SetSprites is shown for 0.1 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrapWarp : TrapObject, IStepOnEventable, IHidableTrap, IMineTrap {
    public bool IsTrapFound => Trap.found;

    private List<Sprite> sprites;

    public override void SetSprites(List<Sprite> sprites) {
        this.sprites = sprites;
        Body.SetSprite(sprites[0]);
    }

    public IEnumerator FireEvent(PlayerChara target, bool isFirst, bool force = false) {
        // The avoid roll only applies to later triggers, so a first or forced trigger always
        // warps.
        if (!force && !isFirst && DungeonCalculator.EvalTrapAvoid(target, false)) {
            DungeonEngine.ui.NotifyAsync(NoticeType.TrapAvoid, target);
            yield break;
        }
        ActionCoroutine(BoundAction());

        yield return DungeonEngine.warp.WarpRandomAsync(target, CharaAction.damagekeep);
    }

    /// <summary>
    /// After the cycle, the trap holds for 0.2 s and then returns to the first sprite.
    /// </summary>
    IEnumerator BoundAction() {
        DungeonEngine.se.Ring(this, "poyon");
        foreach (var sp in sprites) {
            Body.SetSprite(sp);
            yield return new WaitForSeconds(0.1f);
        }
        yield return new WaitForSeconds(0.2f);
        Body.SetSprite(sprites[0]);
    }
}
