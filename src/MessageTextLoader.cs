/*
 * Turns line-based text resources into dictionaries keyed by an enum value. LoadHints reads
 * "texts/" plus the filename through FriendsUtil.LoadText, strips carriage returns and hands the
 * lines to ArraySplit. A line that starts without a tab and parses as T, ignoring case, opens a
 * new group. The lines after it become that group's strings, each with its first character dropped
 * and every backslash-n pair turned into a line break.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MessageTextLoader
{
    public static Dictionary<T, string[]> LoadHints<T>(string filename) where T : struct {
        var result = new Dictionary<T, string[]>();
        var enemyMessage = FriendsUtil.LoadText($"texts/{filename}");
        // A missing text yields an empty dictionary rather than null.
        if (enemyMessage == null) { return result; }
        return ArraySplit<T>(enemyMessage.Replace("\r", "").Split('\n'),
            (line) => {
                // Tab-indented lines are body text and never start a group; a non-tab line that
                // fails to parse is also treated as body text.
                if (line.StartsWith("\t")) { return null; }
                if (Enum.TryParse(line, true, out T id)) {
                    return (id, null);
                }
                return null;
            },
            (edit) => edit.Remove(0, 1).Replace("\\n", "\n")
            );
    }

    /// <summary>
    /// Groups lines under the key lines recognised by action, passing each body line through edit
    /// when one is given. For example, the lines key A, tab-text-1, empty, tab-text-2, key B give A
    /// with two strings and B with none.
    /// </summary>
    public static Dictionary<T, string[]> ArraySplit<T>(string[] array, Func<string, (T, string)?> action, Func<string, string> edit = null)
        where T : struct
    {
        T? key = null;
        List<string> buffer = new List<string>();
        var result = new Dictionary<T, string[]>();
        // Runs one step past the end so that the last group is flushed into the result.
        for (int i = 0; i <= array.Length; ++i)
        {
            (T, string)? new_key = null;
            if (i < array.Length)
            {
                // Empty lines and lines starting with // are skipped and never end a group.
                if (array[i].Length <= 0) { continue; }
                if (array[i].StartsWith("//")) { continue; }
                new_key = action(array[i]);
            }
            if (i >= array.Length || new_key != null) {
                if (key != null)
                {
                    // Dictionary.Add throws if the same key heads two groups.
                    result.Add(key.Value, buffer.ToArray());
                }
                // Body lines before the first key line collect under a null key and are discarded
                // when the next key clears the buffer.
                key = new_key?.Item1;
                buffer.Clear();
                if (key != null)
                {
                    // A key line may seed its group with a first string through Item2; the parser
                    // in LoadHints never does.
                    if (new_key?.Item2 != null) { buffer.Add(new_key.Value.Item2); }
                }
                continue;
            }
            if (edit != null)
            {
                buffer.Add(edit(array[i]));
            }
            else
            {
                buffer.Add(array[i]);
            }
        }
        return result;
    }
}
