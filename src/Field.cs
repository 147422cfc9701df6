/*
 * Builds a grid of tiles from FieldData and prepares their sprites. Generate reads the row-major
 * arrays, taking rows as the types length divided by columns and treating metaTypes as optional.
 * It then zeroes the height of the leading full-height rows and columns. BuildSprites must run
 * afterwards: it gives each tile its neighbours' heights and then has the factory draw every tile.
 */
using System;

public class Field : UnityEngine.MonoBehaviour {
    public Tile[,] Tiles;
    public int rows, columns;

    public void Generate(FieldData data) {
        columns = data.columns;
        rows = data.types.Length / columns;
        Tiles = new Tile[rows, columns];

        for (int r = 0; r < rows; r++) {
            for (int c = 0; c < columns; c++) {
                int i = r * columns + c;
                var metaType = MetaType.None;
                // A missing or short metaTypes array makes the remaining tiles MetaType.None.
                if (data.metaTypes != null && data.metaTypes.Length > i) {
                    metaType = data.metaTypes[i];
                }

                var t = TileFactory.CreateTile(r, c, data.types[i], data.heights[i], metaType);
                t.transform.parent = transform;
                Tiles[r, c] = t;
            }
        }

        // leftTile ends as the last index of the unbroken run of columns, starting at column 0, in
        // which every tile is at least 32 high. It is -1 if column 0 has any lower tile.
        int leftTile = -1;
        for (int c = 0; c < columns; c++) {
            bool isLeft = true;
            for (int r = 0; r < rows && isLeft; r++) {
                if (Tiles[r, c].height < 32) {
                    isLeft = false;
                }
            }

            if (!isLeft) {
                break;
            }
            leftTile = c;
        }

        int topTile = -1;
        for (int r = 0; r < rows; r++) {
            bool isTop = true;
            for (int c = 0; c < columns && isTop; c++) {
                if (Tiles[r, c].height < 32) {
                    isTop = false;
                }
            }

            if (!isTop) {
                break;
            }
            topTile = r;
        }

        // The loops use < rather than <=, so the last row or column of the run keeps its height.
        // For example, topTile 2 zeroes rows 0 and 1 only.
        for (int r = 0; r < topTile; r++) {
            for (int c = 0; c < columns; c++) {
                Tiles[r, c].height = 0;
            }
        }

        for (int c = 0; c < leftTile; c++) {
            for (int r = 0; r < rows; r++) {
                Tiles[r, c].height = 0;
            }
        }
    }

    public void BuildSprites(TileFactory factory) {
        for (int r = 0; r < rows; r++) {
            for (int c = 0; c < columns; c++) {
                var tile = Tiles[r, c];
                // The neighbours are left at c-1, right at r-1 and rightup at r-1, c+1. A
                // neighbour missing at the grid edge counts as height 0.
                var leftTile = c > 0 ? Tiles[r, c - 1] : null;
                var rightTile = r > 0 ? Tiles[r - 1, c] : null;
                var rightupTile = r > 0 && c < columns - 1 ? Tiles[r - 1, c + 1] : null;

                tile.SetTopHeight(Tile.Dir.L, leftTile?.height ?? 0);
                tile.SetTopHeight(Tile.Dir.R, rightTile?.height ?? 0);
                tile.SetEdgeHeight(Tile.Dir.R, rightupTile?.height ?? 0);
                int th = tile.height;
                leftTile?.SetSideHeight(Tile.Dir.R, th, tile.Type);
                rightTile?.SetSideHeight(Tile.Dir.L, th, tile.Type);
                rightupTile?.SetEdgeHeight(Tile.Dir.L, th);
            }
        }

        // A separate pass ensures every tile has all its neighbour heights set before any sprite
        // is built.
        for (int r = 0; r < rows; r++) {
            for (int c = 0; c < columns; c++) {
                factory.BuildSprites(Tiles[r, c]);
            }
        }
    }
}
