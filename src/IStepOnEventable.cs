/*
 * Lets a stage object run an event for a PlayerChara as an IEnumerator coroutine.
 */
using System.Collections.Generic;
using UnityEngine;

/// 各ベースのステージイベントの独自実装IFで呼ぶ用
public interface IStepOnEventable
{
    System.Collections.IEnumerator FireEvent(PlayerChara target, bool isFirst = false, bool force = false);
}
