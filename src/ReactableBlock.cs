/*
 * Base for behaviours on a block that react when a character checks or attacks it. Each subclass
 * states which of the two it accepts and returns a coroutine for the reaction. The extension
 * method plays a shared attack reaction: a sound, a chance to record a player attack achievement,
 * a short nudge in the hit direction, and an optional follow-up.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(BlockObject))]
public abstract class ReactableBlock : MonoBehaviour
{
    public BlockObject block { get; private set; }

    public abstract bool IsCheckable { get; }
    public abstract bool IsAttackable { get; }

    public abstract IEnumerator OnChecked(ThinkingChara actor, Direction dir);
    public abstract IEnumerator OnAttacked(ThinkingChara actor, Direction dir);

    public virtual void Initialize(BlockObject blockObj)
    {
        // The block reference stays unset until this is called; BlockFactory calls it right after
        // adding the component.
        block = blockObj;
    }
}

public static class ReactableBlockExt
{
    public static IEnumerator AttackReaction(this ReactableBlock rb, ThinkingChara actor, Direction dir, System.Func<IEnumerator> reaction = null)
    {
        DungeonEngine.se.Ring(rb.block, "attack");
        if (actor is PlayerChara p)
        {
            // There is a 25 percent chance per hit.
            if (FriendsUtil.RandBool(25))
            {
                p.Achieves.Done(PlayerAchieve.Type.Attack);
            }
        }

        var posQ = rb.block.posQ;
        // The block shifts a tenth of a cell in the hit direction for 0.1 s, stays shifted while
        // the follow-up runs, and then returns to its saved position.
        rb.block.SetPosQ(posQ.x + 0.1f * dir.R(), posQ.y + 0.1f * dir.C());
        yield return new WaitForSeconds(0.1f);

        if (reaction != null)
        {
            var re = reaction();
            if (re != null)
            {
                yield return re;
            }
        }
        rb.block.SetPosQ(posQ.x, posQ.y);
    }
}
