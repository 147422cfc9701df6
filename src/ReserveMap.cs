/*
 * Per-cell reservation counters. Get creates a Reserve the first time a cell is requested, so
 * callers can mark the cell Busy and Idle. ClearAll brings every counter back to idle. Negative
 * coordinates return null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class ReserveMap
{
    public IIdlingObject Get(int r, int c)
    {
        if (r < 0 || c < 0) return null;

        var key = CalcKey(r, c);
        if (!map_.ContainsKey(key)) map_[key] = new Reserve();

        return map_[key];
    }

    public void ClearAll()
    {
        foreach (var item in map_)
        {
            // Calls Idle until the count falls to 0 or below, which undoes every outstanding Busy.
            while (!item.Value.IsIdling)
                item.Value.Idle();
        }
    }

    private class Reserve : IIdlingObject
    {
        /// <summary>
        /// Counts nest, so each Busy needs a matching Idle before the cell is idle again.
        /// </summary>
        public bool IsIdling { get { return BusyCount <= 0; } }
        public int BusyCount { get; private set; }

        public void Busy() { BusyCount++; }
        public void Idle() { BusyCount--; }
    }

    private int CalcKey(int r, int c)
    {
        if (r < 0 || c < 0) return -1;
        return (r << 10) | c;
    }

    private Dictionary<int, Reserve> map_ = new Dictionary<int, Reserve>();
}
