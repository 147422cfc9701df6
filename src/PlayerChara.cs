/*
 * Defines the player-side character, which layers equipment, a pocket of items, lifting a partner,
 * map knowledge and growth on top of the thinking character it inherits from. Most stat overrides
 * read a cached bonus record that is rebuilt lazily from equipped pocket items and nearby fear
 * sources; pocket change events and each command end mark it dirty. Lifting a partner turns that
 * partner into an item in this character's pocket, and lifted state then feeds ATK, DEF, AGI, fear
 * and growth. End-of-command and end-of-turn hooks apply hunger, poison, auto-repair and the
 * countdown of HanabiBomb items, while position callbacks fire step-on events, auto pick-up and
 * goal reactions.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

[Serializable]
public abstract class PlayerChara : ThinkingChara,
    IKnownMapper, ITurnEndUpdater, ItemPocket.IListener, IBattlable
{
    /// <summary>
    /// Extra growth weight added to achievement counts in TryGrow and TryGrowLife; zero adds
    /// nothing.
    /// </summary>
    public int growBonus = 0;
    
    /// <summary>
    /// Serialized backing field for Pocket; read it through the Pocket property, which creates and
    /// resizes it on demand.
    /// </summary>
    [SerializeField]
    private ItemPocket pocket;

    /// <summary>
    /// Optional; when unset, GetKnown reports every cell as fully known and the fade and bake calls
    /// do nothing.
    /// </summary>
    private KnownMap knownMap;

    public PlayerAchieves Achieves;

    /// <summary>
    /// Cached equipment and fear bonuses; dirty forces ComputeBattleBonus to rebuild every field
    /// before the next stat read.
    /// </summary>
    private class ComputedBonus {
        public int STR;
        public int DEX;
        public int INT;
        public int LUK;
        public int DEF;
        public int HIT;
        public int AGI;
        public int FEAR;

        public bool dirty = true;
    }
    private ComputedBonus bonus = new ComputedBonus();

    /// <summary>
    /// Weak link to the item object lying under this character whose sprite SetHaveItem faded out,
    /// so it can be faded back in later.
    /// </summary>
    private WeakReference<ItemObject> havingItem;

    /// <summary>
    /// Set by Bring and cleared by ResetBring; UpdateBringPosition places the block and partner
    /// along Dir from these fields.
    /// </summary>
    public BlockObject bringBlock = null;
    public PlayerChara bringWith = null;

    /// <summary>
    /// Any player character counts as a partner, including this one.
    /// </summary>
    public override bool IsPartner(ActionChara chara) {
        return chara is PlayerChara;
    }

    public override float Temperature => 36f;

    public abstract int PocketSize { get; }

    protected abstract float GoalWidth { get; }

    /// <summary>
    /// Lazily builds the pocket with PocketSize slots and registers this character as its listener,
    /// so item changes invalidate the battle bonus. If PocketSize changes later, the next read
    /// resizes the existing pocket instead of replacing it.
    /// </summary>
    public ItemPocket Pocket {
        get {
            if (pocket == null) {
                pocket = new ItemPocket(PocketSize);
                pocket.RegisterListener(this);
            }
            if (pocket.Capacity != PocketSize) {
                pocket.ResizePocket(PocketSize);
            }
            return pocket;
        }
        set {
            // Unregister from the old pocket first so it no longer reports changes to this
            // character.
            pocket?.UnregisterListener(this);
            pocket = value;
            pocket.RegisterListener(this);
        }
    }

    /// <summary>
    /// Tries this character's own pocket first and only falls back to the base behaviour when the
    /// item was not found there.
    /// </summary>
    public override void PocketErase(Item item) {
        // ポケットから消える、ではなく持ち主のポケットから消す
        if (Pocket.Erase(item)) {
            return;
        }
        base.PocketErase(item);
    }

    public abstract ItemID AsItemID { get; }

    /// <summary>
    /// Equipping Alpaca raises the step value to at least 3; a base value already at 3 or above is
    /// kept, never lowered.
    /// </summary>
    public override int UpStep {
        get {
            int b = base.UpStep;
            if (b < 3 && FindEquiped(ItemID.Alpaca) != null) {
                b = 3;
            }
            return b;
        }
    }

    /// <summary>
    /// Same floor rule as UpStep, driven by an equipped Jaguar.
    /// </summary>
    public override int UpAttack {
        get {
            int b = base.UpAttack;
            if (b < 3 && FindEquiped(ItemID.Jaguar) != null) {
                b = 3;
            }
            return b;
        }
    }

    /// <summary>
    /// Adds Fly or Swim on top of the base move type when an equipped badge grants it; flags
    /// already present are left as they are.
    /// </summary>
    public override MoveType MoveType {
        get {
            MoveType result = base.MoveType;
            if (!result.HasFlag(MoveType.Fly)
                    && FindEquiped(item => item.id.IsFlyBadge()) != null) {
                result |= MoveType.Fly;
            }
            if (!result.HasFlag(MoveType.Swim)
                    && FindEquiped(item => item.id.IsSwimBadge()) != null) {
                result |= MoveType.Swim;
            }
            return result;
        }
    }

    /// <summary>
    /// True when the base allows it or any equipped item is a landing badge.
    /// </summary>
    public override bool CanSoftLanding {
        get {
            if (base.CanSoftLanding) {
                return true;
            }
            var badge = FindEquiped(item => item.id.IsLandingBadge());
            if (badge != null) {
                return true;
            }
            return false;
        }
    }

    public void SetKnownMap(KnownMap knownMap) {
        this.knownMap = knownMap;
    }

    /// <summary>
    /// Missing map means nothing is hidden: 1.0 is returned for every cell.
    /// </summary>
    public override float GetKnown(int r, int c) {
        return knownMap?.GetKnown(r, c) ?? 1.0f;
    }

    /// <summary>
    /// Each call scales the stored knowledge by 0.9 through KnownMap, so repeated calls dim old
    /// knowledge step by step.
    /// </summary>
    public void FadeKnown() {
        knownMap?.FadeKnown(0.9f);
    }

    public void BakeKnown(int r, int c, float v) {
        knownMap?.BakeKnown(r, c, v);
    }

    #region Item variation

    /// <summary>
    /// Turns this character into a pocket item that carries this character's own pocket, so the
    /// lifter can reach the partner's items; selection is reset first so the partner's pocket
    /// starts with no selection.
    /// </summary>
    public Item ConvertToItem() {
        pocket.ResetSelection();
        return new Item() {
            id = AsItemID,
            flag = false,
            enhance = 0,
            pocket = pocket,
        };
    }

    /// <summary>
    /// Returns the slot index where the partner item ended up. An existing item with the same id is
    /// overwritten in place; otherwise the item is appended and the list is searched again to learn
    /// its index.
    /// </summary>
    public int LiftOn(PlayerChara partner) {
        SetLiftOn(partner);
        var item = partner.ConvertToItem();
        // 持ち物に同一いれば入れ換え
        int i = Pocket.FindIndex(t => t.id == item.id);
        if (i < 0) {
            // 入れ換えられなければ所持品の末尾に追加
            Pocket.Add(item, true);
            i = Pocket.FindIndex(t => t.id == item.id);
        } else {
            // 入れ換え
            Pocket.Overwrite(i, item);
        }
        return i;
    }

    /// <summary>
    /// Reverses LiftOn: tells the partner it was put down, resets the selection of the partner's
    /// pocket carried by its item, and erases that item from this pocket.
    /// </summary>
    public void LiftOff() {
        var current = SetLiftOff();
        if (current is PlayerChara partner) {
            partner.Ear.Listen(this, MessageType.OnLiftOff);
            int i = pocket.FindIndex(item => item.id == partner.AsItemID);
            if (i >= 0) {
                var liftOff = pocket.ItemAt(i);
                if (liftOff.HasPocket) {
                    liftOff.pocket.ResetSelection();
                }
                Pocket.Erase(liftOff);
            }
        }
    }

    #endregion

    #region Complex behaviour

    /// <summary>
    /// While lifted, the face pose is sad when the character cannot act or isSad is set, otherwise
    /// the plain lifted pose.
    /// </summary>
    protected override void SynchronizeFaceAction(bool isSad) {
        Action(IsDontAct || isSad
            ? CharaAction.liftedSad : CharaAction.lifted);
    }

    /// <summary>
    /// Picks at most one reaction per life change, checked in order: just knocked down, just
    /// recovered, damaged while standing, healed while standing. Returns a coroutine for the caller
    /// to run, or null when nothing needs animating.
    /// </summary>
    protected override IEnumerator OnLifeChanged(float changedLife,
            bool prevKnockDown, Damage damage)
    {
        if (!prevKnockDown && IsKnockDown) {
            Brain.OnListen(null, MessageType.OnDown);
            // When a Cellien attacker knocks this character down, the partner is told so it can
            // react.
            if (damage?.attacker != null && damage.attacker.IsCellien) {
                var player = DungeonEngine.ctrl.GetPartnerChara(this);
                player.Ear.Listen(this, MessageType.OnDownPartner);
            }
            // A lifted character plays no down or recover animation of its own.
            if (!IsLifted()) {
                return DownAction(damage?.attacker);
            }
        }
        else if (prevKnockDown && !IsKnockDown) {
            Brain.OnListen(null, MessageType.OnRecover);
            if (!IsLifted()) {
                return HappyJumpAnimation();
            }
        }
        else if (!IsKnockDown && changedLife < 0) {
            // Damage is measured against HP after the change: losing 10 with 20 of 40 HP left
            // passes 0.5 as the hit ratio and 0.5 as the remaining ratio; a danger verdict
            // switches movement to escape.
            if (DungeonCalculator.EvalDangerZone(this,
                    -changedLife / Parameter.HP.Value,
                    (float)Parameter.HP.Value / Parameter.HP.Max))
            {
                MovePattern.ChangeToEscape();
            }
        }
        else if (!IsKnockDown && changedLife > 0
                && DungeonCalculator.EvalSafeZone(this,
                    (float)Parameter.HP.Value / Parameter.HP.Max))
        {
            ResetMovePattern();
        }
        return null;
    }

    /// <summary>
    /// Sandstar gains revive life by 5 while knocked down once SP reaches kMinHpMaxSpMax; losses
    /// warn once on entering hunger, or alert when SP drops from above 1 to 1 or below.
    /// </summary>
    protected override IEnumerator OnSandstarChanged(float changedSandstar,
            float prevSandstar)
    {
        if (changedSandstar > 0) {
            if (IsKnockDown && Parameter.SP.Value
                    >= DungeonCalculator.kMinHpMaxSpMax)
            {
                return AddLife(5);
            }
        }
        else if (changedSandstar < 0) {
            if (prevSandstar > 0 && IsHungry) {
                DungeonEngine.se.Ring(this, "hungry");
                DungeonEngine.ui.NotifyAsync(NoticeType.Hungry,
                    ownerChara: this);
            }
            else if (prevSandstar > 1 && Parameter.SP.Value <= 1) {
                DungeonEngine.se.Ring(this, "hungry");
                DungeonEngine.ui.NotifyAsync(NoticeType.HungryAlert,
                    ownerChara: this);
            }
        }
        return null;
    }

    /// <summary>
    /// Plays the down pose, then asks the brain for a help message about the attacker and calls it
    /// out when one exists.
    /// </summary>
    IEnumerator DownAction(IBattlable attacker) {
        yield return ActionAsync(CharaAction.down, 0.25f);
        MessageType? helpMessage = Brain.GetHelpMessage(attacker);
        if (helpMessage != null) {
            yield return Call(helpMessage.Value, true);
        }
    }

    /// <summary>
    /// Burns each pocket item, then records its possibly changed id as known.
    /// </summary>
    protected override void OnFired() {
        Pocket.ForEach((index, item) => {
            if (item == null) return;
            item.Burn();
            OnNewItem(item.id);
        });
    }

    /// <summary>
    /// Marks the item known in the save data when the dictionary reports it known, or when no
    /// dictionary is loaded at all.
    /// </summary>
    public void OnNewItem(ItemID itemId) {
        if (FriendsData.ItemDict?.IsKnown(itemId) ?? true) {
            SystemSaveData.SetItemKnown(itemId);
        }
    }

    /// <summary>
    /// Registers commands per judge category; some commands appear under several categories, such
    /// as WashCommand under Foot and Put and the throw commands under Use and Throwing. The Walk
    /// commands are added only after the base registrations.
    /// </summary>
    protected override void SetupAbilitiesImpl() {
        RegisterAbility(BrainJudge.Hand, AttackCommand.Instance);
        RegisterAbility(BrainJudge.Hand, CheckCommand.Instance);
        RegisterAbility(BrainJudge.Hand, UnlockTrapCommand.Instance);
        RegisterAbility(BrainJudge.Hand, LiftOnCommand.Instance);
        RegisterAbility(BrainJudge.Hand, AttackSwingCommand.Instance);
        
        RegisterAbility(BrainJudge.Use, EatCommand.Instance);
        RegisterAbility(BrainJudge.Use, EquipOnCommand.Instance);
        RegisterAbility(BrainJudge.Use, EquipOffCommand.Instance);
        RegisterAbility(BrainJudge.Use, LiftOffCommand.Instance);
        RegisterAbility(BrainJudge.Use, BombFireCommand.Instance);
        RegisterAbility(BrainJudge.Use, FireHanabiCommand.Instance);
        RegisterAbility(BrainJudge.Use, ThrowParabolicCommand.Instance);
        RegisterAbility(BrainJudge.Use, ThrowStraightCommand.Instance);

        RegisterAbility(BrainJudge.Throwing, ThrowParabolicCommand.Instance);
        RegisterAbility(BrainJudge.Throwing, ThrowStraightCommand.Instance);

        RegisterAbility(BrainJudge.Give, FeedCommand.Instance);
        RegisterAbility(BrainJudge.Give, GiveCommand.Instance);
        RegisterAbility(BrainJudge.Give, GivePocketCommand.Instance);
        RegisterAbility(BrainJudge.Give, TakePocketCommand.Instance);

        RegisterAbility(BrainJudge.ItemSub, ThrowAwayCommand.Instance);

        RegisterAbility(BrainJudge.Foot, GoalCommand.Instance);
        RegisterAbility(BrainJudge.Foot, PickUpCommand.Instance);
        RegisterAbility(BrainJudge.Foot, WashCommand.Instance);
        RegisterAbility(BrainJudge.Foot, DigCommand.Instance);
        RegisterAbility(BrainJudge.Foot, BreakTrapCommand.Instance);
        RegisterAbility(BrainJudge.Foot, FireTrapCommand.Instance);

        RegisterAbility(BrainJudge.Put, WashCommand.Instance);
        RegisterAbility(BrainJudge.Put, PutCommand.Instance);
        RegisterAbility(BrainJudge.Put, ExchangeCommand.Instance);
        RegisterAbility(BrainJudge.Put, PickUpCommand.Instance);

        RegisterAbility(BrainJudge.Call, CheerCommand.Instance);
        RegisterAbility(BrainJudge.Call, TalkCommand.Instance);
        RegisterAbility(BrainJudge.Call, CallCommand.Instance);
        RegisterAbility(BrainJudge.Call, SleepingCommand.Instance);
        RegisterAbility(BrainJudge.Call, HelpCallCommand.Instance);

        RegisterAbility(BrainJudge.Check, CheckHelpCommand.Instance);
        RegisterAbility(BrainJudge.Help, ItemHelpCommand.Instance);
        RegisterAbility(BrainJudge.Help, ItemNameCommand.Instance);
        RegisterAbility(BrainJudge.Swap, SwapCommand.Instance);
        RegisterAbility(BrainJudge.Sort, SortCommand.Instance);
        RegisterAbility(BrainJudge.ItemMenu, ItemMenuOpenCommand.Instance);
        RegisterAbility(BrainJudge.ItemMenu, ItemMenuCloseCommand.Instance);
        RegisterAbility(BrainJudge.ItemCursor, ItemMenuCursorCommand.Instance);
        RegisterAbility(BrainJudge.SystemMenu, SystemMenuCommand.Instance);

        base.SetupAbilitiesImpl();
        
        RegisterAbility(BrainJudge.Walk, SwapPartnerCommand.Instance);
        RegisterAbility(BrainJudge.Walk, ShakeCommand.Instance);
        RegisterAbility(BrainJudge.Walk, RotateCommand.Instance);
    }

    public IActionCommand LastCommand => doingCommand.cmd;

    /// <summary>
    /// Flips the facing vertically when it is not a front direction, so the character faces the
    /// front before goal animations.
    /// </summary>
    public void RotateToGoal() {
        var newDir = Dir;
        if (!newDir.IsFront()) {
            newDir = newDir.InvV();
            Rotate(newDir);
        }
    }

    /// <summary>
    /// Runs in order: face the front, take the footing pose, slide 30 frames with the side offset,
    /// pause 0.2 seconds, then open the goal using GoalWidth.
    /// </summary>
    public IEnumerator OpenGoal(GoalObject goal,
            float side = -0.2f, int? frame = null)
    {
        RotateToGoal();
        Action(CharaAction.footing);
        yield return SlideAnimation(Dir, side, frame: 30);
        yield return new WaitForSeconds(0.2f);
        yield return goal.Open(Dir, GoalWidth);
    }

    /// <summary>
    /// Marks the character as goaled and drops Wild; the pose depends on whether it can still move.
    /// </summary>
    public void EnterGoal() {
        RotateToGoal();
        ResetSlide();
        IsGoaled = true;
        RemoveStatus(CharaStatus.Wild);
        Action(IsDontMove ? CharaAction.pullKeep : CharaAction.hideKeep);
    }

    #endregion

    #region Move completed

    /// <summary>
    /// In event mode no landing reaction is fired, as the original comment notes; otherwise any
    /// object lying on the reached cell is handled by OnFoundLying.
    /// </summary>
    protected override IEnumerator OnPosCompleted(int r, int c) {
        if (EventMode) {
            // イベントモードから復帰した際等に、固定されたキャラの上で
            // 停止したままになることがあるので、行動を起こさせない
            return null;
        }
        var lying = DungeonEngine.ctrl.GetLyingAt(r, c);
        if (lying != null) {
            return OnFoundLying(lying);
        }
        return null;
    }

    /// <summary>
    /// Step-on events are checked before item and goal types, so an eventable object never triggers
    /// auto pick-up. A goal reacts only when OnBeFound reports it as found on this step.
    /// </summary>
    IEnumerator OnFoundLying(LyingObject lying) {
        if (lying == null) {
            return null;
        }
        // 発見されたかどうか
        bool found = lying.OnBeFound(this);
        if (lying is IStepOnEventable eventable) {
            return eventable.FireEvent(this, found, false);
        }
        if (lying is ItemObject) {
            // アイテムを独りで発見した時は自動で拾う
            return TryFire<PickUpCommand>();
        }
        if (lying is GoalObject) {
            if (found) {
                return TryFire<FoundGoalReaction>();
            }
        }
        // 何でもない何か　何も起こらない
        return null;
    }

    /// <summary>
    /// Returns null when the ability is not registered or cannot be done in this context, so
    /// callers can return the result directly as a coroutine.
    /// </summary>
    IEnumerator TryFire<T>(Direction? dir = null, JudgeParam param = null)
            where T : IActionCommand {
        var cmd = FindAbility<T>();
        if (cmd == null) {
            return null;
        }
        var ctx = new ActionContext(this, dir, param);
        if (!cmd.CanDo(this, ctx)) {
            return null;
        }
        return cmd.Fire(this, ctx);
    }

    #endregion

    #region Item having

    /// <summary>
    /// First fades back in the previously hidden lying item if it still sits on this character's
    /// cell. A null item hides the held sprite and ends there; otherwise the held sprite is shown
    /// and, if the exact same item instance lies underneath, that lying object is faded out and
    /// remembered.
    /// </summary>
    public void SetHaveItem(Item item) {
        if (havingItem != null && havingItem.TryGetTarget(out
                var lastItemObj)) {
            if (R == lastItemObj.R
                    && C == lastItemObj.C) {
                lastItemObj.Fade(true);
            }
            lastItemObj = null;
        }
        if (item == null) {
            var sensor = GetComponentInChildren<UsingParts>();
            if (sensor != null) {
                sensor.SetSprite(null);
                sensor.gameObject.SetActive(false);
            }
            return;
        }

        // Passing true also finds an inactive UsingParts child, which is needed because the null
        // branch above deactivates it.
        var holding = GetComponentInChildren<UsingParts>(true);
        holding.gameObject.SetActive(true);
        var itemResource = SingletonMonoBehaviour<ItemFactory>
            .Instance.GetSprite(item.id);
        holding.SetSprite(itemResource?.image);
        var lyingItem = DungeonEngine.ctrl.GetLyingAt(R, C) as ItemObject;
        if (lyingItem != null && lyingItem.Item == item) {
            havingItem = new WeakReference<ItemObject>(lyingItem);
            lyingItem.Fade(false);
        }
    }

    #endregion

    #region Ask for others

    /// <summary>
    /// Looks up the line for this message type from FriendsTalk and plays it with the call
    /// animation.
    /// </summary>
    public IEnumerator Call(MessageType type, bool is_first = true,
            float sec = 0, bool auto_close = true,
            CharaAction? pose = null) {
        string msg = FriendsTalk.Message(this, type, is_first);
        return CallAnimation(msg, type, is_first, sec, auto_close, pose);
    }

    public IEnumerator Call(string msg, MessageType type,
            bool is_first) {
        return CallAnimation(msg, type, is_first);
    }

    /// <summary>
    /// Plays a fixed message under the EventTalk type, always as a first call.
    /// </summary>
    public IEnumerator EventCall(string message, float sec = 0,
            bool auto_close = true,
            CharaAction? pose = null) {
        return CallAnimation(message, MessageType.EventTalk, true,
            sec, auto_close, pose);
    }
    #endregion

    #region Event handle

    /// <summary>
    /// Last cell seen by TrySampo (pr, pc) and how many consecutive checks this character has
    /// stayed there.
    /// </summary>
    private (int pr, int pc, int count) stayCount;

    #endregion

    #region Bring objects

    /// <summary>
    /// Sets both bring fields, slides this character 0.4 along Dir and the partner 0.4 the opposite
    /// way, waits a frame, then snaps everything into line from the current cell.
    /// </summary>
    public IEnumerator Bring(BlockObject block, PlayerChara with) {
        bringBlock = block;
        bringWith = with;
        Action(CharaAction.sitkeep);
        yield return SlideAnimation(Dir, 0.4f);
        if (bringWith != null) {
            yield return new WaitForSeconds(0.2f);
            bringWith.Action(CharaAction.sitkeep);
            yield return with.SlideAnimation(Dir.Inv(), 0.4f);
        }
        yield return null;
        // キャラ同士の位置が–1～+1になっている前提に成り立つ補正くん
        UpdateBringPosition(R, C);
    }

    /// <summary>
    /// Places this character, the block and the partner on consecutive cells starting at (r, c) and
    /// stepping by Dir, reserving each target cell. The block sits 0.5 higher than the tile height,
    /// as the inline note says. Processing stops at the first null entry in that order.
    /// </summary>
    public void UpdateBringPosition(float r, float c) {
        Slide(Dir, 0.4f);
        if (bringWith != null) {
            bringWith.Rotate(Dir.Inv());
            bringWith.Slide(Dir.Inv(), 0.4f);
        }
        foreach (var obj in new QuarterObject[]{ this,
                bringBlock, bringWith }) {
            if (obj == null) {
                break;
            }
            // Fractional positions from sliding are rounded to pick the cell for reservation and
            // height lookup, while the exact values are used for placement.
            int rn = Mathf.RoundToInt(r);
            int cn = Mathf.RoundToInt(c);

            DungeonEngine.ctrl.ReserveMoveTarget(obj, rn, cn);
            if (obj == bringBlock) {
                obj.SetPosQ(r, c, DungeonEngine.ctrl.GetHeight(rn, cn)
                    + 0.5f); // BlockObejctが一段分高いので
            }
            else {
                obj.SetPosQ(r, c,
                    DungeonEngine.ctrl.GetHeight(rn, cn));
            }
            r += Dir.R();
            c += Dir.C();
        }
    }

    /// <summary>
    /// Returns the block to its cell's ground height, clears the slides and forgets both bring
    /// fields.
    /// </summary>
    public void ResetBring() {
        ResetSlide();
        bringBlock?.SetPosQ(null, null,
            DungeonEngine.ctrl.GetHeight(bringBlock.R, bringBlock.C));
        bringWith?.ResetSlide();
        bringBlock = null;
        bringWith = null;
    }

    #endregion

    #region Turning

    /// <summary>
    /// After each command, hunger cost is paid first; then at most one life change applies, in
    /// priority order hunger damage, poison damage, or auto repair when standing. The battle bonus
    /// is marked dirty at the end, so fear is re-evaluated after every command.
    /// </summary>
    protected override IEnumerator OnEndCommandImpl(IActionCommand cmd) {
        float cost = DungeonCalculator.EvalHungerCost(this);
        if (cost != 0) {
            AddSandstar(-cost);
        }
        float damage = 0;
        if (IsHungry) {
            damage = -DungeonCalculator.EvalHungerDamage(this);
        }
        else if (IsPoison) {
            damage = -DungeonCalculator.EvalPoisonDamage(this);
        }
        else if (!IsKnockDown) {
            damage = DungeonCalculator.EvalLifeAutoRepair(this);
        }
        if (damage != 0) {
            yield return AddLife(damage);
        }
        InvalidateBattleBonus();
    }

    /// <summary>
    /// Counts down every HanabiBomb in the pocket; the return value is true unless the character is
    /// idling.
    /// </summary>
    public bool OnEndTurn() {
        Pocket.ForEach((index, item) => {
            if (item != null && item.id == ItemID.HanabiBomb) {
                item.CountDownHanabi(this);
            }
        });

        return !IsIdling;
    }

    #endregion

    #region Light around

    /// <summary>
    /// Combines light sources as a root of summed squares: base radius 0.5 is first raised to 1,
    /// and one item of power 2 adds 4, giving sqrt(1 + 4) ≈ 2.24.
    /// </summary>
    public override bool TryGetHavingLight(out float lightRadius,
            out float offsetHeight) {
        bool ok = base.TryGetHavingLight(out lightRadius,
            out offsetHeight);
        float lit = 0;
        Pocket.ForEach((index, item) => {
            bool isEquiped = true;
            if (item == null) {
                return;
            }
            var power = item.GetLight();
            if (power != null) {
                lit += power.Value * power.Value;
                ok |= isEquiped;
            }
        });
        if (lit > 0) {
            if (lightRadius < 1f) {
                lightRadius = 1f;
            }
            lightRadius = Mathf.Sqrt(lightRadius * lightRadius + lit);
        }
        return ok;
    }

    #endregion

    #region Rescue partner

    /// <summary>
    /// True when any route found by the eye search ends at the partner.
    /// </summary>
    public bool IsRescuable(ThinkingChara partner) {
        Eye.SearchRoutes(out var routes);
        return routes.Find(r => r.target == partner) != null;
    }

    #endregion

    #region Sampo

    /// <summary>
    /// Zero disables TrySampo; subclasses override it with a positive chance.
    /// </summary>
    protected virtual float SampoRate => 0;

    /// <summary>
    /// A new cell resets the counter and returns false. Calls 2 to 10 on the same cell raise count
    /// to 9, and from the 11th call on, each call rolls against SampoRate; a success resets the
    /// counter and sends the move pattern to GoToSampo.
    /// </summary>
    public bool TrySampo() {
        if (IsDontMove || IsFarAway || SampoRate <= 0) {
            return false;
        }
        if (stayCount.pr != R || stayCount.pc != C) {
            stayCount.pr = R;
            stayCount.pc = C;
            stayCount.count = 0;
            return false;
        }
        if (stayCount.count <= 8) {
            stayCount.count += 1;
            return false;
        }
        if (FriendsUtil.RandRatio() >= SampoRate) {
            return false;
        }
        stayCount.count = 0;
        MovePattern.GoToSampo();
        return true;
    }

    #endregion

    #region ItemPocket.IListener

    /// <summary>
    /// Any pocket content change may alter equipped items, so the cached bonus is invalidated.
    /// </summary>
    public void OnItemChanged(ItemPocket pocket) {
        InvalidateBattleBonus();
    }

    public void OnCurrentChanged(ItemPocket pocket) {
        // NOP
    }

    /// <summary>
    /// Only equipment parameter changes affect the bonus; other items leave the cache intact.
    /// </summary>
    public void OnParameterChanged(ItemPocket pocket,
            Item item) {
        if (item.id.IsEquipment()) {
            InvalidateBattleBonus();
        }
    }

    public void InvalidateBattleBonus() {
        bonus.dirty = true;
    }

    /// <summary>
    /// Rebuilds only when dirty: clears each stat bonus, sums the bonuses of equipped items
    /// adjusted for enhancement, then recomputes fear.
    /// </summary>
    private void ComputeBattleBonus() {
        if (!bonus.dirty) {
            return;
        }
        bonus.dirty = false;
        bonus.STR = 0;
        bonus.DEX = 0;
        bonus.INT = 0;
        bonus.LUK = 0;
        bonus.DEF = 0;
        bonus.HIT = 0;
        bonus.AGI = 0;
        pocket.ForEach((index, item) => {
            if (item == null || !item.IsEquiped) {
                return;
            }
            bonus.STR += EvalBonus(item.id.EquipStrBonus(),
                item.enhance);
            bonus.DEX += EvalBonus(item.id.EquipDexBonus(),
                item.enhance);
            bonus.INT += EvalBonus(item.id.EquipIntBonus(),
                item.enhance);
            bonus.LUK += EvalBonus(item.id.EquipLukBonus(),
                item.enhance);
            bonus.DEF += EvalBonus(item.id.EquipDefBonus(),
                item.enhance);
            bonus.HIT += EvalBonus(item.id.EquipHitBonus(),
                item.enhance);
            bonus.AGI += EvalBonus(item.id.EquipAgiBonus(),
                item.enhance);
        });

        ComputeFear();
    }

    /// <summary>
    /// Enhancement scales positive bonuses less as they grow. With b=10 and enhance 1, log10 is 1,
    /// the factor is 0.5, giving 15; enhance -1 gives factor -1.5 and b=-5; b=100 with enhance 2
    /// gives factor 0, so it stays 100. Zero or negative bonuses are returned unchanged.
    /// </summary>
    private int EvalBonus(int? bonus, int enhance) {
        if (bonus == null) {
            return 0;
        }
        int b = bonus.Value;
        if (b > 0 && enhance != 0) {
            b += Mathf.FloorToInt(b *
                (enhance - Mathf.Abs(enhance) * 0.5f * Mathf.Log10(b)));
        }
        return b;
    }

    /// <summary>
    /// Sums fear from a held torch (twice its fire) and from the cells around the character, whose
    /// distance counts rows, columns and height difference together and must not exceed 3.
    /// </summary>
    private void ComputeFear() {
        float fearSense = 0;
        Item torch = FindItem(ItemID.Torch);
        if (torch != null) {
            fearSense += torch.GetFire() * 2;
        }
        int limit = 3;
        int baseR = R;
        int baseC = C;
        int baseH = H;
        for (int i = -limit; i <= limit; ++i) {
            for (int j = -limit; j <= limit; ++j) {
                int r = baseR + i;
                int c = baseC + j;
                var tile = DungeonEngine.ctrl.GetTile(r, c);
                // Cells without a tile or at height 0 contribute nothing.
                if (!tile || tile.height == 0) {
                    continue;
                }
                int dist = Mathf.Abs(i) + Mathf.Abs(j)
                        + Mathf.Abs(baseH - tile.height);
                if (dist > limit) {
                    continue;
                }
                if (DungeonEngine.ctrl.GetLyingAt(r, c) is ItemObject
                        itemObj) {
                    // Items count even on the character's own cell, divided by at least 1 so
                    // distance 0 does not divide by zero.
                    fearSense += itemObj.Item.GetFire()
                        / Mathf.Max(1, dist);
                }
                if (dist <= 0) { // 上には乗っていない
                    continue;
                }
                // Enemies whose skills are locked add no fear.
                if (DungeonEngine.ctrl.GetCharaAt(r, c)
                        is EnemyChara enemyChara
                        && !enemyChara.IsSkillLocked) {
                    fearSense += enemyChara.id.GetFear() / dist;
                }
                var block = DungeonEngine.ctrl.GetBlockAt(r, c);
                if (block != null) {
                    fearSense += block.GetFear() / dist;
                }
            }
        }
        // An equipped BrownBear divides fear by 10 and lifting a character halves it; the result
        // is rounded and clamped to 0..100.
        bonus.FEAR = 0;
        if (fearSense > 0) {
            if (FindEquiped(ItemID.BrownBear) != null) {
                fearSense /= 10;
            }
            if (GetLiftingChara() != null) {
                fearSense /= 2;
            }
            bonus.FEAR = Mathf.Clamp(
                Mathf.RoundToInt(fearSense), 0, 100);
        }
    }

    /// <summary>
    /// Reduces a value by up to maxDownRatio at full fear: base 20, FEAR 50 and ratio 0.5 gives 20
    /// × 0.75 = 15; FEAR 100 halves it.
    /// </summary>
    private int FearDown(int baseValue, float maxDownRatio) {
        return Mathf.RoundToInt(baseValue
            * (1f - maxDownRatio * bonus.FEAR / 100));
    }

    #endregion

    #region IBattlable
    /// <summary>
    /// Each stat getter refreshes the cached bonus first, so stats always reflect the current
    /// equipment once a change has marked it dirty.
    /// </summary>
    public override int STR {
        get {
            ComputeBattleBonus();
            return base.STR + bonus.STR;
        }
    }

    public override int DEX {
        get {
            ComputeBattleBonus();
            return base.DEX + bonus.DEX;
        }
    }

    public override int INT {
        get {
            ComputeBattleBonus();
            return base.INT + bonus.INT;
        }
    }

    public override int LUK {
        get {
            ComputeBattleBonus();
            return base.LUK + bonus.LUK;
        }
    }

    /// <summary>
    /// Fear lowers the base attack; lifting a partner who can act then adds that partner's STR on
    /// top.
    /// </summary>
    public override int ATK {
        get {
            int atk = base.ATK;
            atk = FearDown(atk, 0.5f);
            if (GetLiftingChara() is PlayerChara partner
                    && !partner.IsDontAct) {
                atk += partner.STR;
            }
            return atk;
        }
    }

    /// <summary>
    /// A lifted active partner adds an eighth of its DEF, with integer division: 20 adds 2.
    /// </summary>
    public override int DEF {
        get {
            ComputeBattleBonus();
            int def = base.DEF + bonus.DEF;
            if (GetLiftingChara() is PlayerChara partner
                    && !partner.IsDontAct) {
                def += partner.DEF / 8;
            }
            return def;
        }
    }

    /// <summary>
    /// Wild forces 100; otherwise only the equipment hit bonus is returned.
    /// </summary>
    public override int HIT {
        get {
            ComputeBattleBonus();
            if (IsWild) {
                return 100;
            }
            return bonus.HIT;
        }
    }

    /// <summary>
    /// Lifting a character that cannot act pins agility at -100; otherwise the equipment agility
    /// bonus is reduced by fear.
    /// </summary>
    public override int AGI {
        get {
            ComputeBattleBonus();
            if (GetLiftingChara() is ICharaPhysical lifting
                    && lifting.IsDontAct) {
                return -100;
            }
            int agi = bonus.AGI;
            agi = FearDown(agi, 0.5f);
            return agi;
        }
    }

    public override int Manipulation => INT + DEX;

    public override int Clever => INT;

    public override int SelfSacrifice => Parameter.Friendship.Value - INT;

    public override int FearMind {
        get {
            ComputeBattleBonus();
            return bonus.FEAR;
        }
    }

    /// <summary>
    /// An equipped RoyalPenguin returns 50 on Ice and Snow and 30 on the other listed ice and snow
    /// types; other tiles fall through to the type bonus with per-character tweaks.
    /// </summary>
    public override int GetTileBonus(Tile tile) {
        if (FindEquiped(ItemID.RoyalPenguin) != null) {
            switch (tile.Type) {
                case TileType.Ice:
                case TileType.Snow:
                    return 50;
                case TileType.IceR:
                case TileType.IceRG:
                case TileType.SnowG:
                    return 30;
            }
        }

        int b = tile.Type.TileBonus();
        if (this is FriendsFenec) {
            switch (tile.Type) {
                case TileType.Sand:
                    // On Sand the bonus becomes at least 20: a type bonus of 5 gives 20, one of 15
                    // gives 25.
                    b = Mathf.Max(20, b + 10);
                    break;
                case TileType.Ground:
                case TileType.Gravel:
                    b = b + 5;
                    break;
            }
        }
        else if (this is FriendsAraisan) {
            switch (tile.Type) {
                case TileType.Ground:
                case TileType.TreasureG:
                    b += 5;
                    break;
                case TileType.Grass:
                    b += 10;
                    break;
                case TileType.IceR:
                case TileType.IceRG:
                    b = Math.Max(b, b / 2);
                    break;
            }
        }
        return b;
    }

    /// <summary>
    /// Attack and throw record their achievement, then treat an enemy target as found and possibly
    /// defeated.
    /// </summary>
    public override void AchieveAttack(IBattlable target) {
        Achieves.Done(PlayerAchieve.Type.Attack);
        OnBattleEnemy(target);
    }

    public override void AchieveThrow(IBattlable target) {
        Achieves.Done(PlayerAchieve.Type.Throw);
        OnBattleEnemy(target);
    }

    public override void AchieveHitItem(ItemID item) {
        if (item.IsThrowItem()) {
            Achieves.Done(PlayerAchieve.Type.DamageStone);
        }
    }

    /// <summary>
    /// Records the pick-up, marks the item known under the same rule as OnNewItem, then records at
    /// most one category achievement.
    /// </summary>
    public override void AchievePickUp(ItemID item) {
        Achieves.Done(PlayerAchieve.Type.PickupItem);
        if (FriendsData.ItemDict?.IsKnown(item) ?? true) {
            SystemSaveData.SetItemKnown(item);
        }

        if (item.IsFruits()) {
            Achieves.Done(PlayerAchieve.Type.PickUpFruits);
        }
        else if (item.IsEatable()) {
            Achieves.Done(PlayerAchieve.Type.PickUpJapariman);
        }
        else if (item.IsBadge()) {
            Achieves.Done(PlayerAchieve.Type.PickUpBadge);
        }
        else if (item == ItemID.CoinBag) {
            Achieves.Done(PlayerAchieve.Type.PickUpCoin);
        }
    }

    public override void Achieve(PlayerAchieve.Type type) {
        Achieves.Done(type);
    }

    void OnBattleEnemy(IBattlable target) {
        var ec = target as EnemyChara;
        if (ec == null) {
            return;
        }
        OnFindEnemy(ec);
        if (ec.IsKnockDown) {
            Achieves.Done(PlayerAchieve.Type.DefeatEnemy);
        }
    }

    void OnFindEnemy(EnemyChara enemy) {
        Achieves.Done(PlayerAchieve.Type.FindEnemy);
        SystemSaveData.SetEnemyKnown(enemy.id);

        // Lamps count only when their level is above zero.
        switch (enemy.id.family) {
            case EnemyFamily.Ghost:
                Achieves.Done(PlayerAchieve.Type.FindGhost);
                break;
            case EnemyFamily.Lamp:
                if (enemy.id.level > 0) {
                    Achieves.Done(PlayerAchieve.Type.FindLamp);
                }
                break;
        }
    }

    /// <summary>
    /// Consumes DefeatedChara. A successful attack-level growth pops a message; otherwise life
    /// growth is tried with the same defeated character before it is cleared.
    /// </summary>
    public override void TryGrowAttack() {
        if (DefeatedChara == null) {
            return;
        }
        if (TryGrow(DefeatedChara, PlayerAchieve.Type.Attack,
                Parameter.AttackLv)) {
            DungeonEngine.se.Ring(this, "growth");
            DungeonEngine.ui.PopDamage(this,
                "ATTACK UP", DamageText2.Type.GrowthUp);
        }
        else {
            TryGrowLife();
        }
        DefeatedChara = null;
    }

    public override void TryGrowThrow() {
        if (DefeatedChara == null) {
            return;
        }
        if (TryGrow(DefeatedChara, PlayerAchieve.Type.Throw,
                Parameter.ThrowLv)) {
            DungeonEngine.se.Ring(this, "growth");
            DungeonEngine.ui.PopDamage(this,
                "THROW UP", DamageText2.Type.GrowthUp);
        }
        else {
            TryGrowLife();
        }
        DefeatedChara = null;
    }

    /// <summary>
    /// Weight is (1 + 2 × EatFood count + growBonus) × GrowFactor: two EatFood records, no bonus
    /// and GrowFactor 1 give 5. Success raises max HP and clears the EatFood record; failure offers
    /// the same enemy to a lifted partner.
    /// </summary>
    public override void TryGrowLife() {
        if (DefeatedChara == null) {
            return;
        }
        if (DefeatedChara is EnemyChara enemyChara) {
            int growFactor = (1 + 2 * Achieves.Count(PlayerAchieve.Type.EatFood)
                    + growBonus) * GrowFactor;
            if (DungeonCalculator.EvalSkillGrowth(
                    Mathf.Max(1, base.DEF / 2), growFactor,
                    PlayerAchieve.Type.EatFood,
                    enemyChara.id.GrowthLevel() + 3)) {
                Parameter.HP.AddMax(1, 0, 200);
                Achieves.Clear(PlayerAchieve.Type.EatFood);
                DungeonEngine.se.Ring(this, "growth");
                DungeonEngine.ui.PopDamage(this,
                    "LIFE UP", DamageText2.Type.GrowthUp);
            }
            else {
                TryGrowLiftedPartner(enemyChara);
            }
        }
        DefeatedChara = null;
    }

    /// <summary>
    /// The level is the enemy's growth level, or for a partner the integer mean of its attack and
    /// throw levels, so 3 and 4 give 3. Success raises the parameter's max and clears that
    /// achievement count.
    /// </summary>
    private bool TryGrow(IBattlable defeatTarget,
            PlayerAchieve.Type expType, ParamValue growParam) {
        int enemyLevel = 0;
        if (defeatTarget is EnemyChara enemyChara) {
            enemyLevel = enemyChara.id.GrowthLevel();
        }
        else if (defeatTarget is PlayerChara partnerChara) {
            enemyLevel = (partnerChara.Parameter.AttackLv.Value
                + partnerChara.Parameter.ThrowLv.Value) / 2;
        }
        int growFactor = (Achieves.Count(expType) + growBonus)
            * GrowFactor;
        if (!DungeonCalculator.EvalSkillGrowth(
                growParam.Max, growFactor, expType, enemyLevel)) {
            return false;
        }
        growParam.AddMax(1, 0, 200);
        Achieves.Clear(expType);
        return true;
    }

    /// <summary>
    /// Only hands the defeated character over to a movable partner that has no pending one, so an
    /// existing value is not overwritten.
    /// </summary>
    private void TryGrowLiftedPartner(IBattlable defeatedChara) {
        if (GetLiftingChara() is PlayerChara partner
                && !partner.IsDontMove
                && partner.DefeatedChara == null) {
            partner.DefeatedChara = defeatedChara;
            partner.TryGrowLife();
        }
    }

    #endregion

    #region Item-specified passive effect

    /// <summary>
    /// Tutinoko equipped gives 20; otherwise -1.
    /// </summary>
    public float HeatSensor {
        get {
            if (FindEquiped(ItemID.Tutinoko) != null) {
                return 20;
            }
            return -1;
        }
    }

    /// <summary>
    /// Mudllien equipped doubles the rate.
    /// </summary>
    public float HungerRate {
        get {
            if (FindEquiped(ItemID.Mudllien) != null) {
                return 2;
            }
            return 1;
        }
    }

    /// <summary>
    /// Cellien equipped halves the rate.
    /// </summary>
    public float RepairRate {
        get {
            if (FindEquiped(ItemID.Cellien) != null) {
                return 0.5f;
            }
            return 1;
        }
    }

    #endregion

    #region Pocket Utility

    public Item FindEquiped(ItemID itemId) {
        return FindItemImpl(Pocket, item => item.id == itemId && item.IsEquiped);
    }

    public Item FindEquiped(Func<Item, bool> comp) {
        return FindItemImpl(Pocket,
            item => comp.Invoke(item) && item.IsEquiped);
    }

    private Item FindItem(ItemID itemId) {
        return FindItemImpl(Pocket, item => item.id == itemId);
    }

    private Item FindItem(Func<Item, bool> comp) {
        return FindItemImpl(Pocket, comp);
    }

    /// <summary>
    /// Uses FindIndex only for its early stop at the first match; returns that item, or null when
    /// nothing matches.
    /// </summary>
    private Item FindItemImpl(ItemPocket pocket, Func<Item, bool> comp) {
        Item found = null;
        pocket.FindIndex(item => {
            if (comp.Invoke(item)) {
                found = item;
                return true;
            }
            else {
                return false;
            }
        });
        return found;
    }

    #endregion
}
