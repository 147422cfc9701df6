/*
 * Shows a player's current item in one main slot, with its name colored by the item's state, and
 * forwards expand and cursor commands to a pocket menu. Each LateUpdate picks the current item,
 * falling back to the menu's foot item while the menu is expanded. The slot is redrawn only when
 * the item reference changes, the item's tracked state changes, or NeedsUpdateSlot has asked for
 * it. Initialize must be called before the first LateUpdate, because owner is read there.
 */
using UnityEngine;
using UnityEngine.UI;

public class HudPocketCompact : MonoBehaviour {
    [SerializeField]
    private HudPocketSlot mainSlot;
    [SerializeField]
    private HudPocketMenu menu;
    [SerializeField]
    private Text nameLabel;
    [SerializeField]
    private Color knownColor = Color.white;
    [SerializeField]
    private Color unknownColor;
    [SerializeField]
    private Color secretColor;
    [SerializeField]
    private Color curseColor;

    private PlayerChara owner;
    private ChangeDetector<Item> currentDetector = new ChangeDetector<Item>(null);
    private ItemChangeDetector itemDetector = new ItemChangeDetector();

    private bool needsUpdateSlot;

    public bool IsExpanded => menu.IsExpanded;

    public void Initialize(PlayerChara target) {
        owner = target;
        mainSlot.Stand();
        mainSlot.SlotColor = target.AsItemID;
        menu.Initialize(target);
    }

    private void LateUpdate() {
        UpdateMainItem();
    }

    public void Expand(bool open) {
        menu.Expand(open);
    }

    private void UpdateMainItem() {
        var item = owner.Pocket.GetCurrentItem(true);
        if (item == null && IsExpanded) {
            item = menu.CurrentFootItem;
        }
        // The single | makes both detectors update every frame; with || the item detector would be
        // skipped whenever the current item changed, and its stored state would go stale.
        if (currentDetector.Update(item) | itemDetector.Update(item) || needsUpdateSlot) {
            mainSlot.SetItem(item, true);
            nameLabel.text = item?.DisplayName();
            nameLabel.color = GetItemColor(item);
            needsUpdateSlot = false;
        }
    }

    private Color GetItemColor(Item item) {
        // A null item uses the normal color. Otherwise unknown takes precedence over secret, and
        // secret over cursed.
        if (item == null) {
            return knownColor;
        }
        if (item.IsUnknown) {
            return unknownColor;
        }
        if (item.secret) {
            return secretColor;
        }
        if (item.IsCursed) {
            return curseColor;
        }
        return knownColor;
    }

    public void MoveCursorX(int dx) {
        menu.MoveCursorX(dx);
    }

    public void MoveCursorY(int dy) {
        menu.MoveCursorY(dy);
    }

    public void NeedsUpdateSlot() {
        needsUpdateSlot = true;
    }
}
