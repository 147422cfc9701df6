/// <summary>
/// Mine trap holding goal data whose param of 1 marks an extra goal.
/// </summary>
public class TrapMineGoal : TrapObject, IMineTrap {
    public Trap MinedGoal = new Trap { id = TrapID.Goal, found = false, param = 1 };
}
