/*
 * Keeps lists of grid cells where things can be placed, as row-major indices (row * columns +
 * col). The constructor sorts cells by height and meta type into normal and water lists; after a
 * MovableMap has been parsed, Update redistributes the non-water lists by the skill each cell
 * needs and keeps that map for IsRequiredSkill and ExcludePosition. GetPosition draws a random
 * cell from the lists chosen by area, and ExcludePosition takes a used cell out so it is not
 * handed out again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Debug = UnityEngine.Debug;

/// <summary>
/// 出現可能場所をリストで格納する用。
/// </summary>
class PopMap
{
    public enum Area { normal, ground, notwater, water }
    public readonly int rows;
    public readonly int columns;
    int[] heights;
    MetaType[] metas;
    MovableMap movableMap;

    /// <summary>
    /// waters is filled only by the constructor and Update leaves it alone, while islands and
    /// cliffs stay empty until Update runs.
    /// </summary>
    List<int> normals = new List<int>();
    List<int> waters = new List<int>();
    List<int> islands = new List<int>();
    List<int> cliffs = new List<int>();

    public PopMap(int rows, int columns, int[] heights, MetaType[] metas)
    {
        this.rows = rows;
        this.columns = columns;
        this.heights = heights;
        this.metas = metas;
        if(heights?.Length > 0)
            ParsePoppablePos(heights, metas);
    }
    void ParsePoppablePos(int[] heights, MetaType[] metas)
    {
        for (int i = 0; i < heights.Length; i++)
        {
            // The same height range that MovableMap treats as passable.
            if (heights[i] > 0 && heights[i] < 32)
            {
                // Without meta data, every cell of valid height counts as normal.
                if (metas == null || metas.Length == 0)
                {
                    normals.Add(i);
                    continue;
                }

                // Meta types not listed here, such as Path and Abyss, match no case and are
                // skipped like walls.
                switch (metas[i])
                {
                    case MetaType.None:
                    case MetaType.Wall:
                    case MetaType.WallOuter:
                    case MetaType.Bridge:
                        continue;

                    case MetaType.Room:
                    case MetaType.RoomEdge:
                        normals.Add(i);
                        break;

                    case MetaType.Water:
                        waters.Add(i);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// The pair carries the row and column from ToRC, under these element names.
    /// </summary>
    public (int index, int order)? GetPosition(Area area = Area.normal)
    {
        switch (area)
        {
            default: //note:case normal
                {
                    // Area values not matched below also land here.
                    var candidate = new[] { normals };
                    return GetPosition(candidate);
                }

            //@note : 罠配置用。
            case Area.ground:
                {
                    var candidate = new[] { normals, cliffs };
                    return GetPosition(candidate);
                }

            //@note : 落ちないトラップおよび落とし穴のマスををindexから取得
            case Area.notwater:
                {
                    var candidate = new[] { normals, cliffs, islands };
                    return GetPosition(candidate);
                }

            //@note : ブロック出現リストにWaterを追加する場合は重み付け
            case Area.water:
                {
                    // Listing waters three times gives each water cell three times the weight of a
                    // normal cell: with 10 normals and 5 waters, 15 of the 25 slots are water.
                    var candidate = new[] { normals, waters, waters, waters };
                    return GetPosition(candidate);
                }
        }
    }

    /// <summary>
    /// ConvertAll builds a fresh list, so callers get a snapshot of the current cells.
    /// </summary>
    public IEnumerable<(int r, int c)> GetNormalPositions()
        => normals.ConvertAll(index => ToRC(index));

    public IEnumerable<(int r, int c)> GetIslandPositions()
        => islands.ConvertAll(index => ToRC(index));

    public bool HasWaterPosition()
        => waters.Count > 0;

    /// <summary>
    /// 出現可能場所を更新する。
    /// ー＞パンチで破壊などが行われた際に呼ぶ。
    /// </summary>
    public void Update(MovableMap movableMap)
    {
        // The set removes duplicates; waters is not pooled, so water cells keep their list.
        var pool = new HashSet<int>();
        pool.UnionWith(normals);
        pool.UnionWith(islands);
        pool.UnionWith(cliffs);

        normals.Clear();
        islands.Clear();
        cliffs.Clear();

        foreach (var index in pool)
        {
            // Splits the row-major index back into row and column.
            var skill = movableMap.RequiredSkill(index / columns, index % columns);
            CorrespondingList(skill).Add(index);
        }

        // Kept for IsRequiredSkill and ExcludePosition; before the first Update they take their
        // null paths.
        this.movableMap = movableMap;
    }

    public bool IsRequiredSkill(int r, int c, MovableMap.MoveSkill skill)
    {
        if (movableMap == null)
            return false;
        var need = movableMap.RequiredSkill(r, c);
        // Exact match only: a cell needing walk|fly does not match fly.
        return skill == need;
    }

    public void ExcludePosition(int r, int c)
    {
        var index = ToIndex(r, c);
        // Before Update only normals can hold the cell.
        if (movableMap == null)
        {
            normals.Remove(index);
            return;
        }

        var skill = movableMap.RequiredSkill(r, c);
        CorrespondingList(skill).Remove(index);
        // Marking the cell never in the shared MovableMap makes the next Update file it under
        // islands.
        movableMap.SetRequiredSkill(r, c, MovableMap.MoveSkill.never);
    }

    List<int> CorrespondingList(MovableMap.MoveSkill skill)
    {
        // Order matters: never wins first, then fly over swim, so walk|fly|swim goes to cliffs and
        // walk|swim to islands.
        if (skill.HasFlag(MovableMap.MoveSkill.never))
            return islands;

        if(skill.HasFlag(MovableMap.MoveSkill.fly))
            return cliffs;

        if (skill.HasFlag(MovableMap.MoveSkill.swim))
            return islands;

        return normals;
    }

    (int r, int c)? GetPosition(params List<int>[] candidates)
    {
        if (candidates == null || candidates.Length == 0)
            return null;

        var total = 0;
        for(int i = 0; i < candidates.Length; i++)
            total += candidates[i].Count;

        // Treats all candidate lists as one joined range and picks a position in it.
        var index = FriendsUtil.Rand(0, total);

        for (int i = 0; i < candidates.Length; i++)
        {
            // Example: list counts 3 and 5 with index 4 skip the first list and return item 1 of
            // the second.
            if (index < candidates[i].Count)
                return ToRC(candidates[i][index]);

            index -= candidates[i].Count;
        }

        return null;
    }

    (int r, int c) ToRC(int index)
        => (index / columns, index % columns);

    int ToIndex(int r, int c)
        => r * columns + c;

    public void Dump()
    {
        var text = "";
        for (int row = 0; row < rows; row++)
        {
            // Each cell prints its list letter, then its meta letter when metas covers it, then a
            // dot.
            for (int col = 0; col < columns; col++, text += ".")
            {
                var index = this.ToIndex(row, col);
                if (normals?.Contains(index) ?? true)
                    text += "o";
                else if (waters?.Contains(index) ?? false)
                    text += "w";
                else if (islands?.Contains(index) ?? false)
                    text += "i";
                else if (cliffs?.Contains(index) ?? false)
                    text += "c";
                else
                    text += "x";

                if (metas != null && metas.Length > index)
                {
                    switch (metas[index])
                    {
                        case MetaType.None: 
                            text += "n";
                            break;

                        case MetaType.Wall:
                        case MetaType.WallOuter: 
                            text += "o";
                            break;

                        case MetaType.Room: 
                            text += "r";
                            break;

                        case MetaType.RoomEdge:
                            text += "e";
                            break;

                        case MetaType.Path:
                        case MetaType.PathEdge: 
                            text += "p";
                            break;

                        case MetaType.Abyss:
                            text += "a";
                            break;

                        case MetaType.Water:
                            text += "w";
                            break;

                        case MetaType.Bridge:
                            text += "b";
                            break;

                        default:
                            text += "x";
                            break;
                    }
                }
            }
            text += "\n";
        }

        Debug.Log(text);
    }
}
