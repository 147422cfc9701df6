/*
 * Extension helpers over ActionContext and IActionCommand: finding a partner beside the actor, and
 * sorting commands into groups by their concrete type.
 */
using UnityEngine;

public static class ActionContextUtil
{
    public static bool IsFrontPartner(this ActionContext context, ThinkingChara actor)
    {
        // A partner counts only if a character stands in front, the actor is not dark, the actor
        // is a player partnered with that character, and their heights differ by at most 3; e.g.
        // heights 2 and 5 pass, 2 and 6 fail.
        if (context.front == null || context.front.chara == null) { return false; }
        if (actor.IsDark) { return false; }

        PlayerChara player = actor as PlayerChara;
        if (player == null || !player.IsPartner(context.front.chara)) { return false; }

        if (Mathf.Abs(actor.H - context.front.chara.H) > 3) { return false; }
        return true;
    }

    public static ThinkingChara GetNearPartner(this ActionContext context, ThinkingChara actor)
    {
        // Order of preference: the character carrying the actor, then the one it carries, then a
        // partner in front.
        var parent = actor.GetLiftingChara() as ThinkingChara;
        if (parent != null && actor.IsPartner(parent)) { return parent; }
        var child = actor.GetLiftedChara() as ThinkingChara;
        if (child != null && actor.IsPartner(child)) { return child; }

        if (context.IsFrontPartner(actor)) { return context.front.chara as ThinkingChara; }

        return null;
    }

    public static bool IsAtFront(this ActionContext context, ThinkingChara target)
    {
        // Recomputes the front cell from posQ and dir instead of reading context.front, so it sees
        // whoever stands there now.
        var atFront = DungeonEngine.ctrl.GetCharaAt(context.posQ.x + context.dir.R(), context.posQ.y + context.dir.C());
        return target == atFront;
    }

    public static bool IsMoveCommand(this IActionCommand cmd)
    {
        // Move-like commands: the six listed types return true and every other type returns false.
        if (cmd is MoveCommand) { return true; }
        if (cmd is RotateCommand) { return true; }
        if (cmd is WalkRotateCommand) { return true; }
        if (cmd is StayCommand) { return true; }
        if (cmd is CallCommand) { return true; }
        if (cmd is CheerCommand) { return true; }
        return false;
    }

    public static bool NeedsPoseKeep(this IActionCommand cmd)
    {
        // Commands that keep the character's pose: only these three types return true.
        if (cmd is CallCommand) { return true; }
        if (cmd is TalkCommand) { return true; }
        if (cmd is CheerCommand) { return true; }
        return false;
    }
}
