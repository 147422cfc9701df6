/*
 * Partner AI built on MultiBrain with a fixed list of sub-brains. A judge reserved by OnListen is
 * replayed first, and a separate branch handles being lifted. OnListen switches the partner to
 * stalking when its partner talks, then stores the reaction from JudgeReaction in next. The next
 * ThinkImpl returns that reaction once and clears it. Reactions are either Stay or a Call aimed at
 * the speaker that carries a "talkType" parameter.
 */
using UnityEngine;

/// <summary>
/// AIBrainの下に置く仲間用AI
/// </summary>
public class PartnerBrain : MultiBrain
{
    /// <summary>
    /// The pending reaction. Each OnListen overwrites it, possibly with null, and PopReservedJudge
    /// consumes it.
    /// </summary>
    private ReserveJudge next;

    private class ReserveJudge
    {
        public BrainJudge judge;

        /// <summary>
        /// Each reservation owns its own JudgeOption, which replaces the brain's option when
        /// popped.
        /// </summary>
        public Brain.JudgeOption option = new Brain.JudgeOption();
    }

    protected void Start()
    {
        AddBrain<PartnerRepairBrain>(true);
        AddBrain<AttackBrain>(true);
        AddBrain<GrowEatBrain>(true);
        AddBrain<EquipItemBrain>(true);
        AddBrain<PartnerWashBrain>(true);
        AddBrain<HelpTalkBrain>(true);
        AddBrain<WalkStalkingBrain>(true);
        AddBrain<WalkApproachBrain>(true);
        AddBrain<WalkPatrolBrain>(true);
        AddBrain<WalkRandomBrain>(true);
    }

    override protected BrainJudge ThinkImpl()
    {
        ThinkingChara actor = Body;

        // A reserved reaction wins over everything else, including the lifted branch.
        if (next != null)
        {
            return PopReservedJudge();
        }

        // 持ち上げられていたら、この特別な判定で終了
        if (actor.IsLifted())
        {
            // If either character is not a PlayerChara, the result is null, which becomes Stay, so
            // a lifted partner otherwise takes no action.
            BrainJudge? judge = JudgeOnLifted(actor as PlayerChara, actor.GetLiftedChara() as PlayerChara);
            if (judge == null)
            {
                return BrainJudge.Stay;
            }
            return judge.Value;
        }

        BrainJudge ret = base.ThinkImpl();

        // プレイヤから脅威と判定され、移動しようとするとき
        // 一度判定をやりなおして振り向くかもしれない
        BrainExt.RethinkAttackNeeds(this, actor, ref ret);

        return ret;
    }

    private BrainJudge? JudgeOnLifted(PlayerChara chara, PlayerChara partner)
    {
        if (chara == null || partner == null)
        {
            return null;
        }

        // Waking a sleeping lifter is attempted only when the cleverness check with 30 passes.
        if (partner.IsSleep && DungeonCalculator.EvalClever(chara, 30))
        {
            option.targetChara = partner;
            option.targetDir = chara.DirectionTo(partner);
            return BrainJudge.Call;
        }

        return null;
    }

    public override void OnListen(ThinkingChara owner, MessageType type)
    {
        ThinkingChara actor = Body;

        // プレイヤが見えていないなら判定なし
        if (actor.IsFarAway)
        {
            return;
        }

        // プレイヤからの会話を聞いたとき
        if (type.IsTalk() && actor.IsPartner(owner))
        {
            PlayerChara player = actor as PlayerChara;
            if (player != null)
            {
                if (type.IsSOS())
                {
                    // An SOS from the partner switches to stalking with strength 1.
                    player.MovePattern.ChangeToStalking(owner, 1);
                    // プレイヤが助けをよんだ時は高確率で感知して、以下は関係なくなるため、判定対象外にする
                }
                else
                {
                    // Other talk scales with INT divided by 20, clamped to 0.05–0.8. Example: INT
                    // 10 gives 0.5, INT 0 gives 0.05, INT 30 gives 1.5, clamped to 0.8.
                    player.MovePattern.ChangeToStalking(owner, Mathf.Clamp(player.INT / 20f, 0.05f, 0.8f));
                }
            }
        }

        // JudgeReaction reads the old next for OnRecover and OnDamage before this assignment
        // replaces it. Unhandled messages return null and so clear any pending reaction.
        this.next = JudgeReaction(owner, type);
    }

    private ReserveJudge JudgeReaction(ThinkingChara owner, MessageType type)
    {
        // Combination messages always make the partner hold still.
        if (type.IsCombination())
        {
            return new ReserveJudge()
            {
                judge = BrainJudge.Stay
            };
        }

        if (type.IsTalk())
        {
            if (Body.IsSleep)
            {
                return CreateCallReaction(owner, MessageType.Sleeping);
            }
            if (MakeGoAhead(Body, owner, type))
            {
                return CreateCallReaction(owner, MessageType.GoAhead);
            }
            return CreateCallReaction(owner, type);
        }
        else if (type == MessageType.OnRecover)
        {
            // When the pending reaction is a Call with talkType Cheer, that same reservation is
            // reused with its talk changed to ThankWake, so it still targets the cheering speaker.
            if (ShouldResponseCheer(next))
            {
                // プレイヤが応援してくれているなら起きたことに対してお礼を言う
                next.option.param.Set("talkType", MessageType.ThankWake);
                return next;
            }
            return new ReserveJudge()
            {
                judge = BrainJudge.Stay,
            };
        }
        else if (type == MessageType.OnDamage)
        {
            MessageType talkType;
            // A pending SOS call survives incoming damage. Otherwise the partner boos only when
            // the damage came from its partner, and anything else clears the reservation.
            if (next != null && next.option.param.TryGet("talkType", out talkType) && talkType.IsSOS())
            {
                return next;
            }
            if (!Body.IsPartner(owner))
            {
                return null;
            }
            return CreateCallReaction(owner, MessageType.Booing);
        }
        else if (type == MessageType.OnDownPartner)
        {
            // Depending on EvalAnger, the partner either calls for help in anger, marked by
            // talkStatus "anger", or uses the plain HelpDown call.
            if (DungeonCalculator.EvalAnger(Body))
            {
                ReserveJudge ret = CreateCallReaction(owner, MessageType.HelpAnger);
                ret.option.param.Set("talkStatus", "anger");
                return ret;
            }
            return CreateCallReaction(owner, MessageType.HelpDown);
        }
        else if (type == MessageType.OnPullJoin)
        {
            return CreateCallReaction(owner, MessageType.FallJoined);
        }
        else
        {
            return null;
        }
    }

    private ReserveJudge CreateCallReaction(ThinkingChara owner, MessageType type)
    {
        // The nested option initializer sets fields on the JudgeOption already created by the
        // field initializer instead of replacing it, so its param is available for the Set below.
        ReserveJudge ret = new ReserveJudge
        {
            judge = BrainJudge.Call,
            option = { targetChara = owner, targetDir = Body.DirectionTo(owner) }
        };
        ret.option.param.Set("talkType", type);

        return ret;
    }

    private BrainJudge PopReservedJudge()
    {
        BrainJudge ret = next.judge;
        // The reserved option replaces the brain's option, so the judge carries the reserved
        // target and parameters.
        option = next.option;
        next = null;
        return ret;
    }

    private bool ShouldResponseCheer(ReserveJudge next)
    {
        if (next == null || Body.IsKnockDown)
        {
            return false;
        }
        if (next.judge != BrainJudge.Call)
        {
            return false;
        }
        MessageType talkType;
        if (!next.option.param.TryGet("talkType", out talkType) || talkType != MessageType.Cheer)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Answers a Search talk with GoAhead only while this character is knocked down and the speaker
    /// cannot rescue it. The chance grows with the current turn relative to FriendsApp.overTurn.
    /// </summary>
    private bool MakeGoAhead(ThinkingChara self, ThinkingChara partner, MessageType type)
    {
        if (type != MessageType.Search)
        {
            return false;
        }
        if (!self.IsKnockDown)
        {
            return false;
        }

        PlayerChara player = partner as PlayerChara;
        if (player != null && player.IsRescuable(Body))
        {
            return false;
        }

        return FriendsUtil.RandBool(DungeonEngine.ctrl.Turn, FriendsApp.overTurn);
    }

    public override MessageType? GetHelpMessage(IBattlable attacker)
    {
        // With no attacker the partner gives up; any attacker leads to a HelpDown call.
        if (attacker == null)
        {
            return MessageType.GiveUp;
        }
        return MessageType.HelpDown;
    }
}
