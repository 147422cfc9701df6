/*
 * A PlayerChara variant with a 12-slot pocket. It treats a trap as dangerous by its id alone,
 * whether or not the trap has been found. On a movement reset it stalks the goal while the goal's
 * trap is still unfound, and the stalking parameter grows with turn count and INT.
 */
using UnityEngine;

/// ぱいーんと伸びて上からのぞくアライさん
public class FriendsAraisan : PlayerChara
{
    public override int PocketSize => 12;
    public override ItemID AsItemID => ItemID.Araisan;
    protected override float GoalWidth => 0.3f;  // 横に出現ずれ限界
    protected override float SampoRate => 0.2f;

    // 警戒するか
    public override bool IsDanger(Trap trap)
    {
        return trap.id.IsDanger();
    }

    // 追いかけるモードに切り替える
    public override void ResetMovePattern()
    {
        // An active patrol whose count is negative keeps running, and nothing is changed.
        if (MovePattern.MoveState == global::MovePattern.State.patrol && MovePattern.Patrol.count < 0)
        {
            return;
        }

        var goal = DungeonEngine.ctrl.GetGoalObject(false);
        if (goal != null && !goal.Trap.found)
        {
            // Turn plus INT weighting is divided by the turn limit plus 100 and clamped to 0..1,
            // then squared and halved. For example, Turn 49, INT 2 and overTurn 100 give
            // (49+1+10)/200 = 0.3, so the parameter is 0.09/2 = 0.045, clamped to 0.01..0.5.
            var uu = Mathf.Clamp((DungeonEngine.ctrl.Turn + 1 + INT * 5) / (FriendsApp.overTurn + 100f), 0f, 1f);
            MovePattern.ChangeToStalking(StalkingParam.Target.Goal, Mathf.Clamp(uu * uu / 2, 0.01f, 0.5f));
        }
        else if (MovePattern.MoveState != global::MovePattern.State.patrol)
        {
            base.ResetMovePattern();
        }
    }
}
