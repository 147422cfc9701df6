/*
 * Picks values at random in proportion to integer weights. Each element stores the running total
 * of rates up to and including itself. Random returns the first element whose total exceeds the
 * drawn number.
 */
using System;
using System.Collections.Generic;

public class RateTable<T> where T : struct
{
    public int SumRate { get; private set; }
    List<Element> elements = new List<Element>();
    /// <summary>
    /// Adding rates 3 and then 5 stores bounds 3 and 8 with a SumRate of 8, so a draw of 4 selects
    /// the second value. A zero rate adds nothing.
    /// </summary>
    public void Add(int rate, T value) {
        if (rate == 0) { return; }
        SumRate += rate;
        elements.Add(new Element { rate = SumRate, value = value });
    }
    public void AddTable(RateTable<T> table) {
        foreach (var e in table.elements) {
            // The other table's bounds are shifted by this table's current total, so its weights
            // follow after the existing ones.
            elements.Add(new Element { rate = e.rate + SumRate, value = e.value });
        }
        SumRate += table.SumRate;
    }
    /// <summary>
    /// A given rate replaces the random draw. The result is null when no bound exceeds the number,
    /// as with an empty table or a rate of SumRate or more.
    /// </summary>
    public T? Random(int? rate = null) {
        var rnd = rate ?? FriendsUtil.Rand(0, SumRate);
        var elm = elements.Find(e => e.rate > rnd);
        if (elm == null) { return null; }
        return elm.value;
    }
    public void Dump() {
        int prev = 0;
        string str = "";
        foreach (var elm in elements) {
            // Each element's share is its bound minus the previous bound: bounds 3 and 8 print
            // 37.5 and 62.5.
            float percentage = 100f * (elm.rate - prev) / SumRate;
            str += percentage.ToString("F1") + string.Format(":{0}\n", elm.value);
            prev = elm.rate;
        }
        UnityEngine.Debug.Log(str + string.Format("{0}", SumRate));
    }
    class Element
    {
        public int rate;
        public T value;
    }
}
