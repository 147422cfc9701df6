/*
 * Trap that, unless the player avoids it or force is set, plays a damage action and an ink smoke
 * effect, waits for the effect, then inflicts the Dark status.
 */
using System.Collections;
using UnityEngine;

public class TrapInk : TrapObject, IStepOnEventable, IHidableTrap, IMineTrap {
    public bool IsTrapFound => Trap.found;

    public override bool IsBreakable { get => true; }

    public IEnumerator FireEvent(PlayerChara target, bool isFirst, bool force = false) {
        if (!force && DungeonCalculator.EvalTrapAvoid(target, isFirst)) {
            DungeonEngine.ui.NotifyAsync(NoticeType.TrapAvoid, target);
            yield break;
        }
        target.Action(CharaAction.damage);
        DungeonEngine.se.Ring(this, "smoke2");
        yield return SingletonMonoBehaviour<EffectFactory>.Instance.PopEffect(AnimationEffect.InkSmoke, R, C);

        // Status-only damage, applied once the smoke effect has finished.
        var dmg = new Damage {
            status = CharaStatus.Dark,
        };
        target.Receive(dmg);
    }
}
