/*
 * Makes a partner that passes a cleverness check either eat a rescue item itself or help its
 * partner. EvalRescueThanEat picks which is tried first, and the other serves as fallback. Helping
 * follows the route found by Eye.SearchRoutes. When adjacent, the partner gives or throws an item
 * once, or calls a knocked-down or sleeping partner. When farther away and the partner is knocked
 * down, it throws an item along a clear straight line or walks toward the partner.
 */
using System.Collections.Generic;
using UnityEngine;

public class PartnerRepairBrain : Brain
{
    /// <summary>
    /// Set after the first hand-over and never cleared here, so the adjacent give happens at most
    /// once per instance; afterwards the adjacent branch can only Call.
    /// </summary>
    private bool Presented;

    override protected BrainJudge ThinkImpl()
    {
        ThinkingChara actor = Body;
        if (actor == null || !DungeonCalculator.EvalClever(actor, 30))
        {
            return BrainJudge.Thinking;
        }

        if (DungeonCalculator.EvalRescueThanEat(actor))
        {
            // 回復より助けることを優先するか
            return ThinkAboutRescue() ?? ThinkAboutEat().GetValueOrDefault();
        }
        return ThinkAboutEat() ?? ThinkAboutRescue().GetValueOrDefault();
    }

    private BrainJudge? ThinkAboutEat()
    {
        PlayerChara player = Body as PlayerChara;
        if (!player)
        {
            return null;
        }

        // The player is passed as both user and receiver, looking for an item that restores the
        // player itself.
        int? restorativeIdex = SingletonBehaviour<RescueCommand>.Instance.FindRescueItem(player, player);
        if (restorativeIdex != null)
        {
            player.Pocket.Select(restorativeIdex.Value);
            return BrainJudge.Use;
        }
        return null;
    }

    private BrainJudge? ThinkAboutRescue()
    {
        PlayerChara player = Body as PlayerChara;
        if (!player || player.IsDark)
        {
            return null;
        }

        PlayerChara partner = DungeonEngine.ctrl.GetPartnerChara(player);
        if (!partner)
        {
            return null;
        }

        List<DungeonRoute> routes;
        player.Eye.SearchRoutes(out routes);
        DungeonRoute route = routes.Find((r) =>
        {
            return r.target == partner;
        });
        if (route == null)
        {
            return null;
        }

        // A route of one turn or less means the partner is next to the player.
        if (route.score.turn <= 1)
        {
            int? itemIndex = SingletonBehaviour<RescueCommand>.Instance.FindRescueItem(player, partner);
            if (itemIndex != null && itemIndex >= 0 && !Presented && IsReachableNeighbor(player, partner))
            {
                Presented = true;
                player.Pocket.Select(itemIndex.Value);
                option.targetDir = route.dir;
                option.targetChara = route.target;
                option.param.Set("talk", MessageType.Present);
                // When the partner's pocket is full, the item is thrown instead of handed over.
                return partner.Pocket.IsFull() ? BrainJudge.Throwing : BrainJudge.Give;
            }
            else if (partner.IsKnockDown || partner.IsSleep)
            {
                option.targetDir = route.dir;
                option.targetChara = route.target;
                return BrainJudge.Call;
            }
        }
        else
        {
            if (partner.IsKnockDown)
            {
                int? itemIndex = FindThrowItem(player, partner, route);
                if (itemIndex != null)
                {
                    player.Pocket.Select(itemIndex.Value);
                    option.targetDir = route.dir;
                    option.targetChara = route.target;
                    option.param.Set("talk", MessageType.Present);
                    return BrainJudge.Throwing;
                }
                else
                {
                    option.targetDir = route.dir;
                    option.targetChara = route.target;
                    return BrainJudge.Walk;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns a pocket index only when the route is straight and its turn count equals the
    /// Manhattan distance, meaning no detour. Example: from (2,2) to (2,5) the route must take
    /// exactly 3 turns.
    /// </summary>
    private int? FindThrowItem(PlayerChara self, PlayerChara partner, DungeonRoute route)
    {
        if (!route.straight)
        {
            return null;
        }
        if (route.score.turn != Mathf.Abs(route.targetR - self.R) + Mathf.Abs(route.targetC - self.C))
        {
            return null;
        }

        int? rescueItemIndex = SingletonBehaviour<RescueCommand>.Instance.FindRescueItem(self, partner);
        if (rescueItemIndex == null)
        {
            return null;
        }
        if (self.FindEquiped(ItemID.Pitchllien) != null)
        {
            // ピッチリエンを持っている場合は通路でも投げて届く距離まで
            if (route.score.turn == 3)
            {
                return rescueItemIndex;
            }
        }
        else
        {
            // 障害物があると判定しない
            // 横の段差も判定しない
            int r = self.R;
            int c = self.C;
            int h = self.H;
            int h1 = DungeonEngine.ctrl.GetHeight(route.targetR, route.targetC);
            // The target tile must be level with the thrower or one step higher.
            if (h1 < h || h1 > h + 1)
            {
                return null;
            }
            // Moves r and c one step toward the target each pass, so the target tile itself is
            // checked too. Example: from (2,2) to (2,5) it checks (2,3), (2,4) and (2,5). The
            // check fails on any tile more than one above the thrower or occupied by an enemy.
            do
            {
                if (r > route.targetR)
                {
                    r--;
                }
                if (r < route.targetR)
                {
                    r++;
                }
                if (c > route.targetC)
                {
                    c--;
                }
                if (c < route.targetC)
                {
                    c++;
                }
                if (DungeonEngine.ctrl.GetHeight(r, c) > h + 1)
                {
                    return null;
                }

                if (DungeonEngine.ctrl.GetCharaAt(r, c) is EnemyChara)
                {
                    return null;
                }
            } while (r != route.targetR || c != route.targetC);
            return rescueItemIndex;
        }

        return null;
    }

    private bool IsReachableNeighbor(PlayerChara sender, PlayerChara receiver)
    {
        // 隣じゃないときは、投げる判定があるので料理の距離判定は行わない
        int dr = sender.R - receiver.R;
        int dc = sender.C - receiver.C;
        // The squared distance is 1 only for orthogonal neighbours; a diagonal neighbour gives 2.
        if (dr * dr + dc * dc != 1)
        {
            return false;
        }

        // プレイヤの荷物がMAX時は上下の距離判定を行う
        if (receiver.Pocket.IsFull() && Mathf.Abs(sender.H - receiver.H) >= 2)
        {
            return false;
        }
        return true;
    }
}
