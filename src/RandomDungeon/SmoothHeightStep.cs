/*
 * Limits height jumps between neighbouring non-zero cells to threshold, spreading from one random
 * origin. MappingBadPoints floods through neighbours within threshold, accepting them into
 * StepMap.checks, and records steeper neighbours in bads. Run then repeatedly has
 * SmoothingNearestPoint pick the bad cell closest in height to a neighbour that examined it, pull
 * it within threshold, and resume the flood from it, until no bad cells remain. Zero-height cells
 * are never entered.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RandomDungeon
{
    public class SmoothHeightStep : IRandomDungeonStep
    {
        private readonly float coverRate;

        private readonly int threshold = 2;

        public SmoothHeightStep(int threshold, float coverRate = 1)
        {
            this.threshold = threshold;
            this.coverRate = coverRate;
        }

        public void Run(ref FieldDataMeta data)
        {
            var map = new StepMap();

            var origin = GetOrigin(data);
            // If 100 random tries find no origin, the data is left unchanged.
            if (origin < 0)
                return;

            MappingBadPoints(data, origin, map);

            while (map.bads.Count > 0)
            {
                var cr = SmoothingNearestPoint(data, map);
                MappingBadPoints(data, cr, map);
            }
        }

        int GetOrigin(FieldDataMeta data)
        {
            var origin = 0;
            for (int i = 0; i < 100; i++)
            {
                origin = data.Index(FriendsUtil.Rand(0, data.rows), FriendsUtil.Rand(0, data.columns));
                if (data.heights[origin] > 0 && data.types[origin] != MetaType.Abyss)
                    return origin;
            }
            return -1;
        }

        void MappingBadPoints(FieldDataMeta data, int origin, StepMap map)
        {
            var ci = origin;

            var ch = 0;
            var ih = 0;

            var queue = new Queue<int>();
            queue.Enqueue(ci);
            // The start cell is accepted at once and removed from bads; this is how a smoothed bad
            // cell rejoins the flood.
            map.checks.Add(ci);
            map.AddDir(ci, 0);
            map.bads.Remove(ci);

            int dirs;
            var dir = Direction.UL;
            while (queue.Count > 0)
            {
                ci = queue.Dequeue();
                if (map.checkedDirs.TryGetValue(ci, out dirs))
                {
                    ch = data.heights[ci];
                    var (r, c) = data.RC(ci);

                    for (int _ = 0; _ < 4; _++)
                    {
                        // A bit already set for dir means the neighbour in that direction has
                        // already examined this cell, so it is not examined again from here.
                        if ((dirs & (1 << (int)dir)) <= 0
                            && data.NextIndex(r, c, dir, out var ii))
                        {
                            ih = data.heights[ii];
                            if (ih != 0)
                            {
                                // The neighbour records the direction back to this cell whether it
                                // is accepted or marked bad; SmoothingNearestPoint uses these bits
                                // to choose which neighbour to compare against.
                                map.AddDir(ii, 1 << (int)dir.Inv());

                                if (Mathf.Abs(ch - ih) <= threshold)
                                {
                                    if (map.AddCheck(ii))
                                        queue.Enqueue(ii);
                                }
                                else
                                {
                                    // AddBad ignores cells that are already accepted, and a later
                                    // acceptance clears a bad mark, so a cell reached gently from
                                    // any side ends up good.
                                    map.AddBad(ii);
                                }
                            }
                        }

                        dir = dir.Rot();
                    }
                }
            }

        }

        int SmoothingNearestPoint(FieldDataMeta data, StepMap map)
        {
            int minD = 0, minP = -1, diffD;
            int dirs;
            var minDir = Direction.DL;
            foreach (var ci in map.bads)
            {
                if (map.checkedDirs.TryGetValue(ci, out dirs))
                {
                    var ch = data.heights[ci];
                    var dir = Direction.DL;
                    for (int _ = 0; _ < 4; _++)
                    {
                        if ((dirs & (1 << (int)dir)) != 0)
                        {
                            diffD = Mathf.Abs(data.heights[data.NextIndex(ci, dir)] - ch);
                            if (minP == -1 || diffD < minD)
                            {
                                minD = diffD;
                                minP = ci;
                                minDir = dir;
                            }
                        }
                        dir = dir.Rot();
                    }
                }
            }
            // Pulls the chosen cell to within threshold of that neighbour: with threshold 2, a
            // cell at 9 beside one at 4 gives minD 5, clamped to 2, so it moves by -3 to 6.
            minD = data.heights[minP] - data.heights[data.NextIndex(minP, minDir)];
            minD = Mathf.Clamp(minD, -threshold, threshold) - minD;
            data.heights[minP] += minD;
            return minP;
        }

        /// <summary>
        /// Debug view: the origin shows as an asterisk, visited cells show their direction mask
        /// through DumpV, and unvisited cells show a question mark.
        /// </summary>
        void Dump(FieldDataMeta data, StepMap map, int origin)
        {
            var s = "";
            for (int r = 0; r < data.rows; r++)
            {
                for (int c = 0; c < data.columns; c++)
                {
                    var i = data.Index(r, c);
                    if (i == origin)
                    {
                        s += "＊";
                    }
                    else if (map.checkedDirs.TryGetValue(i, out var checkedDirs))
                    {
                        s += DumpV(checkedDirs, map.bads.Contains(i));
                    }
                    else
                    {
                        s += "？";
                    }
                }
                s += "\n";
            }
            Debug.Log(s);
        }

        /// <summary>
        /// Masks 1, 2, 4 and 8 become single arrows and their combinations become box-drawing
        /// pieces; bad cells get a heavier or word variant, and any other mask prints a full-width
        /// space.
        /// </summary>
        string DumpV(int dirs, bool bad)
        {
            var badD = bad;
            switch (dirs)
            {
                case 1: return badD ? "左" : "←";
                case 8: return badD ? "右" : "→";
                case 2: return badD ? "上" : "↑";
                case 4: return badD ? "下" : "↓";

                case 9: return badD ? "━" : "─";
                case 6: return badD ? "┃" : "│";
                case 3: return badD ? "┛" : "┘";
                case 10: return badD ? "┗" : "└";
                case 5: return badD ? "┓" : "┐";
                case 12: return badD ? "┏" : "┌";

                case 11: return badD ? "┻" : "┴";
                case 13: return badD ? "┳" : "┬";
                case 7: return badD ? "┫" : "┤";
                case 14: return badD ? "┣" : "├";

                case 15: return badD ? "╋" : "┼";

                default: return "\u3000";
            }
        }

        /// <summary>
        /// Shared flood state: checks holds accepted cells, checkedDirs holds each visited cell's
        /// mask of directions whose neighbours examined it, and bads holds cells seen across a
        /// steep edge and not yet accepted.
        /// </summary>
        class StepMap
        {
            public HashSet<int> checks = new HashSet<int>();
            public Dictionary<int, int> checkedDirs = new Dictionary<int, int>();
            public HashSet<int> bads = new HashSet<int>();

            public void AddDir(int index, int dir)
            {
                if (checkedDirs.ContainsKey(index))
                {
                    checkedDirs[index] |= dir;
                }
                else
                {
                    checkedDirs.Add(index, dir);
                }
            }

            /// <summary>
            /// Accepting a cell always clears it from bads; it returns true only on the first
            /// acceptance, so the flood enqueues the cell once.
            /// </summary>
            public bool AddCheck(int index)
            {
                bads.Remove(index);
                return checks.Add(index);
            }

            public void AddBad(int index)
            {
                if (!checks.Contains(index))
                {
                    bads.Add(index);
                }
            }
        }
    }
}
