/*
 * Lists the enemy families; EnemyID pairs one with a level.
 */
using UnityEngine;

public enum EnemyFamily {
    Bomb,
    Copy,
    Dirty,
    Dragon,
    Drop,
    Feather,
    Fish,
    Ghost,
    Heavy,
    Lamp,
    Pitcher,
    Push,
    Status,
    Tackle,
    Zako,
    CopyKing,
}
