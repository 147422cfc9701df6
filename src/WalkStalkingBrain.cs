/*
 * Walks a stalking character toward its target while it can act and is neither dark nor shining.
 * MoveToTarget uses the first route whose target matches a stalking flag. Once that route is short
 * enough the move pattern is reset, and with a rate below 1 each step happens only by chance.
 */
using UnityEngine;

public class WalkStalkingBrain : Brain {

    protected override BrainJudge ThinkImpl () {

        var actor = Body;

        // ストーキング状態じゃなければ、やめる
        if (actor.MovePattern.MoveState != MovePattern.State.stalking) {
            return BrainJudge.Thinking;
        }

        if (actor.IsDontAct || actor.IsDark || actor.IsShine) {
            return BrainJudge.Thinking;
        }

        var dir = MoveToTarget (actor, actor.MovePattern.Stalking, out var reached);
        if (dir == null) {

            // Only reaching the target ends stalking; other null results leave the pattern as it
            // is.
            if (reached) {
                actor.ResetMovePattern ();
            }
            return BrainJudge.Thinking;
        }

        option.targetDir = dir.Value;
        return BrainJudge.Walk;
    }

    Direction? MoveToTarget (ThinkingChara actor, StalkingParam stalking, out bool reached) {

        reached = false;

        if (stalking == null || stalking.target == 0 || stalking.rate <= 0) {
            return null;
        }

        actor.Eye.SearchRoutes (out var routes);

        var isCellien = actor.IsCellien;
        // A Cellien follows Araisan or Fennec only when it may attack them; goal objects qualify
        // for any stalker.
        var route = routes.Find (r => {

            if (stalking.target.HasFlag (StalkingParam.Target.Araisan) && r.target is FriendsAraisan) {
                if (isCellien && !actor.IsAttackTarget (r.target)) { return false; }
                return true;
            }
            if (stalking.target.HasFlag (StalkingParam.Target.Fennec) && r.target is FriendsFenec) {
                if (isCellien && !actor.IsAttackTarget (r.target)) { return false; }
                return true;
            }
            if (stalking.target.HasFlag (StalkingParam.Target.Goal) && r.target is GoalObject) {
                return true;
            }
            return false;
        });
        if (route == null) {
            return null;
        }

        // With only the Araisan flag, a route of 2 turns or fewer counts as reached.
        reached = route.score.turn <= stalking.target.ReachedTurn ();
        if (reached) {
            return null;
        }

        // Nearer targets raise the chance to step: with rate 0.5 and 5 turns, biasBase is (1 -
        // 0.25) / 5 = 0.15 and bias is 0.5 + 0.5 * 0.15 = 0.575. From 20 turns on, biasBase is 0
        // and bias equals rate.
        if (stalking.rate < 1) {
            var biasBase = Mathf.Clamp (1 - route.score.turn / 20f, 0, 1) / 5;

            var bias = stalking.rate + (1 - stalking.rate) * biasBase;
            if (FriendsUtil.RandRatio () >= bias) {
                return null;
            }
        }

        return route?.dir;
    }
}

public static class WalkStalkingBrainExt {
    /// <summary>
    /// Only the exact values listed match; combinations such as Goal with Araisan fall back to 1.
    /// </summary>
    public static int ReachedTurn (this StalkingParam.Target target) {
        switch (target) {
            case StalkingParam.Target.Araisan:
            case StalkingParam.Target.Fennec:
            case StalkingParam.Target.Friends:
                return 2; // 三人称は到着処理の後に行動できるのでぴったり 2
            case StalkingParam.Target.Goal:
                return 0; // default で行ける
        }
        return 1;
    }
}
