/*
 * Drives the sprites and shader values of one floor tile column, and animates shared tile sprite
 * sets. Initialize gives a Tile its kind, height and layout category. SetTopHeight and
 * SetSideHeight record neighbour heights, and the tile fills the renderers handed to it from its
 * main TileSprites and an optional offset set drawn one height above. SetLightings pushes light
 * and known values into materials, skipping writes when cached values match. TileAnimator rewrites
 * a shared TileSprites in place each frame and asks registered tiles to refresh.
 */
using System.Collections.Generic;
using UnityEngine;

public class Tile : MonoBehaviour
{
    [SerializeField] private TileType type;
    // 床の高さ
    public int height;
    public MetaType meta;
    public float topLight;

    /// <summary>
    /// A Water meta overrides the stored kind, so Type can be water while GroundType is not. DryUp
    /// ends that override.
    /// </summary>
    public TileType Type => meta == MetaType.Water ? TileType.Water : type;
    public TileType GroundType => type;

    // 床のSpriteRenderer
    private SpriteRenderer[] topSprite = new SpriteRenderer[2];
    private SpriteRenderer[] offsetTopSprite = new SpriteRenderer[2];

    // 各方向の壁のSpriteRenderer
    private Dictionary<int, SpriteRenderer>[] sideSprite = new Dictionary<int, SpriteRenderer>[2] { new Dictionary<int, SpriteRenderer>() , new Dictionary<int, SpriteRenderer>() };

    private TileSprites mainSprites;
    private TileSprites offsetSprites;
    public TileSprites TopSprites => offsetSprites ?? mainSprites;

    public enum Dir
    {
        L = 0,
        R = 1,
    }
    public static Dir[] dirs = new Dir[] { Dir.L, Dir.R };

    /// <summary>
    /// Set only through SetOffsetSprites. Per direction, it chooses the offset set's lower side
    /// image for the whole wall column.
    /// </summary>
    private bool[] offsetFall = new bool[2];

    /// <summary>
    /// Resets the recorded neighbour heights to 0, so heights from an earlier layout do not affect
    /// edge checks.
    /// </summary>
    public void Initialize(TileType type, int height, MetaType meta)
    {
        this.type = type;
        this.height = height;
        this.meta = meta;

        topHeight[0] = topHeight[1] = 0;
        sideHeight[0] = sideHeight[1] = 0;
        edgeHeight[0] = edgeHeight[1] = 0;
    }

    public void SetTopHeight(Dir dir, int h)
    {
        topHeight[(int)dir] = h;
        SetEdgeHeight(dir, h);
    }

    public void SetSideHeight(Dir dir, int h, TileType? type)
    {
        sideHeight[(int)dir] = h;
        sideType[(int)dir] = type;
        SetEdgeHeight(dir, h);
    }

    /// <summary>
    /// Edge height only rises, taking the highest value from either setter, until Initialize resets
    /// it.
    /// </summary>
    public void SetEdgeHeight(Dir dir, int h)
    {
        edgeHeight[(int)dir] = Mathf.Max(edgeHeight[(int)dir], h);
    }

	public int MaxHeight => height + (offsetSprites == null ? 0 : 1);
    public int MinHeight
    {
        get
        {
            // Example: sides 3 and 7 on a height-5 tile with no offset give 3.
            return Mathf.Clamp(System.Math.Min(sideHeight[0], sideHeight[1]), 0, MaxHeight);
        }
    }

    /// <summary>
    /// 床の端に沿って伸びるスプライトが必要ならtrueを返す
    /// </summary>
    public bool NeedsTopEdge(Dir dir)
    {
        return topHeight[(int)dir] < height;
    }

    /// <summary>
    /// 壁のスプライトが必要ならtrueを返す
    /// </summary>
    public bool NeedsSideSprite(Dir dir, int h, out bool needsEdge)
    {
        // Water falling toward this side needs no wall above its own height, so h is capped. A
        // height-2 tile asked about h 4 checks 2.
        if (Type.IsWater() && ShouldFallWater(dir) && h > height)
            h = height;
        needsEdge = edgeHeight[(int)dir] < h;

        return sideHeight[(int)dir] < h;
    }

    /// <summary>
    /// Replacing a top renderer destroys the old one's GameObject.
    /// </summary>
    public void SetTopSprite(Dir d, SpriteRenderer sprite)
    {
        if (topSprite[(int)d] != null)
            Destroy(topSprite[(int)d].gameObject);
        topSprite[(int)d] = sprite;
    }
    public void SetOffsetTopSprite(Dir d, SpriteRenderer sprite)
    {
        if (offsetTopSprite[(int)d] != null)
            Destroy(offsetTopSprite[(int)d].gameObject);
        offsetTopSprite[(int)d] = sprite;
    }

    /// <summary>
    /// 壁のスプライトを追加する
    /// </summary>
    public void AddSideSprite(Dir d, int h, SpriteRenderer sprite)
    {
        // Dictionary.Add throws on a repeated key, so each direction and height may be added only
        // once.
        sideSprite[(int)d].Add(h, sprite);
    }

    public void SetTileSprites(TileSprites sprites)
    {
        mainSprites = sprites;
        UpdateTileSprites();
    }
    public void SetOffsetSprites(TileSprites sprites, bool isFallL, bool isFallR)
    {
        offsetSprites = sprites;
        offsetFall[0] = isFallL;
        offsetFall[1] = isFallR;
        UpdateTileSprites();
    }

    public void DryUp()
    {
        SetOffsetSprites(null, false, false);
        meta = MetaType.Path;
    }

    // Spriteを更新する
    public void UpdateTileSprites()
    {
        // Both top renderers and mainSprites must already be set, since they are used without
        // checks.
        foreach (var dir in dirs)
        {
            topSprite[(int)dir].sprite = mainSprites.TopSprite(dir);
            UpdateOffsetTileSprites(dir, offsetSprites != null);

            // とりあえず現在の高さまでは壁で埋める。
            for (int h = height; h > 0; h--)
            {
                // Walks down from the tile's height and stops at the first missing height, so only
                // side sprites contiguous from the top get refreshed. Otherwise the top wall uses
                // SideSprite and lower ones use SideSprite2.
                if (!sideSprite[(int)dir].TryGetValue(h, out var sprite))
                    break;

                if (offsetFall[(int)dir] && offsetSprites != null)
                    sprite.sprite = offsetSprites.SideSprite2(dir);
                else if (h == height)
                    sprite.sprite = mainSprites.SideSprite(dir);
                else
                    sprite.sprite = mainSprites.SideSprite2(dir);
            }
        }
    }
    private void UpdateOffsetTileSprites(Dir d, bool needsOffset)
    {
        // One of the two top renderers is active: the main one or the offset one. The side sprite
        // at height + 1 shows only with the offset.
        topSprite[(int)d].gameObject.SetActive(!needsOffset);

        if (offsetTopSprite[(int)d] != null)
        {
            offsetTopSprite[(int)d].gameObject.SetActive(needsOffset);
            if (needsOffset)
                offsetTopSprite[(int)d].sprite = offsetSprites.TopSprite(d);
        }

        if (sideSprite[(int)d].TryGetValue(height + 1, out var sprite))
        {
            sprite.gameObject.SetActive(needsOffset);
            if (needsOffset)
                sprite.sprite = offsetSprites.SideSprite(d);
        }
    }

    public void SetLightings(float known, ref List<float> lights)
    {
        if (height == 0)
        {
            topLight = 0;
            return;
        }
        // lights is indexed by height level and must hold at least height entries. Height 3 reads
        // lights[2].
        topLight = lights[height - 1];

        if (!gameObject.activeSelf || topSprite[0] == null)
            return;

        if (UpdateLights(lights))
        {
            foreach (var dir in dirs)
            {
                // Tops at height 32 or more get 0 for both light and known.
                topSprite[(int)dir].material.SetFloat("_Light", height >= 32 ? 0f : topLight);
                offsetTopSprite[(int)dir]?.material.SetFloat("_Light", height >= 32 ? 0f : topLight);

                foreach (var v in sideSprite[(int)dir])
                {
                    // Side sprites above the list's length reuse its last entry: key 5 with 3
                    // lights reads lights[2].
                    int h = System.Math.Min(v.Key, lights.Count) - 1;
                    v.Value.material.SetFloat("_Light", lights[h]);
                }
            }
        }

        if (UpdateKnown(known))
        {
            foreach (var dir in dirs)
            {
                topSprite[(int)dir].material.SetFloat("_Known", height >= 32 ? 0f : known);
                offsetTopSprite[(int)dir]?.material.SetFloat("_Known", height >= 32 ? 0f : known);
            }
        }
    }

    /// <summary>
    /// Starting at -1 makes the first call report a change for any other value.
    /// </summary>
    private float currentKnown = -1f;
    public bool UpdateKnown(float known)
    {
        if (currentKnown == known)
            return false;

        currentKnown = known;
        return true;
    }

    private float[] currentLights;
    public bool UpdateLights(List<float> lights)
    {
        if (height <= 0)
            return false;

        // Caches the levels from h_min up to height - 1, and h_max is that window's length. Height
        // 5 with MinHeight 2 compares lights[2..4]. A MinHeight of 5 or more still keeps
        // lights[4]. A length change forces a refresh.
        int h_min = Mathf.Min(MinHeight, height - 1);
        int h_max = height - h_min;

        bool ret = false;
        if (currentLights == null || currentLights.Length != h_max)
        {
            currentLights = new float[h_max];
            ret = true;
        }
        else
        {
            for (int i = 0; i < h_max; i++)
            {
                if (lights[i + h_min] != currentLights[i])
                {
                    ret = true;
                    break;
                }
            }
        }

        if (ret)
        {
            lights.CopyTo(h_min, currentLights, 0, h_max);
        }

        return ret;
    }

    private readonly int[] topHeight = new int[2];
    private readonly int[] sideHeight = new int[2];
    private readonly int[] edgeHeight = new int[2];
	private readonly TileType?[] sideType = new TileType?[2];

    /// <summary>
    /// A tile whose stored kind is the water kind it reports falls on every side. Otherwise the
    /// side's neighbour decides. No record gives false, a side height of 0 or less gives true, and
    /// any other height falls only onto water.
    /// </summary>
    public bool ShouldFallWater(Dir dir)
    {
        if (Type.IsWater() && GroundType == Type)
            return true;
        if (sideType[(int)dir] == null)
            return false;
        if (sideHeight[(int)dir] <= 0)
            return true;

        return sideType[(int)dir]?.IsWater() ?? true;
    }
}

/// <summary>
/// Cycles one shared TileSprites through a snapshot of its own images and a list of frames. It
/// writes each into that same object, so every tile holding it changes together.
/// </summary>
public class TileAnimator
{
    private float spanSec;
    private float elapsedTime;

    private TileSprites mainSprites;

    private TileSprites original;
    private int index = -1;
    private List<TileSprites> frameSprites = new List<TileSprites>();
    private List<Tile> tiles = new List<Tile>();

    public TileAnimator(float spanSec)
    {
        this.spanSec = spanSec;
    }

    public void SetTargetSprites(TileSprites sprites)
    {
        Reset();
        mainSprites = sprites;
        original = new TileSprites();
        Copy(mainSprites, original);
    }

    public void AddSprites(TileSprites sprites)
    {
        frameSprites.Add(sprites);
    }

    public void Start()
    {
        index = 0;
    }

    public void Update(float deltaTime)
    {
        if (index < 0) return;

        elapsedTime += deltaTime;
        if (elapsedTime < spanSec) return;

        elapsedTime = 0;
        // With two frames the cycle is original, frame 1, frame 2, original. The timer restarts at
        // 0, so time past the span is dropped.
        index = (index + 1) % (frameSprites.Count + 1);
        if (index == 0)
            Copy(original, mainSprites);
        else
            Copy(frameSprites[index - 1], mainSprites);

        // Copy changes only the shared object's fields, so registered tiles re-read them through
        // UpdateTileSprites.
        tiles.ForEach(t => t.UpdateTileSprites());
    }

    public void Reset()
    {
        if (mainSprites != null && original != null)
            Copy(original, mainSprites);
        original = null;
        elapsedTime = 0;
    }

    private void Copy(TileSprites from, TileSprites to)
    {
        to.topL = from.topL;
        to.topR = from.topR;
        to.sideL = from.sideL;
        to.sideR = from.sideR;
        to.side2L = from.side2L;
        to.side2R = from.side2R;
    }

    public void AddTile(Tile tile)
    {
        tiles.Add(tile);
    }
}
