/*
 * Reworks the water on a generated field. FindWaterAreas flood-fills water tiles into areas,
 * joining neighbours whose heights differ by at most StepThreshold, and records each area's
 * smallest rise to a bordering non-water tile. Run then decides per area. An area whose smallest
 * rise is within StepThreshold may get a raised island by chance, and a large area without such a
 * rise always gets one. A small area with no higher neighbour becomes Room entirely, and the rest
 * have one shore tile raised. The checks set and queue are scratch state shared by these searches;
 * each user clears them first, so the searches must not run interleaved.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RandomDungeon
{
    public class IslandStep : IRandomDungeonStep
    {
        /// <summary>
        /// The largest height difference treated as one step: it joins water tiles into one area
        /// and decides whether an area counts as connected.
        /// </summary>
        static int StepThreshold = 2;

        /// <summary>
        /// One water area: pos holds its flat indices, and connectPoints holds (water tile,
        /// direction) pairs toward non-water tiles with the smallest rise found. That rise is kept
        /// in minStep, which starts at 99, and connectPoints stays null until a first point is
        /// added.
        /// </summary>
        class Area
        {
            public List<int> pos = new List<int>();
            public List<(int, Direction)> connectPoints;
            int minStep = 99;

            public bool IsConnection { get { return minStep <= StepThreshold; } }
            /// <summary>
            /// Read only after IsConnection holds, when connectPoints exists. It needs a rise of
            /// exactly 1 and points for at least a fifth of the tiles under integer division, so 10
            /// tiles need 2 points and fewer than 5 tiles need none.
            /// </summary>
            public bool ManyConnect { get { return minStep == 1 && connectPoints.Count >= pos.Count / 5; } }
            /// <summary>
            /// Keeps only the points with the smallest rise: a larger dH is ignored, a smaller one
            /// clears the list first and an equal one is appended. Rises of 3, 1 and 1 leave
            /// minStep at 1 with two points.
            /// </summary>
            public void AddConnectPoint(int dH, int from, Direction dir) {
                if (minStep < dH) { return; }
                if (minStep > dH || connectPoints == null)
                {
                    minStep = dH;
                    if (connectPoints == null)
                    {
                        connectPoints = new List<(int, Direction)>();
                    }
                    else
                    {
                        connectPoints.Clear();
                    }
                }
                connectPoints.Add((from, dir));
            }
        }

        HashSet<int> checks = new HashSet<int>();
        Queue<int> queue = new Queue<int>();

        public void Run(ref FieldDataMeta data) {
            var areas = FindWaterAreas(data);
            foreach (var area in areas)
            {
                if (area.IsConnection)
                {
                    // Small areas with many rise-1 edges are left as water.
                    if (area.pos.Count < 16 && area.ManyConnect) { continue; }
                    // The value passed to RandBool grows with area size and is clamped: 10 tiles
                    // give 55, 30 tiles give 70, and 50 or more give 90.
                    if (!FriendsUtil.RandBool(Mathf.Clamp((area.pos.Count + 40), 55, 90))) { continue; }

                    CreateIsland(ref data, area, false);
                    continue;
                }

                // An area of 16 or more tiles without a step-sized rise always gets an island,
                // falling back to a default center if needed.
                if (area.pos.Count >= 16)
                {
                    CreateIsland(ref data, area, true);
                    continue;
                }

                // With no higher non-water neighbour at all, every tile of the area becomes Room
                // at its own height.
                if (area.connectPoints == null)
                {
                    CreateNullIsland(ref data, area);
                }
                else
                {
                    // Here the smallest rise exceeds StepThreshold, so one shore tile is raised to
                    // bridge it.
                    ConnectArea(ref data, area);
                }
            }
        }

        /// <summary>
        /// Every scanned or queued index is marked in checks, so each water tile joins only one
        /// area. A water tile across a height gap larger than StepThreshold is left for the outer
        /// scan and starts its own area.
        /// </summary>
        List<Area> FindWaterAreas(FieldDataMeta data) {
            var res = new List<Area>();
            checks.Clear();
            for (int i = 0; i < data.rows * data.columns; ++i)
            {
                if (!checks.Add(i)) { continue; }
                if (data.types[i] != MetaType.Water) { continue; }

                var area = new Area();
                queue.Clear();
                queue.Enqueue(i);
                while (queue.Count > 0)
                {
                    var index = queue.Dequeue();
                    area.pos.Add(index);
                    TestWaterConnection(data, index, Direction.DL, ref area, ref queue);
                    TestWaterConnection(data, index, Direction.DR, ref area, ref queue);
                    TestWaterConnection(data, index, Direction.UL, ref area, ref queue);
                    TestWaterConnection(data, index, Direction.UR, ref area, ref queue);
                }

                res.Add(area);
            }

            return res;
        }

        /// <summary>
        /// Neighbours outside the grid are ignored. A water neighbour within StepThreshold joins
        /// the flood, and a higher non-water neighbour becomes a connect point; water neighbours
        /// never become connect points.
        /// </summary>
        void TestWaterConnection(FieldDataMeta data, int from, Direction dir, ref Area area, ref Queue<int> queue) {
            if (!data.ValidNextIndex(from, dir)) { return; }
            var to = data.NextIndex(from, dir);
            var diff = data.heights[to] - data.heights[from];
            if (data.types[to] == MetaType.Water)
            {
                if (Mathf.Abs(diff) <= StepThreshold && !checks.Contains(to))
                {
                    queue.Enqueue(to);
                    checks.Add(to);
                    return;
                }
            }
            else if (diff > 0)
            {
                area.AddConnectPoint(diff, from, dir);
            }
        }

        /// <summary>
        /// Grows an island from the tile chosen by SelectIslandCenter. Without such a tile it does
        /// nothing unless force is set, and in that case the fallback center is not tested with
        /// IsIslandPos.
        /// </summary>
        void CreateIsland(ref FieldDataMeta data, Area area, bool force) {
            var center = SelectIslandCenter(data, area);
            if (center == null)
            {
                if (!force) { return; }
                // Falls back to the first connect point, or the area's first tile when it has none.
                center = area.connectPoints != null ? area.connectPoints[0].Item1 : area.pos[0];
            }
            var index = center.Value;
            checks.Clear();
            checks.Add(index);
            queue.Clear();
            queue.Enqueue(index);
            // Caps the island size: 30 tiles give 5, 72 or more give 12, and fewer than 12 tiles
            // give 0 or 1, which keeps only the center.
            int maxSize = Mathf.Min(12, area.pos.Count / 6);
            int height = 0;
            while (queue.Count > 0)
            {
                index = queue.Dequeue();
                // The highest tile dequeued sets the island height, and every gathered tile is
                // dequeued, so the island ends one above all the tiles it covers.
                height = Mathf.Max(height, data.heights[index]);
                if (checks.Count >= maxSize) { continue; }
                // Grows breadth-first into tiles of the same area that pass IsIslandPos, trying
                // directions in an order seeded by DirectionExt.Rand(), until maxSize tiles are
                // gathered.
                foreach (var dir in DirectionExt.EachDir(DirectionExt.Rand()))
                {
                    if (!data.ValidNextIndex(index, dir)) { continue; }
                    var to = data.NextIndex(index, dir);
                    if (!area.pos.Contains(to)) { continue; }
                    if (!IsIslandPos(data, to)) { continue; }
                    if (!checks.Add(to)) { continue; }
                    queue.Enqueue(to);

                    if (checks.Count >= maxSize) { break; }
                }
            }
            foreach (var index2 in checks)
            {
                SetIsland(ref data, index2, height + 1);
            }
        }

        /// <summary>
        /// Searches breadth-first over the area, starting from all its connect points or from its
        /// first tile when it has none. It returns the last dequeued tile that passes IsIslandPos,
        /// so the qualifying tile reached last from the shore wins; it returns null if no tile
        /// qualifies.
        /// </summary>
        int? SelectIslandCenter(FieldDataMeta data, Area area) {
            checks.Clear();
            queue.Clear();
            foreach (var (index, dir) in area.connectPoints ?? new List<(int, Direction)> { (area.pos[0], Direction.DL) })
            {
                queue.Enqueue(index);
                checks.Add(index);
            }

            int index1 = 0;
            int index2 = 0;
            int? result = null;
            while (queue.Count > 0)
            {
                index1 = queue.Dequeue();
                if (IsIslandPos(data, index1))
                {
                    result = index1;
                }
                // Stops expanding once every tile of the area has been reached.
                if (checks.Count == area.pos.Count) { continue; }
                // Tries the directions reached by rotating from DL with Rot(), and queues only
                // tiles that belong to the same area.
                var dir = Direction.DL;
                for (int i = 0; i < 4; ++i)
                {
                    index2 = data.NextIndex(index1, dir); // 隣接タイルのチェック
                    if (area.pos.Contains(index2) && checks.Add(index2))
                    {
                        queue.Enqueue(index2);
                    }
                    dir = dir.Rot();
                }
            }
            return result;
        }

        /// <summary>
        /// A tile suits an island when every in-grid neighbour, and the tile next to that neighbour
        /// in the rotated direction, is water, abyss or outer wall and no higher than the tile
        /// itself.
        /// </summary>
        bool IsIslandPos(FieldDataMeta data, int index) {
            // 隣接するタイルの高さチェック
            var h0 = data.heights[index];
            foreach (var dir in DirectionExt.EachDir(Direction.DL))
            {
                // 外周チェック
                if (!data.ValidNextIndex(index, dir))
                {
                    continue;
                }

                int index2 = data.NextIndex(index, dir); // 隣接タイルのチェック
                if (!IsIslandPos(data, h0, index2)) { return false; }

                // 角のチェック
                if (data.ValidNextIndex(index2, dir.Rot()))
                {
                    var index3 = data.NextIndex(index2, dir.Rot());
                    if (!IsIslandPos(data, h0, index3)) { return false; }
                }
            }
            return true;
        }

        /// <summary>
        /// Any other tile type, or a tile higher than h0, blocks the island.
        /// </summary>
        bool IsIslandPos(FieldDataMeta data, int h0, int index) {
            var t = data.types[index];
            if (t != MetaType.Water && t != MetaType.Abyss && t != MetaType.WallOuter) { return false; }
            if (data.heights[index] > h0) { return false; }
            return true;
        }

        /// <summary>
        /// Turns one random shore tile into Room at StepThreshold below the tile it faces, so the
        /// remaining rise is exactly one step; a neighbour at height 5 gives a Room at height 3.
        /// </summary>
        void ConnectArea(ref FieldDataMeta data, Area area) {
            if (area.connectPoints == null) { return; }
            var pos = area.connectPoints[FriendsUtil.Rand(0, area.connectPoints.Count)];
            var index = data.NextIndex(pos.Item1, pos.Item2);
            SetIsland(ref data, pos.Item1, data.heights[index] - StepThreshold);
        }

        /// <summary>
        /// Converts the whole area to Room while keeping each tile's height.
        /// </summary>
        void CreateNullIsland(ref FieldDataMeta data, Area area) {
            foreach (var p in area.pos)
            {
                SetIsland(ref data, p, data.heights[p]);
            }
        }

        /// <summary>
        /// Every island change goes through here, setting the type to Room and the height to the
        /// given value.
        /// </summary>
        void SetIsland(ref FieldDataMeta data, int index, int height) {
            data.types[index] = MetaType.Room;
            data.heights[index] = height;
        }

        /// <summary>
        /// Debug output with one entry per tile: a letter for the type (water and walls both print
        /// w), then the tile's area index in hex, or x when the tile is in no area.
        /// </summary>
        void Dump(FieldDataMeta data, List<Area> areas) {
            string str = "Island\n";
            for (int r = 0; r < data.rows; ++r)
            {
                for (int c = 0; c < data.columns; ++c)
                {
                    int index = data.Index(r, c);
                    switch (data.types[index])
                    {
                        case MetaType.None: str += "x"; break;
                        case MetaType.Wall:
                        case MetaType.WallOuter:
                            str += "w"; break;
                        case MetaType.Room:
                        case MetaType.RoomEdge:
                        case MetaType.Path:
                        case MetaType.PathEdge:
                        case MetaType.Bridge:
                            str += "r"; break;

                        case MetaType.Abyss: str += "a"; break;
                        case MetaType.Water: str += "w"; break;
                    }
                    int index2 = areas.FindIndex(area => area.pos.Contains(index));
                    if (index2 < 0) { str += "x"; }
                    else { str += index2.ToString("X"); }
                    str += ",";
                }
                str += "\n";
            }
            Debug.Log(str);
        }
    }
}
