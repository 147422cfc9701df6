/*
 * Walks the body toward a patrol cell. It picks a new cell when the body is within three steps,
 * when the counter passes 20 or when no visible route leads there. On a found route it walks only
 * when RandBool (1, 2) is false, and otherwise passes with Thinking to later brains.
 */
using UnityEngine;

public class WalkPatrolBrain : Brain {

    protected override BrainJudge ThinkImpl () {

        var body = Body;
        if (body.IsDontAct) { return BrainJudge.Stay; }
        if (body.MovePattern.MoveState == MovePattern.State.random) { return BrainJudge.Thinking; }

        var patrol = body.MovePattern.Patrol;

        if (!patrol.HasTarget ()) {
            // 初期位置を設定して終り
            patrol.SetTarget (body.R, body.C);
            // With the target on the body's own cell, the next think counts as arrived and picks a
            // new cell.
            return BrainJudge.Thinking;
        }

        // 目的地に到着したか、時間切れの場合
        if (IsNearTarget (body, patrol) || patrol.count > 20) {
            PushNextTarget (body, patrol);
            return BrainJudge.Thinking;
        }

        // Counts thinks spent heading for this cell; SetTarget resets only counts that are not
        // negative.
        patrol.count++;
        body.Eye.SearchRoutes (out var routes);
        var route = routes.Find (r => r.targetR == patrol.r && r.targetC == patrol.c);
        if (route != null) {
            if (FriendsUtil.RandBool (1, 2)) {
                return BrainJudge.Thinking;
            }
            option.targetDir = route.dir;
            return BrainJudge.Walk;
        }

        PushNextTarget (body, patrol);
        return BrainJudge.Thinking;
    }

    /// <summary>
    /// Manhattan distance: from (5,5), a target at (7,6) gives 2 + 1 = 3 and counts as near.
    /// </summary>
    bool IsNearTarget (ThinkingChara actor, PatrolParam patrol) {
        return Mathf.Abs (actor.R - patrol.r) + Mathf.Abs (actor.C - patrol.c) <= 3;
    }

    void PushNextTarget (ThinkingChara actor, PatrolParam patrol) {

        if (FriendsUtil.RandBool (1, 2)) {

            actor.Eye.SearchRoutes (out var paths);
            // The last route without a target object supplies the cell; if there is none, target
            // and count stay unchanged.
            var path = paths.FindLast (r => r.target == null);
            if (path == null) { return; }
            patrol.SetTarget (path.targetR, path.targetC);

        } else {

            patrol.SetTarget (FriendsUtil.Rand (1, DungeonEngine.ctrl.Rows), FriendsUtil.Rand (1, DungeonEngine.ctrl.Columns));
        }
    }
}

public static class WalkPatrolBrainExt {
    public static bool HasTarget (this PatrolParam patrol) {
        return patrol.r >= 0 && patrol.c >= 0;
    }

    public static void SetTarget (this PatrolParam patrol, int r, int c) {
        patrol.r = r;
        patrol.c = c;
        // Keeping negative counts preserves the delay set by MovePattern.GoToSampo.
        patrol.count = Mathf.Min (0, patrol.count);
    }
}
