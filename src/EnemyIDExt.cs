/*
 * Maps an enemy's family and level to its fixed game data: names, starting stats and status, stat
 * modifiers, movement, sight, AI parameters, special acts, drops, starting item, tile bonuses and
 * list order. Every method is a stateless extension on EnemyID or EnemyFamily, mostly a switch on
 * family and then on level. In most level switches, default shares the case 0 label, so an
 * unlisted level gets the level-0 entry. DefaultParameter is where methods combine: it takes
 * DefaultStatus and ORs in Sleep when the random IsDefaultSleep says so. SetupSubAbilities
 * registers a family's special-act command, and SetupSpecialAct fills that act's JudgeParam
 * values. IsBoss feeds both MaxLevel and IsRankupAble.
 */
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// Holds only static extension methods and no fields, so every result depends only on the passed
/// id, family or tile, except for the random draw in IsDefaultSleep.
/// </summary>
public static class EnemyIDExt {
  /// <summary>
  /// Returns the family's type label. CopyKing's label is also reused as its individual name by the
  /// EnemyID overload below.
  /// </summary>
  public static string Name(this EnemyFamily family) {
    switch (family) {
    case EnemyFamily.Bomb:  return "タマノリタイプ";
    case EnemyFamily.Copy:  return "ヒトタイプ";
    case EnemyFamily.Dirty: return "ドロタイプ";
    case EnemyFamily.Dragon:return "ドラゴンタイプ";
    case EnemyFamily.Drop:  return "ツボタイプ";
    case EnemyFamily.Feather:return "飛行タイプ";
    case EnemyFamily.Fish:  return "さかなタイプ";
    case EnemyFamily.Ghost: return "オバケタイプ";
    case EnemyFamily.Heavy: return "岩石タイプ";
    case EnemyFamily.Lamp:  return "カボチャタイプ";
    case EnemyFamily.Pitcher:return "イシナゲタイプ";
    case EnemyFamily.Push:  return "バルーンタイプ";
    case EnemyFamily.Status:return "マギータイプ";
    case EnemyFamily.Tackle:return "ローリングタイプ";
    case EnemyFamily.Zako:  return "ノーマルタイプ";
    case EnemyFamily.CopyKing: return "アナのヌシ";
    }
    // Reached only for a family that none of the cases name.
    return "";
  }
  /// <summary>
  /// Picks the name by family and then by level. Because default shares the case 0 label, a level
  /// such as 7 or -2 gets the level-0 name. Copy also accepts level -1, the same id IsBoss treats
  /// as a boss. CopyKing has no level table and returns its family label.
  /// </summary>
  public static string Name(this EnemyID id) {
    switch (id.family) {
    case EnemyFamily.Bomb:
      switch (id.level) {
      default:
      case 0: return "タマノリアン";
      case 1: return "ボールライダー";
      case 2: return "ボムキャリアー";
      case 3: return "スフィアセーバー";
      }
    case EnemyFamily.Copy:
      switch (id.level) {
      case -1: return "ニセアライさん";
      default:
      case 0: return "コピリアン";
      case 1: return "コピリアン2";
      case 2: return "コピリアン3";
      case 3: return "コピリアン4";
      }
    case EnemyFamily.Dirty:
      switch (id.level) {
      default:
      case 0: return "ドロリアン";
      case 1: return "ドロポイズン";
      case 2: return "ドロクリーン";
      case 3: return "ドロブレイク";
      }
    case EnemyFamily.Dragon:
      switch (id.level) {
      default:
      case 0: return "ドラゴリアン";
      case 1: return "ドラゴブルー";
      case 2: return "ドラゴレッド";
      case 3: return "ドラゴールド";
      }
    case EnemyFamily.Drop:
      switch (id.level) {
      default:
      case 0: return "ツボリアン";
      case 1: return "ハンマポット";
      case 2: return "アイアンポット";
      case 3: return "アイテムガード";
      }
    case EnemyFamily.Feather:
      switch (id.level) {
      default:
      case 0: return "とびセルリアン";
      case 1: return "フライボール";
      case 2: return "ツインカッター";
      case 3: return "レッドフェザー";
      }
    case EnemyFamily.Fish:
      switch (id.level) {
      default:
      case 0: return "うおリアン";
      case 1: return "うおソルジャー";
      case 2: return "うおジェネラル";
      case 3: return "うおマスター";
      }
    case EnemyFamily.Ghost:
      switch (id.level) {
      default:
      case 0: return "バケリアン";
      case 1: return "ゴースト";
      case 2: return "スプーキー";
      case 3: return "スピリット";
      }
    case EnemyFamily.Heavy:
      switch (id.level) {
      default:
      case 0: return "いわリアン";
      case 1: return "ヘビーロック";
      case 2: return "ルビーホルダー";
      case 3: return "こうせきキング";
      }
    case EnemyFamily.Lamp:
      switch (id.level) {
      default:
      case 0: return "カボチャリアン";
      case 1: return "カボチャライト";
      case 2: return "カエンカボチャ";
      case 3: return "ヌークカボチャ";
      }
    case EnemyFamily.Pitcher:
      switch (id.level) {
      default:
      case 0: return "イシナゲ";
      case 1: return "ユキナゲ";
      case 2: return "イシナゲエース";
      case 3: return "イシナゲゴッド";
      }
    case EnemyFamily.Push:
      switch (id.level) {
      default:
      case 0: return "バルーン";
      case 1: return "キバルーン";
      case 2: return "ババルーン";
      case 3: return "シルバルーン";
      }
    case EnemyFamily.Status:
      switch (id.level) {
      default:
      case 0: return "マギーメツキ";
      case 1: return "マギーオモシ";
      case 2: return "マギーネカシ";
      case 3: return "マギーメイテイ";
      }
    case EnemyFamily.Tackle:
      switch (id.level) {
      default:
      case 0: return "ロールリアン";
      case 1: return "タックルドーナツ";
      case 2: return "アイスホイール";
      case 3: return "まおうのゆびわ";
      }
    case EnemyFamily.Zako:
      switch (id.level) {
      default:
      case 0: return "ザコリアン";
      case 1: return "ザコストロング";
      case 2: return "スーパーザコ";
      case 3: return "ザコレジェンド";
      }
    case EnemyFamily.CopyKing: return id.family.Name();
    }
    return "";
  }
  /// <summary>
  /// Builds the starting parameters. The status comes from DefaultStatus, with Sleep added when
  /// IsDefaultSleep returns true. All other values come from one Make call chosen by family and
  /// level. Because IsDefaultSleep draws randomly for most families, two calls for the same id can
  /// differ, but only in the Sleep flag.
  /// </summary>
  public static CharaParameter DefaultParameter(this EnemyID id) {
    CharaStatus status = id.DefaultStatus();
    // Must run before the switch because every Make call below takes this status. The |= keeps any
    // flag DefaultStatus set, such as DoubleAction or Ghost.
    if (id.IsDefaultSleep()) {
      status |= CharaStatus.Sleep;
    }
    switch (id.family) {
    case EnemyFamily.Bomb:
      switch (id.level) {
      default:
      // Each row passes seven numbers, then the computed status and a move type. The Bomb rows
      // differ only in their first four numbers.
      case 0: return CharaParameter.Make(12, 8, 2, 4, 0, 0, 2, status, MoveType.Walk);
      case 1: return CharaParameter.Make(17, 10, 3, 7, 0, 0, 2, status, MoveType.Walk);
      case 2: return CharaParameter.Make(52, 17, 5, 13, 0, 0, 2, status, MoveType.Walk);
      case 3: return CharaParameter.Make(80, 27, 8, 16, 0, 0, 2, status, MoveType.Walk);
      }
    // Only levels -1, 0 and 1 are listed here, so any other Copy level, 2 and 3 included, gets the
    // level-0 row. MaxLevel returns 1 for non-boss Copy.
    case EnemyFamily.Copy: // 1:
      switch (id.level) {
      // The level -1 Copy, which IsBoss treats as a boss, has its own row with nonzero fifth and
      // sixth values.
      case -1: return CharaParameter.Make(84, 20, 20, 10, 10, 2, 2, status, MoveType.Walk); // ニセアライさん
      default:
      case 0: return CharaParameter.Make(23, 10, 1, 6, 0, 0, 2, status, MoveType.Walk);
      case 1: return CharaParameter.Make(43, 14, 1, 8, 0, 0, 2, status, MoveType.Walk);
      }
    case EnemyFamily.Dirty: // 2:27 default(50, 100)
      switch (id.level) {
      default:
      case 0: return CharaParameter.Make(9, 4, 2, 2, 0, 0, 2, status, MoveType.Walk);
      case 1: return CharaParameter.Make(18, 11, 2, 6, 0, 0, 2, status, MoveType.Walk);
      case 2: return CharaParameter.Make(42, 23, 2, 12, 0, 0, 2, status, MoveType.Walk);
      case 3: return CharaParameter.Make(62, 29, 2, 14, 0, 0, 2, status, MoveType.Walk);
      }
    case EnemyFamily.Dragon: // 3:14 default(75, 100)
      switch (id.level) {
      default:
      case 0: return CharaParameter.Make(46, 22, 8, 11, 0, 2, 2, status, MoveType.Walk);
      case 1: return CharaParameter.Make(78, 26, 8, 13, 0, 2, 2, status, MoveType.Walk);
      case 2: return CharaParameter.Make(116, 36, 8, 18, 0, 2, 2, status, MoveType.Walk);
      case 3: return CharaParameter.Make(162, 40, 8, 21, 0, 2, 2, status, MoveType.Walk);
      }
    case EnemyFamily.Drop: // 4:35 default(50, 100)
      switch (id.level) {
      default:
      case 0: return CharaParameter.Make(10, 8, 20, 3, 0, 16, 2, status, MoveType.Walk);
      case 1: return CharaParameter.Make(14, 10, 30, 5, 0, 16, 2, status, MoveType.Walk);
      case 2: return CharaParameter.Make(32, 16, 50, 8, 0, 16, 2, status, MoveType.Walk);
      case 3: return CharaParameter.Make(70, 29, 100, 15, 0, 16, 2, status, MoveType.Walk);
      }
    // The seventh argument rises from 3 to 6 across levels 0 to 3, and levels 2 and 3 switch the
    // move type from Walk to Fly.
    case EnemyFamily.Feather: // 5:
      switch (id.level) {
      default:
      case 0: return CharaParameter.Make(9, 3, 8, 4, 0, 0, 3, status, MoveType.Walk);
      case 1: return CharaParameter.Make(19, 8, 10, 6, 0, 0, 4, status, MoveType.Walk);
      case 2: return CharaParameter.Make(35, 18, 20, 9, 0, 0, 5, status, MoveType.Fly);
      case 3: return CharaParameter.Make(52, 23, 30, 13, 0, 0, 6, status, MoveType.Fly);
      }
    // Every Fish row, including the default, uses MoveType.Swim.
    case EnemyFamily.Fish: // 6:
      switch (id.level) {
      default:
      case 0: return CharaParameter.Make(14, 6, 4, 4, 0, 0, 1, status, MoveType.Swim);
      case 1: return CharaParameter.Make(24, 13, 12, 6, 0, 0, 1, status, MoveType.Swim);
      case 2: return CharaParameter.Make(44, 22, 16, 10, 0, 0, 1, status, MoveType.Swim);
      case 3: return CharaParameter.Make(65, 28, 20, 14, 0, 0, 1, status, MoveType.Swim);
      }
    case EnemyFamily.Ghost: // 7:
      switch (id.level) {
      default:
      case 0: return CharaParameter.Make(6, 4, 6, 4, 0, 0, 3, status, MoveType.Walk);
      case 1: return CharaParameter.Make(10, 10, 8, 5, 0, 0, 3, status, MoveType.Walk);
      case 2: return CharaParameter.Make(15, 14, 10, 7, 0, 0, 3, status, MoveType.Walk);
      case 3: return CharaParameter.Make(32, 21, 12, 14, 0, 10, 3, status, MoveType.Walk);
      }
    case EnemyFamily.Heavy: // 8:
      switch (id.level) {
      default:
      case 0: return CharaParameter.Make(12, 11, 1, 5, 0, 0, 1, status, MoveType.Walk);
      case 1: return CharaParameter.Make(19, 15, 1, 7, 0, 0, 1, status, MoveType.Walk);
      case 2: return CharaParameter.Make(30, 16, 1, 10, 0, 0, 1, status, MoveType.Walk);
      case 3: return CharaParameter.Make(52, 23, 1, 15, 0, 0, 1, status, MoveType.Walk);
      }
    case EnemyFamily.Lamp: // 9:100 default(0, 100)
      switch (id.level) {
      default:
      case 0: return CharaParameter.Make(11, 9, 3, 4, 0, 0, 2, status, MoveType.Walk);
      case 1: return CharaParameter.Make(26, 13, 6, 7, 0, 0, 2, status, MoveType.Walk);
      case 2: return CharaParameter.Make(56, 20, 12, 9, 0, 0, 2, status, MoveType.Walk);
      case 3: return CharaParameter.Make(90, 34, 16, 19, 0, 0, 2, status, MoveType.Walk);
      }
    case EnemyFamily.Pitcher: // 10:49 default(50, 100)
      switch (id.level) {
      default:
      case 0: return CharaParameter.Make(16, 7, 8, 4, 4, 0, 2, status, MoveType.Walk);
      case 1: return CharaParameter.Make(29, 12, 18, 7, 4, 0, 2, status, MoveType.Walk);
      case 2: return CharaParameter.Make(62, 11, 20, 6, 8, 0, 2, status, MoveType.Walk);
      case 3: return CharaParameter.Make(94, 23, 25, 12, 12, 0, 2, status, MoveType.Walk);
      }
    case EnemyFamily.Push: // 11:18 default(50, 100)
      switch (id.level) {
      default:
      case 0: return CharaParameter.Make(13, 9, 1, 5, 0, 0, 1, status, MoveType.Walk);
      case 1: return CharaParameter.Make(42, 16, 1, 8, 0, 0, 1, status, MoveType.Walk);
      case 2: return CharaParameter.Make(88, 23, 1, 11, 0, 0, 1, status, MoveType.Walk);
      case 3: return CharaParameter.Make(123, 28, 1, 17, 0, 0, 1, status, MoveType.Walk);
      }
    case EnemyFamily.Status: // 12:34 default(25, 100, 33, 100)
      switch (id.level) {
      default:
      case 0: return CharaParameter.Make(10, 9, 8, 4, 0, 0, 2, status, MoveType.Walk);
      case 1: return CharaParameter.Make(23, 12, 12, 5, 0, 0, 2, status, MoveType.Walk);
      case 2: return CharaParameter.Make(41, 13, 30, 7, 0, 0, 2, status, MoveType.Walk);
      case 3: return CharaParameter.Make(70, 21, 60, 10, 0, 0, 2, status, MoveType.Walk);
      }
    case EnemyFamily.Tackle: // 13:30 default(50, 75, 150)
      switch (id.level) {
      default:
      case 0: return CharaParameter.Make(19, 9, 1, 6, 0, 0, 2, status, MoveType.Walk);
      case 1: return CharaParameter.Make(31, 12, 1, 7, 0, 0, 2, status, MoveType.Walk);
      case 2: return CharaParameter.Make(48, 25, 1, 13, 0, 0, 2, status, MoveType.Walk);
      case 3: return CharaParameter.Make(79, 36, 1, 20, 0, 0, 2, status, MoveType.Walk);
      }
    case EnemyFamily.Zako: // 14:27 default(75, 100)
      switch (id.level) {
      default:
      case 0: return CharaParameter.Make(7, 5, 1, 3, 0, 0, 2, status, MoveType.Walk);
      case 1: return CharaParameter.Make(15, 10, 2, 5, 0, 0, 2, status, MoveType.Walk);
      case 2: return CharaParameter.Make(34, 14, 4, 7, 0, 5, 2, status, MoveType.Walk);
      case 3: return CharaParameter.Make(63, 26, 8, 13, 0, 6, 2, status, MoveType.Walk);
      }
    // CopyKing ignores level and has a single row.
    case EnemyFamily.CopyKing: // 99:
      return CharaParameter.Make(140, 22, 22, 11, 10, 1, 2, status, MoveType.Walk);
    }
    // Fallback for a family with no case: small fixed values with the same computed status and
    // Walk.
    return CharaParameter.Make(1, 0, 0, 3, 0, 0, 2, status, MoveType.Walk);
  }
  /// <summary>
  /// Returns one integer per family and level. Unlisted levels use the level-0 value. Copy level -1
  /// has its own value, 25. Any family without a case, CopyKing included, returns 0.
  /// </summary>
  public static int GrowthLevel(this EnemyID id) {
    switch (id.family) {
    case EnemyFamily.Bomb: // タマノリ Slow
      switch (id.level) {
      default:
      case 0: return 4;
      case 1: return 6;
      case 2: return 15;
      case 3: return 19;
      }
    case EnemyFamily.Copy: // ヒト Normal
      switch (id.level) {
      case -1: return 25;
      default:
      case 0: return 9;
      case 1: return 13;
      case 2: return 20;
      case 3: return 28;
      }
    case EnemyFamily.Dirty: // ドロ Normal
      switch (id.level) {
      default:
      case 0: return 5;
      case 1: return 8;
      case 2: return 13;
      case 3: return 19;
      }
    case EnemyFamily.Dragon: // ドラゴン Fast
      switch (id.level) {
      default:
      case 0: return 13;
      case 1: return 21;
      case 2: return 26;
      case 3: return 31;
      }
    case EnemyFamily.Drop: // ツボ Slow
      switch (id.level) {
      default:
      case 0: return 1;
      case 1: return 5;
      case 2: return 10;
      case 3: return 20;
      }
    case EnemyFamily.Feather: // 飛行 Normal
      switch (id.level) {
      default:
      case 0: return 3;
          case 1: return 6;
          case 2: return 13;
          case 3: return 19;
      }
    case EnemyFamily.Fish: // 魚 Normal
      switch (id.level) {
      default:
      case 0: return 5;
      case 1: return 9;
      case 2: return 15;
      case 3: return 23;
      }
    case EnemyFamily.Ghost: // オバケ Fast
      switch (id.level) {
      default:
      case 0: return 4;
      case 1: return 7;
      case 2: return 12;
      case 3: return 18;
      }
    case EnemyFamily.Heavy: // 岩石 Fast
      switch (id.level) {
      default:
      case 0: return 8;
      case 1: return 12;
      case 2: return 17;
      case 3: return 25;
      }
    case EnemyFamily.Lamp: // カボチャ Normal
      switch (id.level) {
      default:
      case 0: return 4;
      case 1: return 9;
      case 2: return 17;
      case 3: return 27;
      }
    case EnemyFamily.Pitcher: // イシナゲ Normal
      switch (id.level) {
      default:
      case 0: return 7;
      case 1: return 10;
      case 2: return 15;
      case 3: return 26;
      }
    case EnemyFamily.Push: // バルーン Normal
      switch (id.level) {
      default:
      case 0: return 6;
      case 1: return 12;
      case 2: return 14;
      case 3: return 24;
      }
    case EnemyFamily.Status: // マギー Fast
      switch (id.level) {
      default:
      case 0: return 5;
      case 1: return 6;
      case 2: return 12;
      case 3: return 16;
      }
    case EnemyFamily.Tackle: // ローリング Slow
      switch (id.level) {
      default:
      case 0: return 4;
      case 1: return 8;
      case 2: return 18;
      case 3: return 22;
      }
    case EnemyFamily.Zako: // ザコ Normal
      switch (id.level) {
      default:
      case 0: return 3;
      case 1: return 5;
      case 2: return 12;
      case 3: return 20;
      }
    default: return 0;
    }
  }
  /// <summary>
  /// Computes a flat defence modifier from the level rather than reading a table, so an
  /// out-of-range level is not folded back to level 0. For example, Dragon level 5 gives 3*6 = 18,
  /// Drop level 2 gives 8*3 = 24, and Ghost level 1 gives 12*2 = 24.
  /// </summary>
  public static int DefaultDef(this EnemyID id) {
    switch (id.family) {
    case EnemyFamily.Dragon:return 3*(1+id.level);
    case EnemyFamily.Drop:  return 8*(1+id.level);
    case EnemyFamily.Ghost: return 12*(1+id.level);
    // Grows with the square of the level: level 0 gives 6*2 = 12, level 2 gives 6*6 = 36, and
    // level 3 gives 6*11 = 66.
    case EnemyFamily.Heavy: return 6*(2+id.level*id.level);
    // Only the level -1 Copy gets -5. Every other Copy level breaks out and returns 0.
    case EnemyFamily.Copy: if (id.level == -1) return -5; break;
    case EnemyFamily.CopyKing:    return -35;
    // Grows more negative with level, except that level 3 is held at -6. Level 2 gives -6*3 = -18,
    // while level 3 gives -6.
    case EnemyFamily.Push: return id.level == 3 ? -6 : -6*(1+id.level);
    }
    return 0;
  }
  /// <summary>
  /// Only Heavy gets a modifier, -10 at every level. All other families get 0.
  /// </summary>
  public static int DefaultHit(this EnemyID id) {
    switch (id.family) {
    case EnemyFamily.Heavy:  return -10;
    }
    return 0;
  }
  /// <summary>
  /// These bonuses depend only on family, never on level. All other families get 0.
  /// </summary>
  public static int DefaultAgi(this EnemyID id) {
    switch (id.family) {
    case EnemyFamily.Feather: return 10;
    case EnemyFamily.Ghost: return 20;
    }
    return 0;
  }
  /// <summary>
  /// Starts from a newly built MovePattern and switches its mode for some families. Every other
  /// family keeps the constructor's mode, and so does Feather at level 3 or any unlisted level.
  /// </summary>
  public static MovePattern DefaultMovePattern(this EnemyID id) {
    var pattern = new MovePattern();
    switch (id.family) {
    case EnemyFamily.Feather: // 5:
      switch (id.level) {
      case 0: case 1: case 2: pattern.ChangeToRandom(); break; // [@att 飛行系]
      }
      break;
    case EnemyFamily.Drop: // 4:
      pattern.ChangeToEscape();
      break;
    case EnemyFamily.Copy: // 1:
      // Copy and CopyKing both stalk the Friends target with the same 0.5 argument.
      pattern.ChangeToStalking(StalkingParam.Target.Friends, .5f);
      break;
    case EnemyFamily.Ghost: // 7:
      pattern.ChangeToRandom();
      break;
    case EnemyFamily.CopyKing: // 99:
      pattern.ChangeToStalking(StalkingParam.Target.Friends, .5f);
      break;
    }
    return pattern;
  }
  /// <summary>
  /// Copy widens its range with level, from 5 up to 30. Any unlisted Copy level, -1 included, falls
  /// to default and gets 5. CopyKing gets 99 and every other family gets 3. The result is unsigned.
  /// </summary>
  public static uint DefaultSightRange(this EnemyID id) {
    switch (id.family) {
    case EnemyFamily.Copy: // 1:
      switch (id.level) {
      default:
      case 0: return 5; // [@att ヒト系]
      case 1: return 10;
      case 2: return 20;
      case 3: return 30;
      }
    case EnemyFamily.CopyKing: // 99:
      return 99;
    }
    return 3;
  }
  /// <summary>
  /// Supplies the base status that DefaultParameter starts from. Feather at levels 2 and 3 gets
  /// DoubleAction and Ghost gets Ghost. Feather at other levels breaks out and, like every other
  /// family, gets Health.
  /// </summary>
  public static CharaStatus DefaultStatus(this EnemyID id) {
    switch (id.family) {
    case EnemyFamily.Feather: if (id.level == 2 || id.level == 3) return CharaStatus.DoubleAction;  break; //@att 両手が出る
    case EnemyFamily.Ghost: return CharaStatus.Ghost;
    }
    return CharaStatus.Health;
  }
  /// <summary>
  /// Private helper that only DefaultParameter calls. It decides per call whether the enemy starts
  /// asleep: never for Copy, Ghost and CopyKing, always for Lamp, and otherwise by
  /// FriendsUtil.RandBool with 50 or 75. Level is ignored, and the answer can change between calls
  /// for the same id.
  /// </summary>
  static bool IsDefaultSleep(this EnemyID id) {
    switch (id.family) {
    case EnemyFamily.Copy:    // 1:
    case EnemyFamily.Ghost:   // 7:
    case EnemyFamily.CopyKing:// 99:
      return false;
    case EnemyFamily.Lamp:    // 9: default(0, 100)
      return true;
    case EnemyFamily.Dirty:   // 2: default(50, 100)
    case EnemyFamily.Drop:    // 4: default(50, 100)
    case EnemyFamily.Feather: // 5:
    case EnemyFamily.Fish:    // 6:
    case EnemyFamily.Heavy:   // 8:
    case EnemyFamily.Pitcher: // 10: default(50, 100)
    case EnemyFamily.Push:    // 11: default(50, 100)
    case EnemyFamily.Status:  // 12: default(25, 100, 33, 100)
    case EnemyFamily.Tackle:  // 13: default(50, 75, 150)
      return FriendsUtil.RandBool(50);
    case EnemyFamily.Bomb:    // 0: default(75, 100)
    case EnemyFamily.Dragon:  // 3: default(75, 100)
    case EnemyFamily.Zako:    // 14: default(75, 100)
      return FriendsUtil.RandBool(75);
    }
    // A family with no case never starts asleep.
    return false;
  }
  /// <summary>
  /// Returns AI parameters by family and level. Pitcher returns an EnemyPitchBrainParameter and
  /// CopyKing an EnemyCopyKingBrainParameter, each with extra arguments and typed as
  /// EnemyBrainParameter; Tackle may return an EnemyTackleBrainParameter (see its switch). Anything
  /// unmatched falls through to EnemyBrainParameter(0.0f).
  /// </summary>
  public static EnemyBrainParameter DefaultBrainParameter(this EnemyID id) {
    switch (id.family) {
    case EnemyFamily.Push:  // 11: default(50, 100)
      // This switch has no default, so a Push level outside 0 to 3 breaks out and gets the 0.0f
      // fallback instead of 1/3.
      switch (id.level) {
      case 0: return new EnemyBrainParameter(1f/3f);
      case 1: return new EnemyBrainParameter(1f/3f);
      case 2: return new EnemyBrainParameter(1f/3f);
      case 3: return new EnemyBrainParameter(1f/3f);
      }
      break;
    case EnemyFamily.Status:  // 12: default(25, 100, 33, 100)
      switch (id.level) {
      default:
      case 0: return new EnemyBrainParameter(1f/2f);
      case 1: return new EnemyBrainParameter(1f/3f);
      case 2: return new EnemyBrainParameter(1f/4f);
      case 3: return new EnemyBrainParameter(1f/4f);
      }
    case EnemyFamily.Dirty:   // 2: default(50, 100)
      switch (id.level) {
      default:
      case 0: return new EnemyBrainParameter(1f/2f);
      case 1: return new EnemyBrainParameter(1f/3f);
      case 2: return new EnemyBrainParameter(1f/3f);
      case 3: return new EnemyBrainParameter(1f/3f);
      }
    case EnemyFamily.Pitcher: // 10: default(50, 100)
      switch (id.level) {
      default:
      case 0: return new EnemyPitchBrainParameter(1f/2f, 2,  1, false);
      case 1: return new EnemyPitchBrainParameter(1f/2f, 2,  3, false);
      case 2: return new EnemyPitchBrainParameter(1f/3f, 3,  8, false);
      case 3: return new EnemyPitchBrainParameter(1f/3f, 4, 32, false);
      }
    case EnemyFamily.Tackle:  // 13: default(50, 75, 150)
      // Only levels 1 to 3 are listed and there is no default. Tackle level 0 therefore breaks out
      // and gets a plain EnemyBrainParameter(0.0f).
      switch (id.level) {
      case 1: return new EnemyTackleBrainParameter(1f/4f, 3);
      case 2: return new EnemyTackleBrainParameter(1f/4f, 5);
      case 3: return new EnemyTackleBrainParameter(1f/2f, 7);
      }
      break;
    case EnemyFamily.Dragon:  // 3: default(75, 100)
      switch (id.level) {
      default:
      case 0: return new EnemyBrainParameter(1f/5f);
      case 1: return new EnemyBrainParameter(1f/4f);
      case 2: return new EnemyBrainParameter(1f/4f);
      case 3: return new EnemyBrainParameter(1f/3f);
      }
    case EnemyFamily.CopyKing: // 99: [@att → ニセアライさんの最上級]
      return new EnemyCopyKingBrainParameter(1f/5f, 5, 1);
    }
    return new EnemyBrainParameter(0.0f);
  }
  /// <summary>
  /// True for the level -1 Copy and for CopyKing at any level. Other Copy levels break out and
  /// return false.
  /// </summary>
  public static bool IsBoss(this EnemyID id) {
    switch (id.family) {
    case EnemyFamily.Copy:    // 1:
      if (id.level == -1) return true; // ニセアライさん
      break;
    case EnemyFamily.CopyKing:// 99: [@att → ニセアライさんの最上級]
      return true;
    }
    return false;
  }
  /// <summary>
  /// The boss check runs first, so the level -1 Copy gets 0 before the Copy rule can give it 1.
  /// Every other family can reach level 3.
  /// </summary>
  public static int MaxLevel(this EnemyID id) {
    if (id.IsBoss()) return 0;
    if (id.family == EnemyFamily.Copy) return 1; // Lv1に進化した場合、Lvアップ出来ないように1を指定
    return 3;
  }
  /// <summary>
  /// Bosses are refused first. Any negative Copy level is also refused. Every other id returns true
  /// whatever its level, even one already at MaxLevel.
  /// </summary>
  public static bool IsRankupAble(this EnemyID id) {
    if (id.IsBoss()) return false;
    if (id.family == EnemyFamily.Copy && id.level < 0) return false; // 最上位
  	return true;
  }
  /// <summary>
  /// Registers at most one command instance under BrainJudge.SpecialAct on the given enemy, chosen
  /// by family only. Zako and any unlisted family register nothing. The method returns true in
  /// every case.
  /// </summary>
  public static bool SetupSubAbilities(this EnemyID id, EnemyChara enemy) {
    switch (id.family) {
    case EnemyFamily.Push: // 11:18 default(50, 100)
      enemy.RegisterAbility(BrainJudge.SpecialAct, PushCommand.Instance);
      break;
    case EnemyFamily.Status: // 12:34 default(25, 100, 33, 100)
      enemy.RegisterAbility(BrainJudge.SpecialAct, StatusMagicCommand.Instance);
      break;
    case EnemyFamily.Dirty: // 2:27 default(50, 100): 泥/毒/白い泥
      enemy.RegisterAbility(BrainJudge.SpecialAct, MudCommand.Instance);
      break;
    case EnemyFamily.Pitcher: // 10:49 default(50, 100)
      enemy.RegisterAbility(BrainJudge.SpecialAct, ThrowParabolicCommand.Instance);
      break;
    case EnemyFamily.Tackle: // 13:30 default(50, 75, 150)
      enemy.RegisterAbility(BrainJudge.SpecialAct, TackleCommand.Instance);
      break;
    case EnemyFamily.Dragon: // 3:14 default(75, 100)
      enemy.RegisterAbility(BrainJudge.SpecialAct, FireBreathCommand.Instance);
      break;
    case EnemyFamily.CopyKing: // 99:
      enemy.RegisterAbility(BrainJudge.SpecialAct, SummonCommand.Instance);
      break;
    case EnemyFamily.Zako: // 14:27 default(75, 100)
      break;
    }
    return true;
  }
  /// <summary>
  /// Fills JudgeParam entries by family and level for the families that SetupSubAbilities gives a
  /// command, except Pitcher. It returns true for those six families even when the level matches no
  /// case and nothing is set, such as Tackle levels 0 and 1. It returns false for all others,
  /// Pitcher included.
  /// </summary>
  public static bool SetupSpecialAct(this EnemyID id, JudgeParam param) {
    switch (id.family) {
    case EnemyFamily.Push: // 11:18 default(50, 100)
      switch (id.level) {
      // Levels 0 and 1 share power 5, and levels 2 and 3 share power 10.
      case 0: param.Set("power", 5); break;
      case 1: param.Set("power", 5); break;
      case 2: param.Set("power", 10); break;
      case 3: param.Set("power", 10); break;
      }
      return true;
    case EnemyFamily.Status: // 12:34 default(25, 100, 33, 100)
      switch (id.level) {
      // Each Status level sets a different CharaStatus: Dark, HalfAction, Sleep and then Drunk.
      case 0: param.Set("status", CharaStatus.Dark); break;
      case 1: param.Set("status", CharaStatus.HalfAction); break;
      case 2: param.Set("status", CharaStatus.Sleep); break;
      case 3: param.Set("status", CharaStatus.Drunk); break;
      }
      return true;
    case EnemyFamily.Dirty: // 2:27 default(50, 100): 泥/毒/白い泥
      switch (id.level) {
      case 0: param.Set("mud", MudCommand.MudType.dirty); break;
      case 1: param.Set("mud", MudCommand.MudType.poison); break;
      case 2: param.Set("mud", MudCommand.MudType.white); break;
      case 3: param.Set("mud", MudCommand.MudType.destroy); break;
      }
      return true;
    case EnemyFamily.Tackle: // 13:30 default(50, 75, 150)
      switch (id.level) {
      case 2: param.Set("tackle", Damage.Attribute.heavy); break;//heavyでLv1と見分けられるように
      case 3: param.Set("tackle", Damage.Attribute.heavy); break;//heavyでLv1と見分けられるように
      }
      return true;
    case EnemyFamily.Dragon: // 3:14 default(75, 100)
      switch (id.level) {
      case 0: param.Set("power", 10); break;
      case 1: param.Set("power", 20); break;
      case 2: param.Set("power", 30); break;
      case 3: param.Set("power", 40); break;
      }
      return true;
    case EnemyFamily.CopyKing: // 99:
      // Sets count to 2 whatever the level.
      param.Set("count", 2);
      return true;
    }
    return false;
  }
  /// <summary>
  /// Gives a drop rate by family, ignoring level. Drop has the highest rate, 0.9. CopyKing and any
  /// unlisted family give 0.
  /// </summary>
  public static float DropRate(this EnemyID enemy) {
    switch (enemy.family) {
    case EnemyFamily.Drop:    // 4:  自分自身を運ぶ
      return 0.9f;
    case EnemyFamily.Pitcher: // 10:
      return 0.7f;
    case EnemyFamily.Fish:    // 6:
    case EnemyFamily.Bomb:    // 0:
    case EnemyFamily.Dragon:  // 3:
    case EnemyFamily.Feather: // 5:
      return 0.2f;
    case EnemyFamily.Push:    // 11:
    case EnemyFamily.Status:  // 12:
    case EnemyFamily.Zako:    // 14:
    case EnemyFamily.Lamp:    // 9:
    case EnemyFamily.Heavy:   // 8:
      return 0.03f;
    case EnemyFamily.Ghost:   // 7:
    case EnemyFamily.Dirty:   // 2:
    case EnemyFamily.Tackle:  // 13:
    case EnemyFamily.Copy:    // 1:
      return 0.01f;
    case EnemyFamily.CopyKing:// 99:
      return 0;
    }
    return 0;
  }
  /// <summary>
  /// Chooses the drop-table category. Only Lamp depends on level, and an unlisted Lamp level falls
  /// to default and gets normal. Unlisted families get none, the same as CopyKing.
  /// </summary>
  public static EnemyDropTable.DropType DropType(this EnemyID enemy) {
    switch (enemy.family) {
    case EnemyFamily.CopyKing:// 99: 100%なし
      return EnemyDropTable.DropType.none;
    case EnemyFamily.Bomb:    // 0:
    case EnemyFamily.Dirty:   // 2:
    case EnemyFamily.Feather: // 5:
    case EnemyFamily.Fish:    // 6:
    case EnemyFamily.Heavy:   // 8:
    case EnemyFamily.Pitcher: // 10:
    case EnemyFamily.Tackle:  // 13:
      return EnemyDropTable.DropType.normal;
    case EnemyFamily.Copy:    // 1:
    case EnemyFamily.Push:    // 11:
    case EnemyFamily.Zako:    // 14:
      return EnemyDropTable.DropType.food;
    case EnemyFamily.Status:  // 12:
      return EnemyDropTable.DropType.magic;
    case EnemyFamily.Dragon:  // 3:
    case EnemyFamily.Drop:    // 4:
    case EnemyFamily.Ghost:   // 7:
      return EnemyDropTable.DropType.full; // 全て
    case EnemyFamily.Lamp:    // 9:
      switch (enemy.level) {
      default:
      case 0: return EnemyDropTable.DropType.normal;
      case 1: return EnemyDropTable.DropType.lamp;
      case 2: return EnemyDropTable.DropType.fire;
      case 3: return EnemyDropTable.DropType.fire;
      }
    }
    return EnemyDropTable.DropType.none;
  }
  /// <summary>
  /// Returns a family-specific item for five families and null for every other family. Level is
  /// ignored.
  /// </summary>
  public static ItemID? SpecialDrop(this EnemyID enemy) {
    switch (enemy.family) {
    case EnemyFamily.Zako:
      return ItemID.Cellien;
    case EnemyFamily.Heavy:
      return ItemID.Stonellien;
    case EnemyFamily.Status:
      return ItemID.Magicllien;
    case EnemyFamily.Dirty:
      return ItemID.Mudllien;
    case EnemyFamily.Pitcher:
      return ItemID.Pitchllien;
    }
    return null;
  }
  /// <summary>
  /// Gives the item the enemy starts with. Families other than Bomb and Pitcher get null.
  /// </summary>
  public static Item DefaultItem(this EnemyID id) {
    switch (id.family) {
    case EnemyFamily.Bomb:
      // enhance keeps 6 in the low byte and stores the level from bit 8 up. Level 2 gives 6 | (2
      // << 8) = 6 | 512 = 518.
      return new Item(){ id = ItemID.HanabiBomb, flag = false, enhance = 6 | (id.level << 8)};
    case EnemyFamily.Pitcher:
      // Only a level-1 Pitcher carries a SnowBall. Every other Pitcher level, out-of-range ones
      // included, gets a StoneBall.
      if (id.level == 1) {
        return new Item(){ id = ItemID.SnowBall, enhance = 6 };
      }
      return new Item(){ id = ItemID.StoneBall, enhance = 6 };
    }
    return null;
  }
  /// <summary>
  /// Nonzero only for Lamp levels 2 and 3, which give 10 and 40. Other Lamp levels break out, and
  /// every id that is not Lamp returns 0 as well.
  /// </summary>
  public static int GetFear(this EnemyID id) {
    switch (id.family) {
    case EnemyFamily.Lamp: // カボチャタイプ
      switch (id.level) {
      case 2: return 10;  // カエンカボチャ
      case 3: return 40;  // ヌークカボチャ
      }
      break;
    }
    return 0;
  }
  /// <summary>
  /// Fish uses its own table by tile type, and Feather and Ghost get 0 on every tile. Every other
  /// family takes the shared TileExt.TileBonus for the tile's type.
  /// </summary>
  public static int TileBonus(this EnemyID id, Tile tile) {
    switch (id.family) {
    case EnemyFamily.Fish: // 6:
      switch (tile.Type) {
      // These three types give Fish +100 and Wet gives +50. Any other tile gives 0 without
      // consulting TileExt.
      case TileType.Ironsand: case TileType.Sapling: case TileType.Bare:
        return +100;
      case TileType.Wet: // きせき
        return +50;
      default:
        return 0;
      }
    case EnemyFamily.Feather: // 5:
    case EnemyFamily.Ghost:   // 7:
      return 0;
    }
    return TileExt.TileBonus(tile.Type);
  }
  #region FamilySaturate
  /// <summary>
  /// Returns an ascending sort key. The regular families take 0 to 13 and Copy and CopyKing take 99
  /// and 999, so those two come after them. Any family without a case gets 99999 and sorts last.
  /// </summary>
  public static int SortOrder(this EnemyFamily family) {
    switch (family) {
      case EnemyFamily.Zako: return 0;
      case EnemyFamily.Feather: return 1;
      case EnemyFamily.Heavy: return 2;
      case EnemyFamily.Status: return 3;
      case EnemyFamily.Dirty: return 4;
      case EnemyFamily.Pitcher: return 5;
      case EnemyFamily.Push: return 6;
      case EnemyFamily.Lamp: return 7;
      case EnemyFamily.Fish: return 8;
      case EnemyFamily.Bomb: return 9;
      case EnemyFamily.Ghost: return 10;
      case EnemyFamily.Drop: return 11;
      case EnemyFamily.Tackle: return 12;
      case EnemyFamily.Dragon: return 13;
      case EnemyFamily.Copy: return 99;
      case EnemyFamily.CopyKing: return 999;
    }
    return 99999;
  }
  #endregion
}
