/*
 * Builds staff-roll commands for the UI. A parsed command line gives an optional duration, an
 * optional "overlay" flag, a title and name blocks. The curtain variants show an empty roll for
 * 1.5 seconds or close the roll. Each Execute yields the UI coroutine, so the event waits for it.
 */
using System.Collections;

/// <summary>
/// スタッフロール表示
/// </summary>
class SystemStaffrollCmd : EventCmd
{
    public SystemStaffrollCmd(string[] cmdline)
    {
        // index walks past the optional tokens, so the title is wherever the first remaining token
        // sits.
        int index = 1;

        float sec;
        // A leading number is taken as the duration; otherwise sec stays 2.
        if (float.TryParse(cmdline[index], out sec))
        {
            this.sec = sec;
            index++;
        }

        if (cmdline[index] == "overlay")
        {
            overlay = true;
            index++;
        }

        if (cmdline.Length > index)
        {
            title = cmdline[index];
            // Each later token becomes one name block, and blocks are joined by a blank line. For
            // example, "3 overlay Title A B" gives sec 3, overlay on, title "Title" and names
            // "A\n\nB". names starts as null, so the first block gets no separator.
            for (int i = index + 1; i < cmdline.Length; i++)
            {
                if (names != null)
                {
                    names += "\n\n";
                }
                names += cmdline[i].Replace("\\n", "\n");
            }
        }
    }

    public override IEnumerator Execute()
    {
        yield return DungeonEngine.ui.ShowStaffroll(title, names, sec, overlay);
    }

    bool overlay;
    string title;
    string names;
    float sec = 2f;
}

/// <summary>
/// 緞帳表示
/// </summary>
class SystemCurtainCmd : EventCmd
{
    public override IEnumerator Execute()
    {
        // Empty title and names with a 1.5 second duration and no overlay.
        yield return DungeonEngine.ui.ShowStaffroll("", "", sec, false);
    }

    float sec = 1.5f;
}

/// <summary>
/// 緞帳演出終了
/// </summary>
class SystemCurtainEndCmd : EventCmd
{
    public override IEnumerator Execute()
    {
        yield return DungeonEngine.ui.CloseStaffroll();
    }
}
