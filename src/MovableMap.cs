/*
 * Works out, for every cell of a dungeon grid, which movement skills a mover needs to reach it
 * from a start cell. Parse runs a flood fill over a queue; Test checks one neighbour, ORs fly and
 * swim onto the skills of the cell it came from when a height step or water demands them, and
 * marks blocked or out-of-range cells never. Results stay in map, read through RequiredSkill and
 * overwritten by SetRequiredSkill; Parse must run first since it creates the array and sets
 * stride.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Debug = UnityEngine.Debug;

public class MovableMap
{
    /// <summary>
    /// Flags combine, and Test compares them as integers, so a lower value counts as the cheaper
    /// way in.
    /// </summary>
    [Flags] public enum MoveSkill { walk = 1 << 0, fly = 1 << 1, swim = 1 << 2, never = 1<<3 }

    void Test(IDungeonFielder fielder, IQuarterMovable mover, int r, int c, int prevH, MoveSkill prevSkill, ref List<(int r, int c)> queue, ref int searchIndex)
    {
        if (r < 0 || r >= fielder.Rows)
            return;

        if (c < 0 || c >= fielder.Columns)
            return;

        var idx = ToIndex(r, c);
        // The cell already holds a value no larger than what this path could give, so it cannot
        // improve.
        if (map[idx] != null && map[idx] <= prevSkill)
            return;

        var tileType = fielder.GetTile(r, c)?.Type;
        var h = fielder.GetHeight(r, c);
        var movable = prevSkill; //地形タイルのチェックを進める。
        // Heights outside 1..31 and cells holding a block are marked never whatever the path.
        if (h <= 0 || h >= 32)
        {
            movable = MoveSkill.never;
        }
        else if(fielder.GetBlockAt(r, c) != null)
        {
            movable = MoveSkill.never;
        }
        else
        {
            // Example: with UpStep 1, going from height 2 to height 4 adds fly.
            if (h - prevH > mover.UpStep)
            {
                movable |= MoveSkill.fly;
            }else if(prevH - h > mover.DownStep)
            {
                movable |= MoveSkill.fly;
            }

            if(tileType == TileType.Water)
            {
                movable |= MoveSkill.swim;
            }
        }

        if (map[idx] == null)
        {
            map[idx] = movable;
            queue.Add((r, c));
        }else if (movable < map[idx])
        {
            map[idx] = movable;
            // A cheaper value for a cell still queued pulls the scan index back so it is expanded
            // sooner; a cell already expanded is queued again so its neighbours see the cheaper
            // value.
            var coordIndex = queue.FindIndex(q => q == (r, c));
            if (coordIndex >= 0)
                searchIndex = Mathf.Min(searchIndex, coordIndex);
            else
                queue.Add((r, c));
        }
    }

    int stride;
    MoveSkill?[] map;
    /// <summary>
    /// @note 到達可能位置を調べる。
    /// </summary>
    public void Parse(IDungeonFielder fielder, IQuarterMovable mover, int r0, int c0)
    {
        var size = fielder.Columns * fielder.Rows;
        stride = fielder.Columns;
        // The array is reused when the grid size is unchanged and only cleared back to null.
        if (map == null || map.Length != size)
            map = new MoveSkill?[size];
        else
        {
            for(int i = 0; i < map.Length; i++)
                map[i] = null;
        }

        queue.Clear();
        queue.Add((r0, c0));
        map[ToIndex(r0, c0)] = MoveSkill.walk;

        MoveSkill target = MoveSkill.walk;

        int index = 0;
        while (queue.Count > 0)
        {
            // Takes the first queued cell at or after index whose flags contain target; while
            // target is walk this matches every cell carrying the walk bit.
            var next = queue.FindIndex(index, q =>
            {
                var m = map[ToIndex(q.r, q.c)];
                if (m == null)
                    return false;

                return m.Value.HasFlag(target);
            });

            // With no match, target moves from walk to swim, fly and never, and the scan restarts
            // at 0; after never the loop ends even if entries remain.
            if (next < 0)
            {
                if (target == MoveSkill.walk)
                    target = MoveSkill.swim;
                else if (target == MoveSkill.swim)
                    target = MoveSkill.fly;
                else if (target == MoveSkill.fly)
                    target = MoveSkill.never;
                else
                    break;

                index = 0;
                continue;
            }

            var (r, c) = queue[next];
            queue.RemoveAt(next);
            // Scanning resumes at the removed cell's position; Test may lower index further.
            index = next;

            var currentHeight = fielder.GetHeight(r, c);
            var currentMove = RequiredSkill(r, c);
            Test(fielder, mover, r + 1, c    , currentHeight, currentMove, ref queue, ref index);
            Test(fielder, mover, r - 1, c    , currentHeight, currentMove, ref queue, ref index);
            Test(fielder, mover, r    , c + 1, currentHeight, currentMove, ref queue, ref index);
            Test(fielder, mover, r    , c - 1, currentHeight, currentMove, ref queue, ref index);
        }
    }

    public (int walkable, int feasible)  WalkableCount()
    {
        if (map == null)
            return (0, 0);

        var n = 0;
        var m = 0;
        foreach (var skill in map)
        {
            // m counts every reached cell without the never bit, n only those needing walk alone,
            // so a walk|fly cell counts in m but not in n.
            if (skill != null && (skill.Value & MoveSkill.never) == 0)
            {
                m ++;
                if (skill == MoveSkill.walk)
                    n ++;
            }
        }

        return (n, m);
    }

    public MoveSkill RequiredSkill(int r, int c)
    {
        var skill = map[ToIndex(r, c)];
        // Cells Parse never reached report never.
        if (skill == null)
            return MoveSkill.never;

        return skill.Value;
    }

    public void SetRequiredSkill(int r, int c, MoveSkill skill)
        => map[ToIndex(r, c)] = skill;

    List<(int r, int c)> queue = new List<(int r, int c)>();
    int ToIndex(int r, int c)
        => r * stride + c;
}
