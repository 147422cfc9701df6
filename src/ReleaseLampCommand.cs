/*
 * Releases a lamp bottle. The item leaves the player's pocket and the player plays a happy action.
 * Six large sand stars burst from just above the player, one per frame. Half a second later, the
 * player receives a Damage whose only set value is -100.
 */
using System.Collections;
using UnityEngine;

public class ReleaseLampCommand : SingletonBehaviour<ReleaseLampCommand>, IActionCommand
{
    protected static ActionCommandCondition condition = new ActionCommandCondition(
        playerOnly: true,
        physical: ActionCommandCondition.Physical.skill
    );

    public string Name { get => "ランプかいほう"; }
    public bool UseTurn { get => true; }

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        return condition.CanDo(actor, context);
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        return this.Fire(actor as PlayerChara, context.item);
    }

    public IEnumerator Fire(PlayerChara player, Item item)
    {
        player.PocketErase(item);
        DungeonEngine.se.Ring(player, "pon");
        yield return null;

        Vector3 center = player.posQ;
        center.z++;
        player.Action(CharaAction.happy, false);

        // Each star is scattered within 0.3 of the centre and given life 1 and speed 4.
        for (int i = 0; i < 6; i++) {
            var star = SandstarFactory.Instance.PopSandStar(center.ScatterRC(0.3f), SandstarSize.Large);
            star.life = 1.0f;
            star.speed = 4.0f;
            yield return null;
        }
        yield return new WaitForSeconds(0.5f);
        player.Receive(new Damage(null, null, null, -100, null, null));
    }
}
