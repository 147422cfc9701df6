/*
 * A single editor grid cell holding a type and a height. In LateUpdate it moves itself and redraws
 * its two top sprites when r, c, height or type differ from what it last applied. EditorField sets
 * those values during Update, so running in LateUpdate shows the changes in the same frame.
 */
using UnityEngine;


public class EditorFieldTile : MonoBehaviour
{
    [SerializeField]
    [Range(0, 32)]
    public int height = 1;

    [SerializeField]
    public TileType type = TileType.Green;

    /// <summary>
    /// posDetect starts at -1, which no cell key can equal, so the first LateUpdate positions the
    /// tile.
    /// </summary>
    private ChangeDetector<int> posDetect = new ChangeDetector<int>(-1);
    private ChangeDetector<TileType> typeDetect = new ChangeDetector<TileType>(TileType.Length);
    private ChangeDetector<int> heightDetect = new ChangeDetector<int>(0);

    private SpriteRenderer topL, topR;


    public int r { get; set; }
 
    public int c { get; set; }
    
    private void Start()
    {
    }

    private void LateUpdate()
    {
        // The key packs row and column: r=2, c=5 gives 2005.
        if (posDetect.Update(r * 1000 + c)) {
            UpdatePosition();
        }

        if (heightDetect.Update(height)) {
            UpdateHeight();
        }

        if (typeDetect.Update(type)) {
            UpdateTile();
        }
    }

    private void UpdatePosition()
    {
        // Position depends on height as well, so height changes go through the same conversion.
        gameObject.transform.localPosition = FriendsApp.ToXYZ(r, c, height, FriendsApp.ZOffsetOrder.TileTop);
    }

    private void UpdateHeight()
    {
        gameObject.transform.localPosition = FriendsApp.ToXYZ(r, c, height, FriendsApp.ZOffsetOrder.TileTop);
    }

    private void UpdateTile()
    {
        // TileFactory is looked up on a parent on each call. The two top sprites are created once
        // and afterwards only get a new sprite assigned.
        TileFactory tileFactory_ = GetComponentInParent<TileFactory>();

        Sprite L, R;
        tileFactory_.GetTopSprites(type, out L, out R);

        if (topL == null) {
            topL = tileFactory_.CreateTileSprite(gameObject, "topL");
            topL.transform.localPosition = new Vector3(0,0,0);
        }
        topL.sprite = L;

        if (topR == null) {
            topR = tileFactory_.CreateTileSprite(gameObject, "topR");
            topR.transform.localPosition = new Vector3(0, 0, 0);
        }
        topR.sprite = R;

    }


    /// <summary>
    /// Sets all fields and overwrites the detectors with the same values, so the next LateUpdate
    /// does not treat them as changes.
    /// </summary>
    private void Refresh(int r, int c, TileType type, int height)
    {
        this.r = r;
        this.c = c;
        this.type = type;
        this.height = height;
        posDetect.Overwrite(r*1000+c);
        typeDetect.Overwrite(type);
        heightDetect.Overwrite(height);
    }	
}
