/*
 * Decides whether an enemy uses its special act. The act is withheld while an attack target is
 * reachable within alertDistance turns. Otherwise it fires when fewer than keepCount enabled
 * enemies are on the field. The act is armed only if SetupSpecialAct accepts the option
 * parameters.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 敵が一定数以下ならば「仲間をよぶ」を使う
/// </summary>
public class EnemyCopyKingBrainParameter : EnemyBrainParameter
{
    private readonly int keepCount;
    private readonly int alertDistance;

    public EnemyCopyKingBrainParameter(float specialRate = 0, int keepCount = 3, int alertDistance = 3) : base(specialRate)
    {
        this.keepCount = keepCount;
        this.alertDistance = alertDistance;
    }

    protected override bool JudgeSpecialImpl(EnemyChara enemy, ref Brain.JudgeOption option)
    {
        List<DungeonRoute> routes;
        enemy.Eye.SearchRoutes(out routes);
        // Find takes the first route in the list's order whose target is attackable, and that
        // route's turn count decides proximity. A null result means no attack target was found
        // among the routes.
        DungeonRoute nearestRoute = routes.Find((r) =>
        {
            return enemy.IsAttackTarget(r.target);
        });

        // プレイヤが近くにいる場合は発動しない
        if (nearestRoute != null && nearestRoute.score.turn <= alertDistance)
        {
            return false;
        }

        // Example with the default keepCount of 3: two enabled enemies gives 2 < 3, so the act is
        // attempted. Three or more enabled enemies gives false.
        if (CountCellien(enemy) < keepCount)
        {
            if (enemy.id.SetupSpecialAct(option.param))
            {
                return true;
            }
        }

        return false;
    }

    private int CountCellien(EnemyChara exclude)
    {
        int count = 0;
        // Every QuarterObject is scanned. Non-enemy objects fail the as-cast and are skipped, and
        // disabled enemies are not counted.
        foreach (QuarterObject obj in QuarterObject.AllObjects)
        {
            EnemyChara enemy = obj as EnemyChara;
            if (enemy != null && enemy.enabled)
            {
                count++;
            }
        }
        return count;
    }
}
