/*
 * Chooses and resolves the lines player characters speak. RandomTalk picks a MessageType in two
 * stages. First, a pending achievement wins in a fixed priority order. Otherwise it draws at
 * random from a pool built from environment, surrounding tiles, status ailments, turn state, mode
 * progress and level kind. Message turns a type into text using a static table that is loaded once
 * and shared by all calls; each entry holds two tab-split lines.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// フレンズの会話に必要な要素
/// </summary>
public static class FriendsTalk
{
    /// <summary>
    /// Non-talk types and types missing from the table both return "......".
    /// </summary>
    static public string Message(this PlayerChara chara, MessageType type, bool isFirst = false)
    {
        if(!type.IsTalk())
        {
            return "......";
        }

        // The table loads on the first call only, and later calls reuse the static field.
        if(talks == null)
        {
            talks = new Dictionary<MessageType, (string[] A, string[] F)>();
            var src_talks = MessageTextLoader.LoadHints<MessageType>("talks");
            foreach(var pair in src_talks)
            {
                // Entries without exactly two lines are skipped, so their type falls through to
                // the "......" result below.
                if(pair.Value.Length == 2)
                {
                    // The first line becomes A and the second becomes F; each needs at least two
                    // tab-separated pieces, because index 1 is read below.
                    var au = pair.Value[0].Split('\t');
                    var fe = pair.Value[1].Split('\t');
                    talks.Add(pair.Key, (au, fe));
                }
            }
        }

        if(!talks.ContainsKey(type))
        {
            return "......";
        }

        // The lookup crosses the arrays: a FriendsFenec opens with A[0] and follows up with F[1],
        // while any other chara opens with F[0] and follows up with A[1].
        if(chara is FriendsFenec)
        {
            if(isFirst)
            {
                return talks[type].A[0];
            }
            return talks[type].F[1];
        }
        else
        {
            if (isFirst)
            {
                return talks[type].F[0];
            }
            return talks[type].A[1];
        }
    }

    /// <summary>
    /// Cache keyed by MessageType that stays null until the first Message call.
    /// </summary>
    static Dictionary<MessageType, (string[] A, string[] F)> talks = null;

    // Hintを抜いたデフォルトの発言候補
    static readonly MessageType[] BaseMaggages = new MessageType[]
    {
        // 探検ハラハラ発言ではないもの
        MessageType.Talk_Begin,
        MessageType.Talk_NoFriends,
        MessageType.Talk_Enemy,
    };

    // 本当はHint指定でしか出会わないようにしたいが会話が続かなくてかわいそうなので抜いてる
    static readonly MessageType[] HintMaggages = new MessageType[]
    {
        MessageType.Talk_Step,
        MessageType.Talk_Hungry,
        MessageType.Talk_Lift,
        MessageType.Talk_LiftRest,
        MessageType.Talk_Cheer,
        MessageType.Talk_Dig,
        MessageType.Talk_Wash,
    };

    /// <summary>
    /// Achievements are checked in a fixed order, and the first TryFired that succeeds returns at
    /// once, so later checks are not reached on that call.
    /// </summary>
    static public MessageType RandomTalk(this PlayerChara chara)
    {
        if (chara.Achieves.TryFired(PlayerAchieve.Type.Critical))
        {
            return MessageType.Talk_AchieveCritical;
        }
        if (chara.Achieves.TryFired(PlayerAchieve.Type.FindGhost))
        {
            return MessageType.Talk_AchieveFindGhost;
        }
        if (chara.Achieves.TryFired(PlayerAchieve.Type.FindLamp))
        {
            return MessageType.Talk_AchieveFindLamp;
        }
        if (chara.Achieves.TryFired(PlayerAchieve.Type.FindEnemy))
        {
            return MessageType.Talk_AchieveFindEnemy;
        }
        if (chara.Achieves.TryFired(PlayerAchieve.Type.PickupItem))
        {
            return MessageType.Talk_AchievePickupItem;
        }
        if (chara.Achieves.TryFired(PlayerAchieve.Type.PickUpJapariman))
        {
            return MessageType.Talk_AchievePickUpJapariman;
        }
        if (chara.Achieves.TryFired(PlayerAchieve.Type.PickUpFruits))
        {
            return MessageType.Talk_AchievePickUpFruits;
        }
        if (chara.Achieves.TryFired(PlayerAchieve.Type.PickUpBadge))
        {
            return MessageType.Talk_AchievePickUpBadge;
        }
        if (chara.Achieves.TryFired(PlayerAchieve.Type.PickUpCoin))
        {
            return MessageType.Talk_AchievePickUpCoin;
        }
        if (chara.Achieves.TryFired(PlayerAchieve.Type.DamageHanabi))
        {
            return MessageType.Talk_AchieveDamageHanabi;
        }
        if (chara.Achieves.TryFired(PlayerAchieve.Type.DamageStone))
        {
            return MessageType.Talk_AchieveDamageStone;
        }
        if (chara.Achieves.TryFired(PlayerAchieve.Type.DamageLand))
        {
            return MessageType.Talk_AchieveDamageLand;
        }
        if (chara.Achieves.TryFired(PlayerAchieve.Type.KnockBack))
        {
            return MessageType.Talk_AchieveKnockBack;
        }
        if (chara.Achieves.TryFired(PlayerAchieve.Type.FallDown))
        {
            return MessageType.Talk_AchieveFallDown;
        }
        if (chara.Achieves.TryFired(PlayerAchieve.Type.FallJoin))
        {
            return MessageType.Talk_AchieveFallJoin;
        }
		
		// This local shadows the static table and serves only as the candidate pool for the draw.
		var talks = new List<MessageType>();

        // 環境発言
        if (FriendsData.CurrentEnv == FieldEnv.Dessert)
        {
            talks.Add(MessageType.Talk_Hot);
        }
        else if(FriendsData.CurrentEnv == FieldEnv.Snow)
        {
            talks.Add(MessageType.Talk_Cold);
        }

        var x = chara.R;
        var y = chara.C;
        bool isHitWater = false;
        bool isNearWater = false;
        bool hasPit = false;
        // Scans the 3x3 block centred on (R, C); tiles that fail Unity's bool check are skipped.
        for (int i = -1; i <= 1; i++)
        {
            for (int j = -1; j <= 1; j++)
            {
                var tile = DungeonEngine.ctrl.GetTile(x + i, y + j);
                if (tile)
                {
                    if(tile.Type == TileType.Water)
                    {
                        // Only the centre tile sets isHitWater, but it also sets isNearWater, so
                        // standing in water can add both lines.
                        if (i == 0 && j == 0)
                        {
                            isHitWater = true;
                        }
                        isNearWater = true;
                    }

                    // Any tile in the block with height 0 or below, the centre included, counts as
                    // a pit.
                    if(tile.height <= 0)
                    {
                        hasPit = true;
                    }
                }
            }
        }

        // 状況発言
        if(isHitWater && !chara.MoveType.HasFlag(MoveType.Swim))
        {
            talks.Add(MessageType.Talk_WaterWalk);
        }
        if (isNearWater)
        {
			talks.Add(MessageType.Talk_WaterAlert);
        }
        if (hasPit)
        {
			talks.Add(MessageType.Talk_AbyssAlert);
        }

        // 異常発言
        if (chara.IsPoison)
        {
            talks.Add(MessageType.Talk_PoisonStatus);
        }
        if (chara.IsDrunk)
        {
            talks.Add(MessageType.Talk_DrunkStatus);
        }
        if (chara.IsDark)
        {
            talks.Add(MessageType.Talk_DarkStatus);
        }
        if (chara.IsWild)
        {
            talks.Add(MessageType.Talk_WildStatus);
        }

        // 共通装飾発言
        if (DungeonEngine.ctrl.IsTurnOver)
        {
            // Both variants go into the pool, so a turn overrun gives hurry lines double weight in
            // the draw.
            talks.Add(MessageType.Talk_HurryUp0);
            talks.Add(MessageType.Talk_HurryUp1);
        }

        // The latest stage reached wins, in the order Last, Encount2, Encount, Start. Reaching
        // Start replaces the base lines with a start line plus Talk_Goal, and with no stage
        // reached the base lines are used.
        if(FriendsData.Mode == Mode.Fennec)
        {
            if (chara.Achieves.Count(PlayerAchieve.Type.FennecModeLast) > 0)
            {
                talks.Add(MessageType.Talk_FennecModeLast);
            }
            else if (chara.Achieves.Count(PlayerAchieve.Type.FennecModeEncount2) > 0)
            {
                talks.Add(MessageType.Talk_FennecModeEncount2);
            }
            else if (chara.Achieves.Count(PlayerAchieve.Type.FennecModeEncount) > 0)
            {
                talks.Add(MessageType.Talk_FennecModeEncount);
            }
            else if (chara.Achieves.Count(PlayerAchieve.Type.FennecModeStart) > 0)
            {
                talks.Add(MessageType.Talk_FennecModeStart);
                talks.Add(MessageType.Talk_Goal);
            }
            else
            {
                talks.AddRange(BaseMaggages);
            }
        }
        else
        {
            talks.AddRange(BaseMaggages);
        }

        // 環境ヒント発言
        if (FriendsData.IsRandomGeneratedLevel)
        {
            // Hint lines join the pool only on random-generated levels, and Talk_Dark only when
            // environment light is below 1.
            talks.AddRange(HintMaggages);

            if(DungeonEngine.ctrl.GetEnvLight() < 1)
            {
                talks.Add(MessageType.Talk_Dark);
            }
        }

        // ランダム実行
        var index = FriendsUtil.Rand(0, talks.Count);
        return talks[index];
    }
}
