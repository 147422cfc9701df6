/*
 * A PlayerChara variant with a 16-slot pocket. It ignores traps until they are found, and every
 * movement reset makes it stalk the Araisan target.
 */
using UnityEngine;

/// ずっとついてくるフェネック。
public class FriendsFenec : PlayerChara
{
    public bool didKnown = false;   // 見知っていたような態度をとったか

    public override int PocketSize => 16;
    public override ItemID AsItemID => ItemID.Fennec;
    protected override float GoalWidth => 0.49f; // どこまでもついてくるフェネック
    protected override float SampoRate => 0;  // フェネックはサポートされない
    
    /// 警戒するか
    public override bool IsDanger(Trap trap)
    {
        // Unfound traps never count as danger for this character, whatever their id.
        if(!trap.found)
        {
            return false;
        }
        return trap.id.IsDanger();
    }

    
    /// 追いかけるモードに切り替える
    public override void ResetMovePattern()
    {
        // Current state is ignored, and every reset re-targets with 0.01, the same floor
        // FriendsAraisan clamps to.
        MovePattern.ChangeToStalking(StalkingParam.Target.Araisan, 0.01f);
    }
}
