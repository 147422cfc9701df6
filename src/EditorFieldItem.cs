/*
 * Marks a placed item in the field editor and holds its Item data.
 */
using UnityEngine;


public class EditorFieldItem : EditorFieldPos
{
    public Item item;
}
