/*
 * A serializable enemy identifier that pairs an EnemyFamily with an integer level.
 */
using System;
using UnityEngine;

[Serializable]
public struct EnemyID
{
    public EnemyFamily family;
    public int level;
}
