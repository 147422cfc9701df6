/*
 * Stores a clamped stat as integers scaled by 100 and exposes whole numbers rounded up. Fractional
 * additions therefore accumulate without showing partial points.
 */
using System;
using UnityEngine;

/// <summary>
/// ステータス値
/// </summary>
[System.Serializable]
public class ParamValue
{
    [SerializeField] int valueRaw = 0;
    [SerializeField] int maxRaw = 0;
    
    public int Value
    {
        get => ToNum(valueRaw);
        // The setter clamps to 0..maxRaw, which is why Reset assigns Max before Value.
        set => valueRaw = Mathf.Clamp(ToRaw(value), 0, maxRaw);
    }
    public int Max
    {
        get => ToNum(maxRaw);
        private set => maxRaw = ToRaw(value);
    }

    static readonly int kPrec = 100;
    static int ToRaw(float v) => Mathf.CeilToInt(v * kPrec);
    /// <summary>
    /// Both conversions round up. ToRaw(0.004) gives 1, and ToNum reads raw 1 as 1, raw 100 as 1
    /// and raw 101 as 2; zero stays 0.
    /// </summary>
    static int ToNum(int r) => (r + kPrec - 1) / kPrec;

    public ParamValue(int value)
    {
        Reset(value);
    }

    public void Reset(int value)
    {
        Max = value;
        Value = value;
    }

    public void Add(float value)
    {
        valueRaw = Mathf.Clamp(valueRaw + ToRaw(value), 0, maxRaw);
    }

    public void AddMax(int value, int min = 0, int max = 200)
    {
        AddMaxf(value, min, max);
    }

    /// 最大値の上昇量から現在値の上昇量を決める
    public void AddMaxf(float value, float min = 0, float max = 200)
    {
        var beforeMax = Max;
        // The new max is clamped to min..max in whole units. The current value rises by the
        // increase in displayed Max and never drops. For example, Max 10 plus 2.5 gives raw 1250,
        // read as 13, so the value gains 3 (raw 300).
        maxRaw = ToRaw(Mathf.Clamp(maxRaw / (float)kPrec + value, min, max));
        Add(Mathf.Max(0, Max - beforeMax));
    }

    public void Recovery()
    {
        valueRaw = maxRaw;
    }

    /// <summary>
    /// Compares rounded values, so raw 901 out of 1000 already counts as max (10 vs 10).
    /// </summary>
    public bool IsMax => Max <= Value;
}
