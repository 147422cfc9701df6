/*
 * Makes a player character equip a badge. About one think in three is skipped at random. Otherwise
 * the pocket's badges are grouped by ItemID, and the first kind with no equipped copy is selected
 * and returned as Use.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EquipItemBrain : Brain
{
    /// <summary>
    /// Per badge ItemID: whether any copy is equipped, and the pocket index of the last copy seen.
    /// The map is cleared and rebuilt on every think.
    /// </summary>
    private Dictionary<ItemID, (bool, int)> badgeMap = new Dictionary<ItemID, (bool, int)>();

    override protected BrainJudge ThinkImpl()
    {
        PlayerChara player = Body as PlayerChara;

        // プレイヤ以外は道具、バッジを持たないため判定しない
        if (player == null || player.Pocket.Count == 0)
        {
            return BrainJudge.Thinking;
        }

        if (FriendsUtil.RandBool(1, 3))
        {
            return BrainJudge.Thinking;
        }

        badgeMap.Clear();

        player.Pocket.ForEach((int index, Item item) =>
        {
            if (item == null || !item.id.IsBadge())
            {
                return;
            }
            (bool, int) badge;
            // On first sight TryGetValue leaves the default (false, 0). The OR keeps "equipped"
            // once any copy has it, and later copies overwrite the index. Example: copies at 2
            // (equipped) and 5 give (true, 5), so this kind is skipped.
            badgeMap.TryGetValue(item.id, out badge);
            badgeMap[item.id] = (badge.Item1 || item.IsEquiped, index);
        });

        foreach (ItemID id in badgeMap.Keys)
        {
            if (!badgeMap[id].Item1)
            {
                player.Pocket.Select(badgeMap[id].Item2);
                return BrainJudge.Use;
            }
        }

        return BrainJudge.Thinking;
    }
}
