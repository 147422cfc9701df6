/*
 * Makes a player partner clean dirty items. It first considers a CleanBomb, used with a chance
 * proportional to the count of dirty items over pocket capacity, which returns Use. Failing that,
 * while standing in water it washes a randomly sampled dirty item, which returns Foot. Both paths
 * select the pocket index before returning.
 */
using System;
using System.Linq;
using UnityEngine;

public class PartnerWashBrain : Brain
{
    override protected BrainJudge ThinkImpl()
    {
        PlayerChara player = Body as PlayerChara;
        if (player == null || player.Pocket.Count == 0)
        {
            // プレイヤ以外は清掃しないため判定しない
            return BrainJudge.Thinking;
        }

        int itemIndex;

        // 清掃ビンを使って汚れを落とす
        if (BottleWash(player, out itemIndex))
        {
            player.Pocket.Select(itemIndex);
            return BrainJudge.Use;
        }

        // 道具を川で洗う
        if (WaterWash(player, out itemIndex))
        {
            player.Pocket.Select(itemIndex);
            return BrainJudge.Foot;
        }

        return BrainJudge.Thinking;
    }

    private bool WaterWash(PlayerChara player, out int itemIndex)
    {
        itemIndex = -1;

        // 足元が川でないなら判定なし
        Tile tile = DungeonEngine.ctrl.GetTile(player.R, player.C);
        if (!tile || !tile.Type.IsWater())
        {
            return false;
        }

        // 川に足を付けていると、3分の2の確率で反応
        if (FriendsUtil.RandBool(1, 3))
        {
            return false;
        }

        // Three independent random draws, so repeats are possible and a dirty item can be missed.
        for (int inc = 0; inc < 3; inc++)
        {
            int index = FriendsUtil.Rand(0, player.Pocket.Count);
            Item item = player.Pocket.ItemAt(index);
            if (item == null)
            {
                continue;
            }
            if (item.IsDirty)
            {
                itemIndex = index;
                return true;
            }
        }

        return false;
    }

    private bool BottleWash(PlayerChara player, out int itemIndex)
    {
        itemIndex = -1;

        // 清掃ビンと汚れたアイテムを数える
        int cleanerIndex = -1;
        int dirty = 0;
        // Dirty items return early and are never taken as the cleaner. When several clean
        // CleanBombs exist, the last index wins.
        player.Pocket.ForEach((int index, Item item) =>
        {
            if (item == null)
            {
                return;
            }
            if (item.IsDirty)
            {
                dirty++;
                return;
            }
            if (item.id == ItemID.CleanBomb)
            {
                cleanerIndex = index;
            }
        });
        // Without a bottle or without dirt the result is false, with itemIndex left at -1.
        if (cleanerIndex < 0 || dirty == 0)
        {
            return false;
        }
        itemIndex = cleanerIndex;

        // 同じ比率で使う
        return FriendsUtil.RandBool(dirty, player.Pocket.Capacity);
    }
}
