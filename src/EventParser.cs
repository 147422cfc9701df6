using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class EventData
{
    public EventChara chara;
    public EventAction action;
    public string[] cmdLine;
}

public static class EventParser
{
    public static List<EventData> Load(string asset_name)
    {
        string[] lines = LoadEventLines(asset_name);
        if (lines == null) {
            return null;
        }

        return ParseEvent(lines);
    }

    public static string[] LoadEventLines(string asset_name)
    {
        string text = FriendsUtil.LoadText("events/" + asset_name);
        if (text == null) {
            Debug.LogWarning("Event asset [" + asset_name + "] is not found!");
            return null;
        }

        char[] trim_chars = { ' ', '\n', '\r' };
        // Splitting on both \n and \r turns each CRLF into an extra empty line, which ParseEvent
        // then skips.
        string[] lines = text.Trim(trim_chars).Split('\n', '\r');

        return lines;
    }

    public static List<EventData> ParseEvent(string[] lines, int offset = 0)
    {
        List<EventData> events = new List<EventData>(lines.Length - offset);

        // 改行モード用 override
        EventData command = null;
        bool omitted = false;
        for (int i = offset; i < lines.Length; ++i) {
            string line = lines[i];
            if (line.Length == 0 || line.StartsWith("//")) {
                // 空行とコメント行は無視
                continue;
            }

            if (line == "/*") {
                omitted = true;
            }
            if (omitted) {
                if (line == "*/") {
                    omitted = false;
                }
                continue;
            }

            var evt = ParseEvent(line);
            if (evt == null) {
                continue;
            }
            // タブ始まりなら override でセリフを足していく
            if (evt.chara == EventChara._ArgsLine) {
                // Continuation lines that come before any command are dropped. The leading tab is
                // stripped, and the rest of the line, inner tabs included, becomes one element.
                if (command != null) {
                    Array.Resize(ref command.cmdLine, command.cmdLine.Length + 1);
                    command.cmdLine[command.cmdLine.Length - 1] = line.Substring(1);
                }
                continue;
            }

            command = evt;
            events.Add(evt);
        }

        return events;
    }

    public static EventData ParseEvent(string line)
    {
        EventData evt = new EventData();

        evt.cmdLine = line.Split('\t');
        if (evt.cmdLine[0] == "") {
            evt.chara = EventChara._ArgsLine;
            evt.action = EventAction.Args;
            return evt;
        }

        // The prefix before the first dot selects the character and the last dot segment the
        // action, e.g. "f.X" gives Fenec with action X. A field with no dot is a System action. An
        // unrecognized prefix leaves chara at its default.
        string[] chara_action = evt.cmdLine[0].Split('.');

        if (chara_action[0] == "s" || chara_action.Length == 1) {
            evt.chara = EventChara.System;
        } else if (chara_action[0] == "f") {
            evt.chara = EventChara.Fenec;
        } else if (chara_action[0] == "a") {
            evt.chara = EventChara.Araisan;
        } else if (chara_action[0] == "e") {
            evt.chara = EventChara.Enemy;
        } else if (chara_action[0] == "cam") {
            evt.chara = EventChara.Camera;
        }

        // The match ignores case; Enum.Parse throws ArgumentException for a name not in
        // EventAction.
        evt.action = (EventAction)Enum.Parse(typeof(EventAction), chara_action[chara_action.Length - 1], true);

        return evt;
    }

}
