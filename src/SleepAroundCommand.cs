/*
 * Sleep gas bottle. After the item is removed, smoke spreads around the player in rings of radius
 * 1 to 3, in the order EachDia gives from the player's facing. Any character on a smoked cell
 * falls asleep.
 */
using System.Collections;
using UnityEngine;

public class SleepAroundCommand : SingletonBehaviour<SleepAroundCommand>, IActionCommand
{
    protected static ActionCommandCondition condition = new ActionCommandCondition(
        playerOnly: true,
        physical: ActionCommandCondition.Physical.skill
    );

    public string Name { get => "すいみんガス"; }
    public bool UseTurn { get => true; }

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        return condition.CanDo(actor, context);
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        return this.SleepAround(actor as PlayerChara, context.item);
    }

    public IEnumerator SleepAround(PlayerChara actor, Item item)
    {
        if (actor == null) { yield break; }

        // The origin is captured before the item is removed and frames pass.
        int r0 = actor.R;
        int c0 = actor.C;

        actor.PocketErase(item);
        DungeonEngine.se.Ring(actor, "pon");
        yield return null;

        for (int rad = 1; rad <= 3; rad++) {
            foreach ((var dir, var rd, var cd) in actor.Dir.EachDia(rad)) {
                if (this.Sleep(actor, r0 + rd, c0 + cd)) {
                    // The loop pauses only after cells that actually got smoke, so skipped cells
                    // cost no time.
                    yield return new WaitForSeconds(0.15f);
                }
            }
        }
    }

    public bool Sleep(PlayerChara actor, int r, int c)
    {
        int height = DungeonEngine.ctrl.GetHeight(r, c);
        // Cells with a height outside 1..31, or with a block, get no smoke and return false.
        if (height <= 0 || height >= 32) { return false; }

        var block = DungeonEngine.ctrl.GetBlockAt(r, c);
        if (block) { return false; }

        DungeonEngine.se.Ring(new Vector3(r, c, height), "smoke2");
        // The smoke effect runs as its own coroutine on the actor, so it does not hold up the ring
        // loop.
        actor.ActionCoroutine(EffectFactory.Instance.PopEffect(AnimationEffect.SleepSmoke, r, c, height));

        var slept = DungeonEngine.ctrl.GetCharaAt(r, c) as ThinkingChara;
        if (slept != null) {
            slept.IsSleep = true;
        }
 
        // Returns true even when no character was there; the result only decides the pause.
        return true;
    }
}
