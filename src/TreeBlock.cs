/*
 * Tree block that reacts only to attacks, using the shared nudge. A snow tree also drops a
 * snowball beside it in the hit direction, falling from the tree's top.
 */
using System.Collections;
using UnityEngine;

public class TreeBlock : ReactableBlock
{
    public override bool IsCheckable { get => false; }
    public override bool IsAttackable { get => true; }

    public override IEnumerator OnAttacked(ThinkingChara actor, Direction dir)
    {
        return Attack(actor, dir);
    }
    public override IEnumerator OnChecked(ThinkingChara actor, Direction dir)
    {
        return null;
    }

    IEnumerator Attack(ThinkingChara actor, Direction dir)
    {
        yield return this.AttackReaction(actor, dir, () =>
        {
            // A plain tree returns null here, so its reaction is only the nudge.
            if (block.Block.id == BlockID.SnowTree)
            {
                return DropItem(actor, dir, ItemID.SnowBall);
            }
            return null;
        });
    }

    IEnumerator DropItem(ThinkingChara actor, Direction dir, ItemID id)
    {
        // The search starts one level above the tree. A null result means there is nowhere to put
        // the item, so nothing is dropped.
        var placePos = DungeonEngine.throwing.FindPuttablePos(block.R, block.C, block.H + 1, dir);
        if (placePos == null)
        {
            return null;
        }

        var m = SingletonMonoBehaviour<ItemFactory>.Instance.CreateObject(new Item { id = id, enhance = 1 });
        int r = placePos.Value.x;
        int c = placePos.Value.y;
        // The item starts 51 percent of the way toward the target cell, at the height of the
        // tree's top.
        m.SetPosQ(Mathf.Lerp(block.R, r, 0.51f), Mathf.Lerp(block.C, c, 0.51f), block.H + block.BlockHeight);

        // The fall direction comes from the cell offset; for example, a target one row below gives
        // FromRC(1, 0).
        return DungeonEngine.throwing.FallItem(m, 0f, DirectionExt.FromRC(r - block.R, c - block.C), actor, true);
    }
}
