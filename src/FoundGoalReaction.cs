using UnityEngine;

/// <summary>
/// Goal reaction: the partner jumps, turns to the main character when it is near, and cheers.
/// </summary>
public class FoundGoalReaction : SingletonBehaviour<FoundGoalReaction>, IReactionCommand
{
    public string Name => "見つけた";
    public bool UseTurn => false;

    /// <summary>
    /// Null first argument, unlike the commands' true; its meaning lies inside
    /// ActionCommandCondition.
    /// </summary>
    protected static ActionCommandCondition condition = new ActionCommandCondition(null, ActionCommandCondition.Physical.act);

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        return condition.CanDo(actor, context);
    }

    public System.Collections.IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        var player = actor as PlayerChara;
        if (player == null)
            yield break;

        yield return actor.HappyJumpAnimation();

        // Only the partner talks; the main character just jumps.
        if (player != DungeonEngine.ctrl.GetMainChara())
        {
            var main = DungeonEngine.ctrl.GetPartnerChara(player);
            if (main != null && !main.IsFarAway)
            {
                var dir = player.DirectionTo(main);
                // DirectionTo may return null, and then the facing is left unchanged.
                if (dir != null)
                    player.Rotate(dir.Value);
            }

            yield return player.Call(MessageType.FoundGoal, false, 0f, true, CharaAction.happy);
            player.ResetMovePattern();
        }
    }
}
