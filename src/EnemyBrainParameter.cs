/// <summary>
/// Default special-action policy for enemies. When RandSpecial succeeds, an EnemyChara that sees an
/// attack target one turn away and can set up its special act gets SpecialAct, with the target's
/// direction and character in option; every other case returns null.
/// </summary>
public class EnemyBrainParameter : ISpecialBrainDelegate {

    readonly float specialRate;

    public EnemyBrainParameter (float specialRate = 0f) {
        this.specialRate = specialRate;
    }

    public virtual BrainJudge? JudgeSpecial (ThinkingChara actor, ref Brain.JudgeOption option) {

        if (!RandSpecial ()) { return null; }

        var enemy = actor as EnemyChara;
        if (enemy == null) { return null; }

        if (JudgeSpecialImpl (enemy, ref option)) {
            return BrainJudge.SpecialAct;
        }

        return null;
    }

    protected virtual bool JudgeSpecialImpl (EnemyChara enemy, ref Brain.JudgeOption option) {

        enemy.Eye.SearchRoutes (out var routes);
        var attack = routes.Find (r => enemy.IsAttackTarget (r.target));
        if (attack == null) { return false; }
        if (attack.score.turn > 1) { return false; }

        // A failed setup returns false before the target fields of option are written.
        if (!enemy.id.SetupSpecialAct (option.param)) { return false; }

        option.targetDir = attack.dir;
        option.targetChara = attack.target;
        return true;
    }

    /// <summary>
    /// A rate of 0 or below never triggers and draws no random number.
    /// </summary>
    protected bool RandSpecial () {
        return specialRate > 0 && FriendsUtil.RandRatio () < specialRate;
    }
}
