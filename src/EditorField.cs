/*
 * Builds and edits a grid of EditorFieldTile objects in the scene, and reads or writes it as
 * FieldData through FieldFile. Each frame, Update makes sure five child roots exist (tiles, traps,
 * blocks, items, charas). It then resizes rows before columns when the inspector values change,
 * copying the type and height of the last existing row or column into new cells. The grid is a
 * list of rows, each a list of tiles, and each tile's r and c are kept equal to its list indices.
 * Context menu commands sort, fill, widen, transpose, load and save the grid, and keep the change
 * detectors in step with their own size changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;


public class EditorField : MonoBehaviour
{
    public string fieldName = "test";
    

    public Sprite dummySide;
    public Sprite dummyTrap;
    public Sprite dummyBlock;

    [Header("Parameters")]
    [SerializeField]
    [Range(1,30)]
    private int rows = 8;

    [SerializeField]
    [Range(1,30)]
    private int columns = 8;

    [SerializeField]
    [Range(0, 32)]
    private int defaultHeight = 1;

    [SerializeField]
    private TileType defaultType = TileType.Green;

    /// <summary>
    /// Hold the last rows and columns values seen by Update. LoadField and ReverseRowCol also
    /// update them, so that their own size changes are not taken as resize requests on the next
    /// frame.
    /// </summary>
    private ChangeDetector<int> rowsDetect = new ChangeDetector<int>(0);
    private ChangeDetector<int> columnsDetect = new ChangeDetector<int>(0);

    private GameObject tileRoot, trapRoot, blockRoot, itemRoot, charaRoot;
    /// <summary>
    /// Row-major grid, indexed as tiles[r][c]. It is null before the first resize and after
    /// RemoveAll. Rows added by ResizeRows with no earlier row to copy stay empty until
    /// ResizeColumns fills them.
    /// </summary>
    private List<List<EditorFieldTile>> tiles;



    private TileFactory tileFactory_;
    /// <summary>
    /// Looked up from this GameObject on first use and cached afterwards.
    /// </summary>
    private TileFactory TileFactory
    {
        get
        {
            if (tileFactory_ == null)
            {
                tileFactory_ = GetComponent<TileFactory>();
            }
            return tileFactory_;
        }
    }

    /// <summary>
    /// Roots are recreated whenever missing, so after this block CreateTile and the load code
    /// always have a parent to attach to.
    /// </summary>
    void Update()
    {
        if (tileRoot == null) {
            tileRoot = new GameObject("tiles");
            tileRoot.transform.parent = gameObject.transform;
        }

        if (trapRoot == null) {
            trapRoot = new GameObject("traps");
            trapRoot.transform.parent = gameObject.transform;
        }

        if (blockRoot == null) {
            blockRoot = new GameObject("blocks");
            blockRoot.transform.parent = gameObject.transform;
        }

        if (itemRoot == null) {
            itemRoot = new GameObject("items");
            itemRoot.transform.parent = gameObject.transform;
        }

        if (charaRoot == null) {
            charaRoot = new GameObject("charas");
            charaRoot.transform.parent = gameObject.transform;
        }

        // Captured before the resizes, so that SortTiles runs once more after the grid is first
        // built.
        bool isInit = tiles == null;

        // Rows must be resized first. ResizeColumns refuses to run on an empty grid, and it widens
        // every existing row, including rows just added.
        if (rowsDetect.Update(rows)) {
            ResizeRows();
        }

        if (columnsDetect.Update(columns)) {
            ResizeColumns();
        }

        if (isInit) {
            SortTiles();
        }
    }


    /**
    行数の変更
     */
    private void ResizeRows()
    {
        // Creates the outer list lazily. New rows start empty when there is no earlier row to
        // copy.
        if (tiles == null) {
            tiles = new List<List<EditorFieldTile>>();
        }
        
        // Shrinking removes trailing rows: going from 10 rows to 8 removes rows 8 and 9 and
        // destroys their tiles.
        if (tiles.Count > rows) {
            RemoveRowLines(rows, tiles.Count - rows);
        }
        else if (tiles.Count < rows) {
            int start = tiles.Count;
            while (tiles.Count < rows) {
                tiles.Add(new List<EditorFieldTile>());
            }

            // With an earlier row present, the new rows copy it: growing from 8 to 10 rows fills
            // rows 8 and 9 with tiles matching row 7's type and height in each column. Without
            // one, the rows stay empty for ResizeColumns to fill.
            if (start > 0) {
                CopyRowLine(tiles[start - 1], start, rows - start);
            }

            SortTiles();
        }
    }




    /**
    列数の変更
     */
    private void ResizeColumns()
    {
        // Needs at least one row; Update always resizes rows before columns.
        if (tiles == null || tiles.Count == 0) {
            Debug.LogError("Must be created!");
            return;
        }

        // Row 0's width decides whether to grow or shrink, so every row is expected to share that
        // width.
        List<EditorFieldTile> line = tiles[0];
        if (line.Count > columns) {
            for (int ri = 0; ri < tiles.Count; ri++) {
                RemoveColumnTiles(ri, columns, tiles[ri].Count - columns);
            }
        }
        else if (line.Count < columns) {
            for (int ri = 0; ri < tiles.Count; ri++) {
                List<EditorFieldTile> tl = tiles[ri];

                // New cells are first created with the default type and height. CopyTile then
                // overwrites them with the row's last old cell: growing from 8 to 10 columns makes
                // cells 8 and 9 match cell 7. A row that was empty keeps the defaults.
                int start = tl.Count;
                while (tl.Count < columns) {
                    tl.Add(CreateTile(ri, tl.Count, defaultType, defaultHeight));
                }

                if (start > 0) {
                    CopyTile(tl[start - 1], ri, 1, start, columns - start);
                }
            }

            SortTiles();
        }
    }


    /** 廻りの行の複製 */
    private void CopyRowLine(List<EditorFieldTile> ref_line, int start, int count)
    {
        // Pads each new row with nulls up to the reference width, so that CopyTile can index every
        // cell and create the missing tiles.
        for (int r = start; r < start + count; r++) {
            while (tiles[r].Count < ref_line.Count) {
                tiles[r].Add(null);
            }
        }

        // Copies column by column: cell i of the reference row goes into column i of every new
        // row.
        for (int i = 0; i < ref_line.Count; i++) {
            CopyTile(ref_line[i], start, count, i, 1);
        }
    }


    /** タイルの複製 */
    private void CopyTile(EditorFieldTile ref_tile, int start_row, int count_row, int start_column, int count_column)
    {
        // Fills a rectangle of the grid from one reference tile. Null cells get a new tile;
        // existing tiles are renumbered to their cell and get the reference type and height.
        for (int row = start_row; row < start_row + count_row; row++) {
            for (int column = start_column; column < start_column + count_column; column++) {
                EditorFieldTile t = tiles[row][column];
                if (t == null) {
                    tiles[row][column] = CreateTile(row, column, ref_tile.type, ref_tile.height);
                }
                else {
                    t.r = row;
                    t.c = column;
                    t.type = ref_tile.type;
                    t.height = ref_tile.height;
                }
            }
        }
    }

    /** タイルの作成 */
    private EditorFieldTile CreateTile(int r, int c, TileType type, int height)
    {
        // Parented under tileRoot, which must already exist; Update creates it before any resize.
        GameObject go = new GameObject("tile");
        go.transform.parent = tileRoot.transform;

        EditorFieldTile b = go.AddComponent<EditorFieldTile>();
        b.r = r;
        b.c = c;
        b.type = type;
        b.height = height;

        // Optional grey side strip, scaled so that its width is 40 units: a sprite 20 units wide
        // gets an x scale of 2.
        if (dummySide != null) {
            GameObject sideR = new GameObject("side");
            SpriteRenderer s = sideR.AddComponent<SpriteRenderer>();
            s.sprite = dummySide;
            s.color = new Color(0.5f, 0.5f, 0.5f);
            sideR.transform.parent = go.transform;
            sideR.transform.localPosition = new Vector3(0, 10, 0.001f);
            sideR.transform.localScale = new Vector3(40 / dummySide.bounds.size.x, 1, 1);
        }

        return b;
    }

    /// <summary>
    /// Destroys every tile and clears the grid, leaving tiles null.
    /// </summary>
    private void RemoveAll()
    {
        if (tiles != null) {
            RemoveRowLines(0, tiles.Count);
        }

        tiles = null;
    }

    private void RemoveChildren(GameObject root)
    {
        if (root == null) {
            return;
        }
        // Destroy takes effect at the end of the frame, so the children being iterated stay in
        // place during this loop.
        foreach (Transform child in root.transform) {
            Destroy(child.gameObject);
        }
    }


    /// <summary>
    /// Destroys a block of rows, then renumbers the rows after it. Removing 3 rows at index 2 from
    /// 10 moves old rows 5 to 9 to indices 2 to 6 and lowers their r by 3.
    /// </summary>
    private void RemoveRowLines(int start, int count)
    {
        for (int r = start; r < start + count; r++) {
            RemoveColumnTiles(r, 0, tiles[r].Count);
        }
        tiles.RemoveRange(start, count);

        for (int ri = start; ri < tiles.Count; ri++) {
            List<EditorFieldTile> tl = tiles[ri];

            foreach (EditorFieldTile t in tl) {
                t.r -= count;
            }
        }
    }


    /// <summary>
    /// Same for columns within one row: removing 2 cells at index 3 lowers the c of every later
    /// cell by 2.
    /// </summary>
    private void RemoveColumnTiles(int row, int start, int count)
    {
        List<EditorFieldTile> tl = tiles[row];

        for (int index = start; index < start + count; index++) {
            Destroy(tl[index].gameObject);
        }
        tl.RemoveRange(start, count);

        for (int ci = start; ci < tl.Count; ci++) {
            tl[ci].c -= count;
        }
    }



    /// <summary>
    /// Moves each tile to the end of its parent in turn, which leaves the tile objects in row-major
    /// order, and renames each one tile_r_c. Needs a non-null grid.
    /// </summary>
    [ContextMenu("Sort Tiles")]
    private void SortTiles()
    {
        for (int r = 0; r < tiles.Count; r++) {
            for (int c = 0; c < tiles[r].Count; c++) {
                GameObject go = tiles[r][c].gameObject;
                go.transform.SetAsLastSibling();
                go.name = string.Format("tile_{0}_{1}", r, c);
            }
        }
    }

    [ContextMenu("Fill Tile")]
    private void FillTiles() {
        // Sets every tile's type to defaultType; heights are left as they are.
        for (int r = 0; r < tiles.Count; r++) {
            for (int c = 0; c < tiles[r].Count; c++) {
                tiles[r][c].type = defaultType;
            }
        }
    }

    [ContextMenu("Insert Wall")]
    private void InsertWall()
    {
        // Both counts grow by one. The column is added here; the extra row is left to the next
        // Update, where rowsDetect sees the new rows value and ResizeRows copies the last row.
        rows += 1;
        columns += 1;

        ResizeColumns();

        // Shifts each row right by one, working from the end backwards so that no value is
        // overwritten before it is read. Column 0 keeps its value and is duplicated into column 1:
        // the row A B C, widened to A B C C, becomes A A B C.
        for (int r = 0; r < tiles.Count; r++) {
            for (int c = tiles[r].Count - 1; c > 0; c--) {
                CopyTile(tiles[r][c-1], r, 1, c, 1);
            }
        }

        SortTiles();
    }

    [ContextMenu("Reverse RowCol")]
    private void ReverseRowCol() {
        // Transposes the grid: the tile at (r, c) moves to (c, r), and the tile objects themselves
        // are reused, so an 8 by 10 grid becomes 10 by 8. Requires at least one row.
        int oldRows = tiles.Count;
        int oldColumns = tiles[0].Count;
        List<List<EditorFieldTile>> reversed = new List<List<EditorFieldTile>>(oldColumns);
        for (int c = 0; c < oldColumns; c++) {
            List<EditorFieldTile> tl = new List<EditorFieldTile>(oldRows);
            for (int r = 0; r < oldRows; r++) {
                EditorFieldTile t = tiles[r][c];
                t.r = c;
                t.c = r;
                tl.Add(t);
            }
            reversed.Add(tl);
        }
        tiles = reversed;

        rows = oldColumns;
        columns = oldRows;
        // The detectors take the swapped counts so the next Update does not treat them as a
        // resize.
        rowsDetect.Update(rows);
        columnsDetect.Update(columns);

        SortTiles();
    }




    [ContextMenu("Load Field")]
    private void LoadField()
    {
        FieldData data = FieldFile.Load(fieldName);
        // Nothing is changed if no data comes back.
        if (data == null) {
            return;
        }

        // Clears the grid and every object under the four other roots before rebuilding.
        RemoveAll();
        RemoveChildren(trapRoot);
        RemoveChildren(blockRoot);
        RemoveChildren(itemRoot);
        RemoveChildren(charaRoot);

        columns = data.columns;
        // The row count is derived from the flat array: 64 types with 8 columns give 8 rows. Cells
        // are read row-major, so row 2, column 3 is index 2*8+3 = 19.
        rows = data.types.Length / columns;

        tiles = new List<List<EditorFieldTile>>(rows);

        for (int r = 0; r < rows; r++) {
            List<EditorFieldTile> tl = new List<EditorFieldTile>(columns);
            for (int c = 0; c < columns; c++) {
                int index = r * columns + c;
                tl.Add(CreateTile(r, c, data.types[index], data.heights[index]));
            }
            tiles.Add(tl);
        }

        // Each placed object gets its own GameObject named after its id. The GetComponent calls
        // for QuarterObject and SpriteRenderer rely on those components coming with the added
        // EditorFieldPos-derived component.
        if (data.traps != null) {
            foreach (var item in data.traps) {
                GameObject go = new GameObject(item.data.id.ToString());
                EditorFieldTrap field = go.AddComponent<EditorFieldTrap>();
                field.trap = item.data;
                go.GetComponent<QuarterObject>().SetPosQ(item.posQ);
                go.GetComponent<SpriteRenderer>().sprite = dummyTrap;
                go.transform.parent = trapRoot.transform;
            }
        }

        if (data.blocks != null) {
            foreach (var item in data.blocks) {
                GameObject go = new GameObject(item.data.id.ToString());
                EditorFieldBlock field = go.AddComponent<EditorFieldBlock>();
                field.block = item.data;
                go.GetComponent<QuarterObject>().SetPosQ(item.posQ);
                go.GetComponent<SpriteRenderer>().sprite = dummyBlock;
                go.transform.parent = blockRoot.transform;
            }
        }

        if (data.items != null) {
            foreach (var item in data.items) {
                GameObject go = new GameObject(item.data.id.ToString());
                EditorFieldItem field = go.AddComponent<EditorFieldItem>();
                field.item = item.data;
                go.GetComponent<QuarterObject>().SetPosQ(item.posQ);
                go.GetComponent<SpriteRenderer>().sprite = dummyBlock;
                go.transform.parent = itemRoot.transform;
            }
        }

        // Enemies store their id and direction directly rather than through a nested data object.
        if (data.enemys != null) {
            foreach (var item in data.enemys) {
                GameObject go = new GameObject(item.id.ToString());
                EditorFieldEnemy field = go.AddComponent<EditorFieldEnemy>();
                field.id = item.id;
                field.dir = item.direction;
                go.GetComponent<QuarterObject>().SetPosQ(item.posQ);
                go.GetComponent<SpriteRenderer>().sprite = dummyBlock;
                go.transform.parent = charaRoot.transform;
            }
        }

        // The detectors take the loaded size so the next Update does not resize the fresh grid.
        rowsDetect.Update(rows);
        columnsDetect.Update(columns);

        SortTiles();
    }

    [ContextMenu("Save Field")]
    private void SaveField()
    {
        // Flattens the grid row-major, the inverse of LoadField; rows and columns must match the
        // grid's actual size.
        FieldData data = new FieldData();

        data.columns = columns;
        data.types = new TileType[rows * columns];
        data.heights = new int[rows * columns];

        for (int r = 0; r < rows; r++) {
            for (int c = 0; c < columns; c++) {
                int index = r * columns + c;
                data.types[index] = tiles[r][c].type;
                data.heights[index] = tiles[r][c].height;
            }
        }

        // A missing root leaves that array null. Otherwise each matching component under the root
        // is written in hierarchy order.
        if (trapRoot != null) {
            EditorFieldTrap[] traps = trapRoot.GetComponentsInChildren<EditorFieldTrap>();
            data.traps = new TrapData[traps.Length];

            for (int i = 0; i < traps.Length; i++) {
                EditorFieldTrap item = traps[i];
                data.traps[i] = new TrapData() {
                    data = item.trap,
                    posQ = item.GetPosQ()
                };
            }
        }

        if (blockRoot != null) {
            EditorFieldBlock[] blocks = blockRoot.GetComponentsInChildren<EditorFieldBlock>();
            data.blocks = new BlockData[blocks.Length];

            for (int i = 0; i < blocks.Length; i++) {
                EditorFieldBlock item = blocks[i];
                data.blocks[i] = new BlockData() {
                    data = item.block,
                    posQ = item.GetPosQ()
                };
            }
        }

        if (itemRoot != null) {
            EditorFieldItem[] items = itemRoot.GetComponentsInChildren<EditorFieldItem>();
            data.items = new ItemData[items.Length];

            for (int i = 0; i < items.Length; i++) {
                EditorFieldItem item = items[i];
                data.items[i] = new ItemData() {
                    data = item.item,
                    posQ = item.GetPosQ()
                };
            }
        }

        if (charaRoot != null) {
            EditorFieldEnemy[] items = charaRoot.GetComponentsInChildren<EditorFieldEnemy>();
            data.enemys = new EnemyData[items.Length];

            for (int i = 0; i < items.Length; i++) {
                EditorFieldEnemy item = items[i];
                // Enemy parameters are not edited here and are saved as CharaParameter.NullParam.
                data.enemys[i] = new EnemyData() {
                    id = item.id,
                    posQ = item.GetPosQ(),
                    direction = item.dir,
                    parameter = CharaParameter.NullParam
                };
            }
        }

        FieldFile.Save(fieldName, data);
    }
}
