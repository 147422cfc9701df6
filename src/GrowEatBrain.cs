/*
 * Makes a player character eat a grow fruit. After skipping about one think in three, it samples
 * three random pocket slots and selects the first that holds a grow fruit that is not dirty,
 * returning Use. If none of the samples hits, it keeps thinking.
 */
using System;
using System.Linq;
using UnityEngine;

public class GrowEatBrain : Brain
{
    override protected BrainJudge ThinkImpl()
    {
        PlayerChara player = Body as PlayerChara;

        // プレイヤ以外は道具を持たないため判定しない
        if (player == null || player.Pocket.Count == 0)
        {
            return BrainJudge.Thinking;
        }

        if (FriendsUtil.RandBool(1, 3))
        {
            return BrainJudge.Thinking;
        }

        for (int inc = 0; inc < 3; inc++)
        {
            // Slots are drawn independently, so repeats are possible and a fruit in the pocket can
            // be missed on this turn.
            int index = FriendsUtil.Rand(0, player.Pocket.Count);
            Item item = player.Pocket.ItemAt(index);
            if (item == null)
            {
                continue;
            }
            if (item.id.IsGrowFruits() && !item.IsDirty)
            {
                player.Pocket.Select(index);
                return BrainJudge.Use;
            }
        }

        return BrainJudge.Thinking;
    }
}
