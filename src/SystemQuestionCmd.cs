/*
 * Shows a two-choice question window. When a choice is made, the command list tied to that choice
 * is parsed and inserted into the EventPlayer. The constructor splits the command line into the
 * message, two angle-bracketed button titles and the commands that follow each title.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 選択肢ウィンドウ表示
/// </summary>
class SystemQuestionCmd : EventCmd
{
    public SystemQuestionCmd(EventPlayer player, string[] cmdline)
    {
        this.player = player;
        msg = cmdline[1];
        // 2: Yes, 2+1~: yes
        // [i]: No, [i]+1~: no
        const int r = 2;
        // Finds the first token after the yes title that is wholly wrapped in angle brackets; that
        // token is the no title.
        int i = System.Array.FindIndex(cmdline, r + 1, s => System.Text.RegularExpressions.Regex.Matches(s, @"^<.+>$").Count > 0);

        // Substring drops the first and last characters, which are the brackets.
        okTitle = cmdline[r].Substring(1, cmdline[r].Length - 2);
        cancelTitle = cmdline[i].Substring(1, cmdline[i].Length - 2);

        // For example, "q Go? <Yes> a b <No> c" gives i = 5, yes commands {"a","b"} and no
        // commands {"c"}.
        okCmd = new string[i - r - 1];
        cancelCmd = new string[cmdline.Length - i - 1];
        System.Array.Copy(cmdline, r + 1, okCmd, 0, i - r - 1);
        System.Array.Copy(cmdline, i + 1, cancelCmd, 0, cmdline.Length - i - 1);
    }

    public override IEnumerator Execute()
    {
        // Each callback parses its own command list only when that choice is picked.
        yield return DungeonEngine.ui.Question("", msg, okTitle, () =>
        {
            var data = EventParser.ParseEvent(okCmd);
            player.InsertEvent(data);
        }, cancelTitle, () =>
        {
            var data = EventParser.ParseEvent(cancelCmd);
            player.InsertEvent(data);
        });
    }

    EventPlayer player;
    string msg;
    string okTitle;
    string cancelTitle;
    string[] okCmd;
    string[] cancelCmd;
}
