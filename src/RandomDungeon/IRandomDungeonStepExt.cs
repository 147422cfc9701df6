/*
 * Grid helpers on FieldDataMeta used by the dungeon steps: bounds tests, conversion between (row,
 * column) and the row-major flat index, and stepping to a neighbour in a Direction. The (r, c)
 * form of NextIndex checks bounds itself. The index form does no checking, so it is meant to
 * follow a ValidNextIndex test.
 */
using System;

namespace RandomDungeon
{
    internal static class IRandomDungeonStepExt
    {
        /// <summary>
        /// Calls action for each tile in the rectangle starting at (origin_r, origin_c) and
        /// spanning range_r rows and range_c columns, skipping parts outside the grid. For example,
        /// origin (-1, 0) with ranges (3, 2) on a 2x2 grid visits rows 0 and 1, columns 0 and 1.
        /// </summary>
        public static void EachTile(this FieldDataMeta data, int origin_r, int origin_c, int range_r, int range_c, Action<FieldDataMeta, int, int> action) {
            for (int r = origin_r; r < origin_r + range_r; ++r)
            {
                if (!data.ValidR(r)) { continue; }
                for (int c = origin_c; c < origin_c + range_c; ++c)
                {
                    if (!data.ValidC(c)) { continue; }
                    action(data, r, c);
                }
            }
        }

        public static bool ValidPos(this FieldDataMeta data, int r, int c) {
            return data.ValidR(r) && data.ValidC(c);
        }

        public static bool ValidR(this FieldDataMeta data, int r)
        {
            return 0 <= r && r < data.rows;
        }
        public static bool ValidC(this FieldDataMeta data, int c)
        {
            return 0 <= c && c < data.columns;
        }

        public static int Index(this FieldDataMeta data, int r, int c) {
            // Row-major order: with 5 columns, (2, 3) maps to 2*5 + 3 = 13.
            return r * data.columns + c;
        }

        public static bool NextIndex(this FieldDataMeta data, int r, int c, Direction dir, out int index) {
            var rr = r + dir.R();
            var cc = c + dir.C();
            if (!data.ValidPos(rr, cc))
            {
                // index is set to 0 on failure, so the return value must be checked before the
                // index is used.
                index = 0;
                return false;
            }
            index = data.Index(rr, cc);
            return true;
        }

        public static int NextIndex(this FieldDataMeta data, int index, Direction dir) {
            // A direction whose R() is -1 or 1 moves exactly one row and its C() is ignored.
            // Otherwise C() is added without a check, so stepping past the last column lands on
            // the first column of the next row.
            switch (dir.R())
            {
                case -1: return index - data.columns;
                case 1: return index + data.columns;
            }
            return index + dir.C();
        }

        public static bool ValidNextIndex(this FieldDataMeta data, int index, Direction dir) {
            switch (dir.R())
            {
                case -1: return index >= data.columns;
                case 1: return index + data.columns < data.rows * data.columns;
            }

            // Horizontal moves test the column: with 5 columns, index 9 is in column 4, so a step
            // toward larger C fails and a step toward smaller C succeeds.
            var c = index % data.columns;
            if (dir.C() > 0)
            {
                return c + 1 < data.columns;
            }
            else
            {
                return c > 0;
            }
        }

        public static (int, int) RC(this FieldDataMeta data, int index) {
            // Inverse of Index: with 5 columns, 13 gives (2, 3).
            return (index / data.columns, index % data.columns);
        }

        public static MetaType? Type(this FieldDataMeta data, int r, int c) {
            // Outside the grid the result is null rather than a default MetaType.
            if (!data.ValidPos(r, c)) { return null; }
            return data.types[data.Index(r, c)];
        }
    }
}
