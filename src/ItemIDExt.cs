/// <summary>
/// Classifies item IDs. A private Category switch maps each ID to ItemCategory flags, and most
/// public predicates test one flag with HasFlag. The swim, fly and landing badge checks and the
/// stat bonuses use their own switches. Derived predicates combine others, such as IsJapariman as
/// food that is not fruit and IsEquipment as any badge. BurnItem maps a food to its baked form.
/// SortOrder packs a category band plus small adjustments above a low tiebreak value.
/// </summary>
public static class ItemIDExt
{
    /// <summary>
    /// Display name per ID; any ID without a case, Empty included, yields an empty string.
    /// </summary>
    public static string Name(this ItemID item_id)
    {
        switch (item_id)
        {
        case ItemID.Araisan: return "アライさん";
        case ItemID.Fennec: return "フェネック";

        case ItemID.Japariman: return "ジャパリまん";
        case ItemID.Poisonman: return "毒まん";
        case ItemID.Wildman: return "パワーまん";
        case ItemID.Sakeman: return "マタタビまん";
        case ItemID.Fireman: return "ゲキカラまん";
        case ItemID.Bakedman: return "コゲまん";
        case ItemID.Doubleman: return "二色まん";
        case ItemID.Warpman: return "高飛びまん";

        case ItemID.RepairFruits: return "かいふくの実";
        case ItemID.StaminaFruits: return "スタミナの実";
        case ItemID.StrFruits: return "ちからの実";
        case ItemID.DexFruits: return "きようさの実";
        case ItemID.IntFruits: return "かしこさの実";
        case ItemID.HpFruits: return "いのちの実";
        case ItemID.WonderFruits: return "ふしぎの実";
        case ItemID.BakedFruits: return "焼きフルーツ";
        case ItemID.SpFruits: return "まんぷくの実";
        case ItemID.EyeFruits: return "めぐすりの実";
        case ItemID.DrugFruits: return "げきやくの実";
        case ItemID.ExpFruits: return "ノウハウの実";
        case ItemID.SwimFruits: return "うおごころの実";

        case ItemID.CoinBag: return "ジャパリコイン";

        case ItemID.WoodStick: return "木のぼう";
        case ItemID.Torch: return "たいまつ";

        case ItemID.LampBottle: return "ボトルランプ";

        case ItemID.Tutinoko: return "ツチノコバッジ";
        case ItemID.Jaguar: return "ジャガーバッジ";
        case ItemID.Chameleon: return "カメレオンバッジ";
        case ItemID.Lion: return "ライオンバッジ";
        case ItemID.Hippo: return "カババッジ";
        case ItemID.Armadillo: return "アルマジロバッジ";
        case ItemID.BrownBear: return "ヒグマバッジ";
        case ItemID.Margay: return "マーゲイバッジ";
        case ItemID.Kawauso: return "カワウソバッジ";
        case ItemID.Alpaca: return "アルパカバッジ";
        case ItemID.RoadRunner: return "ロードランナーバッジ";
        case ItemID.RoyalPenguin: return "ロイペンバッジ";
        case ItemID.Toki: return "トキバッジ";
        case ItemID.Hakase: return "コノハズクバッジ";
        case ItemID.Lycaon: return "リカオンバッジ";
        case ItemID.BloodBat: return "コウモリバッジ";
        case ItemID.White: return "白のバッジ";
        case ItemID.KingNishiki: return "キングニシキバッジ";
        case ItemID.QueenNishiki: return "クイーンニシキバッジ";

        case ItemID.Cellien: return "セルリアンバッジ";
        case ItemID.Stonellien: return "岩石バッジ";
        case ItemID.Magicllien: return "まほうよけバッジ";
        case ItemID.Mudllien: return "ドロよけバッジ";
        case ItemID.Pitchllien: return "イシナゲバッジ";

        case ItemID.StoneBall: return "小石";
        case ItemID.SnowBall: return "雪玉";
        case ItemID.MudBall: return "ドロだんご";
        case ItemID.IronBall: return "鉄球";

        case ItemID.ColorBall: return "かがやきの玉";
        case ItemID.PalsyBall: return "しびれ玉";
        case ItemID.NinjaBall: return "入れかわり玉";
        case ItemID.LockBall: return "ふういんの玉";
        case ItemID.PushBall: return "ふき飛ばしの玉";
        case ItemID.DownlessBall: return "足止めの玉";
        case ItemID.PresentBall: return "プレゼントボール";
        case ItemID.JumpBall: return "バウンドボール";
        case ItemID.RankupBall: return "しんかの玉";
        case ItemID.RankdownBall: return "たいかの玉";
        case ItemID.LuckyBall: return "幸運の玉";

        case ItemID.HanabiBomb: return "花火";
        case ItemID.SandstarBomb: return "サンドスターボトル";
        case ItemID.BlackHoleBomb: return "すいこみボトル";
        case ItemID.SleepBomb: return "ねむりボトル";
        case ItemID.LightBomb: return "たいようボトル";
        case ItemID.TornadeBomb: return "たつまき入りビン";
        case ItemID.CleanBomb: return "せっけんボトル";
        case ItemID.SmellBomb: return "においビン";
        case ItemID.InspireBomb: return "ひらめきボトル";
        case ItemID.EmptyBomb: return "空のボトル";
        case ItemID.JoinOilBomb: return "ゆうごうオイル";

        default: return "";
        }
    }
    /// <summary>
    /// Every ID without a case falls through to NotPop alone, including KingNishiki and
    /// QueenNishiki. So those two are neither badges nor equipment by these predicates, and they
    /// are not poppable.
    /// </summary>
    private static ItemCategory Category(this ItemID item_id)
    {
        switch (item_id)
        {
        case ItemID.Araisan:
        case ItemID.Fennec:
            return ItemCategory.NotPop | ItemCategory.Pocket | ItemCategory.Friends;

        case ItemID.Japariman:
        case ItemID.Wildman:
        case ItemID.Sakeman:
        case ItemID.Fireman:
        case ItemID.Doubleman:
        case ItemID.Warpman:
            return ItemCategory.Food;

        case ItemID.Poisonman:
            return ItemCategory.Food | ItemCategory.NotPop;

        case ItemID.Bakedman:
            return ItemCategory.Food | ItemCategory.NotPop | ItemCategory.Burned;

        case ItemID.RepairFruits:
        case ItemID.StaminaFruits:
        case ItemID.EyeFruits:
        case ItemID.DrugFruits:
        case ItemID.ExpFruits:
        case ItemID.SwimFruits:
            return ItemCategory.Food | ItemCategory.Fruits;

        case ItemID.StrFruits:
        case ItemID.DexFruits:
        case ItemID.IntFruits:
        case ItemID.HpFruits:
        case ItemID.SpFruits:
        case ItemID.WonderFruits:
            return ItemCategory.Food | ItemCategory.Fruits | ItemCategory.GrowFruits;

        case ItemID.BakedFruits:
            return ItemCategory.Food | ItemCategory.Fruits | ItemCategory.NotPop | ItemCategory.Burned;

        case ItemID.CoinBag:
            return ItemCategory.Collection;

        case ItemID.WoodStick:
            return ItemCategory.Throw;

        case ItemID.Torch:
            return ItemCategory.Throw | ItemCategory.Burned;

        case ItemID.LampBottle:
            return ItemCategory.Bottle;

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
        case ItemID.BloodBat:
            return ItemCategory.Badge;

        case ItemID.Cellien:
        case ItemID.Stonellien:
        case ItemID.Magicllien:
        case ItemID.Mudllien:
        case ItemID.Pitchllien:
            return ItemCategory.Badge | ItemCategory.NotPop;

        case ItemID.StoneBall:
        case ItemID.SnowBall:
        case ItemID.IronBall:
            return ItemCategory.Collection | ItemCategory.Throw | ItemCategory.Separate;

        case ItemID.MudBall:
            return ItemCategory.Collection | ItemCategory.Throw | ItemCategory.Separate | ItemCategory.NotPop;

        case ItemID.ColorBall:
        case ItemID.PalsyBall:
        case ItemID.NinjaBall:
        case ItemID.LockBall:
        case ItemID.PushBall:
        case ItemID.DownlessBall:
        case ItemID.PresentBall:
        case ItemID.JumpBall:
        case ItemID.RankupBall:
        case ItemID.RankdownBall:
        case ItemID.LuckyBall:
            return ItemCategory.Collection | ItemCategory.Separate | ItemCategory.MagicBall;

        case ItemID.HanabiBomb:
            return ItemCategory.NotPop;

        case ItemID.SandstarBomb:
        case ItemID.BlackHoleBomb:
        case ItemID.SleepBomb:
        case ItemID.LightBomb:
        case ItemID.TornadeBomb:
        case ItemID.CleanBomb:
        case ItemID.SmellBomb:
        case ItemID.InspireBomb:
        case ItemID.EmptyBomb:
        case ItemID.JoinOilBomb:
            return ItemCategory.Bottle;

        case ItemID.Empty:
            return ItemCategory.NotPop;

        default:
            return ItemCategory.NotPop;
        }
    }

    public static bool IsFriends(this ItemID item_id)
    {
        return item_id.Category().HasFlag(ItemCategory.Friends);
    }


    public static bool IsCollection(this ItemID item_id)
    {
        return item_id.Category().HasFlag(ItemCategory.Collection);
    }


    /// <summary>
    /// True for CoinBag and for StoneBall, SnowBall, IronBall and MudBall; the magic balls are
    /// collections but are excluded here.
    /// </summary>
    public static bool IsAutoCollection(this ItemID item_id)
    {
        return item_id.IsCollection() && !item_id.IsMagicBall();
    }

    public static bool IsEatable(this ItemID item_id)
    {
        return item_id.Category().HasFlag(ItemCategory.Food);
    }


    /// <summary>
    /// Food that is not fruit: Japariman through Warpman, plus Poisonman and Bakedman.
    /// </summary>
    public static bool IsJapariman(this ItemID item_id)
    {
        return item_id.IsEatable() && !item_id.IsFruits();
    }



    public static bool IsFruits(this ItemID item_id)
    {
        return item_id.Category().HasFlag(ItemCategory.Fruits);
    }


    /// <summary>
    /// Grow fruits are a subset of fruits: StrFruits, DexFruits, IntFruits, HpFruits, SpFruits and
    /// WonderFruits.
    /// </summary>
    public static bool IsGrowFruits(this ItemID item_id)
    {
        return item_id.Category().HasFlag(ItemCategory.GrowFruits);
    }


    public static bool IsPocket(this ItemID item_id)
    {
        return item_id.Category().HasFlag(ItemCategory.Pocket);
    }


    /// <summary>
    /// True for LampBottle and the bomb bottles from SandstarBomb onward; HanabiBomb carries only
    /// NotPop and is not a bottle.
    /// </summary>
    public static bool IsBottle(this ItemID item_id)
    {
        return item_id.Category().HasFlag(ItemCategory.Bottle);
    }

    /// <summary>
    /// Equipment and badge are the same set; ItemFactory uses this for its enhancement and curse
    /// rolls.
    /// </summary>
    public static bool IsEquipment(this ItemID item_id)
    {
        return item_id.IsBadge();
    }


    public static bool IsBadge(this ItemID item_id)
    {
        return item_id.Category().HasFlag(ItemCategory.Badge);
    }


    public static bool IsSwimBadge(this ItemID item_id)
    {
        switch (item_id)
        {
        case ItemID.Jaguar:
        case ItemID.Hippo:
        case ItemID.Kawauso:
        case ItemID.RoyalPenguin:
            return true;
        default:
            return false;
        }
    }


    public static bool IsFlyBadge(this ItemID item_id)
    {
        switch (item_id)
        {
        case ItemID.Toki:
            return true;
        default:
            return false;
        }
    }


    /// <summary>
    /// Fly badges count as landing badges, so Toki returns true here along with the two Nishiki
    /// IDs.
    /// </summary>
    public static bool IsLandingBadge(this ItemID item_id)
    {
        if (item_id.IsFlyBadge())
        {
            return true;
        }

        switch (item_id)
        {
        case ItemID.KingNishiki:
        case ItemID.QueenNishiki:
            return true;
        default:
            return false;
        }
    }


    /// <summary>
    /// Poppable means the NotPop flag is absent; IDs left to Category's default get NotPop, so they
    /// are not poppable.
    /// </summary>
    public static bool IsPoppable(this ItemID item_id)
    {
        return !item_id.Category().HasFlag(ItemCategory.NotPop);
    }

    public static bool IsBurned(this ItemID item_id)
    {
        return item_id.Category().HasFlag(ItemCategory.Burned);
    }

    /// <summary>
    /// The exclusions run before the switch. Japariman passes them all and returns true, Torch
    /// stops at IsBurned and Jaguar at IsEquipment. Poisonman reaches the switch and returns false.
    /// </summary>
    public static bool IsDirtyAble(this ItemID item_id)
    {
        if (item_id.IsCollection()) return false;
        if (item_id.IsFriends()) return false;
        if (item_id.IsBurned()) return false;
        if (item_id.IsEquipment()) return false;

        switch (item_id)
        {
        case ItemID.Poisonman:
        case ItemID.StoneBall:
        case ItemID.MudBall:
            return false;
        }
        return true;
    }

    public static bool IsThrowItem(this ItemID item_id)
    {
        return item_id.Category().HasFlag(ItemCategory.Throw);
    }


    /// <summary>
    /// Separate is set on the StoneBall group and on every magic ball.
    /// </summary>
    public static bool IsSeparateThrow(this ItemID item_id)
    {
        return item_id.Category().HasFlag(ItemCategory.Separate);
    }


    public static bool IsMagicBall(this ItemID item_id)
    {
        return item_id.Category().HasFlag(ItemCategory.MagicBall);
    }

    /// <summary>
    /// Each Equip*Bonus returns null when the ID does not change that stat, which keeps "no bonus"
    /// apart from a zero bonus. One ID can appear in several of them: Lion adds 3 strength and 40
    /// luck, and takes 30 from hit.
    /// </summary>
    public static int? EquipStrBonus(this ItemID item_id)
    {
        switch (item_id)
        {
        case ItemID.Jaguar:
            return 2;
        case ItemID.Lion:
            return 3;
        case ItemID.BrownBear:
            return 3;
        case ItemID.Pitchllien:
            return -1;
        default:
            return null;
        }
    }

    public static int? EquipDexBonus(this ItemID item_id)
    {
        switch (item_id)
        {
        case ItemID.Margay:
            return 2;
        case ItemID.Kawauso:
            return 3;
        case ItemID.Lycaon:
            return 2;
        default:
            return null;
        }
    }
    public static int? EquipIntBonus(this ItemID item_id)
    {
        switch (item_id)
        {
        case ItemID.Tutinoko:
            return 2;
        case ItemID.Hakase:
            return 3;
        default:
            return null;
        }
    }
    public static int? EquipLukBonus(this ItemID item_id)
    {
        switch (item_id)
        {
        case ItemID.Lion:
            return 40;
        case ItemID.White:
            return 1;
        case ItemID.Magicllien:
            return -5;
        default:
            return null;
        }
    }

    public static int? EquipDefBonus(this ItemID item_id)
    {
        switch (item_id)
        {
        case ItemID.Chameleon:
            return 2;
        case ItemID.Hippo:
            return 3;
        case ItemID.Armadillo:
            return 5;
        case ItemID.Alpaca:
            return 2;
        case ItemID.Stonellien:
            return 10;
        default:
            return null;
        }
    }

    public static int? EquipHitBonus(this ItemID item_id)
    {
        switch (item_id)
        {
        case ItemID.Lion:
            return -30;
        default:
            return null;
        }
    }

    public static int? EquipAgiBonus(this ItemID item_id)
    {
        switch (item_id)
        {
        case ItemID.Chameleon:
            return 2;
        case ItemID.RoadRunner:
            return 15;
        case ItemID.BloodBat:
            return 5;
        case ItemID.Stonellien:
            return -50;
        default:
            return null;
        }
    }

    /// <summary>
    /// Non-fruit food becomes Bakedman and fruit becomes BakedFruits; anything else, such as a
    /// badge or bottle, returns null.
    /// </summary>
    public static ItemID? BurnItem(this ItemID item_id)
    {

        // This check comes first because Bakedman is itself non-fruit food and BakedFruits is
        // fruit; without it, each would map to itself.
        if (item_id.IsBurned()) return null;


        if (item_id.IsJapariman())
        {
            return ItemID.Bakedman;
        }

        if (item_id.IsFruits())
        {
            return ItemID.BakedFruits;
        }

        return null;
    }

    /// <summary>
    /// The key holds the category band shifted left by 8, plus a tiebreak added below it. Comparing
    /// keys therefore groups items by band first.
    /// </summary>
    public static int SortOrder(this ItemID item, bool library = false)
    {
        // Empty gets the fixed key -1.
        if (item == ItemID.Empty) return -1;
        var category = item.Category();
        var sortOrder = category.SortOrder();
        var ret = (int)item;
        // With library set, identification is ignored and every item sorts as known. If ItemDict
        // is null, the comparison is false, so the known branch also runs.
        if (!library && FriendsData.ItemDict?.IsKnown(item) == false)
        {
            sortOrder += 4;
            // Unidentified items move up 4 within their band and are ordered by the low byte of
            // their name's first character instead of by ID. If ItemDict is null, the ?? yields 0.
            ret = FriendsData.ItemDict?.GetName(item)[0] & 0xff ?? 0;
        }
        else
        {
            // The +1 and +2 here and the +4 above add at most 7, which stays below the 50-step gap
            // between bands.
            if (item == ItemID.EmptyBomb || item == ItemID.White)
            {
                sortOrder += 1;
            }

            if (category.HasFlag(ItemCategory.NotPop))
            {
                sortOrder += 2;
            }
        }
        // Example: Japariman is Food, band 100, so its key is 100 << 8 = 25600 plus its enum
        // value. An unidentified Japariman uses 104 << 8 = 26624 plus its name's low byte.
        return (sortOrder << 8) + ret;
    }

    /// <summary>
    /// The band comes from the first matching flag in this order. Araisan also carries NotPop and
    /// Pocket but gets 0 from Friends.
    /// </summary>
    private static int SortOrder(this ItemCategory category)
    {
        int ret = 900;
        if (category.HasFlag(ItemCategory.Friends)) ret = 0;
        else if (category.HasFlag(ItemCategory.Food))
        {
            if (category.HasFlag(ItemCategory.Fruits)) ret = 150;
            else ret = 100;
        }
        else if (category.HasFlag(ItemCategory.Collection))
        {
            // A collection with neither Throw nor MagicBall, which is CoinBag, keeps the 900
            // default; the StoneBall group gets 200 and the magic balls get 250.
            if (category.HasFlag(ItemCategory.Throw)) ret = 200;
            else if (category.HasFlag(ItemCategory.MagicBall)) ret = 250;
        }
        else if (category.HasFlag(ItemCategory.Bottle)) ret = 300;
        else if (category.HasFlag(ItemCategory.Badge)) ret = 400;
        // HanabiBomb has only NotPop, so it stays at 900 and the caller adds 2, giving 902.
        return ret;
    }
}
