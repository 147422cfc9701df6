/*
 * Marks a placed enemy in the field editor with its id and direction.
 */
using UnityEngine;

public class EditorFieldEnemy : EditorFieldPos
{
    public EnemyID id;
    public Direction dir;
}
