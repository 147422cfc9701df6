/*
 * Binding trap that, unless avoided, closes on the player, sets IsBind and hands back the
 * damage-keep action. Open or OpenTrap releases it again. The fired state is stored in Trap.param
 * as 1 or 0, so it stays with the trap data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrapBind : TrapObject, IStepOnEventable, IHidableTrap, IMineTrap {
    [SerializeField]
    private Sprite openBind;
    [SerializeField]
    private Sprite closeBind;

    public override bool IsBreakable { get => true; }

    public bool IsFired {
        get => Trap.param != 0;
        set => Trap.param = value ? 1 : 0;
    }

    public bool IsTrapFound => Trap.found;

    public override void SetSprites(List<Sprite> sprites) {
        // The first sprite is the open trap and the second is the closed one; the sprite shown
        // follows IsFired.
        if ((sprites?.Count ?? 0) >= 1) {
            openBind = sprites[0];
            if ((sprites?.Count ?? 0) >= 2) {
                closeBind = sprites[1];
            }
            Body.SetSprite(IsFired ? closeBind : openBind);
        }
    }

    /// <summary>
    /// This is not an iterator, so every effect runs at call time. The caller gets null when the
    /// trap is avoided, and otherwise the target's action coroutine.
    /// </summary>
    public IEnumerator FireEvent(PlayerChara target, bool isFirst, bool force = false) {
        if (!force && DungeonCalculator.EvalTrapAvoid(target, isFirst)) {
            DungeonEngine.ui.NotifyAsync(NoticeType.TrapAvoid, target);
            return null;
        }
        DungeonEngine.se.Ring(this, "bind");
        Body.SetSprite(closeBind);
        target.IsBind = true;
        IsFired = true;

        DungeonEngine.ui.NotifyAsync(NoticeType.BindTrap, target);

        return target.ActionAsync(CharaAction.damagekeep, 0.33f);
    }

    public void Open(ThinkingChara target) {
        DungeonEngine.se.Ring(this, "unbind");
        OpenTrap(target);
        DungeonEngine.ui.NotifyAsync(NoticeType.BindRelease, target);
    }

    public void OpenTrap(ThinkingChara target) {
        Body.SetSprite(openBind);
        target.IsBind = false;
        IsFired = false;
    }
}
