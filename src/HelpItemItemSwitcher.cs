/*
 * Sends this entry's item and known flag to the item help panel when the entry becomes selected.
 */
using UnityEngine;


public class HelpItemItemSwitcher : HelpItemSwitcher
{
    public ItemID itemId;
    public bool known;

    [SerializeField]
    private HelpItemInfo info = default;

    public override void Switch(bool isSelected)
    {
        if (isSelected)
        {
            info.ShowItemHelp(itemId, known);
        }
    }
}
