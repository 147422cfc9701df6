/*
 * Lists the kinds of message-board messages: system and battle messages, action notices, help
 * prompts, and Talk_ lines.
 */
using UnityEngine;

//メッセージボード用
public enum MessageType
{
    System, EventTalk, TileItem, Battle, OnLiftOn, OnLiftOff, OnGive, OnSwapPos,
    OnDamage, OnRecover, OnDown, OnDownPartner, OnPullJoin,
    OnEvent, Talk_WakeUp, Search,
    Help, HelpWait, HelpDown, HelpAnger, HelpDark, HelpDrunk, HelpHunger,
    Give, Got, GiveUp, SoonJoin, Cheer, Present,
    FullPocket, Thank, ThankWake, ThankDirty, ThankKnown,
    Bind, FallOut, FallJoin, FallJoined,
    FallForce, Sleeping, WakeUp, DenyLift,
    FoundGoal,
    Booing, Take,
    GoAhead,
    Talk_Begin, Talk_NoFriends, Talk_Enemy, Talk_Step, Talk_Hungry, Talk_Lift, Talk_LiftRest, Talk_Cheer,
    Talk_Dig, Talk_Wash, Talk_Goal, Talk_Dark,
    /// <summary>
    /// The Talk_Achieve names match a subset of PlayerAchieve.Type members, in a different order;
    /// Attack, Throw, DefeatEnemy and EatFood have no entry.
    /// </summary>
    Talk_AchieveCritical,
    Talk_AchieveFindGhost,
    Talk_AchieveFindLamp,
    Talk_AchieveFindEnemy,
    Talk_AchievePickupItem,
    Talk_AchievePickUpJapariman,
    Talk_AchievePickUpFruits,
    Talk_AchievePickUpBadge,
    Talk_AchievePickUpCoin,
    Talk_AchieveDamageHanabi,
    Talk_AchieveDamageStone,
    Talk_AchieveDamageLand,
    Talk_AchieveKnockBack,
    Talk_AchieveFallDown,
    Talk_AchieveFallJoin,
    Talk_Hot, Talk_Cold,
    Talk_WaterWalk,
    Talk_WaterAlert,
    Talk_AbyssAlert,
    Talk_PoisonStatus,
    Talk_DrunkStatus,
    Talk_DarkStatus,
    Talk_WildStatus,
    Talk_HurryUp0,
    Talk_HurryUp1,
    /// <summary>
    /// These four Talk_FennecMode entries match the four FennecMode members of PlayerAchieve.Type
    /// by name.
    /// </summary>
    Talk_FennecModeStart,
    Talk_FennecModeEncount,
    Talk_FennecModeEncount2,
    Talk_FennecModeLast,
}
