/*
 * Contract for a character that can fight. It exposes read-only stats, a per-tile bonus,
 * achievement hooks, growth attempts and a settable DefeatedChara reference.
 */
using UnityEngine;

/// <summary>
/// 戦闘可能なキャラのインタフェース
/// </summary>
public interface IBattlable
{
    //ステータスアクセス
    int HGT { get; }
    int STR { get; }
    int DEX { get; }
    int INT { get; }
    int ATK { get; }
    int THR { get; }
    int DEF { get; }
    int LUK { get; }
    int HIT { get; }
    int AGI { get; }
    int WGT { get; }
    int Manipulation { get; } //器用度
    int Clever { get; } //賢さ
    int SelfSacrifice { get; } //自己犠牲
    int FearMind { get; }//恐怖心
    bool IsCellien { get; } //セルか
    /// <summary>
    /// Returns an integer bonus for the given tile, as computed by the implementer.
    /// </summary>
    int GetTileBonus(Tile tile);
    //実績s一通り
    void AchieveAttack(IBattlable target);
    void AchieveThrow(IBattlable target);
    void AchieveHitItem(ItemID item);
    void AchievePickUp(ItemID item);
    void Achieve(PlayerAchieve.Type type);

    void TryGrowAttack();
    void TryGrowThrow();
    void TryGrowLife();
    /// <summary>
    /// Can be both read and written, unlike the stats above.
    /// </summary>
    IBattlable DefeatedChara { get; set; }
}
