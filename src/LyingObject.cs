using UnityEngine;

/// <summary>
/// 地面のオブジェクト。
/// </summary>
public class LyingObject : QuarterObject
{
    /// <summary>
    /// 発見イベント アイテムを拾う
    /// </summary>
    /// <param name="founder">発見者</param>
    /// <returns>発見イベントを処理したらtrue、何もしなかったらfalse</returns>
    public virtual bool OnBeFound (ThinkingChara founder)
    {
        // By default a ground object ignores being found.
        return false;
    }
}
