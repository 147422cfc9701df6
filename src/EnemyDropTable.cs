/*
 * Builds the weighted item tables that enemies draw drops from, keyed by DropType. The constructor
 * fills them in order, because a table built on a base copies that base's entries when it is
 * created; so food comes before normal, normal before full, and lamp before fire. Unknown types
 * fall back to the empty none table.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyDropTable : SingletonBehaviour<EnemyDropTable> {
    /// <summary>
    /// Filled once in the constructor and only read after that.
    /// </summary>
    Dictionary<DropType, RateTable<ItemID>> dict = new Dictionary<DropType, RateTable<ItemID>>();

    public enum DropType {
        none,
        normal,
        full,
        food,
        magic,
        lamp,
        fire,
    }

    public EnemyDropTable() {
        // The empty table for none is added first, because GetDropParameters falls back to it for
        // any missing type.
        Add(DropType.none);
        Add(DropType.food, null, (20, ItemID.Japariman), (10, ItemID.Poisonman), (10, ItemID.Wildman), (10, ItemID.Sakeman), (10, ItemID.Fireman), (10, ItemID.Doubleman));
        // Normal holds every food entry plus its own, and full holds everything in normal plus the
        // animal items at rate 2.
        Add(DropType.normal, DropType.food, (20, ItemID.RepairFruits), (10, ItemID.StaminaFruits), (10, ItemID.DrugFruits), (10, ItemID.StrFruits), (10, ItemID.DexFruits), (10, ItemID.IntFruits), (10, ItemID.HpFruits), (10, ItemID.WonderFruits), (10, ItemID.SpFruits), (10, ItemID.EyeFruits), (10, ItemID.ExpFruits), (10, ItemID.SwimFruits), (10, ItemID.ColorBall), (10, ItemID.PalsyBall), (10, ItemID.NinjaBall), (10, ItemID.LockBall), (10, ItemID.PushBall), (10, ItemID.DownlessBall), (10, ItemID.PresentBall), (10, ItemID.JumpBall), (10, ItemID.RankupBall), (10, ItemID.RankdownBall), (10, ItemID.LuckyBall), (10, ItemID.SandstarBomb), (10, ItemID.BlackHoleBomb), (10, ItemID.SleepBomb), (10, ItemID.LightBomb), (10, ItemID.TornadeBomb), (10, ItemID.CleanBomb), (10, ItemID.SmellBomb));
        Add(DropType.full, DropType.normal, (2, ItemID.Tutinoko), (2, ItemID.Jaguar), (2, ItemID.Chameleon), (2, ItemID.Lion), (2, ItemID.Hippo), (2, ItemID.Armadillo), (2, ItemID.BrownBear), (2, ItemID.Margay), (2, ItemID.Kawauso), (2, ItemID.Alpaca), (2, ItemID.RoadRunner), (2, ItemID.RoyalPenguin), (2, ItemID.Toki), (2, ItemID.Hakase), (2, ItemID.Lycaon), (2, ItemID.BloodBat), (2, ItemID.White));
        Add(DropType.magic, null, (10, ItemID.ColorBall), (10, ItemID.PalsyBall), (10, ItemID.NinjaBall), (10, ItemID.LockBall), (10, ItemID.PushBall), (10, ItemID.DownlessBall), (10, ItemID.PresentBall), (10, ItemID.JumpBall), (10, ItemID.RankupBall), (10, ItemID.RankdownBall), (10, ItemID.LuckyBall));
        Add(DropType.lamp, null, (5, ItemID.LampBottle));
        Add(DropType.fire, DropType.lamp, (10, ItemID.WoodStick), (5, ItemID.Torch));
    }

    /// <summary>
    /// Never returns null for a type without a table: it gives the none table, so callers get an
    /// empty table instead of an exception.
    /// </summary>
    public RateTable<ItemID> GetDropParameters(DropType type) {
        if(dict.TryGetValue(type, out var result)) {
            return result;
        }
        return dict[DropType.none];
    }

    void Add(DropType type, DropType? baseTable = null, params (int, ItemID)[] elements) {
        var table = new RateTable<ItemID>();
        if (baseTable != null) {
            // The base's entries are copied at this moment, so later changes to the base do not
            // reach this table.
            table.AddTable(GetDropParameters(baseTable.Value));
        }
        for (int i = 0; i < elements.Length; i++) {
            // Pairs with a rate of 0 or an Empty item are left out.
            if (elements[i].Item1 == 0) {
                continue;
            }
            if (elements[i].Item2 == ItemID.Empty) {
                continue;
            }
            table.Add(elements[i].Item1, elements[i].Item2);
        }
        // Dictionary.Add throws if the same type is added twice.
        dict.Add(type, table);
    }
}
