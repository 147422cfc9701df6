/*
 * Moves a cursor image next to whichever child SelectableItem is selected, by registering itself
 * as the listener of every child item. The cursor starts hidden; while it stays hidden, Update
 * polls the children for a selected item and places the cursor there. RefreshItems must be called
 * again for items added after Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class HudCursor : MonoBehaviour, SelectableItem.IListener
{
    [SerializeField] private RectTransform cursorImage;

    void Start()
    {
        cursorImage.gameObject.SetActive(false);
        RefreshItems();
    }

    void Update()
    {
        if (!cursorImage.gameObject.activeSelf)
        {
            // Inactive children are included, so an item selected before it became visible is
            // still found.
            var allItems = GetComponentsInChildren<SelectableItem>(true);
            foreach (var item in allItems)
            {
                if (item.IsSelected)
                {
                    OnSelect(item);
				}
            }
        }
    }

    public void RefreshItems()
    {
        var allItems = GetComponentsInChildren<SelectableItem>(true);
        foreach (var item in allItems)
        {
            item.RegisterListener(this);
        }
    }

    public void OnSelect(SelectableItem item)
    {
        var itemTransform = item.GetComponent<RectTransform>();
        var pos = itemTransform.offsetMin;
        // The cursor's y is set to the vertical middle of the item, measured from its lower-left
        // offset.
        pos.y += itemTransform.rect.height / 2;
        if (item.IsDummy)
        {
            // Dummy items pull the cursor left by a quarter of its own width.
            pos.x -= (cursorImage.rect.width / 4);
        }

        cursorImage.anchoredPosition = pos;
        cursorImage.gameObject.SetActive(true);
    }
}
