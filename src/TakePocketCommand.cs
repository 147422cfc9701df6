/*
 * Takes an item from the lifted character's pocket into the actor's own. It reuses
 * GivePocketCommand's shared checks and its MoveItem, with presenter and receiver swapped.
 */
using UnityEngine;

public class TakePocketCommand : SingletonBehaviour<TakePocketCommand>, IActionCommand
{
    public string Name => "もらう";
    public bool UseTurn => false;

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!GivePocketCommand.Instance.CanDoPocket(actor, context))
            return false;

        // Only items owned by the lifted character qualify, and the actor's pocket must have room.
        if (context.itemOwner != ActionContext.ItemOwner.sub)
            return false;

        if ((actor as PlayerChara).Pocket.IsFull(context.item.id, false))
            return false;

        return true;
    }

    public System.Collections.IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        GivePocketCommand.Instance.MoveItem(actor.GetLiftingChara() as PlayerChara, actor as PlayerChara, context.item);
        return null;
    }
}
