/*
 * Places a trap at a grid cell. The constructor parses the row, column and trap id, then reads
 * optional flags into a Trap record. Execute creates the trap object through TrapFactory and hands
 * it to the controller to put at the cell.
 */
using System;
using System.Collections;

/// <summary>
/// トラップ設置
/// </summary>
class TrapPutCmd : EventCmd, ISyncableEvent
{
    public TrapPutCmd(string[] cmdline)
    {
        r = int.Parse(cmdline[1]);
        c = int.Parse(cmdline[2]);
        // The trap name is matched without case.
        TrapID id = (TrapID)Enum.Parse(typeof(TrapID), cmdline[3], true);

        bool found = false;
        int param = 0;
        string info = "";

        // Options after token 3 may come in any order. "found" sets the flag, "param=N" sets the
        // integer and "info=S" sets the text. Unknown tokens are ignored, and a later duplicate
        // overwrites an earlier one.
        for (int i = 4; i < cmdline.Length; i++)
        {
            if (cmdline[i] == "found")
            {
                found = true;
            }
            else if (cmdline[i].StartsWith("param="))
            {
                // Split takes only the text between the first and second '=', so "info=a=b" gives
                // "a".
                param = int.Parse(cmdline[i].Split('=')[1]);
            }
            else if (cmdline[i].StartsWith("info="))
            {
                info = cmdline[i].Split('=')[1];
            }
        }

        trap = new Trap
        {
            id      = id,
            found   = found,
            param   = param,
            strInfo = info,
        };
    }

    public override IEnumerator Execute()
    {
        var trapObj = TrapFactory.Instance.CreateTrap(trap);
        DungeonEngine.ctrl.TryPut(trapObj, r, c, false);
        return null;
    }

    private int r;
    private int c;
    private Trap trap;
}
