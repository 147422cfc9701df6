/*
 * Cuts block sprites out of one sheet texture at startup and serves them by block kind. Each
 * define gives a grid row and column plus a height in cells. Awake turns every define into a
 * sprite stored with its height and shadow scale, and OnDestroy destroys the created sprites.
 */
using System.Collections.Generic;
using UnityEngine;

public class BlockSpriteBundle : MonoBehaviour
{
    [SerializeField] Texture2D blockTexture;
    [SerializeField] Vector2Int spriteSize;
    [SerializeField] List<SpriteDefine> defines;

    Dictionary<BlockID, BlockSprite> spriteDict = new Dictionary<BlockID, BlockSprite>();

    public struct BlockSprite
    {
        internal int height;
        internal float shadow;
        internal Sprite sprite;

        internal void Dispose()
        {
            Destroy(sprite);
        }
    }

    [System.Serializable]
    public struct SpriteDefine
    {
        public BlockID id;
        public int r;
        public int c;
        public int height;
        public float shadow;
    }

    private void Awake()
    {
        // The pivot sits half a cell above the sprite's bottom edge. For 32×32 cells and height 2,
        // the rect is 32×64 and the pivot y is 16/64 = 0.25.
        var originY = spriteSize.y / 2;
        var w = spriteSize.x;

        for (int i = 0; i < defines.Count; i++)
        {
            var d = defines[i];
            var x = d.c * spriteSize.x;
            // Unity sprite rects start at the texture's bottom-left, so row 0 is the bottom row of
            // the sheet.
            var y = d.r * spriteSize.y;
            var h = d.height * spriteSize.y;

            var s = Sprite.Create(
                blockTexture,
                new Rect(x, y, w, h),
                new Vector2(0.5f, originY / (float)h), 1f);
            // Dictionary.Add throws on a duplicate key, so each BlockID may appear only once in
            // defines.
            spriteDict.Add(d.id, new BlockSprite()
            {
                height = d.height,
                shadow = d.shadow,
                sprite = s,
            });
        }
    }

    private void OnDestroy()
    {
        foreach (var kv in spriteDict)
        {
            kv.Value.Dispose();
        }
    }

    public bool TryGetSprite(BlockID id, out BlockSprite body)
    {
        return spriteDict.TryGetValue(id, out body);
    }
}
