/*
 * Holds a character's movement mode and the patrol or stalking parameters that go with it,
 * serialized by Unity. Each mode change calls Clear first, so switching drops any patrol target,
 * patrol count and stalking target, and only what the change sets afterwards survives.
 */
using System;
using UnityEngine;

[Serializable]
public class MovePattern {

    [SerializeField]
    State state;
    public State MoveState => state;

    [SerializeField]
    PatrolParam patrol = new PatrolParam ();
    public PatrolParam Patrol => patrol;

    [SerializeField]
    StalkingParam stalking = new StalkingParam ();
    public StalkingParam Stalking => stalking;

    public MovePattern () {
        Clear ();
    }

    public void Clear () {
        state = State.patrol;
        patrol.r = -1;
        patrol.c = -1;
        patrol.count = 0;
        stalking.target = StalkingParam.Target.None;
        stalking.rate = 0;
    }

    public void ChangeToPatrol () {
        Clear ();
        state = State.patrol;
    }

    public void ChangeToStalking (ThinkingChara followee, float rate = 1) {
        var target = ToStalkinTarget (followee);
        if (target == null) return;

        ChangeToStalking (target.Value, rate);
    }

    public void ChangeToStalking (StalkingParam.Target target, float rate = 1) {

        // A request for the same target at or below the current rate is ignored: stalking Araisan
        // at rate 1 is not lowered by a request at 0.5, but a request at 2 replaces it.
        if (state == State.stalking && stalking.target == target && stalking.rate >= rate) {
            return;
        }
        Clear ();
        state = State.stalking;
        stalking.target = target;
        stalking.rate = rate;
    }

    public void ChangeToEscape () {
        Clear ();
        state = State.escape;
    }

    public void ChangeToRandom () {
        Clear ();
        state = State.random;
    }

    /// <summary>
    /// The -3 survives SetTarget, which keeps negative counts, and WalkPatrolBrain adds one per
    /// walking think, so three such thinks bring it to 0; WalkApproachBrain ignores partners while
    /// it is negative.
    /// </summary>
    public void GoToSampo () {
        ChangeToPatrol ();
        patrol.count = -3;
    }

    /// <summary>
    /// Only Araisan, Fennec and goal objects map to a target; for anything else the follower
    /// overload of ChangeToStalking does nothing.
    /// </summary>
    StalkingParam.Target? ToStalkinTarget (QuarterObject obj) {

        if (obj is FriendsAraisan) return StalkingParam.Target.Araisan;
        if (obj is FriendsFenec) return StalkingParam.Target.Fennec;
        if (obj is GoalObject) return StalkingParam.Target.Goal;
        return null;
    }

    public enum State {
        random,
        patrol, // 地図の中から適当な位置を決め、そこまで行く
        stalking, // target を目指す
        escape, // 敵を避けつつ逃げる
    }
}
