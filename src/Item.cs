/*
 * Holds one item's state as an id plus a few generic fields whose meaning depends on that id, and
 * derives its display text, its effect on a character and its fire-bomb countdown from them.
 * `enhance` is a quantity, a bonus level or, for HanabiBomb, a packed count and power. `flag` is
 * the equipped or lit state, and `dirty` is the dirty or cursed state. Names come from
 * FriendsData.ItemDict first, so an unidentified id shows its placeholder name. The Setup methods
 * write into a caller-owned Damage and set only the fields for that id. CountDownHanabi hands the
 * explosion to the owner as a coroutine.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

[Serializable]
public class Item
{
    /// <summary>
    /// Shared by every Item; DisplayName clears it before each build and copies it out with
    /// ToString, so a returned name is unaffected by later calls.
    /// </summary>
    static StringBuilder builder = new StringBuilder();

    public ItemID id;       // primary key.
    public int enhance;
    public bool flag;       // hanabi: LightingFlag, equipment: ItemIsEquiped
    /// <summary>
    /// For equipment the same bit is read as the curse (IsCursed), so one field serves both
    /// meanings.
    /// </summary>
    public bool dirty;
    public bool secret;     // from Unknown. 
    public ItemPocket pocket;

    /// <summary>
    /// Only true when a dictionary exists and reports the id as unknown; a null dictionary gives
    /// null == false, which is false.
    /// </summary>
    public bool IsUnknown => FriendsData.ItemDict?.IsKnown(id) == false;
    public bool IsSecret => secret || IsUnknown;

    public string DisplayName()
    {
        {
            // GetName returns null for identified ids, so a non-null result is a placeholder name
            // and replaces the whole built name, modifiers included.
            var name = FriendsData.ItemDict?.GetName(id);
            if (name != null) return name;
        }
        builder.Clear();
        // A secret item shows only its base name, with no dirty prefix, size prefix or badge
        // number.
        if (!secret)
        {
            if (IsDirty) builder.Append("よごれた");
            if (id == ItemID.HanabiBomb)
            {
                // Power 1 adds nothing, 2 and 3 add a prefix, and any other value also adds
                // nothing.
                switch (HanabiPower)
                {
                    case 2: builder.Append("大"); break;
                    case 3: builder.Append("極"); break;
                }
            }
            if (id == ItemID.RepairFruits && enhance > 0)
                builder.Append("大");
        }

        builder.Append(id.Name());

        if (!secret)
        {
            if (id == ItemID.Japariman && enhance > 0)
                builder.Append("大");
            if (id.IsBadge() && enhance != 0)
                builder.Append(enhance.ToString("+#;-#;"));
        }
        return builder.ToString();
    }
    public string FullName()
    {
        // Adds a quantity suffix to DisplayName for identified, non-secret coin bags and
        // collections; e.g. a CoinBag with enhance 120 gives the name, a space and "120まい".
        var name = DisplayName();
        if (!IsSecret)
        {
            if (id == ItemID.CoinBag) return name + " " + enhance + "まい";
            if (id.IsCollection())
            {
                // A single collected item (enhance 1, or 0 or less) shows no count.
                if (enhance <= 1) return name;
                return name + " " + enhance + "コ";
            }
        }
        return name;
    }

    public string Rank()
    {
        // Equipment is handled before the unknown and secret checks, so it can show "X" or "E"
        // even while unidentified; "X" (cursed and equipped) takes precedence over "E".
        if (id.IsEquipment())
        {
            if (IsCursedEquiped)
                return "X";
            if (IsEquiped)
                return "E";
            return null;
        }
        if (IsUnknown) return null;
        if (secret) return "?";
        if (enhance > 0)
        {
            if (id.IsCollection())
                return Mathf.Min(99, enhance).ToString("#");
            if (id == ItemID.HanabiBomb)
            {
                int count = HanabiCount;
                // Only a lit bomb in its last five steps shows its count; an unlit or longer-fused
                // bomb falls through to null.
                if (flag && count <= 5)
                    return HanabiCount.ToString("#");
            }
            if (id == ItemID.Japariman || id == ItemID.RepairFruits)
                return "+";
        }
        return null;
    }

    /// <summary>
    /// The &amp;&amp; stops non-pocket ids from reading pocket, so only pocket ids need a non-null
    /// pocket.
    /// </summary>
    public bool HasPocket => id.IsPocket() && pocket.Capacity > 0;

    public bool IsDirty
    {
        get => id.IsDirtyAble() && dirty;
        // Setters ignore ids outside their category, so setting IsDirty on equipment cannot mark
        // it cursed, and IsCursed on food cannot dirty it.
        set { if (id.IsDirtyAble()) dirty = value; }
    }
    public bool IsCursed
    {
        get => id.IsEquipment() && dirty;
        set { if (id.IsEquipment()) dirty = value; }
    }
    //装備品の装備度
    public bool IsEquiped
    {
        get => id.IsEquipment() && flag;
        set { if (id.IsEquipment()) flag = value; }
    }
    public bool IsCursedEquiped => IsEquiped && IsCursed;

    //回収アイテム系かつ99になっているか
    public bool IsCollectFull()
    {
        if (!id.IsCollection()) return false;
        return enhance >= 99;
    }


    /// <summary>
    /// Fills in the effect of this item striking a character, touching only the fields named for
    /// the id and leaving the rest of the caller's Damage as passed in. Every badge deals hp 1
    /// regardless of id. Many ids reuse the eating effect through SetupEatDamage.
    /// </summary>
    public void SetupHitDamage(ref Damage damage)
    {
        if (id.IsBadge())
        {
            damage.hp = 1;
            return;
        }
        switch (id)
        {
            // The eating sp value is turned into hp with its sign flipped: sp -20 gives hp 4, and
            // sp -50 (enhanced) gives hp 10. sp is then cleared, but a status set by
            // SetupEatDirtyFood stays.
            case ItemID.Japariman: SetupEatDamage(ref damage); if (damage.sp != null) { damage.hp = -damage.sp.Value / 5; damage.sp = null; } break;
            case ItemID.Poisonman: SetupEatDamage(ref damage); break;
            case ItemID.Wildman: SetupEatDamage(ref damage); break;
            case ItemID.Sakeman: damage.status = CharaStatus.Drunk; break;
            case ItemID.Fireman: damage.hp = 1; break;
            case ItemID.Bakedman: damage.hp = 1; break;
            case ItemID.Doubleman: SetupEatDamage(ref damage); break;
            case ItemID.Warpman: SetupEatDamage(ref damage); break;
            case ItemID.RepairFruits: SetupEatDamage(ref damage); break;
            case ItemID.StaminaFruits: SetupEatDamage(ref damage); break;
            case ItemID.StrFruits: SetupEatDamage(ref damage); break;
            case ItemID.DexFruits: SetupEatDamage(ref damage); break;
            case ItemID.IntFruits: damage.hp = 1; break;
            case ItemID.HpFruits: damage.hp = IsDirty ? 5 : 1; break;    // 硬くて曲げれない
            case ItemID.SpFruits: damage.hp = IsDirty ? 10 : 5; damage.attr = Damage.Attribute.food; break;    // 硬くて曲げれない
            case ItemID.WonderFruits:
                // Each result from 0 to 5 picks one effect; any other value leaves damage
                // unchanged.
                switch (FriendsUtil.Rand(0, 6))
                {
                    case 0: damage.status = CharaStatus.Wild; break;
                    case 1: damage.status = CharaStatus.Drunk; break;
                    case 2: damage.status = CharaStatus.Ghost; break;
                    case 3: damage.status = CharaStatus.Poison; break;
                    case 4: damage.lukMax = -5; break;
                    case 5: damage.lukMax = 5; break;
                }
                break;
            case ItemID.BakedFruits: damage.hp = 1; break;
            case ItemID.EyeFruits: SetupEatDamage(ref damage); break;  // 硬くて曲げれない
            case ItemID.DrugFruits: SetupEatDamage(ref damage); break;
            case ItemID.ExpFruits: damage.hp = 1; break;    // 硬くて曲げれない
            case ItemID.SwimFruits: SetupEatDamage(ref damage); break;
            case ItemID.CoinBag: damage.hp = enhance; break;   // 小銭入れは強度が弱い
            case ItemID.WoodStick: damage.hp = 1; break;
            case ItemID.Torch: damage.hp = 3; damage.attr = Damage.Attribute.fire; break;
            case ItemID.LampBottle: damage.hp = 2; break;    // 「炎で融けるがち」と書いてあるが……硬くて割れない
            case ItemID.StoneBall: damage.hp = 2; break;
            case ItemID.SnowBall: damage.hp = 1; break;
            case ItemID.MudBall: damage.hp = 1; break;
            case ItemID.IronBall: damage.hp = 4; break;
            case ItemID.ColorBall: damage.status = CharaStatus.Shine; break;
            case ItemID.PalsyBall: damage.status = CharaStatus.Paralysis; break;
            case ItemID.LockBall: damage.status = CharaStatus.SkillLock; break;
            case ItemID.DownlessBall:
                // Taking the roll modulo 3 spreads it over the three statuses.
                switch (FriendsUtil.Rand(0, 81) % 3)      //粋な等分……
                {
                    case 0: damage.status = CharaStatus.Downless; break;
                    case 1: damage.status = CharaStatus.Drunk; break;
                    case 2: damage.status = CharaStatus.HalfAction; break;
                }
                break;
            case ItemID.RankupBall: damage.level = -1; break;
            case ItemID.RankdownBall: damage.level = 1; break;
            case ItemID.LuckyBall: damage.status = CharaStatus.Lucky; break;
            case ItemID.SleepBomb: damage.status = CharaStatus.Sleep; break;
            case ItemID.HanabiBomb:
            case ItemID.SandstarBomb:
            case ItemID.BlackHoleBomb:
            case ItemID.LightBomb:
            case ItemID.TornadeBomb:
            case ItemID.CleanBomb:
            case ItemID.SmellBomb:
            case ItemID.InspireBomb:
            case ItemID.EmptyBomb:
            case ItemID.JoinOilBomb:
                damage.hp = 5; break;
            // These ids, and any id not listed, leave damage untouched.
            case ItemID.Tutinoko:
            case ItemID.Jaguar:
            case ItemID.Chameleon:
            case ItemID.Lion:
            case ItemID.Hippo:
            case ItemID.Armadillo:
            case ItemID.BrownBear:
            case ItemID.Margay:
            case ItemID.Kawauso:
            case ItemID.Alpaca:
            case ItemID.RoadRunner:
            case ItemID.RoyalPenguin:
            case ItemID.Toki:
            case ItemID.Hakase:
            case ItemID.Lycaon:
            case ItemID.White:
            case ItemID.Cellien:
            case ItemID.Stonellien:
            case ItemID.Magicllien:
            case ItemID.Mudllien:
            case ItemID.Pitchllien:
            case ItemID.NinjaBall:
            case ItemID.PushBall:
            case ItemID.PresentBall:
            case ItemID.JumpBall:
            case ItemID.BloodBat:
            default: break;
        }
    }

    /// <summary>
    /// Fills in the effect of eating this item. Dirty variants either swap the outcome or add a
    /// random bad status through SetupEatDirtyFood, which overwrites any status set earlier. Ids
    /// not listed leave damage unchanged.
    /// </summary>
    public void SetupEatDamage(ref Damage damage)
    {
        switch (id)
        {
            case ItemID.Japariman:
                // The same sign is used for restoring effects elsewhere, such as RepairFruits' hp
                // -20 or -100.
                damage.sp = enhance > 0 ? -50 : -20;
                damage.attr = Damage.Attribute.fullup;
                if (IsDirty) SetupEatDirtyFood(ref damage);
                break;
            case ItemID.Poisonman:
                damage.status = CharaStatus.HalfAction | CharaStatus.Poison;
                damage.sp = -4;
                break;
            case ItemID.Wildman:
                damage.status = CharaStatus.Wild;
                damage.IsStatusRepair = IsDirty;
                damage.sp = -2;
                break;
            case ItemID.Sakeman:
                damage.status = CharaStatus.Drunk;
                damage.sp = IsDirty ? -1 : -4;
                break;
            case ItemID.Fireman:
                damage.hp = IsDirty ? 5 : 2;
                break;
            case ItemID.Bakedman:
                damage.hp = -10;
                damage.sp = -10;
                break;
            case ItemID.Doubleman:
                damage.status = IsDirty ? CharaStatus.HalfAction : CharaStatus.DoubleAction;
                damage.sp = -2;
                break;
            case ItemID.Warpman:
                damage.attr = Damage.Attribute.warp;
                damage.sp = -2;
                break;
            case ItemID.RepairFruits:
                damage.hp = enhance > 0 ? -100 : -20;
                damage.attr = Damage.Attribute.fullup;
                if (IsDirty) SetupEatDirtyFood(ref damage);
                break;
            case ItemID.StaminaFruits:
                damage.status = IsDirty ? CharaStatus.HealDown : CharaStatus.HealUp;
                break;
            case ItemID.EyeFruits:
                damage.status = CharaStatus.Dark;
                // Clean fruit sets the Dark status as a repair and adds the eyepower attribute;
                // dirty fruit applies Dark without it.
                damage.IsStatusRepair = !IsDirty;
                if (!IsDirty) damage.attr = Damage.Attribute.eyepower;
                break;
            case ItemID.StrFruits:
                // Clean fruit gives -1 and dirty gives +1 with a Weak status, the same sign
                // pairing as the other stat fruits below.
                damage.strMax = IsDirty ? 1 : -1;
                if (IsDirty) damage.status = CharaStatus.Weak;
                break;
            case ItemID.DexFruits:
                damage.dexMax = IsDirty ? 1 : -1;
                if (IsDirty) damage.status = CharaStatus.HitDown;
                break;
            case ItemID.IntFruits:
                damage.intMax = IsDirty ? 1 : -1;
                if (IsDirty) SetupEatDirtyFood(ref damage);
                break;
            case ItemID.HpFruits:
                damage.hpMax = IsDirty ? 1 : -1;
                break;
            case ItemID.SpFruits:
                damage.spMax = IsDirty ? 1 : -1;
                break;
            case ItemID.WonderFruits:
                // Dirty fruit inverts the sign before the effect is chosen; e.g. w = 1 with dirty
                // becomes -1, so case 6 gives HealDown.
                int w = FriendsUtil.RandBool(45) ? 1 : -1;
                if (IsDirty) w *= -1;
                switch (FriendsUtil.Rand(0, 8))
                {
                    case 0: damage.hpMax = w; break;
                    case 1: damage.spMax = w; break;
                    case 2: damage.strMax = w; break;
                    case 3: damage.dexMax = w; break;
                    case 4: damage.intMax = w; break;
                    case 5: damage.lukMax = w; break;
                    case 6: damage.status = w > 0 ? CharaStatus.HealUp : CharaStatus.HealDown; break;
                    case 7: damage.status = w > 0 ? CharaStatus.Strong : CharaStatus.Weak; break;
                }
                break;
            case ItemID.BakedFruits:
                damage.status = CharaStatus.Poison | CharaStatus.Dark | CharaStatus.Sleep | CharaStatus.Drunk;
                damage.IsStatusRepair = true;
                break;
            case ItemID.DrugFruits:
                damage.spMax = 2;
                damage.hp = -20;
                if (IsDirty) SetupEatDirtyFood(ref damage);
                break;
            case ItemID.ExpFruits:
                damage.status = IsDirty ? CharaStatus.ExpDown : CharaStatus.ExpUp;
                break;
            case ItemID.SwimFruits:
                damage.status = CharaStatus.Swimmable;
                if (IsDirty) SetupEatDirtyFood(ref damage);
                break;
        }
    }
    public void SetupEatDirtyFood(ref Damage damage)
    {
        // Rolls 1 and 2 give Drunk and Sleep; every other roll falls to Poison.
        switch (FriendsUtil.Rand(0, 3))
        {
            case 1: damage.status = CharaStatus.Drunk; break;
            case 2: damage.status = CharaStatus.Sleep; break;
            default: damage.status = CharaStatus.Poison; break;
        }
    }

    /// <summary>
    /// null means the item gives no light; a dirty LampBottle returns 0f rather than null.
    /// </summary>
    public float? GetLight()
    {
        switch (id)
        {
            case ItemID.LampBottle: return IsDirty ? 0f : 1.6f;
            case ItemID.Torch: return 2.0f;
            case ItemID.ColorBall: return 0.3f;
        }
        return null;
    }
    public int GetFire()
    {
        if (id == ItemID.Torch) return 10;
        return 0;
    }
    /// <summary>
    /// A soaked Torch becomes a WoodStick for good, while a lit bomb is only put out and keeps its
    /// count. ItemObject compares ids before and after this call to see whether to redraw.
    /// </summary>
    public void Soak()
    {
        switch (id)
        {
            case ItemID.Torch: id = ItemID.WoodStick; break;
            case ItemID.HanabiBomb: HanabiEnd(); break;
        }

    }

    /// <summary>
    /// Only the equip bit is cleared; for non-equipment the setter ignores it.
    /// </summary>
    public void ClearOwner()
    {
        IsEquiped = false;
    }

    public void CopySummary(Item other)
    {
        other.id = id;
        other.enhance = enhance;
        other.flag = flag;
        other.secret = secret;
        other.dirty = dirty;
        // The copy never shares this item's pocket; it is left null.
        other.pocket = null;
    }
    public bool IsSummaryEqual(Item other)
    {
        if (other.id != id) return false;
        // Bombs compare by Rank and dirt only; e.g. two unlit bombs with enhance 0x206 and 0x306
        // both rank null and count as equal despite different powers.
        if (id == ItemID.HanabiBomb)
        {
            if (other.Rank() != Rank()) return false;
            if (other.dirty != dirty) return false;
        }
        else
        {
            if (other.enhance != enhance) return false;
            if (other.flag != flag) return false;
            if (other.dirty != dirty) return false;
            if (other.secret != secret) return false;
        }
        return true;
    }

    /// <summary>
    /// Count is the low byte and power the next byte, at least 1; enhance 0x0306 gives count 6 and
    /// power 3, and enhance 5 gives count 5 and power 1.
    /// </summary>
    public int HanabiCount => enhance & 0xff;
    public int HanabiPower => Mathf.Max(1, (enhance & 0xff00) >> 8);

    public void SetHanabi(int? count, int? power)
    {
        // A null argument keeps the current value, and each part is masked to 8 bits, so a count
        // of 300 is stored as 44. Power bits of 0 are written back as 1, because HanabiPower
        // reports at least 1.
        enhance = ((count ?? HanabiCount) & 0xff) | (((power ?? HanabiPower) & 0xff) << 8);
    }

    public bool IsHanabiStarted()
    {
        // Reads flag without checking the id, so an equipped item also reports true.
        return flag;
    }

    public void HanabiStart()
    {
        // Lighting happens once; a lit bomb keeps its running count, and a new one starts at 6
        // with its power unchanged.
        if (id == ItemID.HanabiBomb && !IsHanabiStarted())
        {
            flag = true;
            SetHanabi(6, null);
        }
    }

    public void HanabiEnd()
    {
        if (id == ItemID.HanabiBomb) flag = false;
    }

    public bool CountDownHanabi(QuarterObject owner)
    {
        // Each call steps a lit bomb down by one: count 3 becomes 2 and returns false, while count
        // 1 becomes 0, explodes and returns true. A count already at 0 explodes at once.
        if (!flag) return false;
        int count = HanabiCount;
        if (count > 0)
        {
            count--;
            SetHanabi(count, null);
            if (count > 0) return false;
        }
        owner.ActionCoroutine(ExplosionCommand.Instance.Explosion(owner, this));
        return true;
    }

    public void Burn()
    {
        // A null result leaves the item unchanged; a burned item loses its secret mark so its new
        // form shows.
        var burned = id.BurnItem();
        if (burned != null)
        {
            id = burned.Value;
            secret = false;
        }
    }
}
