/*
 * Static combat and dungeon rules. It turns fighter stats into Damage packets for melee, thrown
 * items, falls, fire, explosions and cheering, and it rolls the chance checks for AI choices,
 * traps, skill growth and random spawns. Most damage paths go through EvalDefableDamage, which
 * subtracts half the defense and applies tile and equipment modifiers. They then go through
 * CorrectDamage, which adds a percent spread and rounds to at least 1. Tile bonuses read the
 * shared DungeonEngine.ctrl map, so those paths need a live engine.
 */
using System;
using UnityEngine;

public static class DungeonCalculator
{
    /// <summary>
    /// Melee damage. A failed hit roll returns a miss packet with no hp. Otherwise ATK is reduced
    /// by the defense step, and a critical raises the result.
    /// </summary>
    public static Damage EvalDamage(IBattlable attacker, IBattlable receiver)
    {
        if (!EvalHit(attacker, receiver))
            return new Damage(attacker) { attr = Damage.Attribute.miss };

        var packet = new Damage(attacker);

        // 与えるダメージ(固定値ダメージ対象外)
        var damage = EvalDefableDamage(attacker.ATK, attacker, receiver);

        if (EvalCritical(attacker, receiver))
        {
            packet.attr = Damage.Attribute.critical;
            // A critical is 1.5 times the damage but never below ATK, plus 1. Example: ATK 20
            // against DEF 10 with no bonuses gives 15, and a critical makes it max(22.5, 20) + 1 =
            // 23.5 before the spread.
            damage = Mathf.Max(damage * 1.5f, attacker.ATK) + 1;
        }

        packet.hp = CorrectDamage(damage);

        return packet;
    }

    /// <summary>
    /// Eatable items that reach a receiver whose IsCellien is false apply the item's eat effect and
    /// skip the hit roll. Every other case takes the hit path.
    /// </summary>
    public static Damage EvalItemDamage(Item item, float downHeight, IBattlable attacker, IBattlable receiver)
    {
        var packet = new Damage(attacker);

        if (item.id.IsEatable() && !receiver.IsCellien)
            item.SetupEatDamage(ref packet);
        else
        {
            // Magic balls always hit, as do attackers that are a PlayerChara with ItemID.Kawauso
            // equipped. Everything else must pass EvalHit.
            if (!item.id.IsMagicBall())
                if (!(attacker is PlayerChara chara && chara.FindEquiped(ItemID.Kawauso) != null))
                    if (!EvalHit(attacker, receiver))
                        return new Damage(attacker) { attr = Damage.Attribute.miss };

            item.SetupHitDamage(ref packet);

            // Only throw items whose packet has an hp value are rescaled. The value is the item hp
            // times THR / 2 times a height factor from 1 to 2, which reaches 2 at a drop of 10 or
            // more. Example: hp 4, THR 10, drop 5 gives 4 * 10 / 2 * 1.5 = 30 before defense.
            if (item.id.IsThrowItem() && packet.hp != null)
            {
                var needHeight = 1 + Mathf.Clamp(downHeight / 10f, 0, 1);
                var damage = packet.hp.Value * attacker.THR / 2 * needHeight;

                packet.hp = CorrectDamage(EvalDefableDamage(damage, attacker, receiver));

                // 炎属性
                if (packet.attr == Damage.Attribute.fire)
                {
                    // The hp already reduced by defense becomes the fire power, with the spread
                    // turned off, so fire resistances stack on top. A fire result with no hp, such
                    // as the level 2 lamp case, replaces the whole packet.
                    var fire = EvalFireDamage(attacker, receiver, packet.hp.Value, 0);
                    if (fire.hp == null) return fire;

                    packet.hp = fire.hp;
                }
            }
        }

        return packet;
    }

    /// <summary>
    /// Receiver DEF is first scaled by its tile bonus percent and then halved. The result is scaled
    /// by the attacker's tile bonus and by equipment. Example: base 30 with DEF 10 and a +20 tile
    /// bonus gives def 12 and damage 24, and an attacker with ItemID.Cellien raises that to 28.8.
    /// The result can be 0 or negative, and CorrectDamage later lifts it to 1.
    /// </summary>
    private static float EvalDefableDamage(float baseDamage, IBattlable attacker, IBattlable receiver)
    {
        float def = receiver.DEF;
        var defState = EvalTileBonus(receiver);
        if (defState != 0) def *= 1 + defState / 100f;

        var damage = baseDamage - def * 0.5f;

        var ataState = EvalTileBonus(attacker);
        if (ataState != 0) damage *= 1 + ataState / 100f;

        if (attacker is PlayerChara atk1 && atk1.FindEquiped(ItemID.Cellien) != null)
            damage *= 1.2f;
        if (receiver is PlayerChara reg1 && reg1.FindEquiped(ItemID.Armadillo) != null)
            damage *= 0.7f;

        return damage;
    }

    public static Damage EvalBoundDamage(IBattlable attacker, IBattlable receiver)
    {
        // Averages the two weights. A null attacker counts as weight 0, so the receiver alone
        // takes half its own weight, with a floor of 1.
        var damage = CorrectDamage(((attacker?.WGT ?? 0) + receiver.WGT) / 2);
        return new Damage(attacker) { hp = damage, attr = Damage.Attribute.bonus };
    }

    /// <summary>
    /// Returns null when no damage applies: the drop, less DownStep for receivers that are not
    /// IsDownless, rounds up to 0 or less, or the receiver CanSoftLanding and is not IsDownless.
    /// </summary>
    public static Damage EvalFallDamage(IBattlable attacker, ThinkingChara receiver, float fallH, bool isFloorFall)
    {
        var step = receiver.IsDownless ? 0 : receiver.DownStep;
        if (Mathf.CeilToInt(fallH - step) <= 0) return null;
        if (receiver.CanSoftLanding && !receiver.IsDownless) return null;

        // Floor falls ignore height and weight and take a value from FriendsUtil.Rand(5, 10), with
        // no spread correction.
        if (isFloorFall) return new Damage(attacker) { hp = FriendsUtil.Rand(5, 10) };

        // Example: fallH 3 and WGT 10 give 4.5 + 5 = 9.5. A water tile halves this to 4.75, and a
        // downless receiver falling exactly 1 is halved as well.
        var damage = 1.5f * fallH + receiver.WGT / 2f;
        if (receiver.IsDownless && fallH == 1) damage /= 2;

        var tile = DungeonEngine.ctrl.GetTile(receiver.R, receiver.C);
        if (tile != null && tile.Type.IsWater()) damage /= 2;

        return new Damage(attacker) { hp = CorrectDamage(damage) };
    }

    /// <summary>
    /// A clean bottle always opens. A dirty one needs a roll of DEX, clamped to 1..32, against 64.
    /// </summary>
    public static bool EvalBottleOpen(IBattlable attacker, Item item)
    {
        // ビンを開けられるか？
        if (!item.id.IsBottle()) return false;

        // 状態が開けやすいか？
        if (item.IsDirty)
            if (!FriendsUtil.RandBool(Mathf.Clamp(attacker.DEX, 1, 32), 64))
                return false;

        return true;
    }

    /// <summary>
    /// Fixed damage by HanabiPower: 10 for 2, 20 for 3 and 5 for anything else. The source is the
    /// DummayAttacker singleton, and no defense or spread applies.
    /// </summary>
    public static Damage EvalExplosionDamage(Item hanabi, IBattlable receiver)
    {
        var damage = new Damage(SingletonBehaviour<DummayAttacker>.Instance);
        switch (hanabi.HanabiPower)
        {
            case 2: damage.hp = 10; break;
            case 3: damage.hp = 20; break;
            default: damage.hp = 5; break;
        }
        return damage;
    }

    /// <summary>
    /// Power defaults to 45 plus the attacker's INT. A PlayerChara wearing ItemID.BrownBear halves
    /// it. Enemy families scale it: Dragon by 0.3, Ghost by 2, and Lamp by level.
    /// </summary>
    public static Damage EvalFireDamage(IBattlable attacker, IBattlable receiver, float? power = null, int randRange = 10)
    {
        // 炎ダメージ量
        float damage = power ?? (45 + attacker.INT);
        if (receiver is PlayerChara p1)
        {
            if (p1.FindEquiped(ItemID.BrownBear) != null)
                damage /= 2;
        }
        else if (receiver is EnemyChara p2)
        {
            switch (p2.id.family)
            {
                // ドラゴン族には耐性
                case EnemyFamily.Dragon: damage *= 0.3f; break;
                // ゴースト族には致命的弱点
                case EnemyFamily.Ghost: damage *= 2; break;
                // ランプ族にはほぼ完全耐性
                case EnemyFamily.Lamp:
                    // Lamp level 0 halves the damage and level 1 quarters it. Level 2 returns
                    // level -1 with no hp, and level 3 or above returns hp -9999 and strMax -5.
                    // Both of those packets skip the fire attribute and the spread.
                    if (p2.id.level == 0) damage /= 2;
                    else if (p2.id.level == 1) damage /= 4;
                    else if (p2.id.level == 2) return new Damage(attacker) { level = -1 };
                    else if (p2.id.level >= 3) return new Damage(attacker) { hp = -9999, strMax = -5 };
                    break;
            }
        }

        return new Damage(attacker) { hp = CorrectDamage(damage, randRange), attr = Damage.Attribute.fire };
    }

    public static Damage EvalStarDamage(IBattlable attacker, IBattlable receiver)
    {
        // INT + 20 with a wider 30 percent spread and no defense. Example: INT 10 gives 30, rolled
        // to about 21 to 39.
        return new Damage(attacker) { hp = CorrectDamage(attacker.INT + 20, 30) };
    }

    /// <summary>
    /// Works like melee but with no hit roll, critical, tile bonus or equipment modifier: ATK minus
    /// half of DEF, then the spread.
    /// </summary>
    public static Damage EvalTackleDamage(IBattlable attacker, IBattlable receiver)
    {
        var packet = new Damage(attacker);

        // 与えるダメージ計算
        var damage = attacker.ATK - receiver.DEF * 0.5f;

        packet.hp = CorrectDamage(damage);

        return packet;
    }

    /// <summary>
    /// HIT of 100 or more, or receiver AGI of -100 or less, always hits. AGI of 100 or more, or HIT
    /// of -100 or less, always misses. The checks run in that order.
    /// </summary>
    private static bool EvalHit(IBattlable attacker, IBattlable receiver)
    {
        if (attacker.HIT >= 100 || receiver.AGI <= -100)
            return true;
        if (receiver.AGI >= 100 || attacker.HIT <= -100)
            return false;

        var li = (attacker.HIT - receiver.AGI);
        var wide = (attacker.HGT - receiver.HGT);

        // Chance = ceil(90 * (1 + (HIT - AGI) / 100)) + 2 * height difference, clamped to 2..98.
        // Example: HIT 0 against AGI 50, with the attacker 2 lower, gives 45 - 4 = 41.
        return FriendsUtil.RandBool(Mathf.Clamp(Mathf.CeilToInt(kBaseHitPercent * (1 + li / 100f)) + (2 * wide), kMinHitPercent, 100 - kMinHitPercent));
    }

    /// <summary>
    /// An attacker that implements ICharaPhysical and has IsSkillLocked set never crits. Otherwise
    /// the chance is the luck difference, so equal or lower luck never crits. Example: LUK 15
    /// against 5 rolls with 10.
    /// </summary>
    private static bool EvalCritical(IBattlable attacker, IBattlable receiver)
    {
        // 忍法奥義や呪われたわざなど
        if (attacker is ICharaPhysical chara && chara.IsSkillLocked)
            return false;

        var failure = attacker.LUK - receiver.LUK;
        if (failure > 0)
            return FriendsUtil.RandBool(failure);

        return false;
    }

    // ダメージを丸める
    private static int CorrectDamage(float damage, int randRange = 10)
    {
        var adjust = randRange <= 0 ? 0 : damage * FriendsUtil.Rand(-randRange, randRange) / 100;
        return Mathf.Max(1, Mathf.RoundToInt(damage + adjust));
    }

    public static bool EvalTrapBreak(IBattlable attacker, TrapObject trap)
    {
        // The chance is Manipulation capped at 95. The trap itself does not change it.
        return FriendsUtil.RandBool(Mathf.Min(95, attacker.Manipulation));
    }

    public static bool EvalUnlockTrap(IBattlable attacker, TrapObject trap)
    {
        // 25%固定
        return FriendsUtil.RandBool(25);
    }

    /// <summary>
    /// Players with ItemID.Hakase always avoid. Otherwise a threshold of 50 on the first trigger,
    /// or 20 after that, is reduced by a tenth of Manipulation and a tenth of LUK. The check passes
    /// when Rand(0, 100) reaches the threshold. Example: a first trigger with Manipulation 30 and
    /// LUK 20 leaves 45.
    /// </summary>
    public static bool EvalTrapAvoid(IBattlable target, bool isFirst)
    {
        if ((target as PlayerChara)?.FindEquiped(ItemID.Hakase) != null)
            return true;

        var denom = isFirst ? 50 : 20;
        // A threshold of 0 or less means avoidance is certain.
        denom -= (target.Manipulation) / 10;
        denom -= (target.LUK) / 10;
        if (denom <= 0) return true;

        return FriendsUtil.Rand(0, 100) >= denom;
    }

    public static bool EvalClever(IBattlable actor, int denom = 30)
    {
        // Clever is clamped between a third of denom and denom. With the default of 30, the roll
        // is Clever in 10..30 against 30.
        return FriendsUtil.RandBool(Mathf.Clamp(actor.Clever, denom / 3, denom), denom);
    }

    public static bool EvalRescueThanEat(IBattlable actor)
    {
        // SelfSacrifice, clamped to 0..10, is rolled against 10.
        return FriendsUtil.RandBool(Mathf.Clamp(actor.SelfSacrifice, 0, 10), 10);
    }

    public static bool EvalAnger(IBattlable actor)
    {
        // FriendsAraisan always angers. Others roll SelfSacrifice + 10, clamped to 10..20, against
        // 20.
        if (actor is FriendsAraisan)
            return true;
            
        return FriendsUtil.RandBool(Mathf.Clamp(actor.SelfSacrifice, 0, 10) + 10, 20);
    }

    /// <summary>
    /// Each matching condition adds a Clever-based term, and the sum is compared with RandRatio.
    /// Clever 2 adds nothing, and lower Clever pushes epsilon negative. Example: Clever 12 with
    /// currentRate 0.6 and maxRate 0.4 gives 0.5 + 1/6, about 0.67.
    /// </summary>
    public static bool EvalDangerZone(IBattlable actor, float currentRate, float maxRate)
    {
        var epsilon = 0f;
        if (currentRate >= 0.5f) epsilon += (actor.Clever - 2) / 20f;
        if (maxRate <= 0.25f) epsilon += (actor.Clever - 2) / 40f;
        if (currentRate >= 0.3f || maxRate <= 0.5f) epsilon += (actor.Clever - 2) / 60f;

        return epsilon > FriendsUtil.RandRatio();
    }

    public static bool EvalSafeZone(IBattlable actor, float maxRate)
    {
        var epsilon = 0f;
        // Uses the inverse of Clever: 20 - Clever, at least 2, over 40 for each threshold reached.
        // Example: Clever 16 with maxRate 0.95 gives 2 * 4/40 = 0.2.
        if (maxRate >= 0.5f) epsilon += (Mathf.Max(2, 20 - actor.Clever)) / 40f;
        if (maxRate >= 0.9f) epsilon += (Mathf.Max(2, 20 - actor.Clever)) / 40f;

        return epsilon > FriendsUtil.RandRatio();
    }

    public static bool EvalDamageWakeUp(ThinkingChara actor, IBattlable attacker)
    {
        // Shallow sleepers always wake. Otherwise the ratio is 0.6, halved when the attacker is a
        // PlayerChara with ItemID.Chameleon.
        if (actor.IsShallowSleep)
            return true;

        var per = 0.6f;
        if (attacker is PlayerChara chara && chara.FindEquiped(ItemID.Chameleon) != null)
            per /= 2;

        return FriendsUtil.RandRatio() < per;
    }

    public static bool EvalSearchGoal(IBattlable actor)
    {
        // INT * 2 is clamped to 20..100, and FriendsAraisan gets at least 50.
        int per = Mathf.Clamp(actor.INT * 2, 20, 100);
        if (actor is FriendsAraisan && per < 50) per = 50;
        return FriendsUtil.RandBool(per);
    }

    public static bool EvalItemKnown(PlayerChara actor, Item item)
    {
        // Only FriendsFenec can succeed, and only while didKnown is false. The flag latches on the
        // first success, and the roll is INT, clamped to 1..50, against 200.
        if (actor is FriendsFenec chara)
        {
            if (chara.didKnown) return false;

            if (!FriendsUtil.RandBool(Mathf.Clamp(actor.INT, 1, 50), 200))
                return false;

            chara.didKnown = true;
            return true;
        }

        return false;
    }

    public static bool EvalSkillGrowth(int current, int exp, PlayerAchieve.Type expType, int up)
    {
        if (up == 0 || exp == 0) return false;

        // epsilon = 0.1 * up * exp / (1 + current)^2. Above up + 1 it is capped at 1 and divided
        // by current - up. Below up - 4 it gains 0.08 per level of gap. Example: current 0, up 5,
        // exp 2 gives 1.0 + 0.08 = 1.08, so growth is certain.
        float epsilon = 0.1f * up / (1 + current) * exp / (1 + current);
        if (current > up + 1) epsilon = Mathf.Min(1, epsilon) / (current - up);
        else if (current < up - 4) epsilon += 0.08f * (up - 4 - current);

        // Below 0.01 the skill never grows, and at 1 or more it always grows. In between,
        // RandRatio is compared with twice epsilon.
        if (epsilon < 0.01f) return false;
        else if (epsilon >= 1) return true;

        return FriendsUtil.RandRatio() < epsilon * 2;
    }

    public static int EvalTileBonus(IBattlable attacker)
    {
        // Only a QuarterObject has a tile position, so anything else gets 0. The value is a
        // percent that EvalDefableDamage applies.
        var target = attacker as QuarterObject;
        if (target == null) return 0;

        var tile = DungeonEngine.ctrl.GetTile(target.R, target.C);
        return attacker.GetTileBonus(tile);
    }

    public static bool EvalRandomPop(int length, int charaCount, bool force = false, float rate = 1)
    {
        // The free room is the cap minus the absolute character count. With no room the result is
        // false even when forced. Example: length 10 gives a cap of 10, so 4 characters leave 6,
        // rolled against 280.
        var max = EvalPopMaxChara(length);
        int left = max - Math.Abs(charaCount);
        if (left <= 0) return false;
        if (force) return true;

        return FriendsUtil.RandBool(Mathf.RoundToInt(left * rate), 7 * 4 * max);
    }

    public static int EvalPopMaxChara(int length)
    {
        // Half the length counted twice, with the first half capped at 6. Example: length 20 gives
        // 6 + 10 = 16.
        return Mathf.Min(6, length / 2) + length / 2;
    }

    public static int EvalPopMaxItem(int length)
    {
        return 1 + length / 3;
    }

    public static int EvalPopMaxTrap(int length)
    {
        return 1 + FriendsUtil.Rand(0, length);
    }

    public static int EvalPopMaxBlock(int length)
    {
        // Half the length plus a random extra of up to half the length again, plus 1.
        return 1 + length / 2 + FriendsUtil.Rand(0, length / 2);
    }

    public static bool EvalMonsterHouse(bool lost)
    {
        // The ratio is 18/256 when lost and 12/256 otherwise.
        var rate = (lost ? 18f : 12f) / (16 * 16);
        return FriendsUtil.RandRatio() < rate;
    }

    public static float EvalHungerCost(PlayerChara chara)
    {
        // 0 when IsCellien. Otherwise 0.02 times HungerRate, multiplied by 1.5 while
        // GetLiftingChara returns a character, and 0 while IsLifted. The lifting check comes
        // first.
        if (chara.IsCellien) return 0;

        var coef = kSpCost * chara.HungerRate;
        if (chara.GetLiftingChara() != null) coef *= kLiftingRate;
        else if (chara.IsLifted()) coef = 0;

        return coef;
    }

    public static float EvalHungerDamage(PlayerChara chara)
    {
        if (chara.IsCellien) return 0;
        else return kSpDamage;
    }

    public static float EvalLifeAutoRepair(PlayerChara chara)
    {
        // 1 percent of max HP, scaled by RepairRate and HealFactor, and multiplied by 1.5 while
        // IsLifted.
        var damage = chara.Parameter.HP.Max * kHpRepairRate * chara.RepairRate * chara.HealFactor;
        if (chara.IsLifted()) damage *= kLiftedRate;

        return damage;
    }

    public static float EvalPoisonDamage(PlayerChara chara)
    {
        // 最大HPの1%
        return chara.Parameter.HP.Max / 100f;
    }

    public static Damage EvalCheer(PlayerChara cheerer, ThinkingChara target)
    {
        // Negative hp heals. sp is -1 only for a hungry target and otherwise stays null.
        var sp = default(int?);
        if (target.IsHungry) sp = -1;

        // マーゲイを装備している時
        if (cheerer.FindEquiped(ItemID.Margay) != null)
        {
            // With ItemID.Margay equipped, the heal is always half the target's max HP, clamped to
            // 5..50 (kMinHpMaxSpMax * 10).
            return new Damage(cheerer)
            {
                hp = -Mathf.Clamp(target.Parameter.HP.Max / 2, 5, kMinHpMaxSpMax * 10),
                sp = sp
            };
        }

        // 持たれてない時に半分不発
        if (!target.IsLifted() && FriendsUtil.RandBool(50))
            return null;

        // Without it, a target that is not lifted gets null half the time. Every other case heals
        // 5.
        return new Damage(cheerer)
        {
            hp = -5,
            sp = sp
        };
    }

    public static int EvalHungerValue(ThinkingChara chara)
    {
        // A twentieth of max SP, rounded. Example: 100 gives 5.
        return Mathf.RoundToInt(chara.Parameter.SP.Max / 20f);
    }

    /// <summary>
    /// EvalHit uses these two: a 90 percent base, clamped to 2..98.
    /// </summary>
    private static readonly int kBaseHitPercent = 90;

    private static readonly int kMinHitPercent = 2;
    public static readonly int kMinHpMaxSpMax = 5;

    /// <summary>
    /// Fractions used by the hunger and auto-repair methods above. The two 1.5 rates scale cost
    /// while carrying and repair while lifted.
    /// </summary>
    private static readonly float kSpCost = 0.02f;
    private static readonly float kSpDamage = 0.2f;
    private static readonly float kHpRepairRate = 0.01f;

    private static readonly float kLiftingRate = 1.5f;
    private static readonly float kLiftedRate = 1.5f;
}
