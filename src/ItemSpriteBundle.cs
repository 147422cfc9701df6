/*
 * Slices item and unknown-category textures into image and icon sprite pairs, indexed so that
 * (int)ItemID picks an item's slot. In each pair the image sits directly above the icon.
 */
using UnityEngine;

/// <summary>
/// アイテム一覧をひとつのテクスチャにまとめたもの。
/// 順番が大事
/// </summary>
public class ItemSpriteBundle : MonoBehaviour
{
    public class ItemSprites
    {
        public Sprite image;
        public Sprite icon;

        internal void Dispose ()
        {
            Destroy (image);
            Destroy (icon);
        }
    }

    #region SerializeField

    [SerializeField]
    private Texture2D itemTexture;

    [SerializeField]
    private Texture2D unknownTexture;

    [SerializeField]
    private Vector2Int spriteSize;

    #endregion

    private ItemSprites[] sprites;
    private ItemSprites[] unknowns;

    void Awake ()
    {
        // Offset 1 leaves slot 0 empty with null sprites, and GetSprite(null) returns that slot.
        sprites = SplitTexture (System.Enum.GetValues (typeof (ItemID)).Length, itemTexture, 1);
        unknowns = SplitTexture (5, unknownTexture, 0);
    }

    ItemSprites[] SplitTexture (int size, Texture2D texture, int offset)
    {
        if (texture == null)
            return null;

        var result = new ItemSprites[size];
        // Number of sprite columns per row, using integer division.
        var count = texture.width / spriteSize.x;

        for (int i = 0; i < size; i++)
        {
            if (i < offset)
            {
                result[i] = new ItemSprites {
                    image = null,
                    icon = null
                };
            }
            else
            {
                var row = i / count;
                var x = (i % count) * spriteSize.x;
                // Rows are counted down from the texture's top edge and each takes two sprite
                // heights; e.g. height 512 and size 32 put row 1's image at y 416 and its icon at
                // 384.
                var y = texture.height - row * spriteSize.y * 2 - spriteSize.y;
                var iy = y - spriteSize.y;
                result[i] = new ItemSprites {
                    image = Sprite.Create (texture, new Rect (x, y, spriteSize.x, spriteSize.y), new Vector2 (0.5f, 0.3f), 1.0f),
                    icon = Sprite.Create (texture, new Rect (x, iy, spriteSize.x, spriteSize.y), new Vector2 (0.5f, 0.3f), 1.0f),
                };
            }
        }
        return result;
    }

    void OnDestroy ()
    {
        // Only the item sprites are destroyed; the unknown-category sprites are not.
        foreach (var item in sprites)
            item.Dispose ();
    }

    /// <summary>
    /// アイテムのスプライトを取得する
    /// </summary>
    /// <param name="id">アイテムID、null のとき未識別扱い</param>
    public ItemSprites GetSprite (ItemID? id)
    {
        if (id != null) return sprites[(int) id.Value];
        else return sprites[0];
    }

    public ItemSprites GetUnknownSprite (ItemID id)
    {
        // Slots 1 to 4 follow the category order used in ItemDictionary.Init; other ids get null.
        if (id.IsFruits ()) return unknowns[1];
        if (id.IsMagicBall ()) return unknowns[2];
        if (id.IsBottle ()) return unknowns[3];
        if (id.IsBadge ()) return unknowns[4];
        return null;
    }
}
