/*
 * Lets a character call for help once. Each think rolls a case, and only the values 0, 1 and 2
 * check a state: darkness, drunkenness or near-hunger. A hit sets Talked, stores the message as
 * "talkType" and returns Call.
 */
using UnityEngine;

/// <summary>
/// 暗闇や酔い、空腹のときに助けを求める呼びかけ
/// </summary>
public class HelpTalkBrain : Brain
{
    /// <summary>
    /// Set on the first call and never cleared in this class, so each instance asks for help at
    /// most once.
    /// </summary>
    private bool Talked;

    override protected BrainJudge ThinkImpl()
    {
        ThinkingChara actor = Body;

        if (Talked || actor == null || actor.IsDontAct)
        {
            return BrainJudge.Thinking;
        }

        MessageType? type = JudgeTalk(actor);
        if (type != null)
        {
            Talked = true;
            option.targetDir = actor.Dir;
            option.param.Set("talkType", type.Value);
            return BrainJudge.Call;
        }

        return BrainJudge.Thinking;
    }

    private MessageType? JudgeTalk(ThinkingChara actor)
    {
        switch (FriendsUtil.Rand(0, 8))
        {
            case 0:
                if (actor.IsDark)
                {
                    return MessageType.HelpDark;
                }
                break;
            case 1:
                if (actor.IsDrunk)
                {
                    return MessageType.HelpDrunk;
                }
                break;
            case 2:
                // A hunger call is suppressed while the pocket holds food that restores enough sp.
                if (actor.NearHungry && !HasSpFood(actor))
                {
                    return MessageType.HelpHunger;
                }
                break;
            default:
                break;
        }
        return null;
    }

    /// <summary>
    /// Non-players always return false, so for them hunger alone decides. One Damage object is
    /// reused, and its sp is cleared before each SetupEatDamage so a previous item's value cannot
    /// carry over.
    /// </summary>
    private bool HasSpFood(ThinkingChara actor)
    {
        PlayerChara player = actor as PlayerChara;
        if (player == null)
        {
            return false;
        }
        Damage damage = new Damage(null);
        return player.Pocket.FindIndex((item1) =>
        {
            if (item1 == null)
            {
                return false;
            }

            damage.sp = null;
            item1.SetupEatDamage(ref damage);

            int? sp = damage.sp;
            // An item counts only when its sp change is at or below minus repairPoint. Example:
            // with repairPoint 50, an sp of -60 qualifies and -30 does not.
            if (sp != null && sp.Value <= -SingletonBehaviour<RescueCommand>.Instance.repairPoint)
            {
                return true;
            }

            return false;
        }) != -1;
    }
}
