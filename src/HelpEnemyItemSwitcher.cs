/*
 * Sends this entry's enemy family and per-level known flags to the enemy help panel when it
 * becomes selected.
 */
using UnityEngine;


public class HelpEnemyItemSwitcher : HelpItemSwitcher
{
    public EnemyFamily family;
    public bool familyKnown;
    public bool[] knowns = new bool[4];

    [SerializeField]
    private HelpEnemyInfo info = default;

    public override void Switch(bool isSelected)
    {
        if (isSelected)
        {
            info.ShowEnemyInfo(family, familyKnown, knowns);
        }
    }
}
