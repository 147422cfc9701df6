/*
 * Marks a placed block in the field editor and holds its Block data.
 */
using UnityEngine;


public class EditorFieldBlock : EditorFieldPos
{
    public Block block;
}
