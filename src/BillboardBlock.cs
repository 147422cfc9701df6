/*
 * Billboard block that shows its text as a system message when checked or attacked. The text comes
 * from the block data's strInfo, and each line of it becomes a separate message, parsed on first
 * use.
 */
using System.Collections;
using UnityEngine;

public class BillboardBlock : ReactableBlock
{
    string[] _messages;
    string[] Messages
    {
        get
        {
            // Parsed on first access and kept, so later changes to strInfo are not picked up.
            return _messages ?? (_messages = ParseMessages());
        }
    }

    public override bool IsCheckable { get => true; }
    public override bool IsAttackable { get => false; }

    public override IEnumerator OnChecked(ThinkingChara actor, Direction dir)
    {
        return DungeonEngine.ui.ShowSystemMessage("かんばん", Messages);
    }
    public override IEnumerator OnAttacked(ThinkingChara actor, Direction dir)
    {
        return OnChecked(actor, dir);
    }
    string[] ParseMessages()
    {
        // A null anywhere in this chain gives a single fallback message.
        var info = block?.Block?.strInfo?.Split('\n');
        if (info == null || info.Length == 0)
        {
            return new[] { "（なにも書かれていない）" };
        }

        for (int i = 0; i < info.Length; ++i)
        {
            // A literal backslash-n becomes a real line break inside one message, while an actual
            // newline in strInfo starts a new message.
            info[i] = info[i].Replace("\\n", "\n");
        }

        return info;
    }
}
