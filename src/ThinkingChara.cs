/*
 * Drives one dungeon character's turn, its combat stats and its status effects. Each turn,
 * Thinking asks the Brain for a judgement and matches it against the registered abilities. It
 * stores the chosen command in doingCommand and fires it as a coroutine, and OnEndCommand then
 * settles the wait turn. Incoming Damage goes through Receive_, which changes level, maximums, HP,
 * SP and statuses in a fixed order and then plays sound and reaction animations. Statuses live as
 * flags in parameter.status with per-flag timers in parameter.statusTimers, and AddStatus and
 * RemoveStatus keep the two in step and report changes through OnStatusChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ThinkingChara : ActionChara, IBattlable, ICharaPhysical
{
    public String nickname;
    public Color personalColor;

    [SerializeField]
    private CharaParameter parameter;
    public CharaParameter Parameter => parameter;
    public virtual void InitParameter(CharaParameter parameter)
        => this.parameter = parameter;

    [SerializeField]
    public MovePattern MovePattern;
    public virtual void ResetMovePattern()
        => MovePattern.ChangeToPatrol();

    /// <summary>
    /// Removes the object lying on this character's own cell, and only if that object holds this
    /// exact item; an item elsewhere, or a different item here, is left alone.
    /// </summary>
    public virtual void PocketErase(Item item)
    {
        var obj = DungeonEngine.ctrl.GetLyingAt(R, C) as ItemObject;
        if (obj != null && obj.Item == item)
        {
            DungeonEngine.ctrl.RemoveObject(obj);
        }
    }

    public override float Temperature => 22f;

    private Brain brain;
    /// <summary>
    /// Looks up the Brain component lazily and caches it; while none is found, each access queries
    /// the component again.
    /// </summary>
    public Brain Brain
    {
        get
        {
            if (brain == null)
            {
                brain = GetComponent<Brain>();
            }
            return brain;
        }
    }

    private InsightEye eye;
    /// <summary>
    /// The sight and hearing helpers are built on first use and then reused for the life of this
    /// character.
    /// </summary>
    public InsightEye Eye => eye ?? (eye = new InsightEye(this));

    private SoundEar ear;
    public SoundEar Ear => ear ?? (ear = new SoundEar(this));

    public virtual bool IsPartner(ActionChara chara)
        => false;
    /// <summary>
    /// With the base IsPartner returning false, every non-null character counts as an enemy unless
    /// a subclass overrides IsPartner.
    /// </summary>
    public virtual bool IsEnemy(ActionChara chara)
        => chara != null && !IsPartner(chara);

    /// <summary>
    /// A target qualifies only if it is a ThinkingChara, an enemy, still on the map with a hit box,
    /// not knocked down and not a ghost; any failed check returns false.
    /// </summary>
    public bool IsAttackTarget(QuarterObject target)
    {
        var chara = target as ThinkingChara;
        if (chara == null)
        {
            return false;
        }
        if (!IsEnemy(chara) || !chara.HasHitBox)
        {
            return false;
        }
        if (chara.IsKnockDown)
        {
            return false;
        }
        if (chara.IsGhost)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Ordered list of judgement and command pairs; the order matters because SelectCommand takes
    /// the first pair whose judgement matches and whose command can run.
    /// </summary>
    private List<KeyValuePair<BrainJudge, IActionCommand>> abilities;
    public List<KeyValuePair<BrainJudge, IActionCommand>> Abilities
    {
        get
        {
            if (abilities == null)
            {
                SetupAbilities();
            }
            return abilities;
        }
    }

    /// <summary>
    /// The list is created before SetupAbilitiesImpl runs, so the RegisterAbility calls inside it
    /// find a non-null list and do not start setup again.
    /// </summary>
    private void SetupAbilities()
    {
        abilities = new List<KeyValuePair<BrainJudge, IActionCommand>>();
        SetupAbilitiesImpl();
    }

    /// <summary>
    /// Default abilities are staying, walking and turning; subclasses override this to register
    /// more.
    /// </summary>
    protected virtual void SetupAbilitiesImpl()
    {
        RegisterAbility(BrainJudge.Stay, StayCommand.Instance);
        RegisterAbility(BrainJudge.Walk, MoveCommand.Instance);
        RegisterAbility(BrainJudge.Direction, RotateCommand.Instance);
    }

    /// <summary>
    /// An identical judgement and command pair is skipped, but the same command may be registered
    /// under several judgements.
    /// </summary>
    public void RegisterAbility(BrainJudge jugde, IActionCommand cmd)
    {
        if (abilities == null)
        {
            SetupAbilities();
        }
        if (abilities.Exists((a) => a.Key == jugde && a.Value == cmd))
        {
            return;
        }
        abilities.Add(new KeyValuePair<BrainJudge, IActionCommand>(jugde, cmd));
    }

    /// <summary>
    /// Drops every pair holding this command, whatever its judgement.
    /// </summary>
    public void RemoveAbility(IActionCommand cmd)
    {
        if (abilities == null)
        {
            SetupAbilities();
        }
        if (abilities == null)
        {
            return;
        }
        abilities.RemoveAll((a) => a.Value == cmd);
    }

    /// <summary>
    /// Returns the first registered command of type T in list order, or null when none matches.
    /// </summary>
    public IActionCommand FindAbility<T>() where T : IActionCommand
    {
        var i = Abilities.FindIndex(cmd => cmd.Value is T);
        if (i == -1)
        {
            return null;
        }
        return Abilities[i].Value;
    }

    /// <summary>
    /// Set to true when a command is fired and reset to false at the start of each Thinking call
    /// that gets past the turn check.
    /// </summary>
    public bool IsCommandDone { get; private set; }
    public String DoneCommandName => doingCommand.cmd?.Name;

    /// <summary>
    /// Command chosen for the current turn, kept across Thinking calls until it is fired or reset.
    /// </summary>
    protected struct JudgedCommand
    {
        public IActionCommand cmd;
        public ActionContext context;
        public QuarterObject target;

        /// <summary>
        /// True while the command's target is still busy, so firing is put off until the target is
        /// idle again; no target means no wait.
        /// </summary>
        public bool NeedsWait()
        {
            if (target == null) return false;
            return !target.IsIdling;
        }

        public bool NeedsPoseKeep()
        {
            if (cmd == null) return false;
            return ActionContextUtil.NeedsPoseKeep(cmd);
        }
    }
    protected JudgedCommand doingCommand;
    /// <summary>
    /// Counts Thinking calls that selected no command; FireCommand and ResetCommand set it back to
    /// zero.
    /// </summary>
    private int thinkRetryCount;

    /// <summary>
    /// Clears the stored command, the retry counter, the brain's stay order and the last defeated
    /// character, so the next Thinking starts a fresh selection.
    /// </summary>
    public void ResetCommand()
    {
        doingCommand.cmd = null;
        doingCommand.context = null;
        doingCommand.target = null;
        thinkRetryCount = 0;
        Brain.ResetStayOrder();
        DefeatedChara = null;
    }

    /// <summary>
    /// Returns true when this character's turn is over and false when Thinking must be called
    /// again. A character far away is done at once. A character whose turn it is not ends with no
    /// command so that the wait turn still updates. One that is mid-animation waits. Without a
    /// stored command it selects one; a Stay result spends the turn. A non-input brain that finds
    /// no command gets five retries before staying: the counter goes 0 to 5, and the sixth empty
    /// selection passes.
    /// </summary>
    public bool Thinking(bool isDoubleTurn)
    {
        if (IsFarAway)
        {
            return true;
        }
        if (!Parameter.IsMyTurn(isDoubleTurn))
        {
            OnEndCommand(null, isDoubleTurn);
            return true;
        }

        IsCommandDone = false;
        if (!IsIdling)
        {
            return false;
        }
        if (doingCommand.cmd == null && SelectCommand(ref doingCommand))
        {
            OnEndCommand(StayCommand.Instance);
            return true;
        }
        if (doingCommand.cmd == null)
        {
            if (!(Brain is InputBrain) && thinkRetryCount >= 5)
            {
                OnEndCommand(StayCommand.Instance);
                return true;
            }
            thinkRetryCount++;
            return false;
        }
        // A stored command whose target is still acting is kept and retried on the next call.
        if (doingCommand.NeedsWait())
        {
            return false;
        }
        return FireCommand(doingCommand.cmd, doingCommand.context);
    }

    protected abstract IEnumerator OnLifeChanged(Single changedLife, Boolean prevKnockDown, Damage damage);
    protected abstract IEnumerator OnSandstarChanged(Single changedSandstar, Single prevSandstar);
    protected abstract void OnFired();

    /// <summary>
    /// Returns true when the turn should be spent by staying, and false otherwise. False covers
    /// both a command stored in judgeCmd and no ability matching, which Thinking tells apart by
    /// checking judgeCmd.cmd.
    /// </summary>
    private Boolean SelectCommand(ref JudgedCommand judgeCmd)
    {
        var brain = Brain;
        if (brain == null)
        {
            return true;
        }
        BrainJudge judge = brain.Think();
        // Stay spends the turn at once, so a player who stays or cannot act passes the turn.
        if (judge == BrainJudge.Stay)
        {
            return true;
        }
        // An OptionAct judgement without a mode parameter simply spends the turn.
        if (judge == BrainJudge.OptionAct)
        {
            if (brain.option.param.TryGet<OptionActMode>("mode", out var mode))
            {
                return HandleOptionAct(mode);
            }
            return true;
        }
        // One context is built from the brain's chosen direction and parameters and shared by
        // every CanDo check and by the stored command.
        var context = new ActionContext(this, brain.option.targetDir, brain.option.param);
        foreach (var cmd in Abilities)
        {
            if (cmd.Key == judge && cmd.Value.CanDo(this, context))
            {
                judgeCmd.cmd = cmd.Value;
                judgeCmd.context = context;
                judgeCmd.target = brain.option.targetChara;
                break;
            }
        }
        return false;
    }

    /// <summary>
    /// CanDo is checked again at fire time because the state may have changed while waiting. A
    /// command that can no longer run still ends the turn if it uses one. A command that uses no
    /// turn is cleared and returns false, so the same turn continues with a new selection.
    /// </summary>
    private Boolean FireCommand(IActionCommand cmd, ActionContext context)
    {
        thinkRetryCount = 0;
        this.IsCommandDone = true;

        if (cmd.CanDo(this, context))
        {
            this.ActionCoroutine(FireImpl(cmd, context));
        }
        else if (cmd.UseTurn)
        {
            OnEndCommand(cmd);
        }

        if (cmd.UseTurn)
        {
            return true;
        }
        this.ResetCommand();
        return false;
    }

    /// <summary>
    /// The end of command runs only after the command's own coroutine has completed, so the
    /// wait-turn update follows the animation.
    /// </summary>
    private IEnumerator FireImpl(IActionCommand cmd, ActionContext context)
    {
        yield return cmd.Fire(this, context);
        OnEndCommand(cmd);
    }

    /// <summary>
    /// A null command stands for a skipped turn: no end routine runs, but the pose is reset and the
    /// wait turn is still updated with the current turn status.
    /// </summary>
    private void OnEndCommand(IActionCommand cmd, Boolean? isDoubleTurn = null)
    {
        if (cmd != null && cmd.UseTurn)
        {
            var routine = OnEndCommandImpl(cmd);
            if (routine != null)
            {
                this.ActionCoroutine(routine);
            }
        }
        this.ResetPose();
        Parameter.UpdateWaitTurn(this.TurnStatus, cmd, isDoubleTurn);
    }

    /// <summary>
    /// Hook for subclasses to play something after a turn-using command; null means nothing to run.
    /// </summary>
    protected virtual IEnumerator OnEndCommandImpl(IActionCommand cmd) => null;

    /// <summary>
    /// Only the wake-up mode has an effect, and it clears sleep; every mode ends the turn.
    /// </summary>
    private Boolean HandleOptionAct(OptionActMode mode)
    {
        switch (mode)
        {
            case OptionActMode.WakeUp:
                IsSleep = false;
                return true;
        }

        return true;
    }

    /// <summary>
    /// Returns the character from scripted event control to normal play: stop pose, no slide, event
    /// mode off, speech closed and idling ended.
    /// </summary>
    public void EndEventMode()
    {
        ResetPose(CharaAction.stop);
        ResetSlide();
        EventMode = false;
        Shutup();
        EndIdling();
    }

    public override Int32 UpStep => parameter.Step.Value;
    /// <summary>
    /// A character can step down one height unit more than it can step up.
    /// </summary>
    public override Int32 DownStep => parameter.Step.Value + 1;
    /// <summary>
    /// Adds the Swim flag to the parameter's movement types while the Swimmable status is held.
    /// </summary>
    public override MoveType MoveType
    {
        get
        {
            var type = parameter.moveType;
            if (IsSwimmable)
            {
                type |= MoveType.Swim;
            }
            return type;
        }
    }
    public virtual UInt32 SightRange => 3;

    /// <summary>
    /// A positive value heals and a negative one hurts. Zero returns null, so callers keep any
    /// routine they already hold. prevKnockDown is read before HP changes, so DefeatedChara is set
    /// on the attacker only when this hit moves the character into the knocked-down state, not on
    /// hits to one already down.
    /// </summary>
    protected System.Collections.IEnumerator AddLife(Single life, Damage damage = null)
    {
        if (life == 0f)
        {
            return null;
        }

        Boolean prevKnockDown = IsKnockDown;
        parameter.HP.Add(life);
        // Only real damage from a known attacker can wake a sleeper, subject to the calculator's
        // roll, and any such hit clears paralysis and makes the brain stay.
        if (life < 0f && damage != null && damage.attacker != null)
        {
            if (IsSleep && DungeonCalculator.EvalDamageWakeUp(this, damage.attacker))
            {
                IsSleep = false;
            }

            if (IsParalysis)
            {
                RemoveStatus(CharaStatus.Paralysis);
                Brain.StayOrder();
            }
        }

        // Being knocked down strips temporary statuses, including ones just added by this hit.
        if (IsKnockDown)
        {
            KnockDownTemporaryStatus();
            if (damage != null && damage.attacker != null && !prevKnockDown)
            {
                damage.attacker.DefeatedChara = this;
            }
        }

        return OnLifeChanged(life, prevKnockDown, damage);
    }

    protected System.Collections.IEnumerator AddSandstar(Single sandstar)
    {
        if (sandstar == 0f)
        {
            return null;
        }

        // The previous SP is captured before adding, so the change handler can compare old and new
        // values.
        Int32 prevSandstar = parameter.SP.Value;
        this.parameter.SP.Add(sandstar);
        return OnSandstarChanged(sandstar, prevSandstar);
    }

    /// <summary>
    /// Runs the damage handling as an action coroutine of this character; callers that must wait
    /// use the damage's own busy state.
    /// </summary>
    public void Receive(Damage damage, Direction? dir = null)
        => this.ActionCoroutine(Receive_(damage, dir));

    /// <summary>
    /// Applies one Damage in a fixed order: level change, status preparation, max-value changes, HP
    /// and SP, statuses, then feedback. The damage is marked busy at the start and idle at the end.
    /// Of the ghost, life and sandstar routines, the last non-null one is kept and runs after the
    /// reaction animation.
    /// </summary>
    public System.Collections.IEnumerator Receive_(Damage damage, Direction? dir)
    {
        damage.Busy();
        System.Collections.IEnumerator routine = null;

        // A level change applies only to rank-up-able enemies. The new level is the current level
        // minus damage.level, clamped to the enemy's range; for example, level 2 with damage.level
        // -1 becomes 3. If the level is unchanged, or the target cannot rank up, damage.level is
        // cleared, so no level sound plays for it later.
        if (damage.level.HasValue)
        {
            if (this is EnemyChara enemy && enemy.id.IsRankupAble())
            {
                int level = Mathf.Clamp(enemy.id.level - damage.level.Value, 0, EnemyIDExt.MaxLevel(enemy.id));
                if (enemy.id.level != level)
                {
                    enemy.RemoveTemporaryStatus();
                    enemy.SetLevel(level);
                    enemy.IsSleep = false;
                }
                else
                {
                    damage.level = null;
                }
            }
            else
            {
                damage.level = null;
            }
        }

        if (damage.status.HasValue)
        {
            // Shine hitting a ghost removes HP equal to the full maximum.
            if (this.IsGhost && damage.status?.HasFlag(CharaStatus.Shine) == true && !damage.IsStatusRepair)
            {
                var ghostRoutine = AddLife(-Parameter.HP.Max, damage);
                if (ghostRoutine != null)
                {
                    routine = ghostRoutine;
                }
            }

            // For a repair, status is narrowed to the flags actually held, so only those are
            // removed and shown.
            if (damage.IsStatusRepair)
            {
                damage.status &= this.parameter.status;
            }
        }

        // A "fullup" heal of at least 10 on a stat that is already full turns into a raise of its
        // maximum. For example, hp -70 gives hpMax clamp(-70/20, -3, -1) = -3, which the AddMax
        // below applies as +3; hp -10 gives -1, so +1. The HP or SP change itself is dropped.
        if (!IsCellien && !IsKnockDown && damage.attr == Damage.Attribute.fullup)
        {
            if (damage.hp.HasValue && damage.hp.Value <= -10 && Parameter.HP.IsMax && !damage.hpMax.HasValue)
            {
                damage.hpMax = Mathf.Clamp(damage.hp.Value / 20, -3, -1);
                damage.hp = null;
            }
            if (damage.sp.HasValue && damage.sp.Value <= -10 && Parameter.SP.IsMax && !damage.spMax.HasValue)
            {
                damage.spMax = Mathf.Clamp(damage.sp.Value / 20, -3, -1);
                damage.sp = null;
            }
        }

        // Max fields are stored as losses, so they are negated here. HP and SP maximums cannot go
        // below the calculator's minimum, other stats cannot go below 0, and all are capped at
        // 200.
        if (damage.hpMax.HasValue)
        {
            Parameter.HP.AddMax(-damage.hpMax.Value, DungeonCalculator.kMinHpMaxSpMax, 200);
        }
        if (damage.spMax.HasValue)
        {
            Parameter.SP.AddMax(-damage.spMax.Value, DungeonCalculator.kMinHpMaxSpMax, 200);
        }
        if (damage.strMax.HasValue)
        {
            Parameter.STR.AddMax(-damage.strMax.Value, 0, 200);
        }
        if (damage.dexMax.HasValue)
        {
            Parameter.DEX.AddMax(-damage.dexMax.Value, 0, 200);
        }
        if (damage.intMax.HasValue)
        {
            Parameter.INT.AddMax(-damage.intMax.Value, 0, 200);
        }
        if (damage.lukMax.HasValue)
        {
            Parameter.LUK.AddMax(-damage.lukMax.Value, 0, 200);
        }

        // hp and sp are also stored as losses: positive values lower the stat and negative values
        // restore it.
        if (damage.hp.HasValue)
        {
            var lifeRoutine = AddLife(-damage.hp.Value, damage);
            if (lifeRoutine != null)
            {
                routine = lifeRoutine;
            }
        }

        if (damage.sp.HasValue)
        {
            var sandstarRoutine = AddSandstar(-damage.sp.Value);
            if (sandstarRoutine != null)
            {
                routine = sandstarRoutine;
            }
        }

        if (damage.status.HasValue)
        {
            if (damage.IsStatusRepair)
            {
                RemoveStatus(damage.status.Value);
            }
            else
            {
                AddStatus(damage.status.Value);
            }
        }

        // Only a positive HP loss notifies the brain, naming the attacker, which is null when the
        // attacker is not a ThinkingChara.
        if (damage.hp > 0)
        {
            Brain.OnListen(damage.attacker as ThinkingChara, MessageType.OnDamage);
        }

        if (damage.attr == Damage.Attribute.eyepower)
        {
            DungeonEngine.ctrl.DiscoverAllTrap(this);
        }
        if (damage.attr == Damage.Attribute.fire)
        {
            OnFired();
        }

        // The damage popup is shown before the reaction animation starts.
        DungeonEngine.ui.PopDamage(this, damage);

        // Bonus damage shows its popup but plays no sound or reaction.
        if (damage.attr != Damage.Attribute.bonus)
        {
            yield return ReveiveDamageRoutine(damage, dir);
        }

        if (routine != null)
        {
            yield return routine;
        }

        damage.Idle();
    }

    /// <summary>
    /// Picks a sound first from the attribute, the damage type or the level sign, and then a
    /// reaction. Warping moves the character and skips the pose reset. Self-inflicted damage only
    /// waits briefly. Heavy damage with a direction knocks the character back. Normal damage slides
    /// it slightly toward the given direction.
    /// </summary>
    private System.Collections.IEnumerator ReveiveDamageRoutine(Damage damage, Direction? dir)
    {
        damage.Busy();
        var type = damage.Type;
        if (damage.attr == Damage.Attribute.miss)
        {
            DungeonEngine.se.Ring(this, "miss");
        }
        else if (type == Damage.DamageType.noEffect)
        {
            DungeonEngine.se.Ring(this, "miss");
        }
        else if (type == Damage.DamageType.heavy || type == Damage.DamageType.damage)
        {
            DungeonEngine.se.Ring(this, "attack");
        }
        else if (type == Damage.DamageType.repair)
        {
            DungeonEngine.se.Ring(this, "kirakira");
        }
        else if (type == Damage.DamageType.debuf)
        {
            DungeonEngine.se.Ring(this, "debuf");
        }
        else if (type == Damage.DamageType.enbuf)
        {
            DungeonEngine.se.Ring(this, "enbuf");
        }
        else if (type == Damage.DamageType.growth)
        {
            DungeonEngine.se.Ring(this, "growth");
        }
        else if (damage.level.HasValue)
        {
            if (damage.level.Value < 0)
            {
                DungeonEngine.se.Ring(this, "enbuf");
            }
            else if (damage.level.Value > 0)
            {
                DungeonEngine.se.Ring(this, "debuf");
            }
        }

        if (damage.attr == Damage.Attribute.warp)
        {
            yield return DungeonEngine.warp.WarpRandomAsync(this, CharaAction.happy);
            yield break;
        }
        else if (damage.attacker == (IBattlable)this)
        {
            yield return new WaitForSeconds(0.25f);
            damage.Idle();
            yield break;
        }
        else if (damage.attr == Damage.Attribute.miss)
        {
            // Characters that cannot act or are being carried just wait instead of playing the
            // happy pose.
            if (IsDontAct || IsLifted())
            {
                yield return new WaitForSeconds(0.25f);
            }
            else
            {
                yield return ActionAsync(CharaAction.happy, 0.25f);
            }
        }
        else if (dir != null && type == Damage.DamageType.heavy)
        {
            Action(CharaAction.damagekeep, false);
            yield return KnockBackReaction.Instance.Fire(this, damage, dir.Value);
        }
        else if (type == Damage.DamageType.damage)
        {
            if (dir != null)
            {
                Slide(dir.Value, 0.1f);
            }
            yield return ActionAsync(CharaAction.damage, 0f);
            ResetSlide();
        }
        else if (type == Damage.DamageType.repair)
        {
            if (IsDontAct || IsLifted())
            {
                yield return new WaitForSeconds(0.25f);
            }
            else
            {
                yield return ActionAsync(CharaAction.happy, 0.25f);
            }
        }
        else if (type == Damage.DamageType.debuf)
        {
            yield return ActionAsync(CharaAction.damage, 0f);
        }
        else if (type == Damage.DamageType.enbuf)
        {
            yield return ActionAsync(CharaAction.happy, 0.25f);
        }
        else
        {
            yield return ActionAsync(CharaAction.stop, 0.25f);
        }

        ResetPose();
        damage.Idle();
    }

    /// <summary>
    /// Statuses whose timers ran out come back from UpdateStatus and are removed through a repair
    /// Damage, so the removal gets the same popup, sound and animation as any other status change.
    /// </summary>
    public void RepairStatusTurn()
    {
        var statuses = parameter.statusTimers.UpdateStatus();
        if (statuses > 0)
        {
            var damage = new Damage(this, null, null, null, null, statuses) { IsStatusRepair = true };
            Receive(damage, null);
        }
    }

    /// <summary>
    /// Chooses the resting pose in priority order: carried, knocked down, asleep, bound or
    /// paralysed, then normal. A normal character that is neither goaled nor far away takes the
    /// given pose. With none given, it walks unless the current command needs its pose kept.
    /// </summary>
    public void ResetPose(CharaAction? fallPose = null)
    {
        if (IsLifted())
        {
            Action((IsDontAct) ? CharaAction.liftedSad : CharaAction.lifted, true);
        }
        else if (IsKnockDown)
        {
            Action(CharaAction.down, true);
        }
        else if (IsSleep)
        {
            Action(CharaAction.sleep, true);
        }
        else if (IsBind || IsParalysis)
        {
            Action(CharaAction.stop, true);
        }
        else if (!IsGoaled && !IsFarAway)
        {
            if (fallPose != null)
            {
                Action(fallPose.Value, true);
            }
            else
            {
                if (!doingCommand.NeedsPoseKeep())
                {
                    Action(CharaAction.walk, true);
                }
            }
        }
    }

    /// <summary>
    /// Wild guarantees a light radius of at least 1.2 and Shine at least 2, each kept only if
    /// larger than the base radius; either status makes a light exist.
    /// </summary>
    public override System.Boolean TryGetHavingLight(out Single lightRadius, out Single offsetHeight)
    {
        const Boolean existsLight = true;
        Boolean exists = base.TryGetHavingLight(out lightRadius, out offsetHeight);
        if (IsWild)
        {
            lightRadius = Mathf.Max(lightRadius, 1.2f);
            exists |= existsLight;
        }
        if (IsShine)
        {
            lightRadius = Mathf.Max(lightRadius, 2f);
            exists |= existsLight;
        }
        return exists;
    }

    protected override void UpdateColor(Single light, ref Color body, ref Single shadow)
    {
        base.UpdateColor(light, ref body, ref shadow);

        // Ghosts are drawn white with no shadow, and their alpha is inverted and scaled: an opaque
        // base (1.0) becomes 0, and a half-transparent base (0.5) becomes 0.4.
        if (IsGhost)
        {
            body.r = 1f;
            body.g = 1f;
            body.b = 1f;
            body.a = (1f - body.a) * 0.8f;
            shadow = 0f;
        }
    }

    /// <summary>
    /// A zero or upward height change does nothing and reports no landing. Falling below the floor
    /// threshold drops the character out, except in event mode. A fall with a trigger can deal fall
    /// damage, and then the returned routine waits for that damage to be released and landing stays
    /// false. Otherwise the character lands normally.
    /// </summary>
    protected override System.Collections.IEnumerator OnFallCompleted(Single dH, IBattlable trigger, Boolean isFloorFall, out Boolean landing)
    {
        landing = false;
        if (dH <= 0f)
        {
            return null;
        }

        if (IsFallDown)
        {
            if (EventMode)
            {
                return null;
            }
            return DungeonEngine.ctrl.FallOut(this);
        }
        if (trigger != null && !EventMode)
        {
            var damage = DungeonCalculator.EvalFallDamage(trigger, this, dH, isFloorFall);
            if (damage != null)
            {
                this.Receive(damage, null);
                Achieve(PlayerAchieve.Type.DamageLand);
                return damage.WaitReleased();
            }
        }

        landing = true;
        return null;
    }

    protected override void OnSoakChanged(Boolean inWater)
    {
        // A slowed character that enters water it cannot swim in has its wait forced to Skip.
        if (inWater && !MoveType.HasFlag(MoveType.Swim))
        {
            if (TurnStatus.HasFlag(CharaStatus.HalfAction) && parameter.wait != WaitTurn.Skip)
            {
                parameter.wait = WaitTurn.Skip;
            }
        }

        base.OnSoakChanged(inWater);
    }

    /// <summary>
    /// Only orthogonal neighbours count: (0,1) and (1,0) pass, while the diagonal (1,1) sums to 2
    /// and fails. A far-away character is never a neighbour.
    /// </summary>
    public Boolean IsNeighbor(ThinkingChara target)
    {
        if (IsFarAway || target.IsFarAway)
        {
            return false;
        }
        var dR = Mathf.Abs(R - target.R);
        var dC = Mathf.Abs(C - target.C);
        if (dR + dC != 1)
        {
            return false;
        }
        if (dR * dC != 0)
        {
            return false;
        }
        return true;
    }

    public virtual Int32 HGT => H;
    /// <summary>
    /// Wild doubles and Weak halves, in integer steps: STR 10 with both gives 10*2/2 = 10. LUK is
    /// halved by Weak and then gains 50 from Lucky.
    /// </summary>
    public virtual Int32 STR => Parameter.STR.Value * (IsWild ? 2 : 1) / (IsWeak ? 2 : 1);
    public virtual Int32 DEX => Parameter.DEX.Value * (IsWild ? 2 : 1);
    public virtual Int32 INT => Parameter.INT.Value;
    public virtual Int32 LUK => Parameter.LUK.Value / (IsWeak ? 2 : 1) + (IsLucky ? 50 : 0);
    /// <summary>
    /// Grows with the square root of strength, scaled by attack level: STR 8 with AttackLv 2 gives
    /// sqrt(3)*3 ≈ 5.2, rounded to 5. THR follows the same formula with DEX and ThrowLv.
    /// </summary>
    public virtual Int32 ATK => Mathf.RoundToInt(Mathf.Sqrt((1f + STR) / 3f) * (1f + Parameter.AttackLv.Value));
    public virtual Int32 THR => Mathf.RoundToInt(Mathf.Sqrt((1f + DEX) / 3f) * (1f + Parameter.ThrowLv.Value));
    /// <summary>
    /// Both come from max HP by integer division: HP.Max 25 gives DEF 10 and WGT 5.
    /// </summary>
    public virtual Int32 DEF => (Parameter.HP.Max - 5) / 2;
    public virtual Int32 HIT => IsHitDown ? -50 : 0;
    public virtual Int32 AGI => 0;
    public virtual Int32 WGT => Parameter.HP.Max / 5;
    public virtual Int32 Manipulation => 0;
    public virtual Int32 Clever => 0;
    public virtual Int32 SelfSacrifice => 0;
    public virtual Int32 FearMind => 0;
    public virtual Boolean IsCellien { get; }

    public virtual Int32 GetTileBonus(Tile tile) => 0;
    public virtual void AchieveAttack(IBattlable target) { }
    public virtual void AchieveThrow(IBattlable target) { }
    public virtual void AchieveHitItem(ItemID item) { }
    public virtual void AchievePickUp(ItemID item) { }
    public virtual void Achieve(PlayerAchieve.Type type) { }
    public virtual void TryGrowAttack() { }
    public virtual void TryGrowThrow() { }
    public virtual void TryGrowLife() { }

    /// <summary>
    /// Set by AddLife on the attacker when its hit knocks this character down; cleared by
    /// ResetCommand.
    /// </summary>
    public IBattlable DefeatedChara { get; set; }

    /// <summary>
    /// Also true when the character this one carries has given up, and that check follows the carry
    /// chain through each carried character.
    /// </summary>
    public Boolean IsGiveUp
    {
        get
        {
            if (IsKnockDown)
            {
                return true;
            }
            if (IsFarAway)
            {
                return true;
            }
            var lifted = liftedChara as ThinkingChara;
            return lifted != null && lifted.IsGiveUp;
        }
    }

    /// <summary>
    /// A disabled component also counts as knocked down, whatever the HP.
    /// </summary>
    public Boolean IsKnockDown => parameter.HP.Value <= 0 || !enabled;
    /// <summary>
    /// Integer percent thresholds: HP 6 of 30 gives 600/30 = 20 and counts as near knockdown, while
    /// 7 of 30 gives 23 and does not.
    /// </summary>
    public Boolean NearKnonkDown => 100 * parameter.HP.Value / parameter.HP.Max <= 20;
    public Boolean NearHungry => 100 * parameter.SP.Value / parameter.SP.Max <= 20;

    /// <summary>
    /// Below height -2 the character has fallen out of the map, and it is then treated like one
    /// staying above: unreachable, without a hit box.
    /// </summary>
    public Boolean IsFallDown => posQ.z < -2;
    public Boolean IsFarAway => (IsFallDown || IsStayAbove);
    public Boolean HasHitBox => !IsFarAway;
    public Boolean IsHungry => parameter.SP.Value <= 0;
    public Boolean IsAngry => parameter.Friendship.Value <= 1;

    public Boolean IsDontAct => IsKnockDown || IsSleep || IsParalysis;
    public Boolean IsDontMove => IsDontAct || IsBind;

    public Boolean IsShine => HasStatus(CharaStatus.Shine);
    public Boolean IsDark => HasStatus(CharaStatus.Dark);
    public Boolean IsPoison => HasStatus(CharaStatus.Poison);
    /// <summary>
    /// A character also appears as a ghost while carrying a ghost.
    /// </summary>
    public Boolean IsGhost
    {
        get
        {
            if (HasStatus(CharaStatus.Ghost))
            {
                return true;
            }
            var lifted = GetLiftedChara() as ICharaPhysical;
            return lifted != null && lifted.IsGhost;
        }
    }
    /// <summary>
    /// A player wearing the Chameleon item is stealthy, as is any ghost.
    /// </summary>
    public Boolean IsStealth
    {
        get
        {
            if (IsGhost)
            {
                return true;
            }
            if (this is PlayerChara chara)
            {
                if (chara.FindEquiped(ItemID.Chameleon) != null)
                {
                    return true;
                }
            }
            return false;
        }
    }
    public Boolean IsDrunk => HasStatus(CharaStatus.Drunk);
    public Boolean IsWild => HasStatus(CharaStatus.Wild);

    /// <summary>
    /// Sleep with no timer limit counts as shallow.
    /// </summary>
    public Boolean IsShallowSleep
    {
        get
        {
            return (IsSleep && !Parameter.statusTimers.HasLimit(CharaStatus.Sleep));
        }
    }
    public Boolean IsFeared
    {
        get
        {
            return (this is PlayerChara chara && chara.FearMind >= 10);
        }
    }
    /// <summary>
    /// Slowed by water it cannot swim in, or by being carried by a character who cannot act.
    /// </summary>
    public Boolean IsMoveResist
    {
        get
        {
            if (DungeonEngine.ctrl.InWater(posQ) && !MoveType.HasFlag(MoveType.Swim))
            {
                return true;
            }
            var lifting = GetLiftingChara() as ICharaPhysical;
            if (lifting != null && lifting.IsDontAct)
            {
                return true;
            }
            return false;
        }
    }

    public Boolean IsBind
    {
        get => HasStatus(CharaStatus.Bind);
        set
        {
            if (value) AddStatus(CharaStatus.Bind);
            else RemoveStatus(CharaStatus.Bind);
        }
    }
    public Boolean IsSleep
    {
        get => HasStatus(CharaStatus.Sleep);
        set
        {
            if (value) AddStatus(CharaStatus.Sleep);
            else RemoveStatus(CharaStatus.Sleep);
        }
    }
    public Boolean IsParalysis => HasStatus(CharaStatus.Paralysis);
    public Boolean IsSkillLocked => HasStatus(CharaStatus.SkillLock);
    public Boolean IsDownless => HasStatus(CharaStatus.Downless);
    public Boolean IsWeak => HasStatus(CharaStatus.Weak);
    public Boolean IsHitDown => HasStatus(CharaStatus.HitDown);
    public Boolean IsLucky => HasStatus(CharaStatus.Lucky);
    public Boolean IsSwimmable => HasStatus(CharaStatus.Swimmable);
    /// <summary>
    /// GrowDown wins over GrowUp when both are held; HealFactor follows the same priority for
    /// HealDown over HealUp.
    /// </summary>
    public Int32 GrowFactor
    {
        get
        {
            if (HasStatus(CharaStatus.GrowDown))
            {
                return 0;
            }
            if (HasStatus(CharaStatus.GrowUp))
            {
                return 3;
            }
            return 1;
        }
    }
    public Single HealFactor
    {
        get
        {
            if (HasStatus(CharaStatus.HealDown))
            {
                return 0;
            }
            if (HasStatus(CharaStatus.HealUp))
            {
                return 4f;
            }
            return 1f;
        }
    }
    public Boolean IsStayAbove
    {
        get => HasStatus(CharaStatus.StayAbove);
        set => RemoveStatus(CharaStatus.StayAbove);
    }

    public Boolean IsGoaled { get; set; }

    /// <summary>
    /// Gives the speed this turn. Characters who cannot act report Health. DoubleAction is lost
    /// under move resistance, and resistance alone brings HalfAction. When both DoubleAction and
    /// HalfAction are set, the combined value matches neither case and falls to the default branch.
    /// </summary>
    public CharaStatus TurnStatus
    {
        get
        {
            if (IsDontAct)
            {
                return CharaStatus.Health;
            }

            var room = parameter.status & (CharaStatus.DoubleAction | CharaStatus.HalfAction);
            switch (room)
            {
                case CharaStatus.DoubleAction:
                    return (!IsMoveResist) ? CharaStatus.DoubleAction : CharaStatus.Health;
                case CharaStatus.HalfAction:
                    return CharaStatus.HalfAction;
                default:
                    return (!IsMoveResist) ? CharaStatus.Health : CharaStatus.HalfAction;
            }
        }
    }

    /// <summary>
    /// While knocked down, only flags in DownOverStatus can be added. Each added flag gets a timer
    /// from its turn count, which may differ for bosses. A passive add, or a turn count of zero or
    /// less, removes any timer, so the flag stays until it is removed explicitly. The loop walks
    /// single-bit masks upward from 1 while they do not exceed the status value.
    /// </summary>
    protected void AddStatus(CharaStatus status, Boolean passive = false)
    {
        if (IsKnockDown)
        {
            status &= CharaStatus.DownOverStatus;
        }
        parameter.status |= status;
        for (UInt32 i = 0x1; i <= (UInt32)status; i <<= 1)
        {
            var mask = (CharaStatus)i;
            if (status.HasFlag(mask))
            {
                int turn = mask.StatusTurn(this is EnemyChara enemy && enemy.id.IsBoss());
                if (passive || turn <= 0)
                {
                    parameter.statusTimers.UnregisterStatus(mask);
                }
                else
                {
                    parameter.statusTimers.RegisterStatus(mask, turn);
                }
            }
        }

        OnStatusChanged(status, true);
    }

    /// <summary>
    /// A flag's timer is unregistered only once the flag is really cleared from parameter.status.
    /// </summary>
    protected void RemoveStatus(CharaStatus status)
    {
        parameter.status &= ~status;
        for (UInt32 i = 0x1; i <= (UInt32)status; i <<= 1)
        {
            var mask = (CharaStatus)i;
            if (status.HasFlag(mask) && !parameter.status.HasFlag(mask))
            {
                parameter.statusTimers.UnregisterStatus(mask);
            }
        }

        OnStatusChanged(status, false);
    }

    private Boolean HasStatus(CharaStatus status) => (parameter.status & status) != 0;

    /// <summary>
    /// Removes both the statuses whose temporary timers were cleared and the held flags selected by
    /// a fixed mask; KnockDownTemporaryStatus does the same with a different mask.
    /// </summary>
    public void RemoveTemporaryStatus()
    {
        var statuses = parameter.statusTimers.ClearTemporaryStatus() | (parameter.status & (CharaStatus)0xFC9FFDCDu);
        if (statuses > 0)
        {
            RemoveStatus(statuses);
        }
    }

    public void KnockDownTemporaryStatus()
    {
        var statuses = parameter.statusTimers.ClearTemporaryStatus() | (parameter.status & (CharaStatus)0xFF9FE3FDu);
        if (statuses > 0)
        {
            RemoveStatus(statuses);
        }
    }

    /// <summary>
    /// Keeps visuals and linked statuses in step. The Wild aura follows the Wild flag, a Ghost
    /// change refreshes the light cache, and Shine toggles the body's over-light. Adding SkillLock
    /// removes the lockable statuses, and adding Sleep removes Wild; both go through RemoveStatus
    /// and so call back into this method with didAdd false.
    /// </summary>
    public virtual void OnStatusChanged(CharaStatus changedStatus, Boolean didAdd)
    {
        if (changedStatus.HasFlag(CharaStatus.Wild))
        {
            GetComponentInChildren<AuraParts>(true)?.gameObject.SetActive(HasStatus(CharaStatus.Wild));
        }
        if (changedStatus.HasFlag(CharaStatus.Ghost))
        {
            InvalidateLightCache();
        }
        if (changedStatus.HasFlag(CharaStatus.SkillLock))
        {
            if (didAdd)
            {
                RemoveStatus(CharaStatus.LockableStatus);
            }
        }
        if (changedStatus.HasFlag(CharaStatus.Sleep))
        {
            if (didAdd)
            {
                RemoveStatus(CharaStatus.Wild);
            }
        }
        if (changedStatus.HasFlag(CharaStatus.Shine))
        {
            var body = GetComponentInChildren<BodyParts>();
            if (body != null)
            {
                body.SetOverLight(HasStatus(CharaStatus.Shine));
            }
        }
    }

    /// <summary>
    /// A height hits when it lies within two units above this character's base height, bounds
    /// included.
    /// </summary>
    public Boolean IsHitHeight(Single height) => HasHitBox && height >= H && height <= H + 2;

    /// <summary>
    /// Refills the given list with display labels. A far-away character gets only "??", and a
    /// knocked-down one only its down label. If no status label applies, the fallback depends on
    /// HP: 12 of 30 gives 1200/30 = 40 and picks the tired label, while anything above 40 percent
    /// picks the healthy one.
    /// </summary>
    public void GetStatusNames(ref List<String> status)
    {
        status.Clear();
        if (IsFarAway)
        {
            status.Add("??");
            return;
        }
        if (IsKnockDown)
        {
            status.Add("たおれている");
            return;
        }
        if (NearKnonkDown)
        {
            status.Add("たおれそうだ");
        }
        if (IsHungry)
        {
            status.Add("おなかがすいている");
        }
        if (IsWild)
        {
            status.Add("力がみなぎっている");
        }
        if (IsSleep)
        {
            status.Add("ねむっている");
        }
        if (IsParalysis)
        {
            status.Add("しびれて動けない");
        }
        if (IsGhost)
        {
            status.Add("オバケ化している");
        }
        if (IsDrunk)
        {
            status.Add("よっぱらっている");
        }
        if (IsBind)
        {
            status.Add("足をつかまれている");
        }
        if (IsShine)
        {
            status.Add("ぼんやり光っている");
        }
        if (IsAngry)
        {
            status.Add("おこっている");
        }
        if (IsDark)
        {
            status.Add("目が見えない");
        }
        if (IsPoison)
        {
            status.Add("毒になっている");
        }
        if (IsFeared)
        {
            status.Add("こわがっている");
        }
        if (IsSkillLocked)
        {
            status.Add("アイテムが使えない");
        }
        if (IsDownless)
        {
            status.Add("下りれずになっている");
        }
        if (IsWeak)
        {
            status.Add("力が弱くなっている");
        }
        if (IsHitDown)
        {
            status.Add("ミスしやすい");
        }
        if (IsLucky)
        {
            status.Add("運が高まっている");
        }
        if (GrowFactor == 0)
        {
            status.Add("成長が止まっている");
        }
        else if (GrowFactor > 1)
        {
            status.Add("成長しやすい");
        }
        if (HealFactor == 0)
        {
            status.Add("つかれが取れない");
        }
        else if (HealFactor > 1)
        {
            status.Add("つかれにくい");
        }
        switch (this.TurnStatus)
        {
            case CharaStatus.DoubleAction:
                status.Add("足が速くなっている");
                break;
            case CharaStatus.HalfAction:
                status.Add("足がおそくなっている");
                break;
        }
        if (status.Count == 0)
        {
            if (100 * parameter.HP.Value / parameter.HP.Max <= 40)
            {
                status.Add("少しつかれている");
            }
            else
            {
                status.Add("とても元気だ");
            }
        }
    }
}
