/*
 * Gates special attacks. Immobile or skill-locked actors keep thinking, and dark or shining actors
 * are skipped three times in four. Otherwise the decision goes to specialDelegate, and a null
 * answer from it becomes Thinking.
 */
using UnityEngine;

/// <summary>
/// 特殊な攻撃をする条件を判定する
/// </summary>
public class SpecialActionBrain : Brain
{
    /// <summary>
    /// Must be assigned before thinking. It receives option by reference and may fill in target and
    /// parameters.
    /// </summary>
    public ISpecialBrainDelegate specialDelegate;

    override protected BrainJudge ThinkImpl()
    {
        ThinkingChara actor = Body;

        // 動けないなら行動しない
        if (actor.IsDontMove)
        {
            return BrainJudge.Thinking;
        }

        // 攻撃封印中は行動しない
        if (actor.IsSkillLocked)
        {
            return BrainJudge.Thinking;
        }

        // 暗いか輝いている場合は75%の確率で行動しない
        if (actor.IsDark || actor.IsShine)
        {
            if (FriendsUtil.RandBool(3, 4))
            {
                return BrainJudge.Thinking;
            }
        }

        return specialDelegate.JudgeSpecial(actor, ref option) ?? BrainJudge.Thinking;
    }
}
