/// <summary>
/// Decides a melee attack when a suitable target is one turn away in a direction the body can
/// attack, and passes with Thinking otherwise. Escape state or IsDontMove always passes; random
/// state, shining or darkness pass whenever their RandBool (3, 4) check is true. In darkness any
/// ThinkingChara one turn away is eligible; otherwise only the first route whose target
/// IsAttackTarget accepts is considered.
/// </summary>
public class AttackBrain : Brain {

    protected override BrainJudge ThinkImpl () {

        var body = Body;
        if (body.IsDontMove) { return BrainJudge.Thinking; }
        if (body.MovePattern.MoveState == MovePattern.State.escape) { return BrainJudge.Thinking; }
        if (body.MovePattern.MoveState == MovePattern.State.random) {
            if (FriendsUtil.RandBool (3, 4)) { return BrainJudge.Thinking; }
        }

        if (body.IsShine) {
            if (FriendsUtil.RandBool (3, 4)) { return BrainJudge.Thinking; }
        }

        body.Eye.SearchRoutes (out var routes);
        DungeonRoute selected = null;
        if (body.IsDark) {
            if (FriendsUtil.RandBool (3, 4)) { return BrainJudge.Thinking; }
            selected = routes.Find (r => r.target is ThinkingChara && r.score.turn == 1);
        } else {
            selected = routes.Find (r => body.IsAttackTarget (r.target));
        }

        if (selected == null) { return BrainJudge.Thinking; }
        if (selected.score.turn > 1) { return BrainJudge.Thinking; }
        if (!body.IsAttackableDirection (body, selected.dir)) { return BrainJudge.Thinking; }

        option.targetDir = selected.dir;
        option.targetChara = selected.target;

        return BrainJudge.Hand;
    }
}
