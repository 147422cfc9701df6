/*
 * A serializable record of one achievement: its Type, a progress count and a fired flag.
 */
using System;

/// <summary>
/// 実績の種類と進捗
/// </summary>
[Serializable]
public struct PlayerAchieve
{
    public Type type;
    public int count;
    /// <summary>
    /// fired is kept apart from count, and the struct has no methods, so callers set both.
    /// </summary>
    public bool fired;

    public enum Type
    {
        Attack,
        Critical,
        Throw,
        PickupItem,
        PickUpJapariman,
        PickUpFruits,
        PickUpBadge,
        PickUpCoin,
        FindEnemy,
        FindGhost,
        FindLamp,
        DefeatEnemy,
        DamageHanabi,
        DamageStone,
        DamageLand,
        KnockBack,
        FallDown,
        FallJoin,
        EatFood,
        FennecModeStart,
        FennecModeEncount,
        FennecModeEncount2,
        FennecModeLast,
    }
}
