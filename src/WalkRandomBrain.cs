/// <summary>
/// Takes one step in a random direction the body can enter, or stays when it cannot act, when
/// FriendsUtil.Rand (0, 10) comes out below 1, or when every neighbour is closed. Directions are
/// collected as bits, bit n for direction value n, and the int Rand extension picks one.
/// </summary>
public class WalkRandomBrain : Brain {

    protected override BrainJudge ThinkImpl () {

        var mover = Body;

        if (mover.IsDontAct) { return BrainJudge.Stay; }

        // なんか止まる
        if (FriendsUtil.Rand (0, 10) < 1) {
            return BrainJudge.Stay;
        }

        int walkable = 0;
        foreach (var dir in DirectionExt.EachDir (Direction.DL)) {
            if (IsMovable (mover, dir)) {
                walkable |= (1 << (int) dir);
            }
        }

        if (walkable == 0) { return BrainJudge.Stay; }

        option.targetDir = walkable.Rand ();
        return BrainJudge.Walk;
    }

    /// <summary>
    /// A neighbour is open only if a tile exists there, the body may move onto it and no block
    /// stands on it.
    /// </summary>
    bool IsMovable (ThinkingChara mover, Direction dir) {

        var r = mover.R + dir.R ();
        var c = mover.C + dir.C ();

        var tile = DungeonEngine.ctrl.GetTile (r, c);
        if (tile == null) { return false; }
        if (!mover.IsMovable (tile)) { return false; }
        if (DungeonEngine.ctrl.GetBlockAt (r, c) != null) { return false; }
        return true;
    }
}
