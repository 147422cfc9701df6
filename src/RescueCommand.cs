/*
 * Picks an item in the actor's pocket to help a target that is low on HP or SP. Negative damage
 * values count as recovery, and an item qualifies only if it recovers at least repairPoint.
 */
using UnityEngine;

public class RescueCommand : SingletonBehaviour<RescueCommand>
{
    public int repairPoint = 4;

    public int? FindRescueItem(PlayerChara actor, PlayerChara target)
    {
        bool wantHp = target.NearKnonkDown;
        bool wantSp = target.NearHungry;

        if (!wantHp && !wantSp)
        {
            return null; // HP SPが問題ない
        }

        var damage = new Damage();

        // 自分のほうが元気
        if (!target.IsKnockDown && actor != target)
        {
            target.Pocket.ForEach((index, item) =>
            {
                if (item == null)
                    return;
                // The shared damage is cleared for each item, so a value left by the previous item
                // is not read again when this item does not set it.
                damage.hp = null;
                damage.sp = null;
                item.SetupEatDamage(ref damage);
                if (damage.hp.HasValue && damage.hp.Value <= -repairPoint)
                    wantHp = false;
                if (damage.sp.HasValue && damage.sp.Value <= -repairPoint)
                    wantSp = false;
            });

            if (!wantHp && !wantSp)
            {
                return null; // 自分のほうが元気
            }
        }

        int maxIndex = -1;
        int? maxRepair = 0; // マイナス値

        actor.Pocket.ForEach((index, item) =>
        {
            if (item == null)
                return;

            damage.hp = null;
            damage.sp = null;
            item.SetupEatDamage(ref damage);

            // An item that qualifies for HP is never judged on SP. The most negative value wins:
            // with repairPoint 4, hp -3 is skipped, and sp -8 beats hp -5.
            if (wantHp && damage.hp.HasValue && damage.hp.Value <= -repairPoint)
            {
                if (maxRepair > damage.hp.Value)
                {
                    maxIndex = index;
                    maxRepair = damage.hp.Value;
                }
            }
            else if (wantSp && damage.sp.HasValue && damage.sp.Value <= -repairPoint)
            {
                if (maxRepair > damage.sp.Value)
                {
                    maxIndex = index;
                    maxRepair = damage.sp.Value;
                }
            }
        });

        if (maxIndex < 0)
            return null; // 持ち物に適切なものがない

        return maxIndex;
    }
}
