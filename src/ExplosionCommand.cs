/*
 * Detonates an item, with the blast centred on whatever holds it: an item object on the floor or
 * the character carrying it. The item is taken out of play first. An explosion effect of size 3
 * then damages each character it reaches, with the damage computed from the item and its holder.
 */
using System.Collections;
using UnityEngine;

public class ExplosionCommand : SingletonBehaviour<ExplosionCommand>, IActionCommand
{
    protected static ActionCommandCondition condition = new ActionCommandCondition(
        physical: ActionCommandCondition.Physical.skill
    );

    public string Name { get => "ばくはつ"; }
    public bool UseTurn { get => true; }

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        return condition.CanDo(actor, context);
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        return this.Explosion(actor, context.item);
    }

    public IEnumerator Explosion(QuarterObject obj, Item item)
    {
        // The height offset depends on the holder: 0.5 for a lying item object, 1.5 for a player
        // and 1 for an enemy; any other object uses its own position.
        Vector3 center = obj.posQ;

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
                    center.z += 1f;
                }
            }
        }

        // The callback runs once for each character the effect reaches, and each one also records
        // a DamageHanabi achievement.
        yield return EffectFactory.Instance.ExplosionEffect(center, 3f, (ThinkingChara chara) => {
            Damage damage = DungeonCalculator.EvalExplosionDamage(item, obj as IBattlable);
            chara.Receive(damage);
            chara.Achieve(PlayerAchieve.Type.DamageHanabi);
        });

        // A lying item object is removed only after the effect coroutine has finished.
        if (obj is ItemObject) {
            DungeonEngine.ctrl.RemoveObject(obj);
        }
    }
}
