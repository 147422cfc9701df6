/*
 * Shows one item pocket as a grid of slots, four per row, and keeps it in step by listening to the
 * pocket. SetPocket moves the listener registration to the new pocket. InitSlots then clones or
 * destroys slot objects until they match the pocket's capacity, lays them out and sizes this rect
 * and its parent. UpdateSlots fills in the items, and Select raises the slot in use. The listener
 * callbacks refresh the slots and pass each event on to an optional parent listener, so nested
 * pockets report upward. The listener is removed when the object is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class HudPocket : MonoBehaviour, ItemPocket.IListener {
    public static readonly int column = 4;

    private static readonly int span = 2;
    private static readonly int topOffset = 5;
    private static readonly int baseSize = 16;

    [SerializeField]
    private Image backFrame;
    [SerializeField]
    private float alpha;

    [SerializeField]
    private Text pocketName;
    [SerializeField]
    private GameObject emptyLabel;

    private RectTransform rect;
    private ItemPocket pocket;

    private List<HudPocketSlot> slots;

    private ItemID ownerId;
    private ItemPocket.IListener parentListener;

    private void OnDestroy() {
        if (pocket != null) {
            pocket.UnregisterListener(this);
        }
    }

    public void SetPocket(ItemPocket target, ItemID owner) {
        // Unregistering first keeps a previously shown pocket from sending callbacks into this
        // view.
        if (pocket != null) {
            pocket.UnregisterListener(this);
        }
        pocket = target;
        pocket.RegisterListener(this);
        ownerId = owner;

        gameObject.SetActive(target != null);
        InitSlots();
        UpdateSlots();
        Select(pocket.UseIndex);
    }

    internal void SetParentPocket(ItemPocket.IListener parentListener) {
        this.parentListener = parentListener;
    }

    private void InitSlots() {
        if (slots == null) {
            // Existing child slots, inactive ones too (a clone under a closed menu), are collected
            // once; slot 0 is the template copied for new slots, so there must be at least one.
            slots = new List<HudPocketSlot>(GetComponentsInChildren<HudPocketSlot>(true));
        }
        ResizeSlots();
        if (slots.Count > 0) {
            // The back frame takes the first slot's background color for this owner, with its
            // alpha scaled by the alpha field.
            var c = slots[0].GetColorSet(ownerId).backColor;
            c.a *= alpha;
            backFrame.color = c;
            // The empty owner ID is labeled "FOOT"; any other owner shows its ID name.
            pocketName.text = ownerId == ItemID.Empty ? "FOOT" : ownerId.ToString();
        }
    }

    private void ResizeSlots() {
        var size = pocket.Capacity;
        var count = slots.Count;
        if (count > size) {
            RemoveSlots(size);
        } else if (count < size) {
            CreateSlots(size);
        }
        // After resizing, slots.Count equals the capacity, so each index the pocket visits has a
        // slot.
        pocket.ForEach((i, item) => {
            slots[i].SlotColor = ownerId;
        });
    }

    private void RemoveSlots(int size) {
        for (var i = size; i < slots.Count; i++) {
            // Destroy takes effect later in the frame, but the list is trimmed right after, so
            // removed slots are never addressed again.
            Destroy(slots[i].gameObject);
        }
        slots.RemoveRange(size, slots.Count - size);
        RearrangeSlots();
    }

    private void CreateSlots(int size) {
        for (var i = slots.Count; i < size; i++) {
            // New slots are clones of slot 0 under this transform, so at least one slot must
            // already exist.
            var sl = Instantiate(slots[0].gameObject, transform).GetComponent<HudPocketSlot>();
            slots.Add(sl);
        }
        RearrangeSlots();
    }

    private void RearrangeSlots() {
        for (var i = 0; i < slots.Count; i++) {
            var row = i / column;
            var col = i % column;
            // Cells are 18 units apart, with each slot centered half a slot in from its cell edge.
            // For i = 5 (row 1, col 1) this gives x = 18 + 8 + 2 = 28 and y = -(18 + 8 + 2 + 5) =
            // -33.
            var x = (span + baseSize) * col + baseSize / 2 + span;
            var nextY = (span + baseSize) * row + baseSize / 2 + span + topOffset;
            slots[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(x, -nextY);
            slots[i].name = string.Format("slot.{0}", i);
        }

        if (rect == null) {
            rect = GetComponent<RectTransform>();
        }
        var parent = transform.parent.GetComponent<RectTransform>();
        if (parent != null) {
            var parentW = column * (span + baseSize) + span;
            // Rows are rounded up: 5 slots give (5 + 3) / 4 = 2 rows, so the height is 2 * 18 + 2
            // + 5 = 43 and the width is 4 * 18 + 2 = 74.
            var parentH = ((slots.Count + column - 1) / column) * (span + baseSize) + span + topOffset;

            // The width is applied to the parent, while the height is applied to this rect.
            parent.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, parentW);
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, parentH);
        }
    }

    private void UpdateSlots() {
        if (pocket == null) {
            return;
        }
        pocket.ForEach((i, item) => {
            slots[i].SetItem(item, false);
        });
        // The empty label shows only while the pocket holds no items.
        emptyLabel.SetActive(pocket.Count == 0);
    }

    public void Select(int index) {
        pocket.ForEach((i, item) => {
            // Every slot sits except the one at index that holds an item. That slot stands and is
            // moved to the last sibling so it draws on top, unless its item has an inner pocket
            // with a selection, in which case it stays seated.
            if (i != index || item == null) {
                slots[i].Sit();
            } else {
                if (item.HasPocket && item.pocket.UseIndex >= 0) {
                    slots[i].Sit();
                } else {
                    slots[i].Stand();
                    slots[i].transform.SetAsLastSibling();
                }
            }
        });
    }

    // ----

    public void OnItemChanged(ItemPocket pocket) {
        UpdateSlots();
        parentListener?.OnItemChanged(pocket);
    }

    public void OnCurrentChanged(ItemPocket pocket) {
        Select(pocket.UseIndex);
        parentListener?.OnCurrentChanged(pocket);
    }

    public void OnParameterChanged(ItemPocket pocket, Item item) {
        // Only slots holding an item equal to the changed one are redrawn.
        pocket?.ForEach((i, t) => {
            if (item == t) {
                slots[i].SetItem(item, true);
            }
        });
        parentListener?.OnParameterChanged(pocket, item);
    }
}
