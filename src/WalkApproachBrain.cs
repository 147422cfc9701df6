/*
 * Picks a walking direction toward nearby characters, or away from enemies when escaping and,
 * after a RandBool check, while shining. Approaching keeps characters within approachRange turns
 * that are attack targets or partners and follows the one EvalRisk rates highest. Escaping prefers
 * a partner more than one turn away, then a random direction that leads somewhere and points at no
 * enemy in sight. With no direction found it passes with Thinking.
 */
using System.Collections.Generic;

public class WalkApproachBrain : Brain {

    readonly int approachRange = 3;

    protected override BrainJudge ThinkImpl () {

        var actor = Body;
        // Stay here ends an enemy's brain chain, so later walking brains are not asked.
        if (actor.IsDontAct) { return BrainJudge.Stay; }
        if (actor.MovePattern.MoveState == MovePattern.State.random) { return BrainJudge.Thinking; }
        if (actor.IsDark) { return BrainJudge.Thinking; }

        actor.Eye.SearchRoutes (out var routes);

        Direction? dir = null;

        if (actor.MovePattern.MoveState == MovePattern.State.escape) {
            dir = SelectEscapeDirection (actor, routes);
        } else if (actor.IsShine) {
            // シャインのときは逃げる
            dir = FriendsUtil.RandBool (3, 4) ? SelectEscapeDirection (actor, routes) : SelectCharaDirection (actor, routes);
        } else {
            dir = SelectCharaDirection (actor, routes);
        }

        if (dir == null) { return BrainJudge.Thinking; }

        option.targetDir = dir.Value;
        return BrainJudge.Walk;
    }

    Direction? SelectCharaDirection (ThinkingChara actor, List<DungeonRoute> routes) {

        // 接近する
        var sel = routes.FindAll (r1 => {

            var chara = r1.target as ThinkingChara;
            if (chara == null || chara.HasHitBox == false || r1.score.turn > approachRange) return false;

            if (actor.IsAttackTarget (chara)) {

                if (r1.score.turn == 1 && !actor.IsAttackableDirection (actor, r1.dir)) {
                    // ターンが 1 なら、攻撃できる方向であることも条件にする
                    return false;
                }
                return true;

            } else if (actor.IsPartner (chara)) {

                if (actor.MovePattern.MoveState == MovePattern.State.patrol && actor.MovePattern.Patrol.count < 0) {
                    // さんぽ移行してすぐのときは、合流候補にしない
                    return false;
                }

                return true;
            }

            return false;
        });

        if (sel.Count == 0) { return null; }

        // Sorts ascending by EvalRisk and takes the last entry, so the highest rating wins;
        // List.Sort is unstable, so ties have no fixed order.
        sel.Sort ((r1, r2) => {

            var l = r1.EvalRisk (actor);
            var r = r2.EvalRisk (actor);
            return l < r ? -1 : l > r ? 1 : 0;
        });

        return sel[sel.Count - 1].dir;
    }

    Direction? SelectEscapeDirection (ThinkingChara actor, List<DungeonRoute> routes) {

        if (!actor.IsCellien) {
            var route = routes.Find (r => actor.IsPartner (r.target as ThinkingChara));
            if (route != null && route.score.turn > 1) {
                return route.dir;
            }
        }

        // Bit n stands for the direction whose value is n. Enemies within sight mark danger, other
        // routes longer than one turn mark safe, and danger bits are then removed, so a direction
        // holding both is never chosen.
        int safe = 0, danger = 0;

        routes.ForEach (r => {

            if (r.score.turn <= actor.SightRange && actor.IsEnemy (r.target as ThinkingChara)) {
                danger |= (1 << (int) r.dir);
            } else if (r.score.turn > 1) {
                safe |= (1 << (int) r.dir);
            }
        });

        safe &= ~danger;

        if (safe > 0) {
            return safe.Rand ();
        }

        return null;
    }
}

public static class WalkApproachBrainExt {
    /// <summary>
    /// Non-Cellien actors rate enemies 1000 and other characters -1000, Cellien actors 1000 and 0,
    /// minus the route's turns: an enemy 2 turns away scores 998 and beats one 3 turns away at 997.
    /// </summary>
    public static int EvalRisk (this DungeonRoute route, ThinkingChara actor) {

        var eval = 0;
        var chara = route.target as ThinkingChara;
        if (chara != null) {
            if (actor.IsCellien) {
                eval = actor.IsEnemy (chara) ? 1000 : 0;
            } else {
                eval = actor.IsEnemy (chara) ? 1000 : -1000;
            }
        }

        return eval - (int) route.score.turn;
    }
}
