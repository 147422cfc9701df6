/*
 * One-shot tile that may fire a scripted event from Trap.strInfo and always removes itself
 * afterwards.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 発動イベントを持つ罠
/// </summary>
public class TrapEventTile : TrapObject, IStepOnEventable {

    public IEnumerator FireEvent(PlayerChara target, bool isFirst, bool force) {
        if (isFirst && Trap.strInfo != null) {
            // barrier counts the two characters that are absent or knocked down. For example,
            // param 1 fires when one is down but not when both are.
            int barrier = 0;
            if(DungeonEngine.ctrl.GetFenecChara()?.IsKnockDown ?? true) {
                ++barrier;
            }
            if (DungeonEngine.ctrl.GetAraisanChara()?.IsKnockDown ?? true) {
                ++barrier;
            }
            if (Trap.param >= barrier) {
                yield return DungeonEngine.ctrl.FireEvent(Trap.strInfo);
            }
        }
        DungeonEngine.ctrl.RemoveObject(this);
    }
}
