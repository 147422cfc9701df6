/*
 * Starts the fuse of a HanabiBomb the character can use. The start happens at once inside Fire,
 * which returns null instead of a coroutine.
 */
using System.Collections;
using UnityEngine;

public class FireHanabiCommand : SingletonBehaviour<FireHanabiCommand>, IActionCommand
{
    protected static ActionCommandCondition condition = new ActionCommandCondition(
        physical: ActionCommandCondition.Physical.skill
    );

    public string Name { get => "こする"; }
    public bool UseTurn { get => true; }

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context)) { return false; }

        if (context.item == null || context.item.id != ItemID.HanabiBomb) { return false; }

        // A bomb that has already been started cannot be started again.
        if (context.item.IsHanabiStarted()) { return false; }

        return true;
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        DungeonEngine.se.Ring(actor, "unbind");
        context.item.HanabiStart();
        return null;
    }
}
