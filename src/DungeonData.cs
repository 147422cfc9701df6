/*
 * Serializable model of a dungeon: a named array of levels, each holding settings, an option
 * block, events with a file and a turn, and a table of item and enemy IDs with two flags.
 */
using System;
using UnityEngine;

[Serializable] public class DungeonData
{

    public string name;      // 表示名
    public DungeonLevel[] levels;

}

[Serializable] public class DungeonLevel
{
    public string env;
    public int size;
    public string bgm;
    public float light;
    public int depth;
    public LevelOption option;
    public DungeonEvent[] events;
    public DungeonTable table;
}

[Serializable] public class DungeonEvent
{
    public string file;
    public int turn;
}

[Serializable] public class LevelOption
{
    public bool pop;
    public float water;
    public float abyss;
    public bool house;
}

[Serializable] public class DungeonTable
{
    public ItemID[] items;
    public EnemyID[] enemys;
    public bool traps;
    public bool lower;
}
