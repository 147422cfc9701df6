/*
 * Helpers for the dungeon steps: edge-adjacency tests for rooms and rectangles, row/column aliases
 * for RectInt, and debug dumps of height and type grids to the Unity log.
 */
using UnityEngine;

namespace RandomDungeon
{
    public static class RandomDungeonExt
    {
        public static bool IsNeighbor(this RoomStep.Room room, RoomStep.Room other)
        {
            return room.rect.IsNeighbor(other.rect);
        }
        /// <summary>
        /// True only when the rectangles share an edge segment. If their x spans overlap, one must
        /// end exactly where the other starts in y; otherwise the same test runs with the axes
        /// swapped. Overlapping rectangles return false, and so do rectangles touching only at a
        /// corner; (0,0,3,3) and (0,3,3,2) are neighbours.
        /// </summary>
        public static bool IsNeighbor(this RectInt room, RectInt other)
        {
            if (room.x < other.x + other.width && room.x + room.width > other.x)
            {
                return room.y == other.y + other.height || room.y + room.height == other.y;
            }
            else if (room.y < other.y + other.height && room.y + room.height > other.y)
            {
                return room.x == other.x + other.width || room.x + room.width == other.x;
            }

            return false;
        }

        /// <summary>
        /// RectInt is read with x as row, y as column, width as row count and height as column
        /// count; RMax and CMax are exclusive ends.
        /// </summary>
        public static int R(this RectInt rect) => rect.x;
        public static int C(this RectInt rect) => rect.y;
        public static int DR(this RectInt rect) => rect.width;
        public static int DC(this RectInt rect) => rect.height;
        public static int RMax(this RectInt rect) => rect.R() + rect.DR();
        public static int CMax(this RectInt rect) => rect.C() + rect.DC();

        /// <summary>
        /// Logs the memo line, then each row of heights as two-digit values separated by dots.
        /// </summary>
        public static void Dump(this FieldDataMeta meta, string memo)
        {
            var s = memo + "\n";
            for (int r = 0; r < meta.rows; r++)
            {
                for (int c = 0; c < meta.columns; c++)
                {
                    var i = meta.Index(r, c);
                    var hs = meta.heights[i];
                    s += hs.ToString("D2") + ".";
                }
                s += "\n";
            }
            Debug.Log(s);
        }

        public static void Dump(this FieldData fd)
        {
            var s = "";
            // The row count is derived from the array length, and both loops start at 1, so row 0
            // and column 0 are not printed.
            var rows = fd.types.Length / fd.columns;
            for (int r = 1; r < rows; r++)
            {
                for (int c = 1; c < fd.columns; c++)
                {
                    var i = r * fd.columns + c;
                    var hs = fd.heights[i];
                    s += hs.ToString("D2") + ".";
                }
                s += "\n";
            }
            Debug.Log(s);
        }

        public static void DumpType(this FieldDataMeta meta)
        {
            var s = "";
            for (int r = 0; r < meta.rows; r++)
            {
                for (int c = 0; c < meta.columns; c++)
                {
                    var i = meta.Index(r, c);
                    switch (meta.types[i])
                    {
                        case MetaType.Wall:
                        case MetaType.WallOuter:
                            s += "x";
                            break;
                        case MetaType.Room:
                            s += "o";
                            break;
                        case MetaType.Path:
                        case MetaType.PathEdge:
                            s += "p";
                            break;
                        case MetaType.Abyss:
                            s += "a";
                            break;
                        case MetaType.Water:
                            s += "w";
                            break;
                        case MetaType.Bridge:
                            s += "b";
                            break;
                        // Unlisted types print the same as Room.
                        default:
                            s += "o";
                            break;
                    }
                }
                s += "\n";
            }
            Debug.Log(s);
        }
    }
}
