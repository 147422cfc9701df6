/*
 * Trap that, unless the player avoids it or force is set, plays a damage action and a smoke
 * effect, waits for the effect, then inflicts the Downless status.
 */
using System.Collections;

public class TrapDownless : TrapObject, IStepOnEventable, IHidableTrap, IMineTrap {
    public bool IsTrapFound => Trap.found;

    public override bool IsBreakable { get => true; }

    public IEnumerator FireEvent(PlayerChara target, bool isFirst, bool force = false) {
        if (!force && DungeonCalculator.EvalTrapAvoid(target, isFirst)) {
            DungeonEngine.ui.NotifyAsync(NoticeType.TrapAvoid, target);
            yield break;
        }
        target.Action(CharaAction.damage);
        DungeonEngine.se.Ring(this, "smoke2");
        yield return SingletonMonoBehaviour<EffectFactory>.Instance.PopEffect(AnimationEffect.NinjaSmoke, R, C);

        // Status-only damage, applied after the smoke has finished.
        var dmg = new Damage {
            status = CharaStatus.Downless,
        };
        target.Receive(dmg);
    }
}
