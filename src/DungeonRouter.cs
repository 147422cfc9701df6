/*
 * Holds the per-cell results of a grid route search and turns them into routes. Each
 * DungeonRouteScoreMap cell has a DungeonRouteScore; SetInitialPos marks the origin with turn 0,
 * Assign copies in scores found for other cells, and each stored dir is the direction of the step
 * that reached that cell. MakeRoute follows those directions backwards from a target to the first
 * step, and routes and scores sort through CompareTo so the cheapest comes first. Clear resets
 * every cell to unreached before the next search.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Debug = UnityEngine.Debug;

public class DungeonRoute : IComparable<DungeonRoute>
{
    public Direction dir;
    public QuarterObject target;
    public int targetR;
    public int targetC;
    public bool straight;
    public DungeonRouteScore score;

    /// <summary>
    /// Orders by score; between equal scores a straight route sorts before a bent one.
    /// </summary>
    public int CompareTo(DungeonRoute other)
    {
        var scoreCompare = score.CompareTo(other.score);
        if (scoreCompare != 0)
            return scoreCompare;

        if (straight && !other.straight)
            return -1;

        if (!straight && other.straight)
            return  1;
        
        return 0;
    }
}

public class DungeonRouteScore : IComparable<DungeonRouteScore>
{
    /// <summary>
    /// InvalidTurn marks a cell that no search step has reached.
    /// </summary>
    public uint turn = InvalidTurn;
    public uint step;
    public uint roll;
    public uint risk;
    public Direction dir;

    public void Reset()
    {
        turn = InvalidTurn;
        step = 0;
        roll = 0;
        risk = 0;
        dir = Direction.DL;
    }
    public void Assign(DungeonRouteScore other)
    {
        turn = other.turn;
        step = other.step;
        roll = other.roll;
        risk = other.risk;
        dir  = other.dir;
    }

    /// <summary>
    /// Adds one step in direction dir: turn counts steps, step adds the absolute step value, and
    /// roll adds 0 for keeping the previous direction, 2 for its Inv, and 1 otherwise.
    /// </summary>
    public void AddingScore(Direction dir, int step, uint risk)
    {
        turn ++;
        this.step += (uint)Mathf.Abs(step);
        roll += (uint)(this.dir == dir ? 0:
            this.dir.Inv() == dir ? 2 : 1);
        this.risk += risk;

        this.dir = dir;
    }

    public static uint InvalidTurn = 99999;

    public int CompareTo(DungeonRouteScore other)
    {
        // turn and risk are weighed together first, so turn 3 risk 1 (sum 4) sorts before turn 2
        // risk 3 (sum 5); ties fall to step, then to roll.
        var own0   = turn + risk;
        var other0 = other.turn + other.risk;
        if (own0 < other0)
            return -1;

        if (own0 > other0)
            return 1;

        if (step < other.step)
            return -1;

        if (step > other.step)
            return 1;

        if (roll < other.roll)
            return -1;

        if (roll > other.roll)
            return 1;

        return 0;
    }
}

public class DungeonRouteScoreMap
{
    public readonly int rows;
    public readonly int columns;
    int orgRow;
    int orgColumn;

    readonly DungeonRouteScore[,] scores;
    public HashSet<(int row, int col)> ObjMap { get; private set; } = new HashSet<(int row, int col)>();
    public uint MaxTurn { get; private set; }
    public uint MovableCount { get; private set; }

    public DungeonRouteScoreMap(int rows, int columns)
    {
        this.rows = rows;
        this.columns = columns;

        scores = new DungeonRouteScore[this.rows, this.columns];
        for (int row = 0; row < this.rows; row++)
        {
            for(int col = 0; col < this.columns; col++)
            {
                scores[row, col] = new DungeonRouteScore();
            }
        }
    }

    public void Clear()
    {
        var items = scores;
        // The upper bounds are inclusive, hence the <= loop conditions.
        int lenR = items.GetUpperBound(0);
        int lenC = items.GetUpperBound(1);
        for (int r = items.GetLowerBound(0); r <= lenR; r++)
        {
            for (int c = items.GetLowerBound(1); c <= lenC; c++)
            {
                items[r, c]?.Reset();
            }
        }

        MovableCount = 0;
        MaxTurn      = 0;
        ObjMap.Clear();
    }

    public void SetInitialPos(int r, int c, Direction dir)
    {
        orgRow    = r;
        orgColumn = c;
        // turn 0 marks the origin; MakeRoute refuses it as a target, and its backward walk stops
        // at the turn 1 cell next to it.
        scores[r, c].turn = 0;
        scores[r, c].dir  = dir;
    }
    public (int row, int col) GetInitialPos() => (orgRow, orgColumn);

    public DungeonRouteScore this[int r, int c]
    {
        get { return scores[r, c]; }
    }

    public DungeonRoute MakeRoute(int r, int c, QuarterObject obj)
    {
        // turn is unsigned, so <= 0 only matches the origin.
        if (scores[r, c].turn <= 0 || scores[r, c].turn == DungeonRouteScore.InvalidTurn)
            return null;

        // straight starts true and is cleared once any cell on the trail has a different dir;
        // score refers to the map's own cell object, so a later Clear or Assign on that cell
        // changes it.
        var route = new DungeonRoute
        {
            dir      = scores[r, c].dir,
            straight = true,
            target   = obj,
            targetR  = r,
            targetC  = c,
            score    = scores[r, c],
        };
        while (true)
        {
            var score = scores[r, c];
            if (score.turn <= 0 || score.turn == DungeonRouteScore.InvalidTurn)
                return null;

            if (route.dir != score.dir)
                route.straight = false;

            if (score.turn <= 1)
            {
                route.dir = score.dir;
                return route;
            }

            // Subtracts the stored direction's row and column offsets to step to the previous
            // cell. Example: a turn 3 target with dir A, a turn 2 cell with dir A and a turn 1
            // cell with dir B give a route with dir B and straight false.
            r -= score.dir.R();
            c -= score.dir.C();
        }
    }

    public void Assign(int r, int c, DungeonRouteScore score)
    {
        // A cell is counted only while it still holds InvalidTurn, so assigning the same cell
        // again does not count it twice.
        if(scores[r, c].turn == DungeonRouteScore.InvalidTurn)
            MovableCount ++;

        MaxTurn = Math.Max(MaxTurn, score.turn);
        scores[r, c].Assign(score);
    }

    public void RecordObject(int r, int c, bool hasAnything)
    {
        if (hasAnything)
            ObjMap.Add((r, c));
        else
            ObjMap.Remove((r, c));
    }

    public void Dump()
    {
        var text = "";
        for (int row = 0; row < rows; row++)
        {
            for (int col = 0; col < columns; col++, text += ",")
            {
                var c = this[row, col];
                // The full-width space pads unreached cells to four characters, like a three-digit
                // turn followed by an arrow.
                if (c.turn == DungeonRouteScore.InvalidTurn)
                    text += "xxx" + "　";
                else
                {
                    text += c.turn.ToString("D3");
                    switch (c.dir)
                    {
                        case Direction.UL: text += "←"; break;
                        case Direction.UR: text += "↑"; break;
                        case Direction.DL: text += "↓"; break;
                        case Direction.DR: text += "→"; break;
                    }
                }
            }
            text += "\n";
        }

        Debug.Log(text);
    }
}
