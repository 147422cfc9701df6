/*
 * Snapshots what a character's next action can work on: its quarter-grid position, its facing, the
 * item it would use, and the tiles under and in front of it. Each tile is bundled with the lying
 * object, block and character found there. ActionCommandCondition checks that snapshot and the
 * actor against a set of optional requirements, and skips any requirement left null. The context
 * copies position and facing when it is built, so it reflects the actor only as it stood at
 * construction.
 */
using UnityEngine;

public class ActionContext {
    /// <summary>
    /// Everything found on one grid cell; built only for cells where GetTile yields a tile.
    /// </summary>
    public class TileContext {
        public Tile tile;
        public LyingObject obj;
        public BlockObject block;
        public ActionChara chara;
    }
    /// <summary>
    /// Where item came from: the main pocket slot, the sub slot, or the item object lying
    /// underfoot.
    /// </summary>
    public enum ItemOwner { myself=0, sub=1, under=2, }

    /// <summary>
    /// x holds the row R, y the column C and z the height H.
    /// </summary>
    public Vector3Int posQ;
    public Direction dir;
    public JudgeParam param;

    public Item item = null;
    public ItemOwner itemOwner;

    public TileContext under;
    public TileContext front;


    public ActionContext(ThinkingChara actor, Direction? dir, JudgeParam param = null)
    {
        this.posQ = new Vector3Int(actor.R, actor.C, actor.H);
        this.dir = actor.Dir;
        // A given direction overrides the actor's own facing, so the front cell can be judged for
        // a turn not yet made.
        if (dir != null) {
            this.dir = (Direction)dir;
        }

        PlayerChara player = actor as PlayerChara;
        if (player != null) {
            // The main slot wins; the sub slot is read only when the main slot is empty.
            this.item = player.Pocket.GetCurrentItem(false);
            this.itemOwner = ItemOwner.myself;
            if (this.item == null) {
                this.item = player.Pocket.GetCurrentItem(true);
                this.itemOwner = ItemOwner.sub;
            }
        }
        else {
            EnemyChara enemy = actor as EnemyChara;
            if (enemy != null) {
                // Enemies leave itemOwner at its default value, myself.
                this.item = enemy.HandItem;
            }
        }

        this.param = param;

        // Both are looked up only after dir is settled, since the front cell depends on it; either
        // is null where there is no tile.
        this.under = this.UnderContext();
        this.front = this.FrontContext();
        // With the item menu open and nothing in hand, a player targets an item object lying on
        // its own cell; any other kind of lying object leaves item null.
        if (DungeonEngine.ui.IsItemMenuExpanded() && actor is PlayerChara && this.item == null) {
            var itemObj = this.under.obj as ItemObject;
            if (itemObj != null) {
                this.item = itemObj.Item;
                this.itemOwner = ItemOwner.under;
            }
        }
    }

    public TileContext UnderContext()
    {
        return GetTileContext(posQ.x, posQ.y);
    }

    public TileContext FrontContext()
    {
        // Offsets one step along dir; e.g. at row 4, column 7, facing a direction with R() = 1 and
        // C() = 0, the front cell is (5, 7).
        return GetTileContext(posQ.x + dir.R(), posQ.y + dir.C());
    }

    private TileContext GetTileContext(int r, int c)
    {
        var tile = DungeonEngine.ctrl.GetTile(r, c);
        // Callers read a null context as nothing there.
        if (!tile) { return null; }

        return new TileContext() {
            tile = tile,
            obj = DungeonEngine.ctrl.GetLyingAt(r, c),
            block = DungeonEngine.ctrl.GetBlockAt(r, c),
            chara = DungeonEngine.ctrl.GetCharaAt(r, c),
        };
    }
}

public struct ActionCommandCondition
{
    /// <summary>
    /// Each value names one requirement; the de- values demand the opposite state, e.g. deact
    /// passes only while IsDontAct is set.
    /// </summary>
    public enum Physical
    {
        alive, down,          // knockdown condition
        skill, act, deact,    // skill condition
        move, demove,         // move condition
    }

    public enum Front
    {
        none, exists,          // Front condition
        hand, foot,           // Interaction range
    }

    /// <summary>
    /// Each requirement is nullable, and null means it is not checked.
    /// </summary>
    public readonly bool? playerOnly;
    public readonly Physical? physical;
    public readonly Front? front;
    public readonly bool? determined;
    public readonly bool? canLift;
    public readonly bool? isUser;

    public ActionCommandCondition(bool? playerOnly = null, Physical? physical = null, Front? front = null,
        bool? determined = null, bool? canLift = null, bool? isUser = null)
    {
        this.playerOnly = playerOnly;
        this.physical = physical;
        this.front = front;
        this.determined = determined;
        this.canLift = canLift;
        this.isUser = isUser;
    }

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        // playerOnly = false rejects players rather than admitting everyone.
        if (this.playerOnly != null && (actor is PlayerChara) != this.playerOnly) { return false; }
        // determined: not while drunk (confused). canLift: also while carried; others are not.
        // isUser: only the character driven by the user's input.
        if (this.determined == true && actor.IsDrunk) { return false; }
        // Leaving canLift null or false still rejects an actor that is being lifted.
        if (this.canLift != true && actor.IsLifted()) { return false; }
        if (this.isUser == true && !actor.GetComponent<InputBrain>()) { return false; }

        if (!this.CheckPhysicalCondition(actor, context)) { return false; }
        if (!this.CheckFrontCondition(actor, context)) { return false; }

        return true;
    }

    private bool CheckPhysicalCondition(ICharaPhysical actor, ActionContext context)
    {
        if (this.physical != null) {
            switch (this.physical) {
            case Physical.alive: if (actor.IsKnockDown) { return false; } break;
            case Physical.down: if (!actor.IsKnockDown) { return false; } break;
            // skill is stricter than act: it also fails while skills are locked.
            case Physical.skill: if (actor.IsSkillLocked || actor.IsDontAct) { return false; } break;
            case Physical.act: if (actor.IsDontAct) { return false; } break;
            case Physical.deact: if (!actor.IsDontAct) { return false; } break;
            case Physical.move: if (actor.IsDontMove) { return false; } break;
            case Physical.demove: if (!actor.IsDontMove) { return false; } break;
            }
        }
        return true;
    }

    private bool CheckFrontCondition(ThinkingChara actor, ActionContext context)
    {
        if (this.front == null) { return true; }

        // Parses as (front == none) != (context.front == null). none requires no front context,
        // while exists, hand and foot require a tile ahead, which the hand and foot checks below
        // rely on.
        if (this.front == Front.none != (context.front == null)) { return false; }
        if (this.front == Front.hand) {
            // Reach test between the actor's height and the front tile's height.
            if (!actor.IsAttackableStep(actor.H, context.front.tile.height)) { return false; }
        }
        else if (this.front == Front.foot) {
            // foot needs a front cell free of characters and blocks, and one the actor is allowed
            // to move onto.
            if (context.front.chara != null || context.front.block != null) { return false; }
            if (!(actor as ActionChara).IsMovable(context.front.tile)) { return false; }
        }

        return true;
    }
}
