/*
 * Lets an enemy tackle. For each direction it walks a straight line of up to range tiles and
 * returns the first attack target it meets. The path must stay walkable and unblocked, must never
 * climb, and may drop at most DownStep per tile. The first direction whose target is accepted by
 * SetupSpecialAct fills targetDir and targetChara.
 */
using System;
using UnityEngine;

/// <summary>
/// 指定した方向の指定した距離の範囲内に攻撃対象がいた場合に発動する
/// </summary>
public class EnemyTackleBrainParameter : EnemyBrainParameter
{
    private readonly int range;

    public EnemyTackleBrainParameter(float specialRate = 0, int range = 3) : base(specialRate)
    {
        this.range = range;
    }

    protected override bool JudgeSpecialImpl(EnemyChara enemy, ref Brain.JudgeOption option)
    {
        // Directions are tried in EachDir's order. If SetupSpecialAct fails for one direction, the
        // remaining directions are still tried.
        foreach (Direction dir in enemy.Dir.EachDir())
        {
            ActionChara tackledChara = FindTackleTarget(enemy, dir, range);
            if (tackledChara != null)
            {
                if (enemy.id.SetupSpecialAct(option.param))
                {
                    option.targetDir = dir;
                    option.targetChara = tackledChara;
                    return true;
                }
            }
        }

        return false;
    }

    private ActionChara FindTackleTarget(ThinkingChara actor, Direction dir, int range)
    {
        int r = actor.R;
        int c = actor.C;
        int h = actor.H;
        int dr = dir.R();
        int dc = dir.C();

        // Any failing tile ends the whole line with null, so a target behind an obstacle, wall or
        // ledge is never found.
        for (int inc = 1; inc <= range; inc++)
        {
            r += dr;
            c += dc;

            Tile tile = DungeonEngine.ctrl.GetTile(r, c);

            if (!tile)
            {
                return null;
            }
            if (!actor.IsMovableTile(tile.Type))
            {
                return null;
            }
            // The height comparison is against the previous tile, because h is updated each step.
            // Example: with h = 3 and DownStep 1, a tile at 4 or at 1 stops the line, while a tile
            // at 2 continues it.
            if (tile.height > h)
            {
                return null;
            }
            if (tile.height < h - actor.DownStep)
            {
                return null;
            }
            if (DungeonEngine.ctrl.GetBlockAt(r, c))
            {
                return null;
            }

            ActionChara chara = DungeonEngine.ctrl.GetCharaAt(r, c);
            if (actor.IsAttackTarget(chara))
            {
                // A target's tile must also be no lower than DownAttack below the previous tile,
                // in addition to the DownStep check above.
                if (tile.height < h - actor.DownAttack)
                {
                    return null;
                }
                return chara;
            }

            h = tile.height;
        }

        return null;
    }
}
