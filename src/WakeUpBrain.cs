/*
 * Decides whether a sleeping actor wakes. Awake actors return Thinking. Deep sleepers, and shallow
 * sleepers with no attack target in their routes, return Stay. Among attack targets within three
 * turns, a shining one forces waking, a stealthy one is ignored, and any other gets a one-in-five
 * roll. Waking returns OptionAct with mode WakeUp.
 */
using System.Collections.Generic;

/// <summary>
/// 睡眠中にアクションを行い目が覚める２F目以内の判定を行う
/// </summary>
public class WakeUpBrain : Brain
{
    override protected BrainJudge ThinkImpl()
    {
        ThinkingChara actor = Body;

        // 非睡眠中なら、眠りから覚めた時の判定をしない
        if (!actor.IsSleep)
        {
            return BrainJudge.Thinking;
        }

        // 深い眠り中は、眠りから覚めた時の判定をしない
        if (!actor.IsShallowSleep)
        {
            return BrainJudge.Stay;
        }

        List<DungeonRoute> routes;
        actor.Eye.SearchRoutes(out routes);
        List<DungeonRoute> attackTargets = routes.FindAll((r) =>
        {
            return actor.IsAttackTarget(r.target);
        });

        // 攻撃対象がいない場合は眠りから覚めた時の判定をしない
        if (attackTargets == null || attackTargets.Count == 0)
        {
            return BrainJudge.Stay;
        }

        bool forceAwake = false;
        // Each close, non-stealthy target gets its own roll, and the loop stops at the first
        // success. Example: two such targets give about 1 - (4/5)² = 36%.
        foreach (DungeonRoute route in attackTargets)
        {
            if (route == null || route.score.turn > 3)
            {
                continue;
            }
            // A target that is not a ThinkingChara skips the shine and stealth checks and goes
            // straight to the roll.
            ThinkingChara target = route.target as ThinkingChara;
            if (target != null)
            {
                if (target.IsShine)
                {
                    // ３f以内に輝いている場合は必ず起きる
                    forceAwake = true;
                    break;
                }
                else if (target.IsStealth)
                {
                    // ３f以内に隠密の場合は判定なし
                    continue;
                }
            }

            // ５分の１
            if (FriendsUtil.RandBool(1, 5))
            {
                forceAwake = true;
                break;
            }
        }

        if (!forceAwake)
        {
            return BrainJudge.Stay;
        }

        option.param.Set("mode", OptionActMode.WakeUp);
        return BrainJudge.OptionAct;
    }
}
