/*
 * Floating trap-part sprite drawn at the trap-cover depth, used as the goal's sliding cover.
 */
using UnityEngine;

/// <summary>
/// ゴールのカバー
/// </summary>
public class CoverParts : TrapParts {

    protected override bool IsFloatable { get => true; }
    protected override FriendsApp.ZOffsetOrder PartsOrder { get => FriendsApp.ZOffsetOrder.TrapCover; }
}
