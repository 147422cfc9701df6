/*
 * Moves an item from the actor's pocket into the pocket of the character it is lifting, with no
 * animation and no turn used. CanDoPocket holds the checks shared with TakePocketCommand, which
 * calls MoveItem with the direction reversed.
 */
using UnityEngine;

public class GivePocketCommand : SingletonBehaviour<GivePocketCommand>, IActionCommand
{
    public string Name => "わたす";
    public bool UseTurn => false;
    protected static ActionCommandCondition condition = new ActionCommandCondition(true);

    public bool CanDoPocket(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context))
            return false;

        if (context.item == null || context.item.IsCursedEquiped)
            return false;
        if (context.item.id.IsFriends())
            return false;

        if (actor.GetLiftingChara() == null)
            return false;

        return true;
    }

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!CanDoPocket(actor, context))
            return false;

        // Only items owned by the actor qualify here; items owned by the lifted character go
        // through TakePocketCommand.
        if (context.itemOwner != ActionContext.ItemOwner.myself)
            return false;

        if ((actor.GetLiftingChara() as PlayerChara).Pocket.IsFull(context.item.id, false))
            return false;

        return true;
    }

    /// <summary>
    /// MoveItem finishes at once, so Fire returns null rather than an enumerator that does work.
    /// </summary>
    public System.Collections.IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        MoveItem(actor as PlayerChara, actor.GetLiftingChara() as PlayerChara, context.item);
        return null;
    }

    public void MoveItem(PlayerChara presenter, PlayerChara receiver, Item item)
    {
        presenter.PocketErase(item);
        receiver.Pocket.Add(item, false);

        SoundPlayer.RingSE("get");
    }
}
