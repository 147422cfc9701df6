using UnityEngine;

// スタックバーの情報("アイテムを拾った" とか)
public enum NoticeType {
    /// <summary>
    /// NotImplement takes value 0, so it is the default value of a NoticeType field.
    /// </summary>
    NotImplement,
    GetItem,       // アイテムを手に入れた
    FullPocket,    // アイテムを拾えなかった
    FullPocketLift,
    GiveItem,      // アイテムをゲットした
    FoundItem,     // アイテムを見つけた
    FoundButFull,  // アイテムを見つけたけどポケットがいっぱい
    FoundGoal,     // ゴールを見つけた
    ExchangeItem,  // 仲間からアイテムをもらった
    BrokenItem,    // アイテムが壊れた
    NoDigged,      // 地面が掘れなかった
    ItemWashed,    // 洗い終わった
    ItemCleaned,   // きれいにした
    ItemMelt,      // 溶けた
    ItemDirty,     // 汚れた
    /// <summary>
    /// Members without a comment sit between related entries. Appending new ones at the end keeps
    /// the existing values.
    /// </summary>
    ItemAllWashed,
    ItemPoisonman,
    ItemWhite,
    ItemMinus,
    ItemMud,       // 泥ボールを当てた
    SoloGoal,      // ひとり脱出
    AfraidGoal,    // 不安そうに脱出
    BindTrap,      // 張り付いて逃げれなくなった
    BindRelease,   // 張り付きの効果が切れた
    FallTrapFound, // 落とし穴を見つけた
    TrapAvoid,     // トラップを避けた
    DeepDown,
    FallDown,      // 落ちた
    StayAbove,     // あがってきた
    Hungry,        // おなかが減った
    HungryAlert,   // 空腹注意
    CurseOn,       // 呪われた
    CurseOff,      // 呪いが解けた
    DirtyBottle,
    AfraidOfFire,
    EnemyFocused,  // 敵に注目した
    GameOver,      // げーむおーばー
    AloneOver,
    SetKnown,
    SetAllKnown,
    JoinItem,      // アイテムが結着した
    UnequipBadge,  // バッジを装備から外した
}
