/*
 * Fills the item page of the help screen at start with one text row per ItemID, ordered by
 * SortOrder(true). The first shown item reuses the sample row, and the rest are clones under
 * content. An item's name appears only when SystemSaveData marks it known, otherwise "???". Rows
 * are linked in a loop for up and down navigation, and the content height is sized to the number
 * of rows shown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HelpPageItems : MonoBehaviour
{
    [SerializeField] HelpItemItemSwitcher itemSample;
    [SerializeField] RectTransform content;
    [Header("for debug")]
    [SerializeField] bool openAll = false;

    void Start()
    {
        openAll = false;

        SelectableItem prev = null;
        ItemID[] ids = (ItemID[])Enum.GetValues(typeof(ItemID));
        Array.Sort(ids, (item1, item2) => item1.SortOrder(true) - item2.SortOrder(true));

        int count = 0;
        foreach (ItemID id in ids)
        {
            // Empty and friend items are skipped before a row is made, so they are not counted in
            // the content height.
            if (id == ItemID.Empty || id.IsFriends()) { continue; }
            // prev stays null until the first shown item, so skipped IDs never take over the
            // sample row.
            var item = itemSample;
            if (prev != null)
            {
                item = Instantiate(itemSample, content.transform);
            }
            item.name = id.ToString();
            item.itemId = id;
            Text text = item.GetComponent<Text>();
            if (SystemSaveData.GetItemKnown(id) || openAll)
            {
                item.known = true;
                text.text = id.Name();
            }
            else
            {
                item.known = false;
                text.text = "???";
            }
            ++count;

            var sItem = item.GetComponent<SelectableItem>();
            ConnectNavigation(prev, sItem);
            prev = sItem;
        }
        // Links the last row back down to the sample, which is the first row, so navigation wraps
        // around.
        ConnectNavigation(prev, itemSample.GetComponent<SelectableItem>());

        FitContentSize(count);
    }

    void ConnectNavigation(SelectableItem up, SelectableItem down) {
        if (up == null || down == null) { return; }
        var nav = down.navigation;
        nav.selectOnUp = up;
        down.navigation = nav;
        nav = up.navigation;
        nav.selectOnDown = down;
        up.navigation = nav;
    }

    void FitContentSize(int count) {
        const int fontSize = 14;
        const int offsetY = 4;
        // For 5 rows the height is 5*14 + 4*4 = 86.
        int newSize = count * fontSize + (count - 1) * offsetY;
        content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newSize);
    }
}
