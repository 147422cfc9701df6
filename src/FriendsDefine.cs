using System;
using UnityEngine;

public enum WaitTurn {
    Normal,
    Double,
    Skip,
}

public enum TileType {
    Ground,  //!< 空き地         砂
    Green,   //!< 緑地
    Grass,   //!< 緑地           草原
    Rocky,   //!< ロッキー       岩
    Sand,    //!< 砂漠           砂
    Gravel,  //!< 小石じき       小石
    Snow,    //!< 雪              
    Ice,     //!< 氷              

    StoneF,  //!< 石畳                
    StoneB,  //!< 石畳裏              
    BrickF,  //!< れんが              
    BrickB,  //!< れんが裏            

    Carpet,  //!< 絨毯                
    Road,    //!< 畳地               
    Bridge,  //!< 直線（橋）         横
    Water,   //!< 水地               
    Water2,  //!< じゃり入り水地（深） 
    Onsen,   //!< 温泉               
    Wet,     //!< 泥地               
    tmp1,    //!< ぬかるみ           

    SnowG,   //!< 雪&氷              
    DtileF, //!< 菊花
    DtileB,  //!< 菊花裏
    Hidden,  //!< 隠し通路           

    ServerF, //!< サーバールーム 表  
    ServerB, //!< サーバールーム 裏  
    ServerW1, //!< サーバーウォール1 
    ServerW2, //!< サーバーウォール2

    LandFloor,//!< 大地の床
    LandWall,//!< 大地の壁
    IceR, IceRG, TreasureG, Ironsand, Sapling, Bare,
    /// <summary>
    /// Length counts the tile kinds and is not itself a tile. Ground through Bare make 36
    /// members, so Length equals 36 and can size per-tile arrays. New tile kinds must go before it.
    /// </summary>
    Length  //!<  36総タイル種類数
}

// 状態
public enum Mode {
    Fennec,
    Araisan,
}


public enum RandomPattern {
    Stairs,
    Rooms,
}
// ゲームクリアの条件
public enum ClearState {
    None,
    SafeDown,  //!< 全員が脱出
    MainFall,  //!< 主人公だけ落ちる
    PartnerFall,  //!< 仲間だけ落ちる
    DoubleFall,//!< 2人とも落ちる（通常）
};


/// <summary>
/// With [Flags], Tool is 0, so HasFlag(Tool) is true for every value. A category with no bits set
/// reads as Tool.
/// </summary>
[Flags]
internal enum ItemCategory {
    /// <summary>
    /// To test for Tool, compare the whole value to 0 rather than masking it.
    /// </summary>
    Tool = 0,  //!< 何かを掘る等できる道具
    NotPop = 1 << 0,  //!< ポップしない
    Pocket = 1 << 1,  //!< ポケットに入る
    Friends = 1 << 2,  //!< どうぶつ
    Food = 1 << 3,  //!< 食べられる
    Fruits = 1 << 4,  //!< きのみ
    Collection = 1 << 5,  //!< スコアに入る
    Throw = 1 << 6,  //!< 投げないと効果がない
    Separate = 1 << 7,  //!< 手で区切られた位置に水平に並べて貼り付ける
    MagicBall = 1 << 8,  //!< 様々な効果をもたらすマジックボール
    Badge = 1 << 9,  //!< バッジ
    Bottle = 1 << 10,  //!< 汚かったり熱かったり危険なにおいがしたり
    Burned = 1 << 11,  //!< 焼け焦げている 食べられる
    GrowFruits = 1 << 12,  //!< 成長するフルーツ
};

public enum OptionActMode {
    WakeUp, //!<通常行動メニューで「起こす」選択肢出現
}


/// <summary>
/// Empty is 0, which is the default value of any ItemID field.
/// </summary>
public enum ItemID{
    // 食べ物 きのみ
    Empty, Araisan, Fennec, Japariman, Poisonman, Wildman, Sakeman, Fireman, Bakedman, Doubleman,  //  9
    /// <summary>
    /// Ordinals run on without a gap: the fruits take 10 to 19, right after the food items that
    /// take 0 to 9.
    /// </summary>
    RepairFruits, StaminaFruits, StrFruits,  DexFruits, IntFruits, HpFruits, SpFruits, BakedFruits, WonderFruits, EyeFruits, // 19
    
    /// <summary>
    /// The number in each trailing comment is the ordinal value. Inserting or reordering a member
    /// shifts every later ordinal, and each of those comments would then need updating.
    /// </summary>
    CoinBag,  //!< 20 きのみでないアイテム
    
    // 道具 ツール触媒
    Torch,// 21
    WoodStick,LampBottle,
    Tutinoko,
    Jaguar,  // 25
    Chameleon, Lion, Hippo, Armadillo, BrownBear, Margay, Kawauso, Alpaca, RoadRunner, RoyalPenguin, Toki, Hakase, Lycaon, White,  // 39
    Cellien,  // 40 セルリアン
    Stonellien,  Magicllien,  Mudllien,  Pitchllien,  

    // 武器 ボール
    StoneBall,  // 45
    SnowBall,  ColorBall,  PalsyBall,  NinjaBall,  LockBall,  PushBall,  DownlessBall,  PresentBall,
    // 爆弾
    HanabiBomb,  // 54
    SandstarBomb,  BlackHoleBomb,  SleepBomb,  LightBomb,  TornadeBomb,
    // 遺物
    MudBall,  // 60 泥ボール
    IronBall,  JumpBall,  RankupBall,  RankdownBall,  LuckyBall,  DrugFruits,  ExpFruits,  
    SwimFruits,  // 68 水上歩行の実
    BloodBat, //69 血のついたバット
    CleanBomb,  //70 洗い流し玉
    SmellBomb, //71 異臭みたま
    InspireBomb, //72 豪快爆弾
    EmptyBomb, //73 爆弾の形をした何か
    Warpman,//74ｗａｒｐ
    JoinOilBomb,//75 結着油
    KingNishiki, QueenNishiki,//77
}

public enum TrapID {
    Event,
    Goal,
    MineItem,
    SandstarPond,
    Binder,
    MineGoal,
    Fall,
    LowerPond,
    Warp,
    Unequip,
    Ink,
    Downless,
    TreasureStar,
    ColdGroundTrap,
    /// <summary>
    /// kCount is the number of TrapID members before it, 14 here, and is not a real trap. New traps
    /// must go before it.
    /// </summary>
    kCount,
}

/// <summary>
/// 画面エフェクトの種類
/// </summary>
public enum SpriteEffect
{
    Light,
    Vortex,
    SmellFog
}

// キャラのアニメーション動作
public enum CharaAction {
    stop,
    walk,
    sit,
    sitkeep,
    damage,
    damagekeep,
    down,
    happy,
    sleep,
    attack,
    attackkeep,
    special,
    specialkeep,
    rolling,
    give,
    givekeep,
    take,
    eat,
    footing,
    call,
    talk,
    dive,
    diveForce,
    up,
    lifted,
    liftedSad,
    hug,
    jump,
    run,
    pullKeep,
    hideKeep,
}

// キャラの状態異常など
[Flags]
public enum CharaStatus : uint {
    /// <summary>
    /// Health is 0 and means no status bits are set. Bit 0 is unused. The enum is
    /// backed by uint, so the highest shift available is 1u &lt;&lt; 31.
    /// </summary>
    Health = 0,
    StayAbove = 1u << 1,
    Strong = 1u << 2,
    ExpUp = 1u << 3,
    DoubleAction = 1u << 4,
    HalfAction = 1u << 5,
    ExpDown = 1u << 6,
    Downless = 1u << 7,
    Wild = 1u << 8,
    Poison = 1u << 9,
    Bind = 1u << 10,
    Shine = 1u << 11,
    Ghost = 1u << 12,
    Dark = 1u << 13,
    Sleep = 1u << 14,
    Drunk = 1u << 15,
    SkillLock = 1u << 16,
    Paralysis = 1u << 17,
    Weak = 1u << 18,
    HitDown = 1u << 19,
    Lucky = 1u << 20,
    GrowUp = 1u << 21,
    GrowDown = 1u << 22,
    Swimmable = 1u << 23,
    HealUp = 1u << 24,
    HealDown = 1u << 25,
    TreasureHunter = 1u << 26,
    MatatabiMember = 1u << 27,

    /// <summary>
    /// Three composite masks are built from the single bits above. A bit added to the enum belongs
    /// to none of these groups until it is listed here.
    /// </summary>
    CarryOverStatus = StayAbove | DoubleAction | HalfAction | Poison | GrowUp | GrowDown | HealUp | HealDown,
    LockableStatus = DoubleAction | Wild | Shine | Ghost | HitDown | Lucky | GrowUp | GrowDown | Swimmable | HealUp | HealDown,
    DownOverStatus = StayAbove | Bind | Shine | Ghost | GrowUp | GrowDown,
}

/// <summary>
/// The four directions are only the diagonals: up-left, up-right, down-left and down-right.
/// </summary>
public enum Direction {
    UL,
    UR,
    DL,
    DR,
}

// イベントの命令
public enum EventAction {
    Position,
    Rotate,
    Walk,
    Dash,
    Call,
    Talk,
    Question,
    Shutup,
    Pose,
    PoseEnd,
    Slide,
    Goal,
    GoalClose,
    GoalOut,
    Get,
    Follow,
    Escape,
    Wait,
    Sleep,
    Clear,
    NormalEnd,
    Curtain,
    CurtainEnd,
    CurtainSet,
    CurtainW,
    CurtainB,
    Staffroll,
    GameOver,
    GameEnd,
    CleanChara,
    CleanAll,
    RemoveBlock,
    ChangeBlock,
    ItemPut,
    TrapPut,
    Skip,
    Fall,
    Alone,
    DownPop,
    DropItem,
    Lift,
    Effect,
    Achieve,
    Put,
    Pop,
    Pops,
    CopyAttack,
    CopyTarget,
    CopyNull,
    CopyEscape,
    CopyDirty,
    CopyLift,
    CopyDestroy,
    BossAppeal,
    Cursor,
    Hug,
    HugOff,
    BringBegin,
    BringPos,
    BringWalk,
    BringEnd,
    HappyLoop,
    ResetState,
    If,
    Exit,
    BGM,
    LoadBGM,
    StopBGM,
    SE,
    FadeIn,
    FadeOut,
    PopIn,
    PopOut,
    Vanish,
    Pan,
    PanAuto,
    PanChara,
    WaitPan,
    Vib,
    Air,
    TalkAuto,
    GoalFound,
    GoalBurst,
    GoalCover,
    Init,
    Args,
}

// イベントの対象
public enum EventChara {
    System,
    Fenec,
    Araisan,
    Enemy,
    Camera,
    /// <summary>
    /// Holds the argument line of an event rather than a character.
    /// </summary>
    _ArgsLine,
}

// 入力ボタン
public enum FButton {
    OK,
    Cancel,
    Hand,
    Item,
    Foot,
    Call,
    Rotate,
    ItemMenu,
    Help,
    Menu,
}

// フィールドの環境
public enum FieldEnv {
    Random,
    Nature,
    Green,
    Wet,
    Dessert,
    Ruins,
    Park,
    Snow,
}

// ランダムダンジョンのマスの種類
public enum MetaType {
    None,
    Wall,
    WallOuter,
    Room,
    RoomEdge,
    Path,
    PathEdge,
    Abyss,
    Water,
    Bridge,
}

// 移動方法
[Flags]
public enum MoveType {
    /// <summary>
    /// Walk is 0, so a plain walker has no movement bits set. Swim and Fly can be combined.
    /// </summary>
    Walk = 0,
    Swim = 1 << 0,
    Fly = 1 << 1,
}
