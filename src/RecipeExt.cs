/*
 * Supplies fixed integer rates for items and enemies and default rate lists for traps and blocks
 * per field environment, as extension methods. RouterCondition is a small settings holder with a
 * flag set, an optional cell and a range. Rates are plain numbers returned from tables; nothing
 * here normalises or sums them.
 */
using System.Collections.Generic;
using UnityEngine;

using static FriendsUtil;

public static class RecipeExt
{
    public static int Rate(this ItemID item)
    {
        // Items that fail IsPoppable get 0 before the table is consulted.
        if (item.IsPoppable() == false)
            return 0;

        switch (item)
        {
            // Items stacked in one case group share a single rate, so changing that value changes
            // all of them.
            case ItemID.Japariman:
                return 264;

            case ItemID.Poisonman:
                return 85;

            case ItemID.Wildman:
            case ItemID.Sakeman:
            case ItemID.Fireman:
                return 105;

            case ItemID.Bakedman:
                return 100;

            case ItemID.Doubleman:
            case ItemID.Warpman:
                return 95;

            case ItemID.RepairFruits:
                return 250;

            case ItemID.StaminaFruits:
                return 90;

            case ItemID.DrugFruits:
                return 105;

            case ItemID.StrFruits:
            case ItemID.DexFruits:
            case ItemID.IntFruits:
                return 140;

            case ItemID.HpFruits:
            case ItemID.SpFruits:
            case ItemID.BakedFruits:
                return 150;

            case ItemID.WonderFruits:
                return 105;

            case ItemID.EyeFruits:
            case ItemID.ExpFruits:
            case ItemID.SwimFruits:
                return 100;

            case ItemID.CoinBag:
                return 110;

            case ItemID.Torch:
            case ItemID.WoodStick:
            case ItemID.LampBottle:
                return 45;

            case ItemID.Tutinoko:
            case ItemID.Chameleon:
            case ItemID.Lion:
            case ItemID.Armadillo:
            case ItemID.BrownBear:
            case ItemID.Margay:
            case ItemID.Alpaca:
            case ItemID.RoadRunner:
            case ItemID.Hakase:
            case ItemID.Lycaon:
            case ItemID.White:
            case ItemID.BloodBat:
                return 34;

            case ItemID.Jaguar:
            case ItemID.Hippo:
            case ItemID.Kawauso:
            case ItemID.RoyalPenguin:
                return 32;

            case ItemID.Toki:
            case ItemID.Cellien:
            case ItemID.Stonellien:
            case ItemID.Magicllien:
            case ItemID.Mudllien:
            case ItemID.Pitchllien:
                return 30;

            case ItemID.StoneBall:
            case ItemID.SnowBall:
                return 120;

            case ItemID.MudBall:
                return 41;

            case ItemID.IronBall:
                return 51;

            case ItemID.PalsyBall:
            case ItemID.NinjaBall:
            case ItemID.LockBall:
            case ItemID.PushBall:
            case ItemID.DownlessBall:
            case ItemID.PresentBall:
            case ItemID.JumpBall:
                return 143;

            case ItemID.ColorBall:
            case ItemID.RankupBall:
            case ItemID.RankdownBall:
            case ItemID.LuckyBall:
                return 120;

            case ItemID.HanabiBomb:
            case ItemID.SleepBomb:
            case ItemID.LightBomb:
            case ItemID.TornadeBomb:
            case ItemID.SmellBomb:
            case ItemID.InspireBomb:
                return 82;

            case ItemID.SandstarBomb:
            case ItemID.BlackHoleBomb:
            case ItemID.CleanBomb:
            case ItemID.EmptyBomb:
            case ItemID.JoinOilBomb:
                return 70;

            default:
                // Any poppable item missing from the table gets 10.
                return 10;
        }
    }

    public static int Rate(this EnemyID enemy)
    {
        // Decided by family alone, so every enemy of one family gets the same rate.
        switch (enemy.family)
        {
            case EnemyFamily.Zako:
            case EnemyFamily.Tackle:
            case EnemyFamily.Heavy:
            case EnemyFamily.Push:
                return 40;

            case EnemyFamily.Bomb:
            case EnemyFamily.Status:
            case EnemyFamily.Pitcher:
            case EnemyFamily.Dragon:
            case EnemyFamily.Fish:
            case EnemyFamily.Feather:
            case EnemyFamily.Lamp:
            case EnemyFamily.Dirty:
                return 30;

            case EnemyFamily.Drop:
            case EnemyFamily.Ghost:
            case EnemyFamily.Copy:
                return 20;

            default:
                // Families not listed get 40, the same as the first group.
                return 40;
        }
    }

    /// <summary>
    /// env is ignored and the same static list instance is returned on each call, so a caller that
    /// changes it changes it for every later caller.
    /// </summary>
    public static List<(int rate, TrapID trap)> DefaultTrapRecipe(this FieldEnv env)
    {
        return s_TrapCandidate;
    }

    public static List<(int rate, BlockID block)> DefaultBlockRecipe(this FieldEnv env)
    {

        // A new list is built on every call, so callers may change it freely.
        var list = new List<(int rate, BlockID block)>();
        switch (env)
        {
            case FieldEnv.Nature:
                {
                    // Each environment adds its pairs in a fixed order, rate first and block
                    // second.
                    list.Add((32, BlockID.Rock));
                    list.Add((32, BlockID.Tree));
                    list.Add((8, BlockID.SandstarBlock));

                    break;
                }

            case FieldEnv.Green:
                {
                    list.Add((16, BlockID.Rock));
                    list.Add((32, BlockID.Tree));
                    list.Add((32, BlockID.Bush));
                    list.Add((12, BlockID.SandstarBlock));

                    break;
                }

            case FieldEnv.Wet:
                {
                    list.Add((32, BlockID.Tree));
                    list.Add((32, BlockID.Bush));
                    list.Add((8, BlockID.SandstarBlock));

                    break;
                }

            case FieldEnv.Dessert:
                {
                    list.Add((32, BlockID.Pole));
                    list.Add((32, BlockID.Rock));
                    list.Add((16, BlockID.SandstarBlock));
                    list.Add((32, BlockID.Rubble));

                    break;
                }

            case FieldEnv.Snow:
                {
                    list.Add((16, BlockID.Rock));
                    list.Add((16, BlockID.SandstarBlock));
                    list.Add((8, BlockID.SnowDaruma));
                    list.Add((32, BlockID.SnowTree));
                    list.Add((32, BlockID.SnowBush));
                    break;
                }

            case FieldEnv.Ruins:
                {
                    list.Add((16, BlockID.Rock));
                    list.Add((8, BlockID.Lamp));
                    list.Add((32, BlockID.Rubble));

                    break;
                }

            case FieldEnv.Park:
                {
                    list.Add((16, BlockID.Pole));
                    list.Add((8, BlockID.Lamp));
                    list.Add((32, BlockID.Rubble));

                    break;
                }

            // Random, and any environment without a case, returns an empty list.
            case FieldEnv.Random:
                break;

        }

        return list;
    }

    #region @Private
    /// <summary>
    /// Eight entries whose rates sum to 91.
    /// </summary>
    static readonly List<(int rate, TrapID trap)> s_TrapCandidate = new List<(int rate, TrapID trap)>
    {
        (20, TrapID.SandstarPond),
        (41, TrapID.MineItem),
        (8,  TrapID.Binder),
        (4,  TrapID.Fall),
        (4,  TrapID.Warp),
        (7,  TrapID.Unequip),
        (4,  TrapID.Ink),
        (3,  TrapID.Downless),
    };
    #endregion
}

public class RouterCondition
{
    /// <summary>
    /// Bits combine, so several targets can be checked at once.
    /// </summary>
    [System.Flags] public enum CheckTarget
    {
        goal    = 1 << 0,
        araisan = 1 << 1,
        fennec  = 1 << 2,
        chara   = 1 << 3,
    }

    public CheckTarget checks;
    /// <summary>
    /// null when no specific cell is set.
    /// </summary>
    public (int row, int col)? target;
    /// <summary>
    /// Defaults to 2 unless changed.
    /// </summary>
    public uint sightRange = 2;
}
