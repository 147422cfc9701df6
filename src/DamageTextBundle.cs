/*
 * Builds glyph sprites from a TextMeshPro font asset's atlas texture and turns a damage string
 * into a list of those sprites for DamageText2. The character-to-sprite map is built lazily on the
 * first GetSprites call and rebuilt whenever it is empty. Sprites created here are destroyed when
 * this object is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class DamageTextBundle : SingletonMonoBehaviour<DamageTextBundle>
{
    [SerializeField] private TMP_FontAsset fontAsset;
    private Dictionary<char, Sprite> mapping;

    void ParseSprites()
    {
        if (mapping == null)
        {
            mapping = new Dictionary<char, Sprite>();
        }

        foreach (var v in fontAsset.characterLookupTable)
        {
            var e = v.Value;
            // Glyphs with zero area, such as a space, get no sprite, so they map to null in
            // GetSprites.
            if (e.glyph.glyphRect.width * e.glyph.glyphRect.height != 0)
            {
                var g = e.glyph;
                // The rect starts at the pen origin (glyph x minus its bearing), spans the full
                // horizontal advance, and has 1 pixel of padding on each side in both directions.
                var rect = new Rect(e.glyph.glyphRect.x - g.metrics.horizontalBearingX - 1f, e.glyph.glyphRect.y - 1, g.metrics.horizontalAdvance + 2f, e.glyph.glyphRect.height + 2);
                // The pivot sits one pixel in from the left edge and on the baseline, so sprites
                // placed at the pen position line up the way the font draws them.
                var pivot = new Vector2(1f / rect.width, (rect.height - g.metrics.horizontalBearingY - 1f) / rect.height);
                var s = Sprite.Create(fontAsset.atlasTexture, rect, pivot, 1f, 1, SpriteMeshType.Tight);
                mapping.Add((char)e.unicode, s);
            }
        }
	}

    public void GetSprites(string damage, out List<Sprite> sprites)
    {
        if (mapping == null || mapping.Count == 0)
        {
            ParseSprites();
        }

        sprites = new List<Sprite>();
        foreach (var c in damage)
        {
            Sprite s;
            if (mapping.TryGetValue(c, out s))
            {
                sprites.Add(s);
            }
            else
            {
                // Unmapped characters still add a null entry, so the list stays as long as the
                // string and DamageText2 can reserve space for them.
                sprites.Add(null);
            }
        }
    }

    void OnDestroy()
    {
        if (mapping != null)
        {
            foreach (var v in mapping)
            {
				// The sprites were created at runtime by ParseSprites, so they are released here.
				Destroy(v.Value);
			}
        }
    }
}
