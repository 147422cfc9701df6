/// <summary>
/// A MultiBrain for enemies whose sub-brains are asked in the order Start adds them, so special
/// actions come before attacks, then waking, stalking, approaching, patrolling and random walking.
/// BrainExt.RethinkAttackNeeds receives the combined verdict by ref and can replace it.
/// </summary>
public class EnemyBrain : MultiBrain, ISpecialBrainDelegate {

    ISpecialBrainDelegate spDelegate;

    void Start () {
        AddBrain<SpecialActionBrain> (true).specialDelegate = this;
        AddBrain<AttackBrain> (true);
        AddBrain<WakeUpBrain> (true); // あれば
        AddBrain<WalkStalkingBrain> (true);
        AddBrain<WalkApproachBrain> (true);
        AddBrain<WalkPatrolBrain> (true);
        AddBrain<WalkRandomBrain> (true);
    }

    protected override BrainJudge ThinkImpl () {

        var actor = Body;
        var judge = base.ThinkImpl ();
        BrainExt.RethinkAttackNeeds (this, actor, ref judge);
        return judge;
    }

    public void SetParameter (ISpecialBrainDelegate spDelegate) {
        this.spDelegate = spDelegate;
    }

    /// <summary>
    /// SetParameter must have supplied a delegate first, because the call goes straight to it.
    /// </summary>
    public BrainJudge? JudgeSpecial (ThinkingChara actor, ref JudgeOption option) {
        return spDelegate.JudgeSpecial (actor, ref option);
    }

    /// <summary>
    /// Overrides MultiBrain's forwarding, so sub-brains never hear messages here; damage from an
    /// enemy switches to stalking that enemy unless the body is wandering randomly.
    /// </summary>
    public override void OnListen (ThinkingChara owner, MessageType type) {

        var body = Body;
        if (body == null || body.IsDontAct) { return; }

        if (type == MessageType.OnDamage) {

            if (body.MovePattern.MoveState == MovePattern.State.random) {
                return;
            }

            if (body.IsEnemy (owner)) {
                body.MovePattern.ChangeToStalking (owner);
            }
        }
    }
}
