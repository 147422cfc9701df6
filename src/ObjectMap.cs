/*
 * Grid lookup holding at most one QuarterObject per row and column, keyed by packing both into one
 * int. Set stores an object at its own R and C unless overrides are given, and replaces any
 * previous occupant. Negative coordinates are ignored by Set and Get.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class ObjectMap<T> where T : QuarterObject
{
    public int Count { get { return map_.Count; } }

    public void Set(T obj, int? r = null, int? c = null)
    {
        var key = CalcKey(r ?? obj.R, c ?? obj.C);
        if (key < 0) return;

        map_[key] = obj;
    }

    public T Get(int r, int c)
    {
        var key = CalcKey(r, c);
        if (key < 0) return default;
        if (!map_.TryGetValue(key, out var obj)) return default;

        return obj;
    }

    /// <summary>
    /// Removes the entry only if this object still sits at its current R and C. An entry stored at
    /// an earlier position is left in place.
    /// </summary>
    public void Clear(T obj)
    {
        var key = CalcKey(obj.R, obj.C);
        if (map_.TryGetValue(key, out var current) && current == obj) map_.Remove(key);
    }

    public void Clear(int r, int c)
    {
        var key = CalcKey(r, c);
        map_.Remove(key);
    }

    public bool IsAnyExists(int r, int c)
    {
        return Get(r, c) != null;
    }

    private int CalcKey(int r, int c)
    {
        if (r < 0 || c < 0) return -1;
        // The row goes in the upper bits and the column in the low 10 bits, so r 3, c 5 gives
        // 3077. Columns must stay below 1024 for keys to stay distinct.
        return (r << 10) | c;
    }

    public void ForEach(Action<T> action)
    {
        foreach (var item in map_) action(item.Value);
    }

    public void ForEach(Action<T, int, int> action)
    {
        // Unpacks each key back into row and column for the callback.
        foreach (var item in map_) action(item.Value, item.Key >> 10, item.Key & 0x3ff);
    }

    /// <summary>
    /// Returns the first match in dictionary order, or null.
    /// </summary>
    public T Find(Func<T, bool> func)
    {
        foreach (var item in map_)
        {
            if (func(item.Value))
                return item.Value;
        }
        return default(T);
    }

    private Dictionary<int, T> map_ = new Dictionary<int, T>();
}
