/*
 * Maps layout categories to concrete floor tile kinds, and gives each tile kind a water flag and
 * an integer bonus. TileExt classifies a TileType through fixed switch tables. An Environment is
 * built from a FieldEnv: its constructor picks a fallback tile and fills one weighted RateTable
 * per MetaType through Add. ToTile then draws a tile for a MetaType from those tables, sometimes
 * borrowing between the room and room-edge tables.
 */
using UnityEngine;

public static class TileExt
{
    /// <summary>
    /// Returns true only for Water, Water2 and Onsen, the same three kinds that TileBonus scores
    /// lowest, at -30.
    /// </summary>
    public static bool IsWater(this TileType type)
    {
        switch (type)
        {
            case TileType.Water:
            case TileType.Water2:
            case TileType.Onsen:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Fixed integer adjustment per tile kind, from +20 for StoneF, BrickF, DtileF and ServerF down
    /// to -30 for the water kinds. Any kind not listed falls to the default and yields 0, the same
    /// as Grass, tmp1 and Hidden.
    /// </summary>
    public static int TileBonus(this TileType type)
    {
        switch (type)
        {
            case TileType.StoneF:
            case TileType.BrickF:
            case TileType.DtileF:
            case TileType.ServerF:
                return +20;

            case TileType.Ground:
            case TileType.Road:
            case TileType.Bridge:
            case TileType.ServerB:
                return +15;

            case TileType.Green:
            case TileType.Rocky:
                return +10;

            case TileType.Gravel:
            case TileType.StoneB:
            case TileType.BrickB:
            case TileType.SnowG:
            case TileType.DtileB:
            case TileType.ServerW1:
            case TileType.ServerW2:
                return +5;

            case TileType.Grass:
            case TileType.tmp1:
            case TileType.Hidden:
                return 0;

            case TileType.Sand:
            case TileType.Carpet:
                return -5;

            case TileType.Wet:
                return -10;

            case TileType.Snow:
            case TileType.Ice:
                return -20;

            case TileType.Water:
            case TileType.Water2:
            case TileType.Onsen:
                return -30;

            default:
                return 0;
        }
    }
}

/// <summary>
/// Per-field tile palette: DefaultTile is the fallback result and TileMap holds one weighted table
/// per MetaType, both filled by the constructor.
/// </summary>
public struct Environment
{
    public TileType DefaultTile;
    public System.Collections.Generic.Dictionary<MetaType, RateTable<TileType>> TileMap;

    /// <summary>
    /// FieldEnv.Random has no case of its own in the constructor switch, so it gets the default
    /// branch palette.
    /// </summary>
    public static Environment DefaultEnv()
    {
        return new Environment(FieldEnv.Random);
    }

    /// <summary>
    /// Each branch sets DefaultTile and registers tables for the same five MetaTypes: Wall, Room,
    /// RoomEdge, Path and PathEdge. Any other MetaType reaching ToTile is settled by its fallback
    /// rules. Weights only matter relative to the other entries in the same table.
    /// </summary>
    public Environment(FieldEnv field_env)
    {
        TileMap = new System.Collections.Generic.Dictionary<MetaType, RateTable<TileType>>();

        switch (field_env)
        {
            case FieldEnv.Nature:
                DefaultTile = TileType.Ground;
                Add(MetaType.Wall,      (1, TileType.Grass));
                Add(MetaType.Room,      (24, TileType.Green), (1, TileType.Ground));
                Add(MetaType.RoomEdge,  (16, TileType.Grass), (1, TileType.Ground));
                Add(MetaType.Path,      (1, TileType.Grass), (1, TileType.Green));
                Add(MetaType.PathEdge,  (1, TileType.Grass));
                break;

            case FieldEnv.Green:
                DefaultTile = TileType.Ground;
                Add(MetaType.Wall,      (1, TileType.Green));
                Add(MetaType.Room,      (1, TileType.Green));
                Add(MetaType.RoomEdge,  (8, TileType.Green));
                Add(MetaType.Path,      (1, TileType.Ground), (1, TileType.Green));
                Add(MetaType.PathEdge,  (1, TileType.Ground));
                break;

            case FieldEnv.Wet:
                DefaultTile = TileType.Wet;
                Add(MetaType.Wall,      (1, TileType.Grass));
                Add(MetaType.Room,      (12, TileType.Wet), (12, TileType.Grass), (1, TileType.Green));
                Add(MetaType.RoomEdge,  (12, TileType.Wet), (12, TileType.Grass), (1, TileType.Green));
                Add(MetaType.Path,      (2, TileType.Grass), (1, TileType.Wet));
                Add(MetaType.PathEdge,  (1, TileType.Grass));
                break;

            case FieldEnv.Dessert:
                DefaultTile = TileType.Gravel;
                Add(MetaType.Wall,      (1, TileType.Rocky));
                Add(MetaType.Room,      (8, TileType.Sand), (2, TileType.Gravel), (1, TileType.Rocky));
                Add(MetaType.RoomEdge,  (3, TileType.Gravel), (1, TileType.Rocky));
                Add(MetaType.Path,      (1, TileType.Rocky));
                Add(MetaType.PathEdge,  (1, TileType.Gravel));
                break;

            case FieldEnv.Ruins:
                DefaultTile = TileType.StoneF;
                Add(MetaType.Wall,      (1, TileType.StoneF));
                Add(MetaType.Room,      (3, TileType.StoneF), (1, TileType.StoneB));
                Add(MetaType.RoomEdge,  (2, TileType.StoneF), (1, TileType.StoneB));
                Add(MetaType.Path,      (1, TileType.StoneF));
                Add(MetaType.PathEdge,  (1, TileType.StoneB));
                break;

            case FieldEnv.Park:
                DefaultTile = TileType.BrickF;
                Add(MetaType.Wall,      (1, TileType.BrickF));
                Add(MetaType.Room,      (6, TileType.BrickF), (1, TileType.BrickB));
                Add(MetaType.RoomEdge,  (4, TileType.BrickB), (1, TileType.BrickB));
                Add(MetaType.Path,      (1, TileType.BrickF));
                Add(MetaType.PathEdge,  (1, TileType.BrickF));
                break;

            case FieldEnv.Snow:
                DefaultTile = TileType.SnowG;
                Add(MetaType.Wall,      (1, TileType.Snow));
                Add(MetaType.Room,      (3, TileType.Snow), (1, TileType.SnowG));
                Add(MetaType.RoomEdge,  (1, TileType.Ice), (1, TileType.Snow));
                Add(MetaType.Path,      (3, TileType.Snow), (1, TileType.SnowG));
                Add(MetaType.PathEdge,  (3, TileType.Ice), (1, TileType.SnowG));
                break;

            default:
                DefaultTile = TileType.Green;
                Add(MetaType.Wall,      (1, TileType.StoneF));
                Add(MetaType.Room,      (1, TileType.Green));
                Add(MetaType.RoomEdge,  (1, TileType.Grass));
                Add(MetaType.Path,      (1, TileType.StoneF));
                Add(MetaType.PathEdge,  (1, TileType.StoneF));
                break;
        }
    }

    /// <summary>
    /// Builds a fresh table on each call and replaces any earlier table for the same key. Every
    /// rate is multiplied by 8 before insertion, so (24, Green) and (1, Ground) become weights 192
    /// and 8, and the ratio between entries in one table stays the same.
    /// </summary>
    private void Add(MetaType metaType, params (int rate, TileType type)[] tiles)
    {
        var table = new RateTable<TileType>();
        System.Array.ForEach(tiles, v => table.Add(v.rate * 8, v.type));
        TileMap[metaType] = table;
    }

    /// <summary>
    /// Without a table, WallOuter reuses the Wall table through a recursive call, Bridge becomes
    /// TileType.Bridge, and anything else gets DefaultTile. The constructor never registers
    /// WallOuter or Bridge, so these branches always decide them.
    /// </summary>
    public TileType ToTile(MetaType type)
    {
        if (!TileMap.TryGetValue(type, out var table))
        {
            if (type == MetaType.WallOuter)
                return ToTile(MetaType.Wall);
            if (type == MetaType.Bridge)
                return TileType.Bridge;

            return DefaultTile;
        }

        switch (type)
        {
            // Room and RoomEdge can swap tables. When the RandBool check passes, the draw comes
            // from the other table. When the check fails, or the other table is absent, it falls
            // through to this type's own table. A null draw result becomes DefaultTile.
            case MetaType.Room:
                if (FriendsUtil.RandBool(4, 32))
                {
                    if (TileMap.TryGetValue(MetaType.RoomEdge, out var t_edge))
                        return t_edge.Random(0) ?? DefaultTile;
                }
                break;

            case MetaType.RoomEdge:
                if (FriendsUtil.RandBool(8, 32))
                {
                    if (TileMap.TryGetValue(MetaType.Room, out var t_room))
                        return t_room.Random(0) ?? DefaultTile;
                }
                break;
        }
        return table.Random() ?? DefaultTile;
    }
}
