/*
 * Tornado bottle. After the item is removed, a tornado effect is centred 1.5 above the player.
 * Each object it catches is lifted with a happy pose, then moved to a random spot and dropped.
 */
using System.Collections;
using UnityEngine;

public class TornadeCommand : SingletonBehaviour<TornadeCommand>, IActionCommand
{
    protected static ActionCommandCondition condition = new ActionCommandCondition(
        playerOnly: true,
        physical: ActionCommandCondition.Physical.skill
    );

    public string Name { get => "たつまきパニック"; }
    public bool UseTurn { get => true; }

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        return condition.CanDo(actor, context);
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        return this.ShuffleTornade(actor as PlayerChara, context.item);
    }

    public IEnumerator ShuffleTornade(PlayerChara actor, Item item)
    {
        if (actor == null) { yield break; }
        actor.PocketErase(item);
        DungeonEngine.se.Ring(actor, "pon");
        yield return null;

        Vector3 center = actor.posQ;
        center.z += 1.5f;

        // The second callback warps the object first, so the fall happens at its new position, and
        // it hands FallDown's result back to the effect.
        yield return EffectFactory.Instance.TornadeEffect(center,
            (QuarterObject obj) => DungeonEngine.warp.RiseUp(obj, CharaAction.happy),
            (QuarterObject obj) => { DungeonEngine.warp.WarpRandom(obj); return DungeonEngine.warp.FallDown(obj); }
        );
    }
}
