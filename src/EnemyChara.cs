/*
 * Runs one dungeon enemy, whose stats, attack reach and drops come from its EnemyID and whose one
 * held item also serves as its drop. When a life change first knocks it down, OnLifeChanged may
 * give it a food item and a drop bonus, then hands control to the DownAction coroutine. That
 * coroutine runs the final attack and the sandstar burst, frees the enemy's cell and drops an
 * item. Holding a HanabiBomb registers the enemy for turn-end updates, so OnEndTurn can count the
 * bomb down. SetLevel pushes a level change into parameters, move pattern, brain and sprite.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyChara : ThinkingChara, ITurnEndUpdater, IBattlable {

    public EnemyID id;
    [SerializeField]
    private Item handItem;
    /// <summary>
    /// An item whose id is Empty reads as null, so callers only need a null check. The setter
    /// registers this enemy for turn-end updates only while it holds a HanabiBomb and unregisters
    /// it for any other item or null.
    /// </summary>
    public Item HandItem
    {
        get
        {
            if(handItem == null || handItem.id == ItemID.Empty)
            {
                return null;
            }
            return handItem;
        }
        set
        {
            handItem = value;
            if(handItem?.id == ItemID.HanabiBomb)
            {
                DungeonEngine.ctrl.RegisterUpdateObject(this);
            }
            else 
            {
                DungeonEngine.ctrl.UnregisterUpdateObject(this);
            }
        }
    }
    /// <summary>
    /// Stays 0 unless a player wearing Lycaon knocks this enemy down; GetDropItem then adds 0.05 to
    /// the drop rate.
    /// </summary>
    private float dropRateBonus = 0;

    public override void PocketErase(Item item)
    {
        // Compares against the raw field, so a held item with an Empty id is still cleared here.
        if(item == handItem)
        {
            handItem = null;
            return;
        }
        base.PocketErase(item);
    }

    public override uint SightRange => sightRange;
    private uint sightRange = 3;

    /// <summary>
    /// Every cell counts as fully known to an enemy.
    /// </summary>
    public override float GetKnown(int r, int c) => 1;
    protected override int headOffset => -5;

    /// <summary>
    /// A downless enemy takes no down steps.
    /// </summary>
    public override int DownStep => IsDownless ? 0 : base.DownStep;


    ////////////////////////////
    ///  Attack deal
    ////////////////////////////
    public override int UpAttack => Mathf.Min(2, Parameter.Step.Value);
    /// <summary>
    /// Both reach at most 2 steps: a Step of 5 gives 2, a Step of 1 gives 1.
    /// </summary>
    public override int DownAttack => UpAttack;

    public void SetSightRange(uint range){
        sightRange = range;
    }

    protected override void SetupAbilitiesImpl(){
        // If the id sets up no sub-abilities, only the base abilities are registered. Otherwise
        // the two hand attacks go in before the base ones and the two walk commands after them.
        if (!id.SetupSubAbilities(this)){
            base.SetupAbilitiesImpl();
            return;
        }//このunlikeな処理はEnemyChara以外で確認していない
        RegisterAbility(BrainJudge.Hand, SingletonBehaviour<AttackCommand>.Instance);
        RegisterAbility(BrainJudge.Hand, SingletonBehaviour<AttackSwingCommand>.Instance);
        base.SetupAbilitiesImpl();
        RegisterAbility(BrainJudge.Walk, SingletonBehaviour<WalkRotateCommand>.Instance);
        RegisterAbility(BrainJudge.Walk, SingletonBehaviour<StayCommand>.Instance);
    }
    public void SetSprites(RuntimeAnimatorController controller)
    {
        SetAnimatorController(controller);
        SetSpriteLevel(id.level);
    }

    /// <summary>
    /// Any chara that is not the player counts as a partner, including enemies of other kinds.
    /// </summary>
    public override bool IsPartner(ActionChara chara){
        if(chara is PlayerChara) return false;
        return true;
    }
    protected override IEnumerator OnLifeChanged(float changedLife, bool prevKnockDown, Damage damage)
    {
        // The non-short-circuit OR returns null unless this change knocked down an enemy that was
        // not already down, so the defeat runs once.
        if(!IsKnockDown | prevKnockDown) return null;
        if(damage != null){
            if(damage.attr == Damage.Attribute.food)
            {
                // Food damage may put a food item in the hand, which GetDropItem then drops ahead
                // of the rate roll.
                FeedDropItem();
            }
            if(damage.attacker is PlayerChara player && player.FindEquiped(ItemID.Lycaon) != null)
            {
                dropRateBonus = 0.05f;
            }
        }
        return DownAction();
    }
    protected override IEnumerator OnSandstarChanged(float changedSandstar, float prevSandstar)
    {
        return null;
    }
    public override void OnStatusChanged(CharaStatus changedStatus, bool didAdd)
    {
        base.OnStatusChanged(changedStatus, didAdd);
        // While SkillLock is on, a Lamp's light is off; when it lifts, the light comes back on and
        // the id's lockable default status is restored, unless that comes down to plain Health.
        if(changedStatus.HasFlag(CharaStatus.SkillLock))
        {
            if (id.family == EnemyFamily.Lamp) {
                GetComponent<DungeonLight>().enabled = !didAdd;
            }
            if (!didAdd)
            {
                var status = id.DefaultStatus() & CharaStatus.LockableStatus;
                if(status != CharaStatus.Health)
                {
                    AddStatus(status, true);
                }
            }
        }
    }

    public IEnumerator DownAction()
    {
        // Ghost status is removed and the light cache rebuilt before the down animation plays.
        if(IsGhost) {
            RemoveStatus(CharaStatus.Ghost);
            InvalidateLightCache();
        }
        yield return ActionAsync(CharaAction.down, 0.25f);
        // Runs before DropItem, so the bomb start and the stone clamp act on the held item before
        // it leaves the hand.
        FinalAttack();
        if (id.IsBoss()) {
            DungeonEngine.ctrl.StartOutroEvent();
            // Bosses also start the outro event and burst 25 large stars with wider scatter and
            // longer life; other enemies burst 10 normal ones.
            Paccan(25, 1.5f, SandstarSize.Large, 4);
        }else{
            Paccan(10, 0.5f, SandstarSize.Normal, 2);
        }
        DungeonEngine.ctrl.ClearOccupy(this);
        enabled = false;
        Fade(false);
        DropItem();
    }
    private void Paccan(int num, float deviation, SandstarSize size, float life)
    {
        for (int i = 0; i < num; i++)
        {
            var star = SingletonMonoBehaviour<SandstarFactory>.Instance.PopSandStar(FriendsUtil.ScatterRC(posQ, deviation), size);
            star.life =  life;
            Vector3 pos0 = star.posQ;
            // Alpha stays at 1 until the star's last unit of life, then falls with it.
            star.AlphaAction = s => Mathf.Min(s.life, 1);
            star.PopAction = s => {
                // Height arc over the life ratio t: at t = 1, t³ − 0.5 = 0.5 and −4·0.25 + 1 = 0,
                // so the star sits at pos0. At t = 0.5 the offset is life · 0.4375. It peaks at
                // life once t³ = 0.5, and comes back to 0 when t reaches 0.
                float t = s.life / life;
                t = ((t * t) * t - 0.5f);//t に対して 2次曲線
                t = -4 * t * t + 1;
                var post = pos0;
                post.z = pos0.z + Mathf.Abs(life * t);
                return post;
            };
        }
        DungeonEngine.se.Ring(this, "paccan");
    }

    private void DropItem()
    {
        var item = GetDropItem();
        if (item == null) {
            return;
        }
        var obj = SingletonMonoBehaviour<ItemFactory>.Instance.CreateObject(item);
        HandItem = null; // ItemDropThrowで持ち物を使用済みにするかどうかでうまいこと動く。
        obj.SetPosQ(this.posQ);
        DungeonEngine.throwing.DropItemObject(obj, this.Dir);
    }

    private Item GetDropItem()
    {
        // Priority: a RandBool(2, 256) roll on the special drop, then any held item, then a roll
        // on the drop rate, then the drop table for the id's type.
        var id = this.id.SpecialDrop();
        if (id != null)
        {
            if(FriendsUtil.RandBool(2, 256))
            {
                return ItemFactory.MakeRandomData(id.Value);
            }
        }
        if(HandItem != null)
        {
            return HandItem;
        }
        var rate = this.id.DropRate();
        var r = FriendsUtil.RandRatio();
        // The roll fails if r is at or above the rate plus bonus. With a rate of 0.1 and the
        // Lycaon bonus, r must be below 0.15. A rate of 0 or less never drops, whatever the bonus.
        if (rate <= 0 || rate + dropRateBonus <= r)
        {
            return null;
        }
        var type = this.id.DropType();
        var item = SingletonBehaviour<EnemyDropTable>.Instance.GetDropParameters(type)?.Random();
        if (item == null)
        {
            return null;
        }
        return ItemFactory.MakeRandomData(item.Value);
    }

    private void FeedDropItem()
    {
        // Half the time no food is added; otherwise the food table is drawn and the pick goes into
        // the hand, replacing anything held.
        if(FriendsUtil.RandBool(1, 2))
        {
            return;
        }
        var type = EnemyDropTable.DropType.food;
        var item = SingletonBehaviour<EnemyDropTable>.Instance.GetDropParameters(type)?.Random();
        if(item == null)
        {
            return; // Emptyになると発生するかどうかで抽選が変化することになる: マグレメス:100 / マグレメス:10 + Empty:10 / マグレメス:10 + Empty:100
        }
        HandItem = ItemFactory.MakeRandomData(item.Value);
    }

    private void FinalAttack()
    {
        var family = id.family;
        switch (family)
        {
            case EnemyFamily.Bomb:
                // A level-0 bomb enemy never lights its HanabiBomb on defeat.
                if (id.level > 0 && HandItem is Item item && item.id == ItemID.HanabiBomb)
                {
                    item.HanabiStart();
                }
                break;
            case EnemyFamily.Pitcher:
                if (HandItem is Item eitem && eitem.id == ItemID.StoneBall)
                {
                    // Clamps the stone's enhance into 1..8: 0 becomes 1 and 12 becomes 8.
                    eitem.enhance = Mathf.Clamp(eitem.enhance, 1, 8);
                }
                break;
        }
    }

    protected override void OnFired()
    {
        if (HandItem == null) {
            return;
        }
        // 通常は持ち物が炎に入ると燃えて無くなる
        handItem.Burn();
    }

    public void SetLevel(int? level)
    {
        // A null level keeps the current level but still resets parameters, move pattern and
        // sprite. Other levels are clamped to 0..3, so 5 becomes 3.
        if (level != null) {
            this.id.level = Mathf.Clamp(level.Value, 0, 3);
        }
        InitParameter(this.id.DefaultParameter());
        ResetMovePattern();
        SetSpriteLevel(this.id.level);
    }

    public override void InitParameter(CharaParameter parameter)
    {
        base.InitParameter(parameter);
        // Brain parameters are reset together with the stats, but only for an EnemyBrain.
        if (Brain is EnemyBrain enemyBrain) {
            enemyBrain.SetParameter(id.DefaultBrainParameter());
        }
    }

    public override void ResetMovePattern()
    {
        MovePattern = id.DefaultMovePattern();
    }

    protected void SetSpriteLevel(int level)
    {
        var renderer = GetComponentInChildren<BodyParts>(true)?.GetComponent<SpriteRenderer>();
        if (renderer != null)
        {
            // Unity's Renderer.material gives this renderer its own material instance, so the
            // level reaches the shader of this enemy only.
            renderer.material.SetInt("_Level", level);
        }
        if (id.family == EnemyFamily.Lamp) {
            // The Lamp's light is added if missing; its radius follows id.level, not the level
            // argument, and levels outside 1..3 give 0.
            var light = gameObject.GetComponent<DungeonLight>() ?? gameObject.AddComponent<DungeonLight>();
            switch (id.level) {
                default: light.radius = 0; break;
                case 1: light.radius = 1.2f; break;
                case 2: light.radius = 2.2f; break;
                case 3: light.radius = 0.1f; break;
            }
        }
    }

    public bool OnEndTurn()
    {
        // The bomb counts down each turn while it is held.
        if (HandItem?.id == ItemID.HanabiBomb) {
            HandItem?.CountDownHanabi(this);
        }
        return !IsIdling;
    }

    public override int DEF => base.DEF + id.DefaultDef();
    public override int HIT => base.HIT + id.DefaultHit();
    public override int AGI => base.AGI + id.DefaultAgi();
    public override bool IsCellien => true;

    public override int GetTileBonus(Tile tile) => id.TileBonus(tile);

    /// <summary>
    /// All three growth hooks share TryGrow, so any of them can consume the same defeat.
    /// </summary>
    public override void TryGrowAttack()
    {
        TryGrow();
    }
    public override void TryGrowThrow()
    {
        TryGrow();
    }
    public override void TryGrowLife()
    {
        TryGrow();
    }

    private void TryGrow()
    {
        // Grows only after this enemy has defeated a chara. Clearing DefeatedChara makes it happen
        // once per defeat. A stalking enemy also goes back to its default move pattern.
        if (DefeatedChara == null) {
            return;
        }
        if (MovePattern.MoveState == global::MovePattern.State.stalking) {
            MovePattern = id.DefaultMovePattern();
        }
        DefeatedChara = null;
        AddStatus(CharaStatus.Wild, true);
        DungeonEngine.se.Ring(this, "enbuf");
        DungeonEngine.ui.PopDamage(this, "POWER UP", DamageText2.Type.GrowthUp);
    }
}
