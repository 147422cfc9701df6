/*
 * Splits the height map into connected regions and turns the listed cells of every region but the
 * largest into Abyss at height 0. Run floods outward from index 0 using two queues. The inner
 * queue grows the current region through neighbours whose heights differ by at most depth. The
 * outer queue collects cells across a steeper step, or across a zero/non-zero boundary, as seeds
 * for later regions. Each region of positive height becomes a MapGroup, and the groups are then
 * ranked by size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RandomDungeon
{
    public class AbyssStep : IRandomDungeonStep
    {
        private readonly int depth = 2;

        public AbyssStep(int depth)
        {
            this.depth = depth;
        }

        public void Run(ref FieldDataMeta data)
        {
            // searched is shared by both queues, so a cell joins at most one region; each queued
            // entry carries the direction back to the cell that queued it, or null for the start.
            var groups = new List<MapGroup>();
            var searched = new HashSet<int>();
            var queue = new Queue<(Direction?, int)>();
            var next = new Queue<(Direction?, int)>();

            queue.Enqueue((null, 0));

            int cn = 0;
            while (queue.Count > 0)
            {
                var pn = queue.Dequeue();
                var dir = pn.Item1;
                var i = pn.Item2;

                if (searched.Contains(i))
                    continue;

                MapGroup g = null;

                next.Clear();
                next.Enqueue((dir, i));

                while (next.Count > 0)
                {
                    cn++;
                    // Guard against runaway looping: past rows*columns*100 inner steps it logs and
                    // returns before any group is applied, so the data is left unchanged.
                    if (cn > data.rows * data.columns * 100)
                    {
                        Debug.LogError("inf loop!?");
                        return;
                    }
                    var pn2 = next.Dequeue();
                    dir = pn2.Item1;
                    i = pn2.Item2;

                    if (searched.Add(i))
                    {
                        // Outer-wall cells are marked searched but never expanded, so they join no
                        // region and stop the flood.
                        if (data.types[i] == MetaType.WallOuter)
                            continue;
                        
                        var top = data.heights[i];

                        if (top > 0)
                        {
                            if (g == null)
                            {
                                g = new MapGroup()
                                {
                                    minH = top,
                                };
                            }
                            else
                            {
                                g.minH = Mathf.Min(g.minH, top);
                            }
                            // Water counts toward minH but is not listed, so it neither adds to
                            // the size ranking nor becomes abyss.
                            if (data.types[i] != MetaType.Water)
                            {
                                g.indices.Add(i);
                            }
                        }
                        var d = Direction.UL;
                        var (r, c) = data.RC(i);
                        for (int n = 0; n < 4; n++, d = d.Rot())
                        {
                            // Skips the neighbour this cell was reached from.
                            if (d.Equals(dir))
                                continue;

                            var r0 = r + d.R();
                            var c0 = c + d.C();
                            if (!data.ValidPos(r0, c0))
                                continue;

                            var i0 = data.Index(r0, c0);
                            if (searched.Contains(i0))
                                continue;

                            var n_top = data.heights[i0];

                            // A region is all-zero or all-positive, because crossing between zero
                            // and positive height always seeds a new region, and an all-zero
                            // region never creates a group; with depth 2, heights 3 and 5 stay
                            // together while 3 and 6 split.
                            if (top == 0 || n_top == 0)
                            {
                                if (top > 0 || n_top > 0)
                                    queue.Enqueue((d.Inv(), i0));
                                else
                                    next.Enqueue((d.Inv(), i0));
                            }
                            else if (Math.Abs(n_top - top) > depth)
                            {
                                queue.Enqueue((d.Inv(), i0));
                            }
                            else
                            {
                                next.Enqueue((d.Inv(), i0));
                            }
                        }
                    }
                }

                if (g != null)
                    groups.Add(g);
            }

            // Sorted largest first by listed cell count, so groups[0] is the one region kept.
            groups.Sort((g0, g1) => g1.indices.Count.CompareTo(g0.indices.Count));

            if (groups.Count > 1)
            {
                for (int m = 1; m < groups.Count; m++)
                {
                    foreach (var i in groups[m].indices)
                    {
                        data.heights[i] = 0;
                        data.types[i] = MetaType.Abyss;
                    }
                }
            }
        }

        /// <summary>
        /// Debug view that logs the grid with each cell's group number plus one in hex, and 0 for
        /// cells in no group.
        /// </summary>
        void DumpGroups(FieldDataMeta data, List<MapGroup> groups)
        {
            var tmp = new int[data.rows * data.columns];
            for (int i = 0; i < groups.Count; i++)
            {
                foreach (var j in groups[i].indices)
                {
                    tmp[j] = i + 1;
                }
            }
            var s = "";
            for (int r = 0; r < data.rows; r++)
            {
                for (int c = 0; c < data.columns; c++)
                {
                    s += tmp[data.Index(r, c)].ToString("X");
                }
                s += "\n";
            }
            Debug.Log(s);
        }

        class MapGroup
        {
            public int minH = 999;
            public List<int> indices = new List<int>();
        }
    }
}
