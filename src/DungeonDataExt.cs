/*
 * Prints any class instance to the Unity console as pretty-printed JsonUtility JSON.
 */
using UnityEngine;

public static class DungeonDataExt
{
    public static void DumpJson<T>(this T D) where T : class
    {
        Debug.Log(JsonUtility.ToJson(D, true));
    }
}
