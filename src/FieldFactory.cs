/*
 * Builds a field in stages. GenerateField picks a random aspect ratio holding roughly size*size
 * cells. GenerateStairsSteps turns random rooms and stairs into an ordered list of generation
 * steps, and GenerateFieldMeta runs those steps over one FieldDataMeta. ConvertFieldData adds an
 * outer wall row and column and maps meta types to tiles for the environment. Rooms come from wall
 * lines drawn on a VertexMap, and stairs between neighbouring rooms are paths whose total length
 * is capped by their height difference.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RandomDungeon;
using UnityEngine;

public class FieldFactory : SingletonBehaviour<FieldFactory> {

    public FieldData /*!*/ GenerateField(FieldEnv env, int size, LevelOption option) {
        const int MAX_SPLIT_NUM = 3;
        // The ratio is 1.5^(k/3), with k from FriendsUtil.Rand(-3, 4). Columns are then
        // size*size/rows, which keeps the area near size squared. Example: size 20 with k=3 gives
        // 30 rows and 13 columns, while k=-3 gives 13 rows and 30 columns.
        var splitRatio = Mathf.Pow(1.5f, 1.0f / MAX_SPLIT_NUM
                        * FriendsUtil.Rand(-MAX_SPLIT_NUM, MAX_SPLIT_NUM + 1));
        var rows = Mathf.Max(3, Mathf.RoundToInt(size * splitRatio));
        var columns = Mathf.Max(3, size * size / rows);
        var steps = GenerateStairsSteps(env, rows, columns, option);
        var meta = GenerateFieldMeta(steps, rows, columns);
        var data = ConvertFieldData(new Environment(env), meta);
        return data;
    }

    public FieldDataMeta /*!*/ GenerateFieldMeta
        (List<IRandomDungeonStep> steps, int rows, int columns) {
        // Every step mutates the same meta in list order, so later steps see earlier results. Null
        // entries, such as an absent water step, are skipped.
        var meta = new FieldDataMeta(rows, columns);
        if (steps != null) {
            foreach (var step in steps) {
                step?.Run(ref meta);
            }
        }
        return meta;
    }

    public FieldData /*!*/ ConvertFieldData(Environment env, FieldDataMeta meta) {
        const int MAX_HEIGHT = 32;
        // The output is one row and one column larger than meta. Row 0 and column 0 become outer
        // wall at MAX_HEIGHT, and meta row r-1 is copied into row r starting at column 1. Example:
        // a 2x3 meta gives a 3x4 field, and meta cell (0,0) lands at index 1*4+1 = 5.
        var cols = meta.columns + 1;
        var rows = meta.rows + 1;
        var data = new FieldData() {
            columns = cols,
            types = new TileType[rows * cols],
            heights = new int[rows * cols],
            metaTypes = new MetaType[rows * cols],
        };

        for (int c = 0; c < cols; c++) {
            data.heights[c] = MAX_HEIGHT;
            data.metaTypes[c] = MetaType.WallOuter;
        }
        for (int r = 1; r < rows; r++) {
            var index = r * cols;
            data.heights[index] = MAX_HEIGHT;
            data.metaTypes[index] = MetaType.WallOuter;
            Array.Copy(meta.heights, (r - 1) * meta.columns,
                       data.heights, 1 + index, meta.columns);
            Array.Copy(meta.types, (r - 1) * meta.columns,
                       data.metaTypes, 1 + index, meta.columns);
        }
        for (int r = 0; r < rows; r++) {
            for (int c = 0; c < cols; c++) {
                data.types[c + r * cols] = env.ToTile(data.metaTypes[c + r * cols]);
            }
        }
        return data;
    }

    private List<IRandomDungeonStep> GenerateFlatSteps(int size) {
        long seed0 = FriendsUtil.Rand(0, ushort.MaxValue) & FriendsUtil.Rand(0, ushort.MaxValue);
        long seed1 = FriendsUtil.Rand(0, ushort.MaxValue) & FriendsUtil.Rand(0, ushort.MaxValue);
        return new List<IRandomDungeonStep> {
            new FlatStep(2),
            new BumpStep(seed0 | (seed1 << 32)),
        };
    }

    private List<IRandomDungeonStep> GenerateStairsSteps
        (FieldEnv env, int rows, int columns, LevelOption option) {

        var roomStep = new RoomStep();
        var sqrLen = Mathf.Min(rows, columns);
        var maxLen = Mathf.Max(rows, columns);
        // Room widths are asked for between max(3, shortest side/8) and min(8, shortest side/2),
        // and CreateRandomRooms clamps them further to the grid.
        var rooms = CreateRandomRooms(rows, columns,
            Mathf.Max(3, sqrLen / 8), Mathf.Min(8, sqrLen / 2));
        var roomList = new List<RoomStep.Room>();
        var addHeight = maxLen + 10;
        switch (env) {
        case FieldEnv.Ruins:
            addHeight *= 2;
            break;
        case FieldEnv.Snow:
            addHeight = maxLen + 4;
            break;
        }
        addHeight = Mathf.Clamp(addHeight, 1, 40);
        // Dessert rooms rise with the distance of x+y from two thirds of rows+columns. Elsewhere,
        // rooms whose far corner lies nearer the origin stand higher, and odd-indexed rooms add
        // one. Example: on a 20x20 grid in a default environment, addHeight is 30, and a 5x5 room
        // at the origin gets ratio 1-10/40 = 0.75, so height is 23, or 24 at an odd index.
        for (int i = 0; i < rooms.Count; i++) {
            var rc = rooms[i];
            var height = 1;
            if (env == FieldEnv.Dessert) {
                height = 1 + (Mathf.Abs(rc.x + rc.y - (rows + columns) * 2 / 3) / 2);
            } else {
                var ratio = 1f - (float)(rc.x + rc.width + rc.y + rc.height) / (rows + columns);
                height = 1 + Mathf.FloorToInt(addHeight * ratio) + (i & 1);
            }
            roomList.Add(new RoomStep.Room {
                rect = rc,
                height = Mathf.Clamp(height, 1, 27)
            });
        }
        roomStep.AddRooms(roomList);

        var pathStep = new SmoothPathStep();
        pathStep.AddPathes(CreateRandomStairs(roomList));
        IRandomDungeonStep heightStep = null;
        // option.abyss and option.water are compared against FriendsUtil.RandRatio(), so a value
        // of zero never enables their step.
        if (option.abyss > 0f && option.abyss > FriendsUtil.RandRatio()) {
            heightStep = new AbyssStep(1);
        } else {
            heightStep = new SmoothHeightStep(2, 1.0f);
        }
        WaterPoolStep waterStep = null;
        if (option.water > 0f && option.water > FriendsUtil.RandRatio()) {
            waterStep = new WaterPoolStep(null);
        }

        // Rooms and stair paths are laid onto the flat base before the height, water, abyss and
        // island steps run on the result.
        return new List<IRandomDungeonStep> {
            new FlatStep(0),
            roomStep,
            pathStep,
            heightStep,
            waterStep,
            new AbyssStep(2),
            new IslandStep(),
        };
    }

    private List<IRandomDungeonStep> GenerateDebugRoomSteps
        (FieldEnv env, int size, LevelOption option) {
        return GenerateStairsSteps(env, size, size, option);
    }

    private List<RectInt> SplitRoom(int size) {
        var len = size / 2;
        return new List<RectInt> {
            new RectInt { x = 0, y = 0, width = len, height = size},
            new RectInt { x = len, y = 0, width = size - len, height = size},
        };
    }

    /// <summary>
    /// Draws random wall lines on a VertexMap and derives rooms from where they meet. The first
    /// line starts at a random point on the last vertex row or column. Each segment runs until one
    /// of four things happens: it reaches its drawn length, it leaves the grid, it retraces an
    /// existing edge, or it hits an occupied vertex. A hit records a junction, and reaching the
    /// drawn length queues two or three new segments. Each junction then yields up to two
    /// rectangles, and the HashSet drops duplicates.
    /// </summary>
    private List<RectInt> /*!*/ CreateRandomRooms
        (int rows, int columns, int minWidth, int maxWidth) {
        minWidth = Mathf.Min(minWidth, rows, columns);
        maxWidth = Mathf.Clamp(maxWidth, minWidth, Mathf.Max(rows, columns));
        var vmap = new VertexMap(rows, columns);
        int r = rows, c = columns;
        var dir = Direction.UR;
        if (FriendsUtil.RandBool(1, 2)) {
            c = FriendsUtil.Rand(minWidth, maxWidth);
        } else {
            r = FriendsUtil.Rand(minWidth, maxWidth);
            dir = Direction.UL;
        }

        var queue = new Queue<(int, int, Direction)>();
        queue.Enqueue((r, c, dir));
        var junctions = new List<(int, int, Direction)> {
            (r, c, dir.Inv()),
        };
        while (queue.Count > 0) {
            (r, c, dir) = queue.Dequeue();
            var width = FriendsUtil.Rand(minWidth, maxWidth);
            var maxLength = vmap.GetMaxLength(r, c, dir);
            // If the drawn end would stop less than minWidth short of the next occupied vertex,
            // the segment runs all the way to it. Example: maxLength 10, minWidth 3 and width 8
            // give 8 > 7, so width becomes 10.
            if (width > maxLength - minWidth) {
                width = maxLength;
            }
            Direction invDir = dir.Inv();
            for (int i = 0; i <= width; i++) {
                if (!vmap.IsValidPos(r, c)) {
                    break;
                }
                // The start vertex at i = 0 is already on a line, so only later vertices are
                // tested. An edge already leaving toward invDir means the segment retraces a drawn
                // one, and any other occupied vertex is a crossing recorded as a junction.
                if (i > 0) {
                    if (vmap.Has(r, c, invDir)) {
                        //交差してる
                        break;
                    }
                    bool newPos = vmap.IsEmpty(r, c);
                    vmap.Add(r, c, invDir);
                    if (!newPos) {
                        junctions.Add((r, c, dir));
                        break;
                    }
                }
                if (i == width) {
                    // 分岐
                    switch (FriendsUtil.Rand(0, 7) / 2) {
                    case 0:
                        queue.Enqueue((r, c, dir.InvH()));
                        queue.Enqueue((r, c, dir.InvV()));
                        break;
                    case 1:
                        queue.Enqueue((r, c, dir));
                        queue.Enqueue((r, c, dir.InvV()));
                        break;
                    case 2:
                        queue.Enqueue((r, c, dir));
                        queue.Enqueue((r, c, dir.InvH()));
                        break;
                    case 3:
                        queue.Enqueue((r, c, dir));
                        queue.Enqueue((r, c, dir.InvH()));
                        queue.Enqueue((r, c, dir.InvV()));
                        break;
                    }
                    break;
                }
                // The outgoing edge is marked before stepping, and the next vertex gets the
                // matching invDir edge, so each drawn edge is stored at both of its ends.
                vmap.Add(r, c, dir);
                r += dir.R();
                c += dir.C();
            }
        }

        var rectList = new HashSet<RectInt>();
        for (int i = 0; i < junctions.Count; i++) {
            (r, c, dir) = junctions[i];
            // Tries the rectangles on both sides of the line at this junction. CreateRoomRect
            // gives null when no edge leaves toward that side.
            var rect = vmap.CreateRoomRect(r, c, dir, dir.Rot());
            if (rect.HasValue) {
                rectList.Add(rect.Value);
            }
            rect = vmap.CreateRoomRect(r, c, dir, dir.RotInv());
            if (rect.HasValue) {
                rectList.Add(rect.Value);
            }
        }
        return rectList.ToList();
    }

    /// <summary>
    /// Shuffles the room indexes and drops rooms one cell thick. It then repeatedly takes the last
    /// index and tries stairs to its remaining neighbours. Until one stair is made for this room,
    /// every neighbour is tried; after that, each must pass FriendsUtil.RandBool(1, cnt*2+1), where
    /// cnt is the number of successes so far. A linked neighbour moves to the end of the list and
    /// is handled next, so stairs spread from room to room.
    /// </summary>
    private List<SmoothPathStep.Path> /*!*/ CreateRandomStairs
        (List<RoomStep.Room> /*!*/ rooms) {

        var pathes = new List<SmoothPathStep.Path>();
        var indexList = Enumerable.Range(0, rooms.Count).ToList();
        for (int i = 0; i < rooms.Count; i++) {
            var k = FriendsUtil.Rand(0, rooms.Count);
            if (k != i) {
                var temp = indexList[i];
                indexList[i] = indexList[k];
                indexList[k] = temp;
            }
        }
        indexList.RemoveAll(index => {
            var rc = rooms[index].rect;
            return rc.width == 1 || rc.height == 1;
        });

        var neighborIndexes = new List<int>();
        while (indexList.Count > 0) {
            var room0 = rooms[indexList.Last()];
            indexList.RemoveAt(indexList.Count - 1);
            for (int i = 0; i < indexList.Count; i++) {
                var index1 = indexList[i];
                if (room0.IsNeighbor(rooms[index1])) {
                    neighborIndexes.Add(index1);
                }
            }
            if (neighborIndexes.Count > 0) {
                for (int i = 0, cnt = 0; i < neighborIndexes.Count; i++) {
                    if (cnt > 0) {
                        if (!FriendsUtil.RandBool(1, cnt * 2 + 1)) {
                            continue;
                        }
                    }
                    var index1 = neighborIndexes[i];
                    var path = CreateRandomStair(room0, rooms[index1]);
                    if (path.HasValue) {
                        pathes.Add(path.Value);
                        cnt++;
                        indexList.Remove(index1);
                        indexList.Add(index1);
                    }
                }
                neighborIndexes.Clear();
            }
        }

        return pathes;
    }

    /// <summary>
    /// Builds one stair across the shared edge of two rooms. MovesBuffer caps the summed move
    /// length at the height difference dH, and each stage spends part of it: a step back into from,
    /// a shift along the edge, a turn, and a last run along dir. Equal heights, or a shared edge of
    /// two cells or less, give null.
    /// </summary>
    private SmoothPathStep.Path? CreateRandomStair
        (RoomStep.Room from, RoomStep.Room to) {

        int dH = Mathf.Abs(from.height - to.height);
        if (dH == 0) {
            return default;
        }
        var side = new ContactSide(from.rect, to.rect);
        if (!side.IsValid()) {
            return default;
        }
        Direction dir = side.dir;
        int range = side.range;

        int offset = FriendsUtil.Rand(0, range);
        var (r, c) = side.GetStartPosition(offset);
        var mb = new MovesBuffer { r = r, c = c, dH = dH };

        // Create Turn
        if (dH == 1) {
            mb.AddMove(dir, 1);
            return new SmoothPathStep.Path { r = r, c = c, moves = mb.moves };
        }

        // shift front
        if (mb.dH >= 2) {
            // Backs the start off by shift cells against dir and then walks forward again, so that
            // distance is spent from dH before the crossing.
            int shift = FriendsUtil.Rand(0, 2);
            if (shift > 0) {
                r -= dir.R() * shift;
                c -= dir.C() * shift;
                mb.r = r;
                mb.c = c;
                mb.AddMove(dir, shift);
            }
        }

        // shift width
        if (mb.dH > 0) {
            // The bounds keep offset within 0..range and the shift within dH, and the move keeps
            // at least one unit of dH for the crossing. Example: offset 2, range 6 and dH 4 pass
            // Rand(-2, 4); a shift of 3 moves three cells and leaves dH at 1.
            int shift = FriendsUtil.Rand(Mathf.Max(-offset, -mb.dH),
                                          Mathf.Min(range - offset, mb.dH + 1));
            if (shift != 0) {
                offset += shift;
                mb.AddMove(side.GetParallelDir(shift),
                           Mathf.Min(mb.dH - 1, Mathf.Abs(shift)));
            }
        }

        // Turn
        if (mb.dH > 0) {
            // When offset lies in the upper half of the edge, the turn heads back toward its low
            // end, and it is clamped to the edge. Example: dH 4, Rand 1, offset 5 and range 6 turn
            // shift 3 into -3, which survives the clamp -5..1. The result is one step along dir
            // and two cells back along the edge.
            int shift = mb.dH - FriendsUtil.Rand(0, 3);
            shift = (offset >= range / 2) ? -shift : shift;
            shift = Mathf.Clamp(shift, -offset, range - offset);
            if (shift != 0) {
                mb.AddMove(dir, 1);
                mb.AddMove(side.GetParallelDir(shift),
                           Mathf.Abs(shift) - 1);
            }
        }

        // shift last
        if (mb.dH > 0) {
            int dist = mb.dH;
            // The last run uses the remaining dH but stops one cell short of the to room's width
            // or height, whichever lies along dir.
            dist = Mathf.Min(dir.R() != 0 ? to.rect.width - 1 : to.rect.height - 1, dist);
            mb.AddMove(dir, dist);
        }

        // The path starts from the possibly shifted start, not from the end position that mb
        // tracks.
        return new SmoothPathStep.Path { r = r, c = c, moves = mb.moves };
    }

    /// <summary>
    /// Joins rooms across their contact sides with three-segment corridors, taking sides in
    /// shuffled order. Each corridor goes from rect0 to the side line, along it, then into rect1.
    /// RoomEntrance snaps either end to an earlier entrance within two cells. The loop stops once
    /// at least rooms.Count links exist and ConnectionChecker reports all rooms joined. Fewer than
    /// two rooms gives null.
    /// </summary>
    private List<SmoothPathStep.Path>
        CreateRandomConnections(List<RoomStep.Room> rooms,
                                List<(ContactSide, int, int)> sides) {
        if (rooms.Count < 2) {
            return default;
        }
        FriendsUtil.Shuffle(sides);

        var pathes = new List<SmoothPathStep.Path>();
        var connectionChecker = new ConnectionChecker(rooms.Count);
        var entrances = new RoomEntrance[rooms.Count];
        foreach (var item in sides) {
            var (side, index0, index1) = item;
            if (side.dir.IsFront()) {
                var temp = index0;
                index0 = index1;
                index1 = temp;
            }
            var rect0 = rooms[index0].rect;
            var rect1 = rooms[index1].rect;
            var ent0 = entrances[index0];
            var ent1 = entrances[index1];
            if (ent0 == null) {
                ent0 = entrances[index0] = new RoomEntrance();
            }
            if (ent1 == null) {
                ent1 = entrances[index1] = new RoomEntrance();
            }
            int r0, c0, r, c, r1, c1, r2, c2, corner;
            if (side.dir.R() != 0) {
                r0 = rect0.R();
                c0 = rect0.C() + FriendsUtil.Rand(0, rect0.DC());
                r = side.r + (side.dir.IsFront() ? 1 : 0);
                c = c0;
                r1 = r;
                c1 = rect1.C() + FriendsUtil.Rand(0, rect1.DC());
                r2 = rect1.RMax() - 1;
                c2 = c1;
                // A reused entrance sets r0 to r, which makes the first move zero, and moves the
                // shared column to the stored one.
                if (entrances[index0].TryGetEntrance(Direction.UR,
                                                      c - rect0.C(), c1 - rect0.C(),
                                                      out corner)) {
                    r0 = r;
                    c0 = c = corner + rect0.C();
                }
                if (entrances[index1].TryGetEntrance(Direction.DL,
                                                      c1 - rect1.C(), c - rect1.C(),
                                                      out corner)) {
                    c1 = c2 = corner + rect1.C();
                }
            } else {
                r0 = rect0.R() + FriendsUtil.Rand(0, rect0.DR());
                c0 = rect0.C();
                r = r0;
                c = side.c + (side.dir.IsFront() ? 1 : 0);
                r1 = rect1.R() + FriendsUtil.Rand(0, rect1.DR());
                c1 = c;
                r2 = r1;
                c2 = rect1.CMax() - 1;
                if (entrances[index0].TryGetEntrance(Direction.UL,
                                                      r0 - rect0.R(), r1 - rect0.R(),
                                                      out corner)) {
                    c0 = c;
                    r0 = r = corner + rect0.R();
                }
                if (entrances[index1].TryGetEntrance(Direction.DR,
                                                      r1 - rect1.R(), r0 - rect1.R(),
                                                      out corner)) {
                    r1 = r2 = corner + rect1.R();
                }
            }
            pathes.Add(new SmoothPathStep.Path {
                r = r0, c = c0,
                moves = new List<(int, int)> {
                    (r - r0, c - c0),
                    (r1 - r, c1 - c),
                    (r2 - r1, c2 - c1),
                }
            });
            connectionChecker.Connect(item.Item2, item.Item3);
            if (connectionChecker.ConnectionCount >= rooms.Count
               && connectionChecker.IsAllConnected()) {
                break;
            }
        }

        return pathes;
    }

    /// <summary>
    /// Debug output listing each rectangle with its index.
    /// </summary>
    private void Dump(List<RectInt> rects) {
        var text = "rect\n";
        for (int i = 0; i < rects.Count; i++) {
            text += $"{i} {rects[i]}\n";
        }
        Debug.Log(text);
    }

    /// <summary>
    /// Debug output of each path's start and its moves.
    /// </summary>
    private void Dump(List<SmoothPathStep.Path> pathes) {
        var text = "";
        for (int i = 0; i < pathes.Count; i++) {
            var path = pathes[i];
            text += $"path.{i} (r={path.r} c={path.c}) [\n";
            for (int j = 0; j < path.moves.Count; j++) {
                text += $"  {path.moves[j]}\n";
            }
            text += "]\n";
        }
        Debug.Log(text);
    }

    /// <summary>
    /// Tracks the path end and the unspent height difference dH. AddMove clips each move to dH,
    /// ignores zero-length moves and deducts what it adds. Example: with dH 3, AddMove(dir, 5) adds
    /// a move of 3 and leaves dH at 0, so every later move is dropped.
    /// </summary>
    private class MovesBuffer {
        public int r;
        public int c;
        public int dH;
        public List<(int, int)> moves = new List<(int, int)>();

        public void AddMove(Direction dir, int dist) {
            dist = Mathf.Min(dH, Mathf.Abs(dist));
            if (dist == 0) {
                return;
            }
            int dr = dir.R() * dist;
            int dc = dir.C() * dist;
            r += dr;
            c += dc;
            moves.Add((dr, dc));
            dH -= dist;
        }
    }
}
