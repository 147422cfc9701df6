/*
 * Builds and rebuilds block objects from Block data. CreateObject instantiates the prefab under
 * the factory. SetupBlock applies the name, data, sprite and shadow scale, then attaches a
 * ReactableBlock behaviour chosen by block kind and initializes it with the object. MakeRandomData
 * gives default data per kind. ChangeBlock switches an existing object to another kind by
 * destroying its behaviour and running setup again with fresh data.
 */
using UnityEngine;

public class BlockFactory : SingletonMonoBehaviour<BlockFactory>
{
    [SerializeField] BlockObject BlockPrefab;
    [SerializeField] BlockSpriteBundle Bundle;

    public BlockObject CreateObject(Block block)
    {
        var obj = Instantiate(BlockPrefab, transform);
        SetupBlock(obj, block);

        return obj;
    }

    void SetupBlock(BlockObject obj, Block block)
    {
        obj.name = block.id.ToString();
        obj.SetBlock(block);

        // A kind with no bundle entry gets no sprite or shadow change here. The shadow scale comes
        // from the same entry.
        if (Bundle.TryGetSprite(block.id, out var s))
        {
            obj.SetSprite(s.sprite, s.height);

            var shadow = obj.GetComponentInChildren<ShadowParts>();
            if (shadow != null)
            {
                shadow.transform.localScale = new Vector3(s.shadow, s.shadow, 1);
            }
        }

        switch (block.id)
        {
            case BlockID.Lamp:
                AddReactComponent<LampBlock>(obj);
                break;
            case BlockID.Billboard:
                AddReactComponent<BillboardBlock>(obj);
                break;
            case BlockID.FireStand:
                var f = AddReactComponent<FireStandBlock>(obj);

                // FireStand1 and FireStand2 are the two lit frames. The unlit sprite is the
                // FireStand sprite set above, which FireStandBlock.Initialize reads, so SetSprite
                // has to run before this case.
                Bundle.TryGetSprite(BlockID.FireStand1, out var f1);
                Bundle.TryGetSprite(BlockID.FireStand2, out var f2);
                f.SetAnimationSprites(f1.sprite, f2.sprite);
                break;
            case BlockID.SandstarBlock:
            case BlockID.LowerBlock:
            case BlockID.LowestBlock:
                AddReactComponent<SandstarBlock>(obj);
                break;
            case BlockID.Tree:
            case BlockID.SnowTree:
                AddReactComponent<TreeBlock>(obj);
                break;
            case BlockID.SnowDaruma:
                AddReactComponent<SnowDarumaBlock>(obj);
                break;
        }
    }

    T AddReactComponent<T>(BlockObject block) where T : ReactableBlock
    {
        var cmp = block.gameObject.AddComponent<T>();
        // Initialize runs right after AddComponent, so the behaviour's block reference is set
        // before any of its reactions use it.
        cmp.Initialize(block);

        return cmp;
    }

    /// <summary>
    /// Defaults are fixed per kind. For sandstar kinds, status is the denominator of CleanRate
    /// (param/status): SandstarBlock starts at 2/2 = 1, LowerBlock at 1/2 = 0.5 and LowestBlock at
    /// 0/2 = 0. A Lamp's param of 4 becomes its light radius.
    /// </summary>
    public static Block MakeRandomData(BlockID id)
    {
        var data = new Block
        {
            id = id,
        };

        switch (data.id)
        {
            case BlockID.Lamp:
                data.param = 4;
                break;
            case BlockID.SandstarBlock:
                data.param = 2;
                data.status = 2;
                break;
            case BlockID.LowerBlock:
                data.param = 1;
                data.status = 2;
                break;
            case BlockID.LowestBlock:
                data.param = 0;
                data.status = 2;
                break;
            default:
                break;
        }

        return data;
    }

    public Sprite GetSprite(BlockID blockId)
    {
        return Bundle.TryGetSprite(blockId, out var s) ? s.sprite : null;
    }

    public void ChangeBlock(BlockObject obj, BlockID newBlock)
    {
        // Asking for the same kind does nothing, so the existing status, param and text are kept.
        if (obj.Block.id == newBlock)
        {
            return;
        }

        // Only the first ReactableBlock found is destroyed. Unity's Destroy takes effect at the
        // end of the frame.
        var cmp = obj.GetComponent<ReactableBlock>();
        if (cmp != null)
        {
            Destroy(cmp);
        }

        // The new default data replaces the old entirely, so the previous status, param and text
        // are lost.
        SetupBlock(obj, MakeRandomData(newBlock));
    }
}
