/*
 * Marks a placed trap in the field editor and holds its Trap data.
 */
using UnityEngine;

public class EditorFieldTrap : EditorFieldPos
{
    public Trap trap;
}
