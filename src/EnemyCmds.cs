/*
 * Script event commands that place, move, pose and animate enemy characters in the dungeon.
 * EnemyPutCmd's static ParseEnemyData and PopEnemy are shared by the other commands:
 * ParseEnemyData turns five tokens (family, level, row, column, direction) into EnemyData, and
 * PopEnemy reuses an enemy already standing on that cell or creates and places a new one. The put,
 * pop and cursor commands store the resulting enemy in EventPlayer.Enemy, and the Copy-prefixed
 * commands act on an EnemyChara passed to their constructor. Commands marked ISyncableEvent return
 * null from Execute and finish inside the call; the others run as coroutines.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary> イベント用のぼうし敵を配置する </summary>
class EnemyPutCmd : EventCmd, ISyncableEvent {

    EventPlayer player;
    EnemyData data;
    public EnemyPutCmd(EventPlayer player, string[] cmdline) {
        this.player = player;
        // The enemy fields start at token 1, because token 0 is skipped.
        this.data = ParseEnemyData(cmdline, 1);
    }

    public override IEnumerator Execute() {
        var chara = PopEnemy(data);
        player.Enemy = chara;
        return null;
    }

    /// <summary>
    /// Reads five tokens starting at offset: family (case-insensitive; an unknown name leaves the
    /// default value), level, row, column and direction (case-insensitive; an unknown name throws).
    /// With offset 1 these are indexes 1 to 5. The height in posQ is stored as -1, and parameter
    /// and item come from the id's defaults.
    /// </summary>
    public static EnemyData ParseEnemyData(string[] cmdline, int offset) {
        int i = offset;
        EnemyID id = default;
        Enum.TryParse(cmdline[i++], true, out id.family);
        id.level = int.Parse(cmdline[i++]);
        int r = int.Parse(cmdline[i++]);
        int c = int.Parse(cmdline[i++]);
        Direction dir = (Direction)Enum.Parse(typeof(Direction), cmdline[i++], true);
        return new EnemyData {
            id = id,
            posQ = new Vector3(r, c, -1),
            direction = dir,
            parameter = id.DefaultParameter(),
            item = id.DefaultItem(),
        };
    }

    public static EnemyChara PopEnemy(EnemyData data) {
        // The posQ x/y values are rounded to find a character already on the target cell; a
        // character that is not an enemy casts to null and is ignored.
        var chara = DungeonEngine.ctrl.GetCharaAt(Mathf.RoundToInt(data.posQ.x), Mathf.RoundToInt(data.posQ.y)) as EnemyChara;
        if (chara != null) {
            // 指定位置に既にいる場合
            chara.SetPosQ(null, null, DungeonEngine.ctrl.GetHeight(chara.R, chara.C)); // うわづらを修正
            chara.Action(CharaAction.stop);
            return chara;
        }

        chara = SingletonMonoBehaviour<EnemyFactory>.Instance.CreateObject(data);
        chara.EventMode = true;

        // If the new enemy cannot be put on the cell, its object is removed and null is returned;
        // both pop commands skip a null result.
        if (!DungeonEngine.ctrl.TryPut(chara, chara.R, chara.C)) {
            DungeonEngine.ctrl.RemoveObject(chara);
            return null;
        }
        chara.Action(CharaAction.stop);
        chara.RemoveTemporaryStatus();
        return chara;
    }
}


/// <summary> 上の位置からぼうし敵を配置する </summary>
class EnemyPopCmd : EventCmd {
    /// <summary>
    /// Tokens 1 to 5 hold the enemy data, so anything from index 6 on is treated as the landing
    /// event.
    /// </summary>
    const int argc = 6; // enemypop 直後からのcmd数
    EventPlayer player;
    EnemyData data;
    string[] landingEvent;
    public EnemyPopCmd(EventPlayer player, string[] cmdline) {
        this.player = player;
        data = EnemyPutCmd.ParseEnemyData(cmdline, 1);
        // Extra tokens are copied as they are. For example, a 9-token line gives indexes 6 to 8 as
        // a 3-token event; with no extra tokens, landingEvent stays null.
        if (cmdline.Length > argc) {
            landingEvent = new string[cmdline.Length - argc];
            for (int i = argc; i < cmdline.Length; i++) {
                landingEvent[i - argc] = cmdline[i];
            }
        }
    }

    public override IEnumerator Execute() {
        var chara = EnemyPutCmd.PopEnemy(data);
        if (chara == null)
            yield break;

        player.Enemy = chara;

        // The enemy is raised to height 32 so that FallPop can drop it. The callback passed to
        // FallPop runs the landing event synchronously through ExecSyncEvents.
        chara.SetPosQ(null, null, 32);
        yield return chara.FallPop(null, dH => {
            player.ExecSyncEvents(landingEvent, 0);
        }, true);
    }
}


/// <summary> きまった間隔でぼうし敵を複数定時出現させる </summary>
class EnemyPopsCmd : EventCmd {

    float tempo;
    List<EnemyData> enemyList = new List<EnemyData>();
    public EnemyPopsCmd(string[] cmdline) {
        // Token 1 is the delay in seconds between drops. Each later token holds one enemy's five
        // fields separated by tabs and is parsed from offset 0.
        tempo = float.Parse(cmdline[1]);
        // offset= 2 からと仮定する
        for (int i = 2; i < cmdline.Length; i++) {
            string[] array = cmdline[i].Split('\t');
            enemyList.Add(EnemyPutCmd.ParseEnemyData(array, 0));
        }
    }

    public override IEnumerator Execute() {
        // Each dropped enemy is added to the mutex. UnlockAndWait is yielded only after the loop,
        // so the command does not end until that wait completes.
        var mutex = new ObjectIdlingMutex();
        foreach (EnemyData data in enemyList) {
            var chara = EnemyPutCmd.PopEnemy(data);
            if (chara == null)
                continue;

            mutex.Add(chara);
            chara.SetPosQ(null, null, 32);
            // FallPop runs on the enemy's own coroutine and is not yielded here, so drops started
            // tempo seconds apart can overlap.
            chara.ActionCoroutine(chara.FallPop(null, null, true));
            yield return new WaitForSeconds(tempo);
        }
        yield return mutex.UnlockAndWait();
    }
}


/// <summary> 敵キャラにアタッチする </summary>
class EnemyCursor : EventCmd, ISyncableEvent {
    EventPlayer player;
    int r, c;
    public EnemyCursor(EventPlayer player, string[] cmdline) {
        this.player = player;
        r = int.Parse(cmdline[1]);
        c = int.Parse(cmdline[2]);
    }

    public override IEnumerator Execute() {
        // This only selects the character on the cell; an empty cell or a non-enemy character sets
        // Enemy to null.
        player.Enemy = DungeonEngine.ctrl.GetCharaAt(r, c) as EnemyChara;
        return null;
    }
}


/// <summary> 敵キャラを目的地へ移動させる(コマンド実行まで反応しない) </summary>
class CopyWalkCmd : EventCmd {
    EnemyChara enemy;
    Direction dir;
    int distance;
    /// <summary>
    /// A value of 1 means normal speed. Any other value applies only to this walk and is reset to 1
    /// afterwards.
    /// </summary>
    float speed = 1;
    public CopyWalkCmd(EnemyChara enemy, string[] cmdline, float speed = 1) {
        this.enemy = enemy;
        dir = (Direction)Enum.Parse(typeof(Direction), cmdline[1], true);
        distance = int.Parse(cmdline[2]);
        this.speed = speed;
    }
    public CopyWalkCmd(EnemyChara enemy, Direction dir, int distance, float speed = 1) {
        this.enemy = enemy;
        this.dir = dir;
        this.distance = distance;
        this.speed = speed;
    }

    public override IEnumerator Execute() {
        if (speed != 1) {
            enemy.SetMoveSpeed(speed);
        }

        // The walk distance reaches MoveCommand through a JudgeParam entry under the key
        // "distance".
        var judge = new JudgeParam();
        judge.Set("distance", distance);
        var cx = new ActionContext(enemy, dir, judge);
        enemy.ActionCoroutine(SingletonBehaviour<MoveCommand>.Instance.Fire(enemy, cx));
        // The move runs on the enemy's own coroutine, and this command polls each frame until the
        // enemy reports idling.
        yield return new WaitUntil(() => enemy.IsIdling);

        if (speed != 1) {
            enemy.SetMoveSpeed(1);
        }
    }
}


/// <summary> 敵キャラを別位置ヘワープさせる </summary>
class CopyPositionCmd : EventCmd, ISyncableEvent {
    EnemyChara enemy;
    int r, c;
    /// <summary>
    /// The optional fourth token; when it is absent, the floor height at the target cell is used.
    /// </summary>
    int? h;

    public CopyPositionCmd(EnemyChara enemy, string[] cmdline) {
        this.enemy = enemy;
        r = int.Parse(cmdline[1]);
        c = int.Parse(cmdline[2]);
        if (cmdline.Length >= 4)
            h = int.Parse(cmdline[3]);
    }

    public override IEnumerator Execute() {
        // 元の位置にいた場合は修正する
        if (enemy.R >= 0)
            CorrectOccupyPosition(enemy);

        DungeonEngine.ctrl.ReserveMoveTarget(enemy, r, c);
        enemy.SetPosQ(r, c, h ?? DungeonEngine.ctrl.GetHeight(r, c));
        return null;
    }

    /// <summary>
    /// If the grid does not report chara at its own R, C, this checks the four neighbours (R+1,
    /// R-1, C+1, C-1, skipping negative indices) for a cell that does and moves chara's position
    /// there. With no match, nothing changes.
    /// </summary>
    void CorrectOccupyPosition(ActionChara chara) {
        int r = chara.R, c = chara.C;
        if (DungeonEngine.ctrl.GetCharaAt(r, c) == chara){
            return;
        }

        for (int i = 0; i < 4; i++) {
            int rr = r, cc = c;
            if (i == 0) rr++;
            if (i == 1) rr--;
            if (i == 2) cc++;
            if (i == 3) cc--;
            if (rr < 0 || cc < 0)
                continue;
            if (DungeonEngine.ctrl.GetCharaAt(rr, cc) != chara)
                continue;

            // 補正成功
            chara.SetPosQ(rr, cc, null); // ここで専有修正
            return;
        }
    }
}


/// <summary> 敵キャラの向きを変える </summary>
class CopyRotateCmd : EventCmd, ISyncableEvent {
    EnemyChara enemy;
    Direction dir;
    public CopyRotateCmd(EnemyChara enemy, string[] cmdline) {
        this.enemy = enemy;
        dir = (Direction)Enum.Parse(typeof(Direction), cmdline[1], true);
    }

    public override IEnumerator Execute() {
        enemy.Rotate(dir);
        return null;
    }
}


/// <summary> 敵キャラにポーズを設定する </summary>
class CopyPoseCmd : EventCmd {
    EnemyChara enemy;
    CharaAction pose;
    float sec = -1;
    public CopyPoseCmd(EnemyChara enemy, string[] cmdline) {
        this.enemy = enemy;
        // On any parse failure the pose falls back to stop. sec stays -1 unless token 2 parsed
        // successfully.
        try {
            pose = (CharaAction)Enum.Parse(typeof(CharaAction), cmdline[1]);
            if (cmdline.Length >= 3) {
                sec = float.Parse(cmdline[2]);
            }
        }
        catch {
            pose = CharaAction.stop;
        }
    }

    public CopyPoseCmd(EnemyChara enemy, CharaAction pose, float sec = -1) {
        this.enemy = enemy;
        this.pose = pose;
        this.sec = sec;
    }

    public override IEnumerator Execute() {
        // A pose that ends by itself is awaited through ActionAsync with sec. Any other pose is
        // set and then held for sec seconds.
        if (pose.IsAutoEnd()) {
            yield return enemy.ActionAsync(pose, sec);
            yield break;
        }

        enemy.Action(pose);
        yield return new WaitForSeconds(sec);
    }
}


/// <summary> 敵と指定マスに攻撃する </summary>
class CopyAttackCmd : EventCmd {
    EnemyChara enemy;
    Direction dir;
    int distance;
    public CopyAttackCmd(EnemyChara enemy, string[] cmdline) {
        this.enemy = enemy;
        dir = (Direction)Enum.Parse(typeof(Direction), cmdline[1], true);
        distance = int.Parse(cmdline[2]);
    }

    public override IEnumerator Execute() {
        // 攻撃フォーム
        enemy.Action(CharaAction.happy);
        // ターゲット
        int r = enemy.R + distance * dir.R();
        int c = enemy.C + distance * dir.C();
        var target = DungeonEngine.ctrl.GetCharaAt(r, c);
        target.Action(CharaAction.damagekeep);
        // エフェクト
        yield return SingletonMonoBehaviour<EffectFactory>.Instance.PopEffect(AnimationEffect.Jelly, r, c);
        enemy.Action(CharaAction.stop);
    }
}


/// <summary>
/// Plays a fixed sequence. The enemy faces DR, takes the happy pose with an effect on its own cell,
/// and spins through DL, UL and UR back to DR, one frame apart. It then switches to the Copy2
/// animator, crouches, and ends in the happy pose.
/// </summary>
class CopyTargetCmd : EventCmd {
    EnemyChara enemy;
    public CopyTargetCmd(EnemyChara enemy) {
        this.enemy = enemy;
    }

    public override IEnumerator Execute() {
        enemy.Rotate(Direction.DR);
        yield return new WaitForSeconds(0.5f);
        enemy.Action(CharaAction.happy);
        yield return new WaitForSeconds(0.5f);
        yield return SingletonMonoBehaviour<EffectFactory>.Instance.PopEffect(AnimationEffect.Jelly, enemy.R, enemy.C);
        yield return new WaitForSeconds(0.5f);
        // 回転
        enemy.Rotate(Direction.DL);
        yield return null;
        enemy.Rotate(Direction.UL);
        yield return null;
        enemy.Rotate(Direction.UR);
        yield return null;
        enemy.Rotate(Direction.DR);
        // しゃがむ
        enemy.SetSprites(SingletonMonoBehaviour<EnemyFactory>.Instance.EnemyAnimatorController("Copy2"));
        enemy.ResetPose();
        enemy.Action(CharaAction.sitkeep);
        yield return new WaitForSeconds(0.5f);
        // 顔を赤くして大きくなる
        enemy.Action(CharaAction.happy);
    }
}


/// <summary> ↑の２、上を向いたままの版 </summary>
class CopyTargetNullCmd : EventCmd {
    EnemyChara enemy;
    public CopyTargetNullCmd(EnemyChara enemy) {
        this.enemy = enemy;
    }

    /// <summary>
    /// Repeats CopyTargetCmd's spin but holds each facing for two frames and uses the Copy
    /// animator. It has no effect and no final happy pose.
    /// </summary>
    public override IEnumerator Execute() {
        // 回転
        enemy.Rotate(Direction.DL);
        yield return null;
        yield return null;
        enemy.Rotate(Direction.UL);
        yield return null;
        yield return null;
        enemy.Rotate(Direction.UR);
        yield return null;
        yield return null;
        enemy.Rotate(Direction.DR);
        // しゃがむ
        enemy.SetSprites(SingletonMonoBehaviour<EnemyFactory>.Instance.EnemyAnimatorController("Copy"));
        enemy.ResetPose();
        enemy.Action(CharaAction.sitkeep);
        yield return new WaitForSeconds(0.5f);
    }
}


/// <summary> 指定マスだけ進み(その時間だけ入力不可)，次のマスで画面から出ていく． </summary>
class CopyEscapeCmd : EventCmd {
    EnemyChara enemy;
    Direction dir;
    int distance;
    public CopyEscapeCmd(EnemyChara enemy, string[] cmdline) {
        this.enemy = enemy;
        dir = (Direction)Enum.Parse(typeof(Direction), cmdline[1], true);
        distance = int.Parse(cmdline[2]);
    }


    public override IEnumerator Execute() {
        // Speed 2 is set before the walk. The inner CopyWalkCmd keeps its default speed of 1, so
        // it neither overrides nor resets this; the speed is set back to 1 at the end.
        enemy.SetMoveSpeed(2);

        // 指定マスまでウォーク
        var walk = new CopyWalkCmd(enemy, dir, distance);
        yield return walk.Execute();

        // Only when the reached cell holds a GoalObject does the enemy step back slightly and open
        // the goal along dir.
        var lying = DungeonEngine.ctrl.GetLyingAt(enemy.R, enemy.C);
        if (lying is GoalObject goal) {
            // 目的地にたどり着いた場合，ゴールを展開する
            enemy.Action(CharaAction.footing);
            yield return enemy.SlideAnimation(dir, -0.2f, 0);
            yield return new WaitForSeconds(0.2f);
            yield return goal.Open(dir, 0.99f-0.5f);
        }

        // 見えなくして帰る
        DungeonEngine.ctrl.ClearOccupy(enemy);
        enemy.Slide(enemy.Dir);
        yield return enemy.ActionAsync(CharaAction.dive, 0.5f);
        enemy.Fade(false);
        enemy.SetMoveSpeed(1);
    }
}

/// <summary> ブロックを明け渡す </summary>
class CopyDirtyCmd : EventCmd {
    EnemyChara enemy;
    Direction dir;

    public CopyDirtyCmd(EnemyChara enemy, string[] cmdline) {
        this.enemy = enemy;
        dir = (Direction)Enum.Parse(typeof(Direction), cmdline[1], true);
    }

    public override IEnumerator Execute() {

        enemy.Rotate(dir);

        int r = enemy.R, c = enemy.C;
        int frontR = r + dir.R();
        int frontC = c + dir.C();

        var block = DungeonEngine.ctrl.GetBlockAt(frontR, frontC);
        // With no block in front, the command ends after only turning the enemy.
        if (block == null)
            yield break;

        enemy.Action(CharaAction.happy);
        yield return new WaitForSeconds(0.5f);
        yield return SingletonMonoBehaviour<EffectFactory>.Instance.PopEffect(AnimationEffect.Jelly, frontR, frontC);
        // The block is lowered in two stages: to LowerBlock here after the effect, then to
        // LowestBlock on the attack2 frame, together with a slide, a camera shake and a sound.
        SingletonMonoBehaviour<BlockFactory>.Instance.ChangeBlock(block, BlockID.LowerBlock);

        yield return enemy.ActionAsync(CharaAction.attack, 0, pose => {
            if (pose == CharaAnimator.Pose.attack2) {
                enemy.Slide(dir, 0.15f);
                DungeonEngine.ctrl.VibrateCamara(0.1f, 2);
                DungeonEngine.se.Ring(enemy, "attack");
                SingletonMonoBehaviour<BlockFactory>.Instance.ChangeBlock(block, BlockID.LowestBlock);
            }
        });
        // Undoes the 0.15 slide made in the attack callback.
        enemy.ResetSlide();
    }
}

/// <summary> プレイヤを持ち上げる(CopyFallCmdで落とす) </summary>
class CopyLiftCmd : EventCmd, ISyncableEvent {
    EnemyChara enemy;
    Direction dir;
    public CopyLiftCmd(EnemyChara enemy, string[] cmdline) {
        this.enemy = enemy;
        dir = (Direction)Enum.Parse(typeof(Direction), cmdline[1], true);
    }

    public override IEnumerator Execute() {
        enemy.Rotate(dir);

        int r = enemy.R, c = enemy.C;
        int frontR = r + dir.R();
        int frontC = c + dir.C();

        // Only a PlayerChara in the front cell is lifted. Its HP is set to 0 and its occupancy
        // cleared before it is attached to the enemy.
        var prey = DungeonEngine.ctrl.GetCharaAt(frontR, frontC);
        if (prey is PlayerChara player) {
            player.Parameter.HP.Value = 0;
            DungeonEngine.ctrl.ClearOccupy(player);
            enemy.SetLiftOn(player);
        }
        return null;
    }
}


/// <summary> プレイヤを持ち上げた状態から，指定方向に落とす </summary>
class CopyFallCmd : EventCmd {
    EnemyChara enemy;
    Direction dir;
    public CopyFallCmd(EnemyChara enemy, string[] cmdline) {
        this.enemy = enemy;
        dir = (Direction)Enum.Parse(typeof(Direction), cmdline[1], true);
    }

    public override IEnumerator Execute() {
        DungeonEngine.ctrl.ClearOccupy(enemy);
        // The walk target is the neighbouring cell in dir at the fixed height -3.
        var posQ = new Vector3Int(enemy.R + dir.R(), enemy.C + dir.C(), -3);

        yield return enemy.WalkAnimation(posQ, null, CharaAction.happy);

        // The fallen flag is set only when the lifted character is a player other than the main
        // character.
        if (enemy.GetLiftingChara() is PlayerChara player && player != DungeonEngine.ctrl.GetMainChara()) {
            FriendsData.SetAraisanFallen(true);
        }
    }
}


/// <summary> BOSSが咆哮するイベント </summary>
class BossAppealCmd : EventCmd {
    EventPlayer player;
    string[] appealEvent;

    public BossAppealCmd(EventPlayer player, string[] cmdline) {
        this.player = player;
        // The whole line is kept. Tokens from index 1 on, if there are any, run as a synchronous
        // event after the roar.
        this.appealEvent = cmdline;
    }

    public override IEnumerator Execute() {
        var boss = DungeonEngine.ctrl.GetBossChara();
        yield return boss.ActionAsync(CharaAction.specialkeep, 1);
        DungeonEngine.se.Ring(boss, "roar");

        // 形態変化演出，強化処理
        if (appealEvent.Length > 1) {
            player.ExecSyncEvents(appealEvent, 1);
        }

        DungeonEngine.ctrl.VibrateCamara(3, 2);
        yield return new WaitForSeconds(3);
    }
}
