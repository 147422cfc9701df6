/*
 * Extension helpers for a four-valued Direction in which each value moves one grid step along a
 * single axis: UR and DL change the row, UL and DR change the column. Mirror, opposite and
 * rotation maps are built from those tables, and FromRC turns an offset back into a direction. The
 * enumerators walk all four directions from a start, and the Dia variants expand each one into the
 * cells of a diamond ring.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class DirectionExt
{
    /// <summary>
    /// Row step: UR is -1 and DL is +1; UL and DR move only along columns, so they give 0.
    /// </summary>
    public static int R(this Direction d)
    {
        switch (d)
        {
            case Direction.UR:
                return -1;
            case Direction.DL:
                return 1;
            default:
                return 0;
        }
    }
    public static int C(this Direction d)
    {
        switch (d)
        {
            case Direction.UL:
                return -1;
            case Direction.DR:
                return 1;
            default:
                return 0;
        }
    }
    public static bool IsFront(this Direction d) => d == Direction.DL || d == Direction.DR;
    public static bool IsLeft(this Direction d) => d == Direction.DL || d == Direction.UL;
    public static Direction InvH(this Direction d)
    {
        switch (d)
        {
            case Direction.DL:
                return Direction.DR;
            case Direction.DR:
                return Direction.DL;
            case Direction.UL:
                return Direction.UR;
            default:
                return Direction.UL;
        }
    }
    public static Direction InvV(this Direction d)
    {
        switch (d)
        {
            case Direction.DL:
                return Direction.UL;
            case Direction.DR:
                return Direction.UR;
            case Direction.UL:
                return Direction.DL;
            default:
                return Direction.DR;
        }
    }
    public static Direction Inv(this Direction d)
    {
        switch (d)
        {
            case Direction.DL:
                return Direction.UR;
            case Direction.DR:
                return Direction.UL;
            case Direction.UL:
                return Direction.DR;
            default:
                return Direction.DL;
        }
    }
    /// <summary>
    /// Cycles DL to UL to UR to DR and back to DL; applying it twice equals Inv, so RotInv (Inv,
    /// then Rot) is the reverse turn.
    /// </summary>
    public static Direction Rot(this Direction d)
    {
        switch (d)
        {
            case Direction.DL:
                return Direction.UL;
            case Direction.DR:
                return Direction.DL;
            case Direction.UL:
                return Direction.UR;
            default:
                return Direction.DR;
        }
    }
    public static Direction RotInv(this Direction d) => d.Inv().Rot();
    /// <summary>
    /// Splits the plane along both diagonals. For example, (dR=1, dC=0) gives dC-dR=-1 and dC+dR=1,
    /// which selects DL, matching DL.R()=1. Ties go to the &gt;= side, so (0,0) gives DR.
    /// </summary>
    public static Direction FromRC(float dR, float dC) => (dC - dR >= 0)
        ? ((dC + dR >= 0) ? Direction.DR : Direction.UR)
        : ((dC + dR >= 0) ? Direction.DL : Direction.UL);
    public static Direction Rand() => (Direction)FriendsUtil.Rand(0, 4);
    /// <summary>
    /// Bits 0 to 3 stand for UL, UR, DL and DR. A coin flip picks the upper pair only when both
    /// pairs have bits set, and a second flip picks within the pair, so 0b0111 gives DL 1/2, UL 1/4
    /// and UR 1/4. A mask of 0 falls through to DR.
    /// </summary>
    public static Direction Rand(this int bitMask)
    {
        if ((bitMask & 0b11) > 0 &&
            ((bitMask & 0b1100) == 0 || FriendsUtil.RandBool()))
        {
            if ((bitMask & 0b01) > 0 &&
                ((bitMask & 0b10) == 0 || FriendsUtil.RandBool()))
                return Direction.UL;
            return Direction.UR;
        }
        else if ((bitMask & 0b100) > 0 &&
            ((bitMask & 0b1000) == 0 || FriendsUtil.RandBool()))
            return Direction.DL;
        else return Direction.DR;
    }

    public static void ForEach(Direction init, Action<Direction> action)
    {
        action(init);
        action(init.Rot());
        action(init.Inv());
        action(init.RotInv());
    }
    public static IEnumerable<Direction> EachDir(this Direction init)
    {
        yield return init;
        yield return init.Rot();
        yield return init.Inv();
        yield return init.RotInv();
    }
    /// <summary>
    /// For distance 2 from DL, this yields (2,0) and (1,1), then the other sides, so each of the 8
    /// ring cells is visited once. Distance 0 yields nothing.
    /// </summary>
    public static void ForEachDia(Direction init, int distance, Action<Direction, int, int> action)
    {
        ForEach(init, (dir) =>
        {
            for (var i = 0; i < distance; i++)
            {
                action(dir, dir.R() * (distance - i) - dir.C() * i, dir.C() * (distance - i) + dir.R() * i);
            }
        });
    }
    /// <summary>
    /// This walks the same ring as ForEachDia, but the cross term's signs are flipped, so each side
    /// is walked the other way: from DL, distance 2 gives (2,0), then (1,-1).
    /// </summary>
    public static IEnumerable<(Direction, int, int)> EachDia(this Direction init, int distance)
    {
        foreach (var dir in EachDir(init))
            for (var i = 0; i < distance; i++)
                yield return (dir, dir.R() * (distance - i) + dir.C() * i, dir.C() * (distance - i) - dir.R() * i);
    }
}
