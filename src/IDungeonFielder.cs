/// <summary>
/// 盤面の地形・キャラ・配置物を参照する
/// </summary>
public interface IDungeonFielder
{
    /// <summary>
    /// Rows and Columns give the board size; each lookup below takes a row r, then a column c.
    /// </summary>
    int Rows { get; }
    int Columns { get; }
    Tile GetTile(int r, int c);
    int GetHeight(int r, int c);
    float GetLighting(int r, int c);
    ActionChara GetCharaAt(int r, int c);
    BlockObject GetBlockAt(int r, int c);
    LyingObject GetLyingAt(int r, int c);
}
