/*
 * Builds the enemy list of a help page once at start, with one text row per EnemyFamily ordered by
 * SortOrder. The first row is the sample object itself, and each later row is a clone placed under
 * content. Each row gets its family and four per-level known flags from SystemSaveData. It shows
 * the family name when at least one level is known, otherwise "???". Rows are chained for up and
 * down navigation, with the last linking back to the first, and content is resized to the row
 * count.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HelpPageEnemys : MonoBehaviour
{
    [SerializeField] HelpEnemyItemSwitcher enemySample;
    [SerializeField] RectTransform content;
    [Header("for debug")]
    [SerializeField] bool openAll = false;

    void Start()
    {
        openAll = false;

        SelectableItem prev = null;
        EnemyFamily[] families = ((EnemyFamily[])Enum.GetValues(typeof(EnemyFamily)));
        Array.Sort(families, (family1, family2) => family1.SortOrder() - family2.SortOrder());

        int count = 0;
        var id = new EnemyID();
        foreach (var family in families)
        {
            // prev is null only on the first pass, so that row reuses the sample and every later
            // family gets a clone.
            var item = enemySample;
            if (prev != null)
            {
                item = Instantiate(enemySample, content.transform);
            }
            item.name = family.ToString();
            item.family = family;
            var text = item.GetComponent<Text>();
            bool isKnownFamily = false;
            id.family = family;
            // Levels 0 to 3 are checked, so knowns needs at least four slots; one known level is
            // enough to reveal the family name.
            for (int l = 0; l < 4; l++)
            {
                id.level = l;
                if (SystemSaveData.GetEnemyKnown(id) || openAll)
                {
                    item.knowns[l] = true;
                    isKnownFamily = true;
                }
                else
                {
                    item.knowns[l] = false;
                }
            }
            item.familyKnown = isKnownFamily;
            text.text = isKnownFamily ? family.Name() : "???";
            ++count;

            var sItem = item.GetComponent<SelectableItem>();
            ConnectNavigation(prev, sItem);
            prev = sItem;
        }
        // Closes the loop: the last row's down move leads to the sample, which is the first row.
        // With a single family, the sample is linked to itself.
        ConnectNavigation(prev, enemySample.GetComponent<SelectableItem>());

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
        // Rows are 14 units tall with 4 between them, so 3 rows give 3*14 + 2*4 = 50.
        int newSize = count * fontSize + (count - 1) * offsetY;
        content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newSize);
    }
}
