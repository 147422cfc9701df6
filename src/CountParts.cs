/*
 * Shows a number sprite above an item, taken from the item's rank, and counts it down at each turn
 * end while the item still exists. Start draws the first number and registers with the controller,
 * which then calls OnEndTurn. The item is held through a weak reference, so a destroyed item
 * simply ends the updates.
 */
using System;
using UnityEngine;

public class CountParts : SpriteParts, ITurnEndUpdater {

    [SerializeField]
    protected FriendsApp.ZOffsetOrder order = FriendsApp.ZOffsetOrder.ItemText;

    [SerializeField]
    private WeakReference<ItemObject> parent;

    private ChangeDetector<int?> numDetector = new ChangeDetector<int?>();

    protected override bool IsFloatable { get => true; }
    protected override FriendsApp.ZOffsetOrder PartsOrder { get => order; }

    public void SetParentItem(ItemObject parent) {
        this.parent = new WeakReference<ItemObject>(parent);
    }

    private void Start() {
        if (parent.TryGetTarget(out var item) && item != null) {
            SetCountText(item.Item);

            DungeonEngine.ctrl.RegisterUpdateObject(this);
        }
    }

    protected override void AdjustPos(float r = 0f, float c = 0f, float h = 0f) {
        var newPos = FriendsApp.ToXYZ(r + fadeR, c + fadeC, h, PartsOrder);
        // Depth uses the rounded grid cell, so the number sorts like its tile, while x and y keep
        // their fractional positions.
        newPos.z = FriendsApp.ToRealZ(Mathf.Round(r + fadeR), Mathf.Round(c + fadeC), h, PartsOrder);

        //キャラクタより１段高くする
        newPos.y += 24;
        newPos.x -= 4;

        if (IsFloatable) {
            newPos.z -= 1;
        }

        transform.localPosition = newPos;
    }

    public bool OnEndTurn() {
        // Returns false when the item is gone or destroyed; otherwise it returns the result of
        // CountDownHanabi.
        if (!parent.TryGetTarget(out var item) || item == null) {
            return false;
        }
        bool ret = item.Item.CountDownHanabi(item);

        SetCountText(item.Item);

        return ret;
    }

    private void SetCountText(Item item) {
        int? numText = null;

        // A rank that does not parse as an integer clears the sprite, and the sprite is set only
        // when numDetector.Update returns true.
        if (int.TryParse(item.Rank(), out int rank)) {
            numText = rank;
        }
        if (numDetector.Update(numText)) {
            if (numText.HasValue) {
                SetSprite(SingletonMonoBehaviour<ItemFactory>.Instance.GetNumSprite(numText.Value));
            }
            else {
                SetSprite(null);
            }
        }
    }
}
