/*
 * Defines a set of singleton IActionCommand actions, each pairing a CanDo check with a Fire
 * coroutine; UseTurn tells whether the action spends a turn. Most CanDo methods start with a
 * shared static ActionCommandCondition and then add their own item, menu or position checks. The
 * throwing commands use one pattern: lock an ObjectIdlingMutex on the phase timer, spawn the item
 * from an animation-pose callback, add it to the mutex, start its flight, and only after
 * UnlockAndWait call TryGrowThrow. Equip, pocket and menu commands change inventory state and UI
 * directly, while Move and SwapPartner reserve grid cells through DungeonEngine.ctrl before
 * playing walk animations.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Arc throw toward a target cell; it depends on ThrowStraightCommand both for its preconditions
/// and for taking the item out of the pocket.
/// </summary>
public class ThrowParabolicCommand : SingletonBehaviour<ThrowParabolicCommand>, IActionCommand
{
    // - Static -

    protected static ActionCommandCondition condition = new ActionCommandCondition(physical: ActionCommandCondition.Physical.skill);

    // - Property -
    public string Name => "山なり投げ";
    public bool UseTurn => true;

    // - IActionCommand Method -
    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context))
        {
            return false;
        }

        // Only player actors need the Pitchllien equipped; any other ThinkingChara passes this
        // check.
        if (actor is PlayerChara player && player.FindEquiped(ItemID.Pitchllien) == null)
        {
            return false;
        }

        // Every straight-throw precondition also applies here, so whatever blocks a straight throw
        // blocks the arc throw too.
        if (!ThrowStraightCommand.Instance.CanDo(actor, context))
        {
            return false;
        }

        return true;
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        // Prepare
        actor.Rotate(context.dir);
        // The mutex holds the phase timer from this point until UnlockAndWait at the end, so the
        // thrown item and any target locked below are awaited together.
        var mutex = new ObjectIdlingMutex();
        yield return mutex.Lock(DungeonEngine.ctrl.PhaseTimer);

        // Start

        // Targetは狙い撃ち用の座標コンテキスト
        // ないとき直線の延長線上の自然な落下地点
        int? limitH = null;
        int targetR, targetC;
        // A "route" parameter supplies an explicit aim cell with no height cap; without it the aim
        // is three cells ahead and the landing height is capped at actor.H + 8.
        if (context.param.TryGet("route", out DungeonRoute dungeonRoute))
        {
            targetR = dungeonRoute.targetR;
            targetC = dungeonRoute.targetC;
        }
        else
        {
            var deltaR = DirectionExt.R(context.dir);
            var deltaC = DirectionExt.C(context.dir);
            // Example: actor at (10,4) facing a direction with R delta 1 and C delta 0 aims at
            // (13,4).
            targetR = actor.R + deltaR * 3;
            targetC = actor.C + deltaC * 3;
            limitH = actor.H + 8;

            // 狙い地点とその前後にキャラがいればそこを狙う
            int r = targetR, c = targetC;
            // Probes the aim cell first (i = 0), then one cell nearer (i = 1), then one farther (i
            // = 2), and keeps the first one holding a chara. Example: aim (13,4) is empty but
            // (12,4) holds a chara, so the target becomes (12,4) and (14,4) is never checked.
            for (int i = 0; i <= 2; i++)
            {
                switch (i)
                {
                    case 1: r = targetR - deltaR; c = targetC - deltaC; break;
                    case 2: r = targetR + deltaR; c = targetC + deltaC; break;
                    default: break;
                }

                // Cells whose height falls outside 0..31 are skipped, even if a chara stands on
                // them.
                if (DungeonEngine.ctrl.GetHeight(r, c) is var h && 0 <= h && h < 32)
                {
                    if (DungeonEngine.ctrl.GetCharaAt(r, c))
                    {
                        targetR = r;
                        targetC = c;
                        break;
                    }
                }
            }
        }

        var targetTile = DungeonEngine.ctrl.GetTile(targetR, targetC);
        float targetH;
        // With no tile, or a tile of height 32 or more, the item comes down at the thrower's own
        // height.
        if (!targetTile || 32 <= targetTile.height)
        {
            // 外しているとき自然な落下地点
            targetH = actor.H;
        }
        else
        {
            // A chara on the target is locked into the mutex, and the aim is one unit above its H,
            // so the item reaches the chara where it actually stands.
            var chara = DungeonEngine.ctrl.GetCharaAt(targetR, targetC);
            if (chara)
            {
                // 命中しているときキャラの位置を正確に捉えて当てる
                yield return mutex.Lock(chara);
                targetH = chara.H + 1;
            }
            else
            {
                // 外しているときタイルに当てる
                targetH = targetTile.height;
            }
        }

        // The cap exists only on the default path. Example: actor H 2 and target chara H 12 give
        // 13, which is capped to 10.
        if (limitH is int h1)
        {
            targetH = Mathf.Min(targetH, h1);
        }

        // An optional "talk" message makes a player actor speak before the throw; non-player
        // actors skip it.
        if (context.param.TryGet<MessageType>("talk", out var talk))
        {
            if (actor as PlayerChara is PlayerChara player)
            {
                yield return player.Call(talk, true, pose: CharaAction.stop);
            }
        }

        actor.DefeatedChara = null;
        // The callback runs for each animation pose, and the item is spawned only when the attack2
        // pose arrives, so the release lines up with the swing.
        yield return actor.ActionAsync(
            CharaAction.attack, 0f,
            pose =>
            {
                if (pose == CharaAnimator.Pose.attack2)
                {
                    DungeonEngine.se.Ring(actor, "throw");

                    // The last argument is false here and true in ThrowAwayCommand.
                    var throwItem = ThrowStraightCommand.Instance.PopThrowItem(actor, context.item, false);
                    // The item starts 0.2 cells ahead of context.posQ in the facing direction and
                    // one unit higher.
                    throwItem.SetPosQ(
                        r: context.posQ.x + DirectionExt.R(context.dir) * 0.2f,
                        c: context.posQ.y + DirectionExt.C(context.dir) * 0.2f,
                        h: context.posQ.z + 1);
                    // Adding the item to the mutex makes UnlockAndWait wait for the flight as well
                    // as for the locks taken earlier.
                    mutex.Add(throwItem);
                    // The flight runs as its own coroutine, so the attack action can finish while
                    // the item is still in the air.
                    actor.ActionCoroutine(DungeonEngine.throwing.FlyParabolic(
                        throwItem, new Vector3(targetR, targetC, targetH), actor));
                }
            }
        );
        // TryGrowThrow runs only after everything held by the mutex has been released.
        yield return mutex.UnlockAndWait();
        actor.TryGrowThrow();
    }
}

/// <summary>
/// Drops the held item in front of the actor with the give animation instead of throwing it at a
/// target.
/// </summary>
public class ThrowAwayCommand : SingletonBehaviour<ThrowAwayCommand>, IActionCommand
{
    // - Static -

    protected static ActionCommandCondition condition = new ActionCommandCondition(physical: ActionCommandCondition.Physical.act);

    // - Property -
    public string Name => "すてる";
    public bool UseTurn => true;

    // - IActionCommand Method -
    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context))
        {
            return false;
        }

        if (context.item == null)
        {
            return false;
        }

        // A cursed equipped item cannot be thrown away, and neither can items whose id reports
        // IsFriends.
        if (context.item.IsCursedEquiped)
        {
            return false;
        }

        if (context.item.id.IsFriends())
        {
            return false;
        }

        return true;
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        actor.Rotate(context.dir);

        // The drop normally starts 0.55 cells ahead, at actor.H + 1.
        var rate = 0.55f;
        var r0 = actor.R + DirectionExt.R(context.dir);
        var c0 = actor.C + DirectionExt.C(context.dir);
        var h0 = actor.H + 1;
        var obstacle = DungeonEngine.ctrl.GetTile(r0, c0);
        // With no tile in front, or a tile higher than H + 1, the offset shrinks to 0.45. Example:
        // actor H 3 gives h0 4; a front tile of height 5 triggers this case.
        if (!obstacle || h0 < obstacle.height)
        {
            rate = 0.45f;
            r0 = actor.R;
            c0 = actor.C;
        }

        var mutex = new ObjectIdlingMutex();
        yield return mutex.Lock(DungeonEngine.ctrl.PhaseTimer);

        actor.DefeatedChara = null;
        yield return actor.ActionAsync(
            CharaAction.give, 0f,
            pose =>
            {
                // The item is spawned at the give pose, matching the hand-over moment of the
                // animation.
                if (pose == CharaAnimator.Pose.give)
                {
                    DungeonEngine.se.Ring(actor, "throw");

                    var throwItem = ThrowStraightCommand.Instance.PopThrowItem(actor, context.item, true);
                    throwItem.SetPosQ(
                        r: context.posQ.x + DirectionExt.R(context.dir) * rate,
                        c: context.posQ.y + DirectionExt.C(context.dir) * rate,
                        h: h0);
                    mutex.Add(throwItem);
                    // FallItem takes over the item's motion from the start position, and the mutex
                    // waits for it before the command ends.
                    actor.ActionCoroutine(DungeonEngine.throwing.FallItem(throwItem, 1f, context.dir, actor));
                }
            }
        );
        yield return mutex.UnlockAndWait();
        actor.TryGrowThrow();
    }
}

/// <summary>
/// Equips an item from the actor's own pocket or from the pocket of the chara the actor is lifting,
/// without spending a turn.
/// </summary>
public class EquipOnCommand : SingletonBehaviour<EquipOnCommand>, IActionCommand
{
    // - Static -

    protected static ActionCommandCondition condition = new ActionCommandCondition(canLift: true, physical: ActionCommandCondition.Physical.act);

    // - Property -
    public string Name => "身に着ける";
    public bool UseTurn => false;

    // - IActionCommand Method -
    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context))
        {
            return false;
        }

        if (context.item == null)
        {
            return false;
        }

        // Only unequipped equipment qualifies, which keeps EquipOn and EquipOff mutually exclusive
        // for the same item.
        if (!context.item.id.IsEquipment() || context.item.IsEquiped)
        {
            return false;
        }

        // Items lying under the actor are rejected; Fire handles only the myself and sub owners
        // and returns null for any other.
        if (context.itemOwner == ActionContext.ItemOwner.under)
        {
            return false;
        }

        return true;
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        var player = actor as PlayerChara;
        if (context.itemOwner == ActionContext.ItemOwner.myself)
        {
            return EquipOn(actor, player, context.item);
        }
        else if (context.itemOwner == ActionContext.ItemOwner.sub)
        {
            // For sub, the pocket changed is the lifted chara's, while sounds and notices still go
            // through the acting chara.
            return EquipOn(actor, player.GetLiftingChara() as PlayerChara, context.item);
        }
        return null;
    }

    private IEnumerator EquipOn(ThinkingChara actor, PlayerChara player, Item target)
    {
        // Looks for another equipped item with the same id, so at most one item of each id is
        // equipped per pocket. Example: equipping a second copy of an already-worn id first takes
        // off the worn copy.
        var anotherIndex = player.Pocket.FindIndex(item => item != null && item != target && item.id == target.id && item.IsEquiped);
        if (0 <= anotherIndex)
        {
            var before = player.Pocket.ItemAt(anotherIndex);
            // A cursed copy already worn blocks the swap: the curse alert plays and the target
            // stays unequipped.
            if (before.IsCursedEquiped)
            {
                yield return EquipOffCommand.Instance.AlertCurseOff(actor, before);
                yield break;
            }
            else
            {
                before.IsEquiped = false;
                // Every IsEquiped change is followed by DispatchChangedParameter for that item so
                // pocket listeners see the new state.
                player.Pocket.DispatchChangedParameter(before);
            }
        }

        DungeonEngine.se.Ring(actor, "equip");
        target.IsEquiped = true;
        player.Pocket.DispatchChangedParameter(target);
        // Battle bonuses are invalidated after the equip state changes, so they are rebuilt from
        // the new set of worn items.
        player.InvalidateBattleBonus();

        // The curse shows itself only after the item is worn, so equipping a cursed item still
        // succeeds.
        if (target.IsCursedEquiped)
        {
            DungeonEngine.se.Ring(actor, "curse");
            yield return DungeonEngine.ui.Notify(NoticeType.CurseOn, actor, target.DisplayName(), true);
        }
    }
}

/// <summary>
/// Takes off an equipped item from either reachable pocket, except cursed ones.
/// </summary>
public class EquipOffCommand : SingletonBehaviour<EquipOffCommand>, IActionCommand
{
    // - Static -

    protected static ActionCommandCondition condition = new ActionCommandCondition(canLift: true, physical: ActionCommandCondition.Physical.act);

    // - Property -
    public string Name => "バッジ外す";
    public bool UseTurn => false;

    // - IActionCommand Method -
    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context))
        {
            return false;
        }

        if (context.item == null)
        {
            return false;
        }

        // Only equipment that is currently equipped qualifies.
        if (!context.item.id.IsEquipment() || context.item.IsEquiped == false)
        {
            return false;
        }

        if (context.itemOwner == ActionContext.ItemOwner.under)
        {
            return false;
        }

        return true;
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        var partner = actor as PlayerChara;
        if (context.itemOwner == ActionContext.ItemOwner.myself)
        {
            return EquipOff(actor, partner, context.item);
        }
        else if (context.itemOwner == ActionContext.ItemOwner.sub)
        {
            return EquipOff(actor, partner.GetLiftingChara() as PlayerChara, context.item);
        }
        return null;
    }

    private IEnumerator EquipOff(ThinkingChara actor, PlayerChara player, Item target)
    {
        // A cursed equipped item stays on; only the alert runs and no state changes.
        if (target.IsCursedEquiped)
        {
            yield return AlertCurseOff(actor, target);
            yield break;
        }

        DungeonEngine.se.Ring(actor, "equip");
        target.IsEquiped = false;
        player.Pocket.DispatchChangedParameter(target);
        player.InvalidateBattleBonus();
    }

    /// <summary>
    /// Shared with EquipOnCommand: plays the curse sound, holds a short 0.1-second stop action,
    /// then waits for the notice to close.
    /// </summary>
    public IEnumerator AlertCurseOff(ThinkingChara actor, Item item)
    {
        DungeonEngine.se.Ring(actor, "curse");
        yield return actor.ActionAsync(CharaAction.stop, 0.1f);
        yield return DungeonEngine.ui.Notify(NoticeType.CurseOff, actor, item.DisplayName(), true);
    }
}

/// <summary>
/// Moves the pocket selection to the next or previous slot, or clears a nested pocket's selection.
/// </summary>
public class SwapCommand : SingletonBehaviour<SwapCommand>, IActionCommand
{
    // - Static -

    protected static ActionCommandCondition condition = new ActionCommandCondition(canLift: true);

    // - Property -
    public string Name => "もちかえる";
    public bool UseTurn => false;

    // - IActionCommand Method -
    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context))
        {
            return false;
        }

        if (context.item == null)
        {
            return false;
        }

        return true;
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        var player = actor as PlayerChara;
        // The item acted on is the pocket's current selection, not context.item, which CanDo only
        // checks for null.
        var index = player.Pocket.UseIndex;
        var item = player.Pocket.ItemAt(index);
        if (item == null)
        {
            yield break;
        }

        // When the selected item has its own pocket with something selected, this press clears
        // that inner selection instead of moving the outer one.
        if (item.HasPocket && 0 <= item.pocket.UseIndex)
        {
            SoundPlayer.RingSE("cursor", pitchMin: 1f);
            item.pocket.ResetSelection();
        }
        else
        {
            // With fewer than two items there is nothing to cycle to, so nothing happens and no
            // sound plays.
            if (player.Pocket.Count >= 2)
            {
                SoundPlayer.RingSE("cursor", pitchMin: 1f);

                // Adding Count - 1 modulo Count steps back one slot. Example: Count 5 at index 0
                // goes to 4 when shifted and to 1 otherwise.
                var deltaIndex = context.param.Get("shifted", false) ?
                    player.Pocket.Count - 1 : 1;

                player.Pocket.Select((index + deltaIndex) % player.Pocket.Count);
            }
        }
    }
}

/// <summary>
/// Sorts the actor's pocket and then every nested pocket inside it.
/// </summary>
public class SortCommand : SingletonBehaviour<SortCommand>, IActionCommand
{
    // - Static -

    protected static ActionCommandCondition condition = new ActionCommandCondition(canLift: true);

    // - Property -
    public string Name => "ならびかえ";
    public bool UseTurn => false;

    // - IActionCommand Method -
    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context))
        {
            return false;
        }

        if (context.item == null)
        {
            return false;
        }

        return true;
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        var player = actor as PlayerChara;
        SoundPlayer.RingSE("cursor", pitchMin: 1f);
        player.Pocket.Sort();
        player.Pocket.ForEach((index, item) =>
        {
            // The null-conditional check skips empty slots as well as items without a pocket.
            if (item?.HasPocket == true)
            {
                item.pocket.Sort();
            }
        });
        yield break;
    }
}

/// <summary>
/// Opens the item menu; together with ItemMenuCloseCommand's opposite check, only one of the two is
/// available at any moment.
/// </summary>
public class ItemMenuOpenCommand : SingletonBehaviour<ItemMenuOpenCommand>, IActionCommand
{
    // - Static -

    protected static ActionCommandCondition condition = new ActionCommandCondition(canLift: true);

    // - Property -
    public string Name => "ポケット";
    public bool UseTurn => false;

    // - IActionCommand Method -
    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context))
        {
            return false;
        }

        if (DungeonEngine.ui.IsItemMenuExpanded())
        {
            return false;
        }

        return true;
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        SoundPlayer.RingSE("cursor", pitchMin: 1f);
        DungeonEngine.ui.ExpandItemMenu(true);
        // The work happens when Fire is called, so returning null means there is no coroutine left
        // to run.
        return null;
    }
}

public class ItemMenuCloseCommand : SingletonBehaviour<ItemMenuCloseCommand>, IActionCommand
{
    // - Static -

    protected static ActionCommandCondition condition = new ActionCommandCondition(canLift: true);

    // - Property -
    public string Name => "とじる";
    public bool UseTurn => false;

    // - IActionCommand Method -
    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context))
        {
            return false;
        }

        if (!DungeonEngine.ui.IsItemMenuExpanded())
        {
            return false;
        }

        return true;
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        SoundPlayer.RingSE("cursor", pitchMin: 1f);
        DungeonEngine.ui.ExpandItemMenu(false);
        return null;
    }
}

/// <summary>
/// Moves the item-menu cursor by the "x" and "y" parameters, which default to 0.
/// </summary>
public class ItemMenuCursorCommand : SingletonBehaviour<ItemMenuCursorCommand>, IActionCommand
{
    // - Static -

    protected static ActionCommandCondition condition = new ActionCommandCondition(canLift: true);

    // - Property -
    public string Name => "カーソル移動";
    public bool UseTurn => false;

    // - IActionCommand Method -
    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        if (!condition.CanDo(actor, context))
        {
            return false;
        }

        if (!DungeonEngine.ui.IsItemMenuExpanded())
        {
            return false;
        }

        return true;
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        var deltaX = context.param.Get("x", 0);
        var deltaY = context.param.Get("y", 0);

        // When both deltas are zero, the UI is not called at all.
        if (deltaX != 0 || deltaY != 0)
        {
            DungeonEngine.ui.MoveItemCursor(deltaX, deltaY);
        }

        return null;
    }
}

/// <summary>
/// Walks up to "distance" cells (default 1) in one direction and stops at the first cell that
/// cannot be entered.
/// </summary>
public class MoveCommand : SingletonBehaviour<MoveCommand>, IActionCommand
{
    // - Static -

    protected static ActionCommandCondition condition = new ActionCommandCondition(physical: ActionCommandCondition.Physical.move, front: ActionCommandCondition.Front.foot);

    // - Property -
    public string Name => "進む";
    public bool UseTurn => true;

    // - IActionCommand Method -
    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        return condition.CanDo(actor, context);
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        var distance = context.param.Get("distance", 1);
        var dir = context.dir;
        // A drunk actor gets one random direction for the whole command, not a new one for each
        // step.
        if (actor.IsDrunk)
        {
            dir = DirectionExt.Rand();
        }

        actor.Rotate(dir);
        var dstQ = new Vector3Int(actor.R, actor.C, 0);
        var dr = DirectionExt.R(dir);
        var dc = DirectionExt.C(dir);
        // dstQ carries the cell and height of each step; a failed step ends the command, and cells
        // already walked are kept.
        for (int i = 0; i < distance; i++)
        {
            dstQ.x += dr;
            dstQ.y += dc;

            var tile = DungeonEngine.ctrl.GetTile(dstQ.x, dstQ.y);
            if (!tile)
            {
                yield break;
            }

            if (actor.IsDrunk)
            {
                // When drunk, only stepping up is checked with IsMovableStep; IsMovable is not
                // consulted.
                if (actor.H < tile.height &&
                    !actor.IsMovableStep(actor.H, tile.height))
                {
                    yield break;
                }

                // A drunk step onto a tile of height 0 or below skips the reservation, clears the
                // actor's occupancy and walks to height -3.
                if (0 < tile.height)
                {
                    if (!DungeonEngine.ctrl.ReserveMoveTarget(actor, dstQ.x, dstQ.y))
                    {
                        yield break;
                    }
                    dstQ.z = tile.height;
                }
                else
                {
                    DungeonEngine.ctrl.ClearOccupy(actor);
                    dstQ.z = -3;
                }
                yield return actor.WalkAnimation(dstQ);
            }
            else
            {
                // A sober step needs IsMovable and a successful reservation before any animation
                // starts.
                if (!actor.IsMovable(tile))
                {
                    yield break;
                }

                if (!DungeonEngine.ctrl.ReserveMoveTarget(actor, dstQ.x, dstQ.y))
                {
                    yield break;
                }
                dstQ.z = tile.height;
                yield return actor.WalkAnimation(dstQ);
            }
        }
    }
}

/// <summary>
/// Turns the actor in place without spending a turn.
/// </summary>
public class RotateCommand : SingletonBehaviour<RotateCommand>, IActionCommand
{
    // - Static -

    protected static ActionCommandCondition condition = new ActionCommandCondition(physical: ActionCommandCondition.Physical.act);

    // - Property -
    public string Name => "回る";
    public bool UseTurn => false;

    // - IActionCommand Method -
    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        return condition.CanDo(actor, context);
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        actor.Rotate(context.dir);
        return null;
    }
}

/// <summary>
/// Same check and effect as RotateCommand, but UseTurn is true, so the turn is consumed.
/// </summary>
public class WalkRotateCommand : SingletonBehaviour<WalkRotateCommand>, IActionCommand
{
    // - Property -
    public string Name => "回る";
    public bool UseTurn => true;

    // - IActionCommand Method -
    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        return RotateCommand.instance.CanDo(actor, context);
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        return RotateCommand.instance.Fire(actor, context);
    }
}

/// <summary>
/// Always allowed; Fire does nothing, so using it only spends a turn.
/// </summary>
public class StayCommand : SingletonBehaviour<StayCommand>, IActionCommand
{
    // - Property -
    public string Name => "足ぶみ";
    public bool UseTurn => true;

    // - IActionCommand Method -
    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        return true;
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        return null;
    }
}

/// <summary>
/// Struggle action: a short slide in the given direction, then a chance to break a bind trap
/// underfoot.
/// </summary>
public class ShakeCommand : SingletonBehaviour<ShakeCommand>, IActionCommand
{
    // - Static -

    protected static ActionCommandCondition condition = new ActionCommandCondition(physical: ActionCommandCondition.Physical.demove);

    // - Property -
    public string Name => "もがく";
    public bool UseTurn => true;

    // - IActionCommand Method -
    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        return condition.CanDo(actor, context);
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        // An actor that cannot act spends the turn without animating.
        if (actor.IsDontAct)
        {
            yield break;
        }

        actor.Rotate(context.dir);
        yield return actor.SlideAnimation(context.dir, 0.05f);
        actor.ResetSlide();

        if (actor.IsBind)
        {
            // A release is attempted only while bound and standing on a TrapBind;
            // DungeonCalculator.EvalUnlockTrap decides whether it opens.
            if (context.under.obj is TrapBind traspBind)
            {
                if (DungeonCalculator.EvalUnlockTrap(actor, traspBind))
                {
                    traspBind.Open(actor);
                    // After a successful open there is a 0.5-second pause; a failed attempt only
                    // rings the trap's sound.
                    yield return new WaitForSeconds(0.5f);
                }
                else
                {
                    DungeonEngine.se.Ring(traspBind, "bind");
                }
            }
        }
    }
}

/// <summary>
/// Long-press action that swaps cells with the partner standing directly in front.
/// </summary>
public class SwapPartnerCommand : SingletonBehaviour<SwapPartnerCommand>, IActionCommand
{
    // - Static -

    protected static ActionCommandCondition condition = new ActionCommandCondition(physical: ActionCommandCondition.Physical.move, front: ActionCommandCondition.Front.exists);

    // - Property -
    public string Name => "いれかわる";
    public bool UseTurn => true;

    // - IActionCommand Method -
    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        // The cheap "isLong" parameter is checked before the heavier condition and tile checks.
        if (!context.param.Get("isLong", false))
        {
            return false;
        }

        if (!condition.CanDo(actor, context))
        {
            return false;
        }

        if (context.front == null)
        {
            return false;
        }

        if (!(context.front.chara is ThinkingChara))
        {
            return false;
        }

        if (!actor.IsPartner(context.front.chara))
        {
            return false;
        }

        // The actor must already face the command direction.
        if (actor.Dir != context.dir)
        {
            return false;
        }

        // Both cells must suit the chara moving into them: the front tile for the actor and the
        // actor's own tile for the partner, neither with negative height.
        if (context.front.tile.height < 0 ||
            !actor.IsMovable(context.front.tile))
        {
            return false;
        }

        if (context.under.tile.height < 0 ||
            !context.front.chara.IsMovable(context.under.tile))
        {
            return false;
        }

        if (context.front.chara is ThinkingChara targetThinking)
        {
            if (targetThinking.IsDontMove ||
                targetThinking.IsFarAway)
            {
                return false;
            }
        }

        // Only an actor with an InputBrain component can start the swap.
        if (!actor.GetComponent<InputBrain>())
        {
            return false;
        }

        return true;
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        var target = context.front.chara as ThinkingChara;
        var actDir = context.dir;
        var invDir = actDir.Inv();

        var mutex = new ObjectIdlingMutex();
        // Locking the target can wait, so the partner's position is checked again afterwards and
        // the swap is abandoned if it has moved.
        yield return mutex.Lock(target);

        if (!context.IsAtFront(target))
        {
            yield return mutex.UnlockAndWait();
            yield break;
        }

        // The target is told about the swap through its Ear before anything moves.
        target.Ear.Listen(actor, MessageType.OnSwapPos);

        target.Rotate(invDir);
        target.Action(CharaAction.stop, skipAnimation: false);
        var r0 = actor.R;
        var c0 = actor.C;
        var r1 = target.R;
        var c1 = target.C;
        // Both occupancies are cleared before either reservation, because each chara reserves the
        // cell the other still holds.
        DungeonEngine.ctrl.ClearOccupy(actor);
        DungeonEngine.ctrl.ClearOccupy(target);
        DungeonEngine.ctrl.ReserveMoveTarget(actor, r1, c1);
        DungeonEngine.ctrl.ReserveMoveTarget(target, r0, c0);

        var dst0 = new Vector3Int(r1, c1, DungeonEngine.ctrl.GetHeight(r1, c1));
        var walk0 = actor.WalkAnimation(dst0);
        var dst1 = new Vector3Int(r0, c0, DungeonEngine.ctrl.GetHeight(r0, c0));
        var walk1 = target.WalkAnimation(dst1);
        // Steps both walk coroutines by hand, once per frame, so the two charas move at the same
        // time rather than one after the other.
        while (walk0 != null || walk1 != null)
        {
            if (walk0 != null && !walk0.MoveNext())
            {
                walk0 = null;
            }
            else if (actor.R == r1 && actor.C == c1)
            {
                actor.Rotate(invDir);
            }

            if (walk1 != null && !walk1.MoveNext())
            {
                walk1 = null;
            }
            else if (target.R == r0 && target.C == c0)
            {
                target.Rotate(actDir);
            }
            yield return null;
        }

        yield return mutex.UnlockAndWait();
        // The short 0.05-second wait runs after the mutex is released.
        yield return new WaitForSeconds(0.05f);
    }
}

/// <summary>
/// Makes a player call out, applies optional status and Toki effects, and reports a partner who is
/// far away.
/// </summary>
public class CallCommand : SingletonBehaviour<CallCommand>, IActionCommand
{
    // - Static -

    protected static ActionCommandCondition condition = new ActionCommandCondition(canLift: true, physical: ActionCommandCondition.Physical.act);

    // - Property -
    public string Name => "よぶ";
    public bool UseTurn => true;

    // - IActionCommand Method -
    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        return condition.CanDo(actor, context);
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        var player = actor as PlayerChara;

        // A lifted actor, or one that cannot act, calls without turning or resetting its pose.
        if (!player.IsLifted() &&
            !player.IsDontAct)
        {
            player.Rotate(context.dir);
            player.ResetPose(CharaAction.stop);
        }

        // By default the call is a Search marked as first; a "talkType" parameter replaces the
        // type and clears the first flag.
        var type = MessageType.Search;
        var isFirst = true;

        if (context.param.TryGet("talkType", out MessageType talkType))
        {
            type = talkType;
            isFirst = false;
        }

        if (context.param.TryGet("talkStatus", out string status))
        {
            yield return FireStatus(player, status);
        }

        // With Toki equipped, sleeping charas nearby are woken before the call plays.
        if (player.FindEquiped(ItemID.Toki) != null)
        {
            FireTokiSound(player);
        }

        yield return player.Call(type, isFirst, pose: type.Pose(false));

        var partner = DungeonEngine.ctrl.GetPartnerChara(player);
        // The far-away report runs only after the call itself has finished.
        if (partner?.IsFarAway == true)
        {
            yield return FarAwayResponse(player, partner);
        }
    }

    /// <summary>
    /// After one second, picks the first matching notice: DeepDown for a fallen Araisan, then
    /// FallDown, then StayAbove; if none match, no notice is shown.
    /// </summary>
    private IEnumerator FarAwayResponse(PlayerChara actor, PlayerChara partner)
    {
        yield return new WaitForSeconds(1f);
        if (FriendsData.IsAraisanFallen && partner is FriendsAraisan)
        {
            yield return DungeonEngine.ui.Notify(NoticeType.DeepDown, actor, partner.nickname, true);
        }
        else if (partner.IsFallDown)
        {
            yield return DungeonEngine.ui.Notify(NoticeType.FallDown, actor, partner.nickname, true);
        }
        else if (partner.IsStayAbove)
        {
            yield return DungeonEngine.ui.Notify(NoticeType.StayAbove, actor, partner.nickname, true);
        }
    }

    private IEnumerator FireStatus(PlayerChara player, string statusParam)
    {
        // "anger" is the only status handled; any other value returns at once without acting.
        if (statusParam == "anger")
        {
            // 怒りバッジ
            player.Action(CharaAction.happy, skipAnimation: false);
            // The Damage carries no sources and serves only to apply CharaStatus.Wild to the
            // player.
            player.Receive(new Damage(null, null, null, null, null, null) { status = CharaStatus.Wild });
            yield return new WaitForSeconds(1f);
        }
    }

    public void FireTokiSound(PlayerChara player)
    {
        var r = 5;
        var r0 = player.R;
        var c0 = player.C;
        var h0 = player.H;
        // Scans a diamond of Manhattan radius 5 around the player, 60 cells without the centre.
        for (int dr = -r; dr <= r; dr++)
        {
            var rest = r - Mathf.Abs(dr);
            for (int dc = -rest; dc <= rest; dc++)
            {
                if (dr == 0 && dc == 0) continue;
                var tile = DungeonEngine.ctrl.GetTile(r0 + dr, c0 + dc);
                if (!tile) continue;
                // Distance left after the offset must cover the height difference. Example: dr 2
                // and dc 1 leave 2, so a height difference of 3 is skipped and one of 2 is
                // checked.
                if (r - Mathf.Abs(dr) - Mathf.Abs(dc) < Mathf.Abs(tile.height - h0))
                {
                    continue;
                }

                // Only ThinkingChara targets that are asleep are woken; any other chara on the
                // cell is ignored.
                if (DungeonEngine.ctrl.GetCharaAt(r0 + dr, c0 + dc) is ThinkingChara target &&
                    target &&
                    target.IsSleep)
                {
                    target.IsSleep = false;
                }
            }
        }
    }
}
