/*
 * Carves paths into the map as linear height ramps from a start tile to the end point of a list of
 * moves. For each path whose start and end pass ValidPos, the height runs linearly from the start
 * height to the end height over the total move length. Each stepped tile is typed Path, and both
 * endpoints are then retyped PathEdge.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace RandomDungeon
{
    public class SmoothPathStep : IRandomDungeonStep
    {
        public struct Path
        {
            public int r;
            public int c;
            public List<(int, int)> moves;
        }

        List<Path> pathes;

        /// <summary>
        /// Plot Conrers
        /// </summary>
        public void AddPath(int r, int c, List<(int, int)> moves)
        {
            if (pathes == null) pathes = new List<Path>();
            pathes.Add(new Path
            {
                r = r,
                c = c,
                moves = moves,
            });
        }
        public void AddPathes(List<Path> pathes)
        {
            // With no list yet, the caller's list object itself is kept.
            if (this.pathes == null) this.pathes = pathes;
            else this.pathes.AddRange(pathes);
        }
        public void Run(ref FieldDataMeta data)
        {
            if (pathes == null) return;

            foreach (var path in pathes)
            {
                if (data.ValidPos(path.r, path.c))
                {
                    var last_r = path.r;
                    var last_c = path.c;
                    var d = 0;
                    foreach (var m in path.moves)
                    {
                        // d is the Manhattan length of all moves and serves as the step count of
                        // the ramp.
                        d += Mathf.Abs(m.Item1) + Mathf.Abs(m.Item2);
                        last_r += m.Item1;
                        last_c += m.Item2;
                    }

                    if (data.ValidPos(last_r, last_c))
                    {
                        var si = data.Index(path.r, path.c);
                        var ei = data.Index(last_r, last_c);
                        var h = data.heights[si];
                        var dh = (float)(data.heights[ei] - h) / d;

                        last_r = path.r;
                        last_c = path.c;
                        var dc = (float)h;
                        foreach (var m in path.moves)
                        {
                            var dr = m.Item1 == 0 ? 0 : (m.Item1 > 0 ? 1 : -1);
                            var dd = m.Item2 == 0 ? 0 : (m.Item2 > 0 ? 1 : -1);
                            var tr = last_r + m.Item1;
                            var td = last_c + m.Item2;
                            // Writes every tile of a move except its target, which is the next
                            // move's first tile, so the final end tile keeps its own height. For
                            // start 2, end 8 and moves (0,3),(2,0): d is 5, the step is 1.2, and
                            // the tiles get 2, 3, 4, 6, 7.
                            while (last_r != tr || last_c != td)
                            {
                                var i = data.Index(last_r, last_c);

                                data.heights[i] = Mathf.RoundToInt(dc);
                                data.types[i] = MetaType.Path;

                                last_r += dr;
                                last_c += dd;
                                dc += dh;
                            }
                        }

                        data.types[si] = MetaType.PathEdge;
                        data.types[ei] = MetaType.PathEdge;
                    }
                }
            }
        }
    }
}
