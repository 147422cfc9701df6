/*
 * Provides script commands that act on one player character: move, turn, speak, pose, lift, carry
 * blocks, reach the goal and change its state. Each class derives from FriendsCmd, which reads the
 * target character from a CharaReference, so SetChara must be called before Execute. Constructors
 * take the split command line, with the command word at index 0 and arguments from index 1.
 * Execute either acts at once and returns null, or returns or yields a coroutine that the event
 * has to wait on. Grid occupancy, heights and neighbouring characters are read and changed through
 * DungeonEngine.ctrl.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// フレンズキャラに対するコマンド
/// </summary>
abstract class FriendsCmd : EventCmd
{
    /// <summary>
    /// Set through SetChara. The chara property reads Value on every access, so nothing is cached
    /// between calls.
    /// </summary>
    protected CharaReference charaRef;
    protected PlayerChara chara { get { return charaRef.Value; } }

    public void SetChara(CharaReference c)
    {
        charaRef = c;
    }
}

/// <summary>
/// プレイヤーを瞬間移動
/// </summary>
class FriendsPositionCmd : FriendsCmd, ISyncableEvent
{
    /// <summary>
    /// Takes row and column, and optionally a height as token 3. With no height, the height of the
    /// target cell is looked up at execute time.
    /// </summary>
    public FriendsPositionCmd(string[] cmdline)
    {
        r = int.Parse(cmdline[1]);
        c = int.Parse(cmdline[2]);
        if (cmdline.Length >= 4)
        {
            h = int.Parse(cmdline[3]);
        }
    }

    public override IEnumerator Execute()
    {
        // Only a character with a non-negative row gets the occupancy check; a negative row skips
        // it.
        if (chara.R >= 0)
        {
            CorrectOccupyPosition(chara);
        }

        DungeonEngine.ctrl.ReserveMoveTarget(chara, r, c);
        // When h is null, the height comes from the controller's height for (r, c).
        chara.SetPosQ(r, c, h ?? DungeonEngine.ctrl.GetHeight(r, c));
        return null;
    }

    /// <summary>
    /// Makes sure the character stands on a cell where the controller lists it. If its own cell
    /// doesn't report it, the code checks (r+1,c), (r-1,c), (r,c+1) and (r,c-1) in that order and
    /// snaps to the first one that does. If none matches, the position is left unchanged. The
    /// parameter hides the chara property.
    /// </summary>
    private void CorrectOccupyPosition(ActionChara chara)
    {
        int cr = chara.R;
        int cc = chara.C;

        // Own cell already reports this character, so no correction is needed.
        if (DungeonEngine.ctrl.GetCharaAt(cr, cc) == chara)
        {
            return;
        }

        for (int i = 0; i < 4; i++)
        {
            int r = cr;
            int c = cc;
            if (i == 0) r++;
            if (i == 1) r--;
            if (i == 2) c++;
            if (i == 3) c--;

            // Only negative coordinates are skipped; the upper grid bounds are not checked here.
            if (r < 0 || c < 0)
            {
                continue;
            }

            if (DungeonEngine.ctrl.GetCharaAt(r, c) == chara)
            {
                chara.SetPosQ(r, c);
                return;
            }
        }
    }

    int r;
    int c;
    int? h;
}

/// <summary>
/// プレイヤーを方向転換
/// </summary>
class FriendsRotateCmd : FriendsCmd, ISyncableEvent
{
    /// <summary>
    /// Keeps the raw tokens, because the target may be a live character that is only resolved in
    /// Execute.
    /// </summary>
    public FriendsRotateCmd(string[] cmdline)
    {
        this.cmdline = cmdline;
    }

    public override IEnumerator Execute()
    {
        // A lifted character is not turned.
        if (chara.IsLifted())
        {
            return null;
        }

        Direction? dir = null;

        // There are three forms. "r c" faces the given cell; a single direction name is matched
        // without case. If parsing throws, token "a" faces the character from GetAraisanChara and
        // "f" faces the one from GetFenecChara. Any other token leaves dir null and no turn is
        // made.
        try
        {
            if (cmdline.Length >= 3)
            {
                int r = int.Parse(cmdline[1]);
                int c = int.Parse(cmdline[2]);
                dir = chara.DirectionTo(r, c);
            }
            else
            {
                dir = (Direction)System.Enum.Parse(typeof(Direction), cmdline[1], true);
            }
        }
        catch
        {
            if (cmdline[1] == "a")
            {
                dir = chara.DirectionTo(DungeonEngine.ctrl.GetAraisanChara());
            }
            else if (cmdline[1] == "f")
            {
                dir = chara.DirectionTo(DungeonEngine.ctrl.GetFenecChara());
            }
        }

        if (dir.HasValue)
        {
            chara.Rotate(dir.Value);
        }

        return null;
    }

    string[] cmdline;
}

/// <summary>
/// プレイヤー移動
/// </summary>
class FriendsWalkCmd : FriendsCmd
{
    /// <summary>
    /// A speed other than 1 applies only for this walk and is restored afterwards.
    /// </summary>
    public FriendsWalkCmd(string[] cmdline, float speed = 1f)
    {
        dir = (Direction)System.Enum.Parse(typeof(Direction), cmdline[1], true);
        distance = int.Parse(cmdline[2]);
        this.speed = speed;
    }

    public override IEnumerator Execute()
    {
        if (speed != 1f)
        {
            chara.SetMoveSpeed(speed);
        }

        // The step count goes to MoveCommand through the JudgeParam key "distance".
        var param = new JudgeParam();
        param.Set<int>("distance", distance);
        var context = new ActionContext(chara, dir, param);

        // 命令実行
        chara.ActionCoroutine(MoveCommand.Instance.Fire(chara, context));
        // The move runs on the character through ActionCoroutine, so this command polls IsIdling
        // to learn when the walk has finished.
        yield return new WaitUntil(() => chara.IsIdling);

        if (speed != 1f)
        {
            // The call with no arguments restores the character's normal move speed.
            chara.SetMoveSpeed();
        }
    }

    private Direction dir;
    private int distance;
    private float speed = 1f;
}

/// <summary>
/// プレイヤー指定方向でのフェード
/// </summary>
class FriendsFadeCmd : FriendsCmd
{
    /// <summary>
    /// The direction is matched without case; is_in picks fade in (true) or fade out (false).
    /// </summary>
    public FriendsFadeCmd(string dir, bool is_in)
    {
        this.dir = (Direction)System.Enum.Parse(typeof(Direction), dir, true);
        isFadeIn = is_in;
    }

    public override IEnumerator Execute()
    {
        // Yields the whole animation, so the event waits until the fade ends.
        yield return chara.FadeAnimation(dir, isFadeIn);
    }

    private Direction dir;
    private bool isFadeIn;
}

/// <summary>
/// プレイヤー指定方向で出現・退場
/// </summary>
class FriendsPopCmd : FriendsCmd, ISyncableEvent
{
    public FriendsPopCmd(string dir, bool is_in)
    {
        this.dir = (Direction)System.Enum.Parse(typeof(Direction), dir, true);
        isFadeIn = is_in;
    }

    public override IEnumerator Execute()
    {
        // Calling MoveNext once runs the animation iterator only up to its first yield, and the
        // command returns without waiting.
        chara.FadeAnimation(dir, isFadeIn, true).MoveNext();
        return null;
    }

    private Direction dir;
    private bool isFadeIn;
}

/// <summary>
/// プレイヤー退場
/// </summary>
class FriendsVanishCmd : FriendsCmd, ISyncableEvent
{
    public override IEnumerator Execute()
    {
        // Occupancy is cleared before the fade, so the cell is free while the character fades out.
        DungeonEngine.ctrl.ClearOccupy(chara);
        chara.Fade(fadeIn: false);
        return null;
    }
}

/// <summary>
/// メッセージを喋る
/// </summary>
class FriendsCallCmd : FriendsCmd
{
    /// <summary>
    /// A literal backslash-n in token 1 becomes a real line break. Token 2 is an optional duration
    /// that stays 0 when missing. call_pose stays null unless call_pose is true.
    /// </summary>
    public FriendsCallCmd(string[] cmdline, bool call_pose)
    {
        message = cmdline[1].Replace("\\n", "\n");
        if (cmdline.Length >= 3)
        {
            sec = float.Parse(cmdline[2]);
        }
        if (call_pose)
        {
            this.call_pose = CharaAction.call;
        }
    }

    public override IEnumerator Execute()
    {
        // With sec 0 the event waits on a call that does not close itself. With any other sec the
        // call closes itself after sec, and the event goes on after one frame.
        if (sec == 0)
        {
            yield return chara.EventCall(message, sec, auto_close: false, pose: call_pose);
        }
        else
        {
            chara.StartCoroutine(chara.EventCall(message, sec, auto_close: true, pose: call_pose));
            yield return null;
        }
    }

    readonly string message;
    readonly float sec;
    readonly CharaAction? call_pose;
}

/// <summary>
/// しゃべるのをやめる
/// </summary>
class FriendsShutupCmd : FriendsCmd, ISyncableEvent
{
    public override IEnumerator Execute()
    {
        chara.Shutup();
        return null;
    }
}

/// <summary>
/// ポーズを永続的に設定
/// </summary>
class FriendsPoseCmd : FriendsCmd
{
    /// <summary>
    /// The pose name is case-sensitive. "auto" as token 2 sets sec to 0; otherwise token 2 is a
    /// duration, and sec stays -1 when it is missing. Any parse error falls back to the stop pose.
    /// </summary>
    public FriendsPoseCmd(string[] cmdline)
    {
        try
        {
            pose = (CharaAction)System.Enum.Parse(typeof(CharaAction), cmdline[1]);
            if (cmdline.Length >= 3)
            {
                if (cmdline[2] == "auto")
                {
                    sec = 0;
                }
                else
                {
                    sec = float.Parse(cmdline[2]);
                }
            }
        }
        catch
        {
            pose = CharaAction.stop;
        }
    }

    public override IEnumerator Execute()
    {
        if (chara.IsLifted())
        {
            yield break;
        }

        // sec 0 sets the pose without waiting. An auto-ending pose is waited on through
        // ActionAsync. Any other pose is set and then held for sec seconds.
        if (sec == 0)
        {
            chara.Action(pose);
        }
        else if (pose.IsAutoEnd())
        {
            yield return chara.ActionAsync(pose, sec);
        }
        else
        {
            chara.Action(pose);
            yield return new WaitForSeconds(sec);
        }
    }

    CharaAction pose;
    float sec = -1;
}

class FriendsPoseEndCmd : FriendsCmd, ISyncableEvent
{
    public FriendsPoseEndCmd(string cmdline)
    {
        // The parse is case-sensitive. On failure pose keeps the default value of CharaAction.
        System.Enum.TryParse(cmdline, out pose);
    }

    public override IEnumerator Execute()
    {
        if (chara.IsLifted())
        {
            return null;
        }

        // Sets the pose with its animation skipped, unless the character is lifted.
        chara.Action(pose, skipAnimation: true);
        return null;
    }

    CharaAction pose;
}

/// <summary>
/// すべり効果
/// </summary>
class FriendsSlideCmd : FriendsCmd
{
    public FriendsSlideCmd(string[] cmdline)
    {
        // A direction name that does not parse leaves dir at the default Direction value. Token 2
        // (length) is required and token 3 (from) is optional, defaulting to 0.
        System.Enum.TryParse(cmdline[1], out dir);
        length = float.Parse(cmdline[2]);
        if (cmdline.Length > 3)
        {
            from = float.Parse(cmdline[3]);
        }
    }

    public override IEnumerator Execute()
    {
        yield return chara.SlideAnimation(dir, length, from);
    }

    Direction dir;
    float from;
    float length = 0.1f;
}

/// <summary>
/// ゴールへ移動して脱出する
/// </summary>
class FriendsGoalCmd : FriendsCmd
{
    public override IEnumerator Execute()
    {
        // The goal is taken from the object lying on the character's own cell. If that object is
        // not a GoalObject, the as cast passes null.
        var goal = DungeonEngine.ctrl.GetLyingAt(chara.R, chara.C);
        yield return chara.OpenGoal(goal as GoalObject, -0.2f);
        chara.EnterGoal();
        // After entering the goal, the character waits one second and then fades out.
        yield return new WaitForSeconds(1);
        chara.Fade(fadeIn: false);
    }
}

/// <summary>
/// ゴールから脱出する
/// </summary>
class FriendsGoalOutCmd : FriendsCmd, ISyncableEvent
{
    public FriendsGoalOutCmd(string[] cmdline)
    {
        // The exit cell and the walk-out direction; the direction name is case-sensitive.
        r = int.Parse(cmdline[1]);
        c = int.Parse(cmdline[2]);
        dir = (Direction)System.Enum.Parse(typeof(Direction), cmdline[3]);
    }

    public override IEnumerator Execute()
    {
        // The sequence runs on the character itself, and the event goes on without waiting.
        chara.StartCoroutine(GoalOutAction());
        return null;
    }

    /// <summary>
    /// The character is placed at the goal cell facing InvV of dir, then fades in and plays the up
    /// action. It then turns to dir, walks one cell, sits, and after half a second plays the down
    /// action.
    /// </summary>
    IEnumerator GoalOutAction()
    {
        DungeonEngine.ctrl.ClearOccupy(chara);
        chara.Rotate(dir.InvV());
        chara.SetPosQ(r, c, DungeonEngine.ctrl.GetHeight(r, c));
        chara.Fade(fadeIn: true);
        chara.Lighting(1, inFrame: true);
        yield return chara.ActionAsync(CharaAction.up);
        chara.Rotate(dir);
        var param = new JudgeParam();
        param.Set<int>("distance", 1);
        var context = new ActionContext(chara, dir, param);
        yield return MoveCommand.Instance.Fire(chara, context);
        chara.Action(CharaAction.sitkeep);
        yield return new WaitForSeconds(0.5f);
        chara.Action(CharaAction.down);
    }

    int r;
    int c;
    Direction dir;
}

/// <summary>
/// 指定アイテムを持つ演出
/// </summary>
class FriendsGetCmd : FriendsCmd
{
    /// <summary>
    /// The item name is matched without case.
    /// </summary>
    public FriendsGetCmd(string item)
    {
        itemId = (ItemID)System.Enum.Parse(typeof(ItemID), item, true);
    }

    public override IEnumerator Execute()
    {
        // During the take action, the give pose puts a new item with this id into the character's
        // hands and the seek pose empties them; other poses do nothing.
        yield return chara.ActionAsync(CharaAction.take, 0, pose =>
        {
            if (pose == CharaAnimator.Pose.give)
            {
                chara.SetHaveItem(new Item { id = itemId });
            }
            else if (pose == CharaAnimator.Pose.seek)
            {
                chara.SetHaveItem(null);
            }
        });
    }

    ItemID itemId;
}

/// <summary>
/// 状態をリセット
/// </summary>
class FriendsResetStateCmd : FriendsCmd, ISyncableEvent
{
    public override IEnumerator Execute()
    {
        // The character first sets down anything it is lifting, then HP and SP are recovered,
        // temporary status is removed and status is set to Health.
        if (chara.GetLiftingChara() != null)
        {
            chara.LiftOff();
        }
        chara.Parameter.HP.Recovery();
        chara.Parameter.SP.Recovery();
        chara.RemoveTemporaryStatus();
        chara.Parameter.status = CharaStatus.Health;
        return null;
    }
}

/// <summary>
/// アイテムを落とす
/// </summary>
class FriendsDropItemCmd : FriendsCmd, ISyncableEvent
{
    public FriendsDropItemCmd(string[] cmdline)
    {
        // The cell where the dropped item is placed.
        r = int.Parse(cmdline[1]);
        c = int.Parse(cmdline[2]);
    }

    public override IEnumerator Execute()
    {
        // Only the item in pocket slot 0 is dropped; with an empty slot nothing happens.
        var item = chara.Pocket.ItemAt(0);
        if (item != null)
        {
            chara.PocketErase(item);
            var item_obj = ItemFactory.Instance.CreateObject(item);
            DungeonEngine.ctrl.TryPut(item_obj, r, c);
        }
        return null;
    }

    readonly int r;
    readonly int c;
}

/// <summary>
/// 二人で合体
/// </summary>
class FriendsHugCmd : FriendsCmd
{
    public FriendsHugCmd(string[] cmdline)
    {
        // The direction name is case-sensitive; it picks the meeting cell next to the character.
        dir = (Direction)System.Enum.Parse(typeof(Direction), cmdline[1]);
    }

    /// <summary>
    /// Both characters leave their cells and slide toward the cell one step from chara in dir. Each
    /// frame the interpolation factor k rises toward 0.8; when the loop ends both are snapped onto
    /// that cell and play the hug action. For example, chara at (2,3), partner at (2,5) and a dir
    /// with offset (0,1) give a meeting cell of (2,4).
    /// </summary>
    public override IEnumerator Execute()
    {
        var partner = DungeonEngine.ctrl.GetPartnerChara(chara);
        DungeonEngine.ctrl.ClearOccupy(chara);
        DungeonEngine.ctrl.ClearOccupy(partner);

        int y0 = chara.R;
        int x0 = chara.C;
        int y1 = partner.R;
        int x1 = partner.C;

        int r = chara.R + dir.R();
        int c = chara.C + dir.C();

        float k = 0;
        float target = 0.8f;
        while (k < target)
        {
            k = Mathf.MoveTowards(k, target, FriendsUtil.CalmDt(15));
            // x and x2 hold rows and y and y2 hold columns, whatever the names suggest.
            float x = Mathf.Lerp(y0, r, k);
            float y = Mathf.Lerp(x0, c, k);
            float x2 = Mathf.Lerp(y1, r, k);
            float y2 = Mathf.Lerp(x1, c, k);
            chara.SetPosQ(x, y);
            partner.SetPosQ(x2, y2);
            yield return null;
        }
        // The snap places both characters exactly on the same whole-number cell after the partial
        // slide.
        chara.SetPosQ(r, c);
        partner.SetPosQ(r, c);

        // 合体して持ち上がる
        chara.Action(CharaAction.hug);
        partner.Action(CharaAction.hug);
        DungeonEngine.se.Ring(chara, "lift");
    }

    Direction dir;
}

/// <summary>
/// 二人で合体やめる
/// </summary>
class FriendsHugOffCmd : FriendsCmd
{
    public FriendsHugOffCmd(string[] cmdline)
    {
        dir = (Direction)System.Enum.Parse(typeof(Direction), cmdline[1]);
    }

    /// <summary>
    /// Both characters sit down, but only chara slides toward the neighbouring cell in dir. The
    /// factor runs from 0.51 to 1, so only that last part of the step is animated.
    /// </summary>
    public override IEnumerator Execute()
    {
        var partner = DungeonEngine.ctrl.GetPartnerChara(chara);
        DungeonEngine.ctrl.ClearOccupy(chara);
        DungeonEngine.ctrl.ClearOccupy(partner);
        chara.Action(CharaAction.sitkeep);
        partner.Action(CharaAction.sitkeep);

        int r = chara.R;
        int c = chara.C;
        int r2 = r + dir.R();
        int c2 = c + dir.C();

        float k = 0.51f;
        float target = 1f;
        while (k < target)
        {
            k = Mathf.MoveTowards(k, target, FriendsUtil.CalmDt(30));
            float x = Mathf.Lerp(r, r2, k);
            float y = Mathf.Lerp(c, c2, k);
            chara.SetPosQ(x, y);
            yield return null;
        }
    }

    Direction dir;
}

/// <summary>
/// ブロックを運ぶ演出：はじめ
/// </summary>
class FriendsBringBeginCmd : FriendsCmd
{
    public override IEnumerator Execute()
    {
        // Finds the block in the cell the character faces and the character in the cell beyond it.
        // There is no bringing without a block. If that far cell has no PlayerChara, the as cast
        // gives null.
        int r = chara.R + chara.Dir.R();
        int c = chara.C + chara.Dir.C();
        BlockObject block = DungeonEngine.ctrl.GetBlockAt(r, c);
        if (block == null)
        {
            yield break;
        }
        int r2 = r + chara.Dir.R();
        int c2 = c + chara.Dir.C();
        PlayerChara chara2 = DungeonEngine.ctrl.GetCharaAt(r2, c2) as PlayerChara;
        yield return chara.Bring(block, chara2);
    }
}

/// <summary>
/// ブロックを運ぶ演出：ブロックの座標指定
/// </summary>
class FriendsBringPosCmd : FriendsCmd, ISyncableEvent
{
    public FriendsBringPosCmd(string[] cmdline)
    {
        // The direction name is case-sensitive. The row and column are parsed as integers and
        // stored as floats.
        dir = (Direction)System.Enum.Parse(typeof(Direction), cmdline[1]);
        r = int.Parse(cmdline[2]);
        c = int.Parse(cmdline[3]);
    }

    public override IEnumerator Execute()
    {
        chara.Rotate(dir);
        chara.UpdateBringPosition(r, c);
        return null;
    }

    Direction dir;
    float r;
    float c;
}

/// <summary>
/// ブロックを運ぶ演出：移動
/// </summary>
class FriendsBringWalkCmd : FriendsCmd
{
    public FriendsBringWalkCmd(string[] cmdline)
    {
        dir = (Direction)System.Enum.Parse(typeof(Direction), cmdline[1]);
        dist = int.Parse(cmdline[2]);
    }

    public override IEnumerator Execute()
    {
        // Moves the carry position from the current float position along dir until k reaches dist
        // exactly; MoveTowards clamps on the target, so the loop ends. Two yields per step mean
        // the position is updated every second frame. A dist of 0 skips the loop.
        float r0 = chara.posQ.x;
        float c0 = chara.posQ.y;
        float k = 0;

        while (k != dist)
        {
            k = Mathf.MoveTowards(k, dist, FriendsUtil.CalmDt(1) * 0.01f);
            chara.UpdateBringPosition(r0 + dir.R() * k, c0 + dir.C() * k);
            yield return null;
            yield return null;
        }
    }

    void SetBringPosition(QuarterObject obj, float rx, float cx)
    {
        int r = Mathf.RoundToInt(rx);
        int c = Mathf.RoundToInt(cx);
        DungeonEngine.ctrl.ReserveMoveTarget(obj, r, c);
        obj.SetPosQ(rx, cx, DungeonEngine.ctrl.GetHeight(r, c));
    }

    Direction dir;
    int dist;
}

/// <summary>
/// ブロックを運ぶ演出：終わり
/// </summary>
class FriendsBringEndCmd : FriendsCmd, ISyncableEvent
{
    public override IEnumerator Execute()
    {
        chara.ResetBring();
        return null;
    }
}

/// <summary>
/// ハッピーアクションをループする
/// </summary>
class FriendsHappyLoop : FriendsCmd, ISyncableEvent
{
    /// <summary>
    /// Token 1 is the seconds per happy action and per pause; token 2 is the total duration.
    /// </summary>
    public FriendsHappyLoop(string[] cmdline)
    {
        waitSec = float.Parse(cmdline[1]);
        durationSec = float.Parse(cmdline[2]);
    }

    public override IEnumerator Execute()
    {
        // The loop runs on the character, so the event goes on at once.
        chara.ActionCoroutine(ActionLoop(waitSec, durationSec));
        return null;
    }

    IEnumerator ActionLoop(float waitSec, float durationSec)
    {
        // Binds the character once, so the loop keeps acting on it even if the reference changes
        // later.
        var chara = this.chara;
        // The count is rounded up: a duration of 10 with a wait of 1 gives 10 rounds, and 2.5 with
        // 1 gives 3. Each round plays happy, stops, and waits.
        int count = Mathf.CeilToInt(durationSec / waitSec);
        for (int i = 0; i < count; i++)
        {
            yield return chara.ActionAsync(CharaAction.happy, waitSec);
            chara.Action(CharaAction.stop);
            yield return new WaitForSeconds(waitSec);
        }
    }

    private float waitSec = 1;
    private float durationSec = 10f;
}

/// <summary>
/// フレンズの相方が追いかける動きに変更する
/// </summary>
class FriendsPatternFollowCmd : FriendsCmd, ISyncableEvent
{
    public override IEnumerator Execute()
    {
        // The character switches to stalking its partner.
        var partner = DungeonEngine.ctrl.GetPartnerChara(chara);
        chara.MovePattern.ChangeToStalking(partner);
        return null;
    }
}

class FriendsPatternEscapeCmd : FriendsCmd, ISyncableEvent
{
    public override IEnumerator Execute()
    {
        chara.MovePattern.ChangeToEscape();
        return null;
    }
}

/// <summary>
/// プレイヤーを待機状態にするまで待つ
/// </summary>
class FriendsWaitCmd : FriendsCmd
{
    public override IEnumerator Execute()
    {
        // Polls once per frame until the character is idle.
        while (!chara.IsIdling)
        {
            yield return null;
        }
    }
}

/// <summary>
/// 落ちる
/// </summary>
class FriendsFallCmd : FriendsCmd
{
    public FriendsFallCmd(string dir)
    {
        this.dir = (Direction)System.Enum.Parse(typeof(Direction), dir, true);
    }

    public override IEnumerator Execute()
    {
        // The character leaves its cell and walks to the neighbouring cell in dir with a fixed
        // third coordinate of -3; returning the walk coroutine makes the event wait for it.
        DungeonEngine.ctrl.ClearOccupy(chara);
        var pos = new Vector3Int(chara.R + dir.R(), chara.C + dir.C(), -3);
        return chara.WalkAnimation(pos, null, CharaAction.happy);
    }

    Direction dir;
}

/// <summary>
/// アライさん脱落
/// </summary>
class FriendsAloneCmd : FriendsCmd, ISyncableEvent
{
    public override IEnumerator Execute()
    {
        // This only acts when the partner is a FriendsAraisan.
        if (!(DungeonEngine.ctrl.GetPartnerChara(chara) is FriendsAraisan araisan))
        {
            return null;
        }

        // The fallen flag makes this run once: the partner leaves its cell, fades out and is moved
        // to (0,0,-3).
        if (!FriendsData.IsAraisanFallen)
        {
            DungeonEngine.ctrl.ClearOccupy(araisan);
            FriendsData.SetAraisanFallen(true);
            araisan.Fade(false);
            araisan.SetPosQ(0, 0, -3);
        }
        return null;
    }
}

/// <summary>
/// 実績解除
/// </summary>
class FriendsAchieveCmd : FriendsCmd, ISyncableEvent
{
    public FriendsAchieveCmd(string type)
    {
        // The achievement type name is matched without case.
        this.type = (PlayerAchieve.Type)System.Enum.Parse(typeof(PlayerAchieve.Type), type, true);
    }

    public override IEnumerator Execute()
    {
        chara.Achieves.Done(type);
        return null;
    }

    PlayerAchieve.Type type;
}

/// <summary>
/// アライさん脱落解除
/// </summary>
class FriendsDownPopCmd : FriendsCmd, ISyncableEvent
{
    public override IEnumerator Execute()
    {
        // This only acts when the character itself is a FriendsAraisan.
        if (!(chara as FriendsAraisan))
        {
            return null;
        }

        // Clears the fallen flag, fades the character back in, sets HP and SP to 0, and resets its
        // pose.
        FriendsData.SetAraisanFallen(false);
        chara.Fade(fadeIn: true);
        chara.Parameter.HP.Value = 0;
        chara.Parameter.SP.Value = 0;
        chara.ResetPose();
        return null;
    }
}

/// <summary>
/// 持ち上げる
/// </summary>
class FriendsLiftCmd : FriendsCmd
{
    public FriendsLiftCmd(string[] cmdline)
    {
        // The direction name is matched without case; it picks the cell to lift from.
        dir = (Direction)System.Enum.Parse(typeof(Direction), cmdline[1], true);
    }

    public override IEnumerator Execute()
    {
        var sub_r = chara.R + dir.R();
        var sub_c = chara.C + dir.C();

        // An empty cell in that direction ends the command without lifting.
        if (DungeonEngine.ctrl.GetCharaAt(sub_r, sub_c) == null)
        {
            yield break;
        }

        var context = new ActionContext(chara, dir);
        yield return LiftOnCommand.Instance.Fire(chara, context);
    }

    Direction dir;
}
