/*
 * Extension method that turns a NoticeType into its text. It loads the "notices" table on first
 * use and replaces $0 with param when one is given.
 */
using System.Collections.Generic;

public static class NoticeMessage
{
    private static Dictionary<NoticeType, string[]> notices;

    public static string Message(this NoticeType type, string param = null)
    {
        if (notices == null)
            notices = MessageTextLoader.LoadHints<NoticeType>("notices");

        // Unknown types return null. Only the first string of each entry is used.
        if (!notices.ContainsKey(type)) return null;
        if (param != null) return notices[type][0].Replace("$0", param);
        else return notices[type][0];
    }
}
