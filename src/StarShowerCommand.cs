/*
 * Star shower bottle. With the item removed, stars rise from 1.5 above the player and a second
 * passes. A falling star effect then runs, and each enemy it reaches takes damage that
 * DungeonCalculator computes from the player and that enemy.
 */
using System.Collections;
using UnityEngine;

public class StarShowerCommand : SingletonBehaviour<StarShowerCommand>, IActionCommand
{
    protected static ActionCommandCondition condition = new ActionCommandCondition(
        playerOnly: true,
        physical: ActionCommandCondition.Physical.skill
    );

    public string Name { get => "スターシャワー"; }
    public bool UseTurn { get => true; }

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        return condition.CanDo(actor, context);
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        return this.StarShower(actor as PlayerChara, context.item);
    }

    public IEnumerator StarShower(PlayerChara chara, Item item)
    {
        if (chara == null) { yield break; }
        chara.PocketErase(item);
        DungeonEngine.se.Ring(chara, "pon");
        yield return null;

        Vector3 center = chara.posQ;
        center.z += 1.5f;
        // Passes 10 and 0.5 to the rising effect, and 100 to the shower below.
        yield return EffectFactory.Instance.RiseStarEffect(center, 10, 0.5f);
        yield return new WaitForSeconds(1f);

        yield return EffectFactory.Instance.ShowerStarEffect(center, 100, (EnemyChara enemy) => {
            Damage damage = DungeonCalculator.EvalStarDamage(chara, enemy);
            enemy.Receive(damage);
        });
    }
}
