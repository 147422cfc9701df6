/*
 * Branches an event script. The constructor takes a condition name and keeps every token after it
 * as a nested command list. When Execute finds the condition true, it parses those tokens with
 * EventParser and inserts the resulting events into the EventPlayer; otherwise nothing happens.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 条件分岐
/// </summary>
class SystemIfCmd : EventCmd, ISyncableEvent
{
    public SystemIfCmd(EventPlayer player, string[] cmdline)
    {
        this.player = player;
        // The condition name is matched without case against the nested Condition enum.
        condition = (Condition)System.Enum.Parse(typeof(Condition), cmdline[1], true);
        // Tokens from index 2 on are copied as they are; they are only parsed when the branch is
        // taken.
        commands = new string[cmdline.Length - 2];
        for (int i = 2; i < cmdline.Length; i++)
        {
            commands[i - 2] = cmdline[i];
        }
    }

    public override IEnumerator Execute()
    {
        if (IsCondition())
        {
            List<EventData> data = EventParser.ParseEvent(commands);
            player.InsertEvent(data);
        }
        return null;
    }

    bool IsCondition()
    {
        switch (condition)
        {
            case Condition.True:
                return true;

            case Condition.AliveTwo:
                // True when neither character is knocked down. A character the controller does not
                // return counts as not knocked down.
                return !(DungeonEngine.ctrl.GetFenecChara()?.IsKnockDown ?? false)
                    && !(DungeonEngine.ctrl.GetAraisanChara()?.IsKnockDown ?? false);

            case Condition.AliveOne:
                // True when exactly one of the two is knocked down: one down and one up gives
                // true, both down or both up gives false.
                return (DungeonEngine.ctrl.GetFenecChara()?.IsKnockDown ?? false)
                    != (DungeonEngine.ctrl.GetAraisanChara()?.IsKnockDown ?? false);

            // False, and any other value, never runs the branch.
            default:
                return false;
        }
    }

    EventPlayer player;
    Condition condition;
    string[] commands;

    enum Condition
    {
        False,
        True,
        AliveTwo,
        AliveOne,
    }
}
