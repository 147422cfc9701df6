/*
 * Places an item of a named type at a grid cell. The constructor parses the row, column and item
 * id. Execute builds random item data for that id, creates its object and asks the controller to
 * put it at the cell.
 */
using System;
using System.Collections;

/// <summary>
/// アイテム設置
/// </summary>
class ItemPutCmd : EventCmd, ISyncableEvent
{
    public ItemPutCmd(string[] cmdline)
    {
        r = int.Parse(cmdline[1]);
        c = int.Parse(cmdline[2]);
        ItemID item_id;
        // The item name is matched without case; if it doesn't parse, item stays null.
        if (Enum.TryParse(cmdline[3], true, out item_id))
        {
            item = item_id;
        }
    }

    public override IEnumerator Execute()
    {
        // Only the id is fixed; the rest of the item data comes from MakeRandomData.
        var item_data = ItemFactory.MakeRandomData(item.Value);
        var item_obj = ItemFactory.Instance.CreateObject(item_data);
        DungeonEngine.ctrl.TryPut(item_obj, r, c, false);
        return null;
    }

    int r;
    int c;
    ItemID? item;
}
