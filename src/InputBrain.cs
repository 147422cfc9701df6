/// <summary>
/// Turns the player's buttons and stick into one judgement per think, filling option with the
/// direction or cursor values the action needs. When the body cannot act, only call, menu or
/// staying are offered. Otherwise a pressed button wins over holding Rotate with Foot, which wins
/// over stick movement. The stick gives walking, turning or item-cursor movement depending on
/// Rotate and on whether the item menu is open, and JudgeMove keeps state between calls to flag
/// long walks.
/// </summary>
public class InputBrain : Brain {

    /// <summary>
    /// Direction from the previous JudgeMove call, paired with how many consecutive calls since
    /// then produced that same direction; both reset when the direction changes or becomes null.
    /// </summary>
    private Direction? prevDir = null;
    private int axisRepeat = 0;

    protected override BrainJudge ThinkImpl () {

        if (Body.IsDontAct) {
            return DecideDownAction ();
        }

        return DecideAction ();
    }

    BrainJudge DecideAction () {

        // Menu comes first, then the action buttons in a fixed order, so when several go down
        // together only the earliest one checked counts.
        if (FriendsInput.IsDown (FButton.Menu)) {
            return BrainJudge.SystemMenu;
        }

        var shifted = InputMapping.IsShifted ();
        var on_menu = DungeonEngine.ui?.IsItemMenuExpanded () ?? false;

        if (FriendsInput.IsDown (FButton.Hand)) {
            return InputMapping.GetJudge (FButton.Hand, shifted, on_menu);
        }

        if (FriendsInput.IsDown (FButton.Item)) {
            return InputMapping.GetJudge (FButton.Item, shifted, on_menu);
        }

        if (FriendsInput.IsDown (FButton.Foot)) {
            return InputMapping.GetJudge (FButton.Foot, shifted, on_menu);
        }

        if (FriendsInput.IsDown (FButton.Call)) {
            return InputMapping.GetJudge (FButton.Call, shifted, on_menu);
        }

        if (FriendsInput.IsDown (FButton.Help)) {
            return InputMapping.GetJudge (FButton.Help, shifted, on_menu);
        }

        if (FriendsInput.IsDown (FButton.ItemMenu)) {
            return InputMapping.GetJudge (FButton.ItemMenu, shifted, on_menu);
        }

        // 回転操作したんだから、移動しないよね
        if (shifted && FriendsInput.IsPress (FButton.Foot)) {
            return BrainJudge.Stay;
        }

        // Without the item menu, or with Rotate held, the stick walks or turns; with the menu open
        // and no Rotate it moves the item cursor. A null from either becomes Thinking.
        return !on_menu || shifted ? JudgeMove (shifted) ?? BrainJudge.Thinking : JudgeMenuMove () ?? BrainJudge.Thinking;
    }

    BrainJudge? JudgeMove (bool shifted) {

        var dir = InputMapping.DecideDirection (FriendsInput.GetAxisX (false), FriendsInput.GetAxisY (false), FriendsInput.config.UpDirection);

        // Holding UR: the first call stores UR with axisRepeat 0, each later call adds one, so the
        // fifth consecutive call reaches 4 and sets isLong.
        if (dir != null && dir == prevDir) {
            axisRepeat++;
        } else {
            axisRepeat = 0;
            prevDir = dir;
        }
        if (dir != null) {
            option.targetDir = dir;

            if (shifted) {
                return BrainJudge.Direction;
            }

            option.param.Set ("isLong", axisRepeat >= 4);
            return BrainJudge.Walk;
        }

        return null;
    }

    BrainJudge? JudgeMenuMove () {

        // Menu movement reads the axes with true rather than false; y is stored negated, so its
        // sign is the opposite of the axis reading.
        var x = FriendsInput.GetAxisX (true);
        var y = FriendsInput.GetAxisY (true);
        if (x == 0 && y == 0) {
            return null;
        }

        option.param.Set ("x", x);
        option.param.Set ("y", -y);
        return BrainJudge.ItemCursor;
    }

    /// <summary>
    /// Used while the body cannot act: holding Call or Menu does something, holding Rotate alone
    /// yields Thinking, and anything else yields Stay.
    /// </summary>
    BrainJudge DecideDownAction () {

        var shifted = InputMapping.IsShifted ();

        if (FriendsInput.IsPress (FButton.Call)) {
            return BrainJudge.Call;
        }

        if (FriendsInput.IsPress (FButton.Menu)) {
            return BrainJudge.SystemMenu;
        }

        if (shifted) {
            return BrainJudge.Thinking;
        }

        return BrainJudge.Stay;
    }
}


/// <summary>
/// Translates buttons and stick axes into judgements; holding Rotate selects each button's
/// secondary meaning.
/// </summary>
public class InputMapping {

    public static bool IsShifted () {
        return FriendsInput.IsPress (FButton.Rotate);
    }

    /// <summary>
    /// use_sub selects the secondary mapping, and on_menu switches to the item-menu table.
    /// </summary>
    public static BrainJudge GetJudge (FButton btn, bool use_sub, bool on_menu) {

        var isBasis = !use_sub;
        return !on_menu ? GetNormalJudge (btn, isBasis) : GetMenuJudge (btn, isBasis);
    }

    static BrainJudge GetNormalJudge (FButton btn, bool isBasis) {

        switch (btn) {
            case FButton.Hand:
                return isBasis ? BrainJudge.Hand : BrainJudge.Hand;
            case FButton.Foot:
                return !isBasis ? BrainJudge.Stay : BrainJudge.Foot;
            case FButton.Item:
                return !isBasis ? BrainJudge.Throwing : BrainJudge.Use;
            case FButton.Call:
                return BrainJudge.Call;
            case FButton.Help:
                return BrainJudge.Check;
            case FButton.ItemMenu:
                return !isBasis ? BrainJudge.Swap : BrainJudge.ItemMenu;
        }

        return BrainJudge.Thinking;
    }

    /// <summary>
    /// While the item menu is open, Hand, Foot, Help and ItemMenu get menu meanings, with Help
    /// giving Help instead of Check; Item and Call keep their normal meanings through
    /// GetNormalJudge.
    /// </summary>
    static BrainJudge GetMenuJudge (FButton btn, bool isBasis) {

        switch (btn) {
            case FButton.Hand:
                return !isBasis ? BrainJudge.ItemSub : BrainJudge.Give;
            case FButton.Foot:
                return !isBasis ? BrainJudge.Stay : BrainJudge.Put;
            case FButton.Help:
                return BrainJudge.Help;
            case FButton.ItemMenu:
                return !isBasis ? BrainJudge.Sort : BrainJudge.ItemMenu;
        }
        return GetNormalJudge (btn, isBasis);
    }

    /// <summary>
    /// Diagonal input maps the same for every up setting. A single axis is rotated by the
    /// configured up: x=1, y=0 gives UR when up is DL and DR otherwise. No input gives null.
    /// </summary>
    public static Direction? DecideDirection (int x, int y, Direction up) {

        if (x > 0 && y < 0) return Direction.DR;
        if (x < 0 && y < 0) return Direction.DL;
        if (x > 0 && y > 0) return Direction.UR;
        if (x < 0 && y > 0) return Direction.UL;

        if (up == Direction.DL) {
            if (x < 0) return Direction.DL;
            if (x > 0) return Direction.UR;
            if (y > 0) return Direction.UL;
            if (y < 0) return Direction.DR;
        } else {
            if (x < 0) return Direction.UL;
            if (x > 0) return Direction.DR;
            if (y > 0) return Direction.UR;
            if (y < 0) return Direction.DL;
        }
        return null;
    }
}
