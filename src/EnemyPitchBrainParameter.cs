/*
 * Lets an enemy holding an item pitch it at a target. It scans tiles outward ring by ring up to
 * range in Manhattan distance and takes the first attackable character whose height offset lies
 * within the given step range. On success the route's direction and target go into the judge
 * option, and the route itself is stored under the "route" parameter. Closer rings are always
 * searched first.
 */
using UnityEngine;

/// <summary>
/// 自分と相手の垂直距離を元に発動するかどうかを決める
/// </summary>
public class EnemyPitchBrainParameter : EnemyBrainParameter
{
    private readonly int range;
    private readonly int upStep;
    private readonly bool straight;

    /// <summary>
    /// 指定した距離範囲に攻撃対象が存在した場合に発動する
    /// </summary>
    /// <param name="upStep">相手が上方にいる場合に参考にする上方のステップ数</param>
    /// <param name="straight">直線上にしかいない場合のみ発動する</param>
    public EnemyPitchBrainParameter(float specialRate = 0, int range = 3, int upStep = 0, bool straight = false) : base(specialRate)
    {
        this.range = range;
        this.upStep = upStep;
        this.straight = straight;
    }

    protected override bool JudgeSpecialImpl(EnemyChara enemy, ref Brain.JudgeOption option)
    {
        // Without a held item there is nothing to pitch, so the scan is skipped.
        if (enemy.HandItem == null)
        {
            return false;
        }

        DungeonRoute route;
        // The tuple is (down, up): the lowest and highest allowed height offset of the target
        // relative to the actor.
        if (FindAttackTarget(enemy, range, (-32, upStep), straight, DungeonEngine.ctrl, out route))
        {
            option.targetDir = route.dir;
            option.targetChara = route.target;
            option.param.Set("route", route);
            return true;
        }

        return false;
    }

    private bool FindAttackTarget(ThinkingChara actor, int distance, (int, int) stepRange, bool isStraightOnly, IDungeonFielder fielder, out DungeonRoute route)
    {
        // For each distance inc, the offset is split into i rows and j = inc - i columns, and each
        // sign combination is tried without duplicating zero components. Example for inc = 2:
        // (0,2), (0,-2), (1,1), (-1,1), (1,-1), (-1,-1), (2,0), (-2,0).
        for (int inc = 1; inc <= distance; inc++)
        {
            for (int i = 0; i <= inc; i++)
            {
                // In straight-only mode only i = 0 or i = inc survive, which leaves only tiles on
                // the actor's row or column.
                if (isStraightOnly && i > 0 && i < inc)
                {
                    continue;
                }

                int j = inc - i;
                if (AttackTargetExists(actor, inc, i, j, stepRange.Item1, stepRange.Item2, fielder, out route))
                {
                    return true;
                }
                if (i != 0 && AttackTargetExists(actor, inc, -i, j, stepRange.Item1, stepRange.Item2, fielder, out route))
                {
                    return true;
                }
                if (j != 0 && AttackTargetExists(actor, inc, i, -j, stepRange.Item1, stepRange.Item2, fielder, out route))
                {
                    return true;
                }
                if (i != 0 && j != 0 && AttackTargetExists(actor, inc, -i, -j, stepRange.Item1, stepRange.Item2, fielder, out route))
                {
                    return true;
                }
            }
        }

        route = null;
        return false;
    }

    /// <summary>
    /// Checks one offset tile in turn: the tile must exist, the character on it must be an attack
    /// target, and its height offset must lie in [down, up]. Example: actor H 2, target H 4, up 1
    /// gives off = 2 &gt; 1, so the tile is rejected.
    /// </summary>
    private bool AttackTargetExists(ThinkingChara actor, int distance, int dr, int dc, int down, int up, IDungeonFielder fielder, out DungeonRoute route)
    {
        route = null;
        int r = actor.R + dr;
        int c = actor.C + dc;

        Tile tile = fielder.GetTile(r, c);
        if (!tile)
        {
            return false;
        }

        int h = actor.H;

        ActionChara chara = fielder.GetCharaAt(r, c);
        if (!actor.IsAttackTarget(chara))
        {
            return false;
        }

        int off = chara.H - h;
        if (off < down || off > up)
        {
            return false;
        }

        // 急な坂道の下にいる場合
        if (distance == 1 && actor.IsAttackableStep(h, chara.H))
        {
            return false;
        }

        // straight is true when dr or dc is zero, because their product is then zero. The
        // direction is derived from the same offset.
        route = new DungeonRoute()
        {
            targetR = r,
            targetC = c,
            dir = DirectionExt.FromRC(dr, dc),
            straight = dr * dc == 0
        };

        return true;
    }
}
