/*
 * Serializable field snapshot: height, tile-type and meta-type arrays with a column count, plus
 * the traps, items, blocks and enemies it holds.
 */
using System;
using UnityEngine;

[Serializable] public class FieldData
{

    public int columns;

    public int[] heights;
    public TileType[] types;
    public MetaType[] metaTypes;

    public TrapData[] traps;
    public ItemData[] items;
    public BlockData[] blocks;
    public EnemyData[] enemys;
}

/// <summary>
/// Pairs a payload with a posQ position; the subclasses below fix the payload type and carry
/// [Serializable]. EnemyData repeats posQ instead of deriving from this class.
/// </summary>
public class ObjectData<T>
{
    public T data;
    public Vector3 posQ;
}

[Serializable]
public class TrapData : ObjectData<Trap>
{

}
[Serializable]
public class ItemData : ObjectData<Item>
{

}
[Serializable]
public class BlockData : ObjectData<Block>
{

}
[Serializable]
public class EnemyData
{
    public EnemyID id;
    public Vector3 posQ;
    public Direction direction;
    public CharaParameter parameter;
    public MovePattern pattern;
    public Item item;

}
