/*
 * Models a grid of wall-line vertices one larger in each dimension than the room grid, where each
 * cell holds a bit mask of the directions in which lines leave that vertex. The room generator
 * draws lines with Add and probes them with Has, IsEmpty and GetMaxLength. It then asks
 * CreateRoomRect to trace the rectangle enclosed by lines around a junction.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

class VertexMap {
    readonly int rows;
    readonly int columns;
    int[,] vertex;

    public VertexMap(int rows, int columns) {
        this.rows = rows + 1;// (padding)
        this.columns = columns + 1;
        Init();
    }

    /// <summary>
    /// Pre-draws the frame. The first and last columns get DL and UR bits, the first and last rows
    /// get UL and DR, and the four corners end up with all four bits.
    /// </summary>
    void Init() {
        vertex = new int[rows, columns];
        for (int r = 0; r < rows; r++) {
            Add(r, 0, Direction.DL);
            Add(r, 0, Direction.UR);
            vertex[r, columns - 1] = vertex[r, 0];
        }
        for (int c = 0; c < columns; c++) {
            Add(0, c, Direction.UL);
            Add(0, c, Direction.DR);
            vertex[rows - 1, c] = vertex[0, c];
        }
    }

    /// <summary>
    /// Has no bounds check, so callers test IsValidPos first.
    /// </summary>
    public void Add(int r, int c, Direction dir) {
        vertex[r, c] |= (1 << (int)dir);
    }

    public bool Has(int r, int c, Direction dir) {
        if (!IsValidPos(r, c)) {
            return false;
        }
        return (vertex[r, c] & (1 << (int)dir)) > 0;
    }

    /// <summary>
    /// Out-of-grid positions count as not empty, which also ends a scan in GetMaxLength.
    /// </summary>
    public bool IsEmpty(int r, int c) {
        if (!IsValidPos(r, c)) {
            return false;
        }
        return vertex[r, c] == 0;
    }

    public bool IsValidPos(int r, int c) {
        return 0 <= r && r < this.rows
            && 0 <= c && c < this.columns;
    }

    /// <summary>
    /// Counts steps along dir up to and including the first occupied or out-of-grid vertex, so the
    /// result is at least 1. Example: three empty vertices followed by a drawn one give 4.
    /// </summary>
    public int GetMaxLength(int r, int c, Direction dir) {
        int maxLength = 0;
        do {
            r += dir.R();
            c += dir.C();
            maxLength++;
        } while (IsEmpty(r, c));
        return maxLength;
    }

    /// <summary>
    /// Needs an edge leaving (r, c) toward dir1. It walks along dir1 to the first vertex with an
    /// edge toward dir0.Inv(), then along dir0.Inv() to the first vertex with an edge toward
    /// dir1.Inv(). The rectangle spans the start and both corners, with rows in x and width and
    /// columns in y and height; a walk that leaves the grid adds no corner.
    /// </summary>
    public RectInt? CreateRoomRect(int r, int c, Direction dir0, Direction dir1) {
        int R0 = r, R1 = r;
        int C0 = c, C1 = c;
        var dir = dir1;
        if ((vertex[r, c] & (1 << (int)dir1)) == 0) {
            return default;
        }
        for (int k = 0; k < 2; k++) {
            var inv = (k == 0) ? dir0.Inv() : dir1.Inv();
            for (;;) {
                r += dir.R();
                c += dir.C();
                if (IsValidPos(r, c)) {
                    if ((vertex[r, c] & (1 << (int)inv)) == 0) {
                        continue;
                    }
                    R0 = Mathf.Min(r, R0);
                    R1 = Mathf.Max(r, R1);
                    C0 = Mathf.Min(c, C0);
                    C1 = Mathf.Max(c, C1);
                }
                break;
            }
            dir = inv;
        }
        return new RectInt(R0, C0, R1 - R0, C1 - C0);
    }

    public void Dump(List<(int, int, Direction)> junctions) {
        string text = "";
        for (int r = 0; r < rows; r++) {
            for (int c = 0; c < columns; c++) {
                var junc = junctions.FindIndex(junc => junc.Item1 == r && junc.Item2 == c);
                text += DumpV(r, c, junc >= 0);
            }
            text += "\n";
        }
        Debug.Log(text);
    }

    /// <summary>
    /// Maps edge-bit combinations to box-drawing glyphs, heavy ones for junction vertices. Any
    /// other mask prints as a full-width space.
    /// </summary>
    string DumpV(int r, int c, bool found) {
        switch (vertex[r, c]) {
        case 15: return found ? "╋" : "┼";
        case 14: return found ? "┣" : "├";
        case 13: return found ? "┳" : "┬";
        case 12: return found ? "┏" : "┌";
        case 11: return found ? "┻" : "┴";
        case 10: return found ? "┗" : "└";
        case 9: return found ? "━" : "─";
        case 7: return found ? "┫" : "┤";
        case 6: return found ? "┃" : "│";
        case 5: return found ? "┓" : "┐";
        case 3: return found ? "┛" : "┘";
        default: return "　";
        }
    }

}
