using UnityEngine;
using System.Collections;

/// <summary>
/// プレイヤーがコマンドとして選択できる行動
/// </summary>
public interface IActionCommand
{
    /// <summary>
    /// パレット上の表示をする文字列
    /// </summary>
    string Name { get; }
    /// <summary>
    /// 1ターンを消費する技か否か
    /// </summary>
    bool UseTurn { get; }
    /// <summary>
    /// 使用可能かどうか
    /// </summary>
    bool CanDo(ThinkingChara actor, ActionContext context);
    /// <summary>
    /// この技を使用
    /// </summary>
    IEnumerator Fire(ThinkingChara actor, ActionContext context);
}
