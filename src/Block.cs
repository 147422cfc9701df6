/*
 * Block is the serializable data for one map block: its kind, a numeric param and status, and free
 * text. BlockObject is the scene object that wraps that data, holds its sprite and height, and
 * hands it to behaviour components. Param and Status write straight into the wrapped Block, so a
 * component that changes them changes the stored data.
 */
using UnityEngine;

[System.Serializable]
public class Block
{
    public BlockID id;
    public int param = 0;
    public int status = 0;

    [TextArea(1, 2)] public string strInfo = "";
}

public class BlockObject : QuarterObject
{
    [SerializeField] Block block = new Block();

    protected BodyParts body;

    public Block Block { get => block; }
    public int Status
    {
        get => block.status;
        set => block.status = value;
    }
    public int Param
    {
        get => block.param;
        set => block.param = value;
    }
    public int BlockHeight { get; private set; }
    public Sprite BlockSprite { get; private set; }

    public BodyParts Body
    {
        get
        {
            // The child lookup is cached once it finds a BodyParts; a null result is searched
            // again on the next access.
            if (body == null)
            {
                body = GetComponentInChildren<BodyParts>();
            }
            return body;
        }
    }

    public bool IsCoverable { get => block.id == BlockID.CoverStone2; }

    /// <summary>
    /// This only swaps the data reference; the sprite and height are set separately through
    /// SetSprite, as BlockFactory.SetupBlock does.
    /// </summary>
    public void SetBlock(Block block)
    {
        this.block = block;
    }

    public void SetSprite(Sprite s, int height)
    {
        Body?.SetSprite(s);
        BlockSprite = s;
        BlockHeight = height;
    }

    public void ChangeSprite(Sprite s)
    {
        Body?.SetSprite(s);
    }

    public void Rotate(Direction dir)
    {
        Body?.SetFlip(dir);
        Dir = dir;
    }

    /// <summary>
    /// Fear comes from the block kind. A lit fire stand gives 50. Sandstar kinds give 20 scaled by
    /// how far from clean they are: CleanRate 0.5 gives round(20 × 0.5) = 10, and CleanRate 1 gives
    /// 0. Every other case gives 0.
    /// </summary>
    public int GetFear()
    {
        switch (block.id)
        {
            case BlockID.FireStand:
                var f = GetComponent<FireStandBlock>();
                if (f != null && f.IsFired)
                {
                    return 50;
                }
                break;
            case BlockID.SandstarBlock:
            case BlockID.LowerBlock:
            case BlockID.LowestBlock:
                var s = GetComponent<SandstarBlock>();
                if (s != null)
                {
                    return Mathf.RoundToInt(20 * (1 - s.CleanRate));
                }
                break;
            default:
                break;
        }

        return 0;
    }
}
