/*
 * Releases a light item from wherever it is held, then plays a light effect. The effect's callback
 * sets the environment light to the given power and dries every water tile on the map. Fire uses
 * power 1. LightUp also accepts an item object lying on the floor, which fades and is removed once
 * the effect ends.
 */
using System.Collections;
using UnityEngine;

public class LightUpCommand : SingletonBehaviour<LightUpCommand>, IActionCommand
{
    protected static ActionCommandCondition condition = new ActionCommandCondition(
        physical: ActionCommandCondition.Physical.skill
    );

    public string Name { get => "明かりをつける"; }
    public bool UseTurn { get => true; }

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        return condition.CanDo(actor, context);
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        return this.LightUp(actor, context.item, 1f);
    }

    public IEnumerator LightUp(QuarterObject obj, Item item, float power)
    {
        Vector3 center = obj.posQ;

        // Holders are handled as in the explosion: lying objects fade and start 0.5 up, players
        // lose the item and start 1.5 up, enemies start 1 up.
        if (obj is ItemObject) {
            obj.Fade(false);
            center.z += 0.5f;
        }
        else {
            var chara = obj as PlayerChara;
            if (chara != null) {
                chara.PocketErase(item);
                center.z += 1.5f;
            }
            else {
                var enemy = obj as EnemyChara;
                if (enemy != null) {
                    enemy.PocketErase(item);
                    center.z++;
                }
            }
        }

        DungeonEngine.se.Ring(obj, "pon");
        // One frame passes after the sound before the effect begins.
        yield return null;

        yield return EffectFactory.Instance.LightUpEffect(center, power, () => {
            DungeonEngine.ctrl.SetEnvLight(power);
            this.DryWater();
        });

        if (obj is ItemObject) {
            DungeonEngine.ctrl.RemoveObject(obj);
        }
    }

    private void DryWater()
    {
        // Scans the whole Rows by Columns grid, skipping cells without a tile.
        for (int r = 0; r < DungeonEngine.ctrl.Rows; r++) {
            for (int c = 0; c < DungeonEngine.ctrl.Columns; c++) {
                var tile = DungeonEngine.ctrl.GetTile(r, c);
                if (tile && tile.Type.IsWater()) {
                    tile.DryUp();

                    // Soak masks are reset to 0 on whatever stands or lies on a dried tile,
                    // inactive mask parts included.
                    var soakMask1 = DungeonEngine.ctrl.GetCharaAt(r, c)?.GetComponentInChildren<SoakMaskParts>(true);
                    if (soakMask1 != null) { soakMask1.Soak(0f); }

                    var soakMask2 = DungeonEngine.ctrl.GetLyingAt(r, c)?.GetComponentInChildren<SoakMaskParts>(true);
                    if (soakMask2 != null) { soakMask2.Soak(0f); }
                }
            }
        }
    }
}
