/*
 * A ground object holding one Item: it keeps a countdown display attached while the item is a
 * HanabiBomb and reacts to entering water by soaking the item. When soaking changes the id, it
 * refreshes the sprite and object name, and drops the light and sandstar components a torch
 * carried.
 */
using UnityEngine;

/// <summary>
/// 地面のアイテム。
/// </summary>
public class ItemObject : LyingObject
{   
    [SerializeField]
    private Item item = new Item ();
    public Item Item => item;

    private CountParts counter;

    public void SetItem (Item item)
    {
        this.item = item;
        // Switching to another id destroys any countdown display left over from a bomb.
        if (item.id == ItemID.HanabiBomb) counter = AddHanabiCounter ();             // カウンターを有効化
        else if (counter != null) Destroy (counter.gameObject);
    }

    public void SetSprite (Sprite s)
    {
        var parts = GetComponentInChildren<BodyParts> ();
        if (parts != null) parts.SetSprite (s);
    }

    private CountParts AddHanabiCounter ()
    {
        var parts = ItemFactory.Instance.CreateCountParts (transform);
        parts.SetParentItem (this);
        return parts;
    }

    protected override void OnSoakChanged (bool inWater)
    {
        if (inWater)
        {
            if (item.id == ItemID.SnowBall)
            {
                // A SnowBall disables this component instead of soaking, and keeps its id.
                enabled = false;
                return;
            }
            var old = item.id;
            item.Soak ();
            if (item.id != old)
            {
                var sprite = ItemFactory.Instance.GetSprite (item.id);
                SetSprite (sprite.image);
                name = item.id.ToString ();
                if (old == ItemID.Torch)
                {
                    var light = gameObject.GetComponent<DungeonLight> ();
                    if (light != null) Destroy (light);
                    var star = gameObject.GetComponent<SandstarGenerator> ();
                    if (star != null) Destroy (star);
                }
            }
        }
    }
}
