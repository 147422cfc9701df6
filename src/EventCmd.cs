/*
 * Runs one line of a parsed event script each: constructors read arguments from index 1 of the
 * command line, and `Execute` returns the work as an `IEnumerator`. Types marked `ISyncableEvent`
 * are run by the player through `ExecuteSync` instead of being waited on. Most of these perform
 * one immediate side effect through `DungeonEngine` or `SoundPlayer` and return null. The sleep,
 * message, goal-burst and chara-cleaning commands span several frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for every script command; the player either yields the returned enumerator or, for syncable
/// subclasses, calls `ExecuteSync`.
/// </summary>
internal abstract class EventCmd
{
    public abstract IEnumerator Execute();

}

internal class SystemSleepCmd : EventCmd
{
    private float sleepSec;

    public SystemSleepCmd(string sec)
    {
        // `float.Parse` throws on non-numeric text, so a bad argument fails when the command is
        // built rather than when it runs.
        sleepSec = float.Parse(sec);
    }
   
    public override IEnumerator Execute()
    {
        yield return new WaitForSeconds(sleepSec);
    }
}


internal class SystemCallCmd : EventCmd
{
    private readonly string[] messages;
    
    public SystemCallCmd(string[] messages)
    {
        // Index 0 is dropped and each later element becomes one message; the two-character
        // sequence backslash-n becomes a real line break, so ["x","a\\nb"] gives ["a\nb"].
        this.messages = new string[messages.Length-1];
        // 改行対応
        for(int i=1; i<messages.Length; i++){
            this.messages[i-1] = messages[i].Replace("\\n", "\n");
        }
    }
    public override IEnumerator Execute()
   {
        // Returns the UI enumerator itself, so a non-syncable caller waits until the message
        // display finishes.
        return DungeonEngine.ui.ShowSystemMessage(null, messages);
    }
}


internal class SystemBgmCmd : EventCmd, ISyncableEvent
{
    private string bgm = "main";
    
    public SystemBgmCmd(string bgm) { this.bgm = bgm; }
    
    public override IEnumerator Execute()
    {       
        SoundPlayer.PlayBGM(bgm);
        return null;
    }
}

internal class SystemBgmLoadCmd : EventCmd, ISyncableEvent
{
    private readonly string name;
    
    public SystemBgmLoadCmd(string name) { this.name = name; }
    public override IEnumerator Execute()
    {
        SoundPlayer.LoadBGM(name);
        return null;
    }
}

internal class SystemBgmStopCmd : EventCmd, ISyncableEvent
{
    private readonly float sec;
    
    /// <summary>
    /// Parsed seconds are handed to `StopBGM` unchanged.
    /// </summary>
    public SystemBgmStopCmd(string sec) {
        this.sec = float.Parse(sec);
    }
    
    public override IEnumerator Execute()
    {
        SoundPlayer.StopBGM(sec);
        return null;
    }
}

internal class SystemSeCmd : EventCmd, ISyncableEvent
{
    string se = "";
    int? r = null, c = null, h = null;
    
    /// <summary>
    /// Argument shapes are [cmd, se], [cmd, se, r, c] or [cmd, se, r, c, h]; with exactly three
    /// elements index 2 is ignored, r stays null and the sound plays unpositioned.
    /// </summary>
    public SystemSeCmd(string[] cmdline)
    {
        se = cmdline[1];
        if(cmdline.Length > 3)
        {
            r = int.Parse(cmdline[2]);
            c = int.Parse(cmdline[3]);
        }
        if(cmdline.Length > 4){
            h = int.Parse(cmdline[4]);
        }
    }
    public override IEnumerator Execute()
    {
        if(r.HasValue && c.HasValue)
        {
            // When h was not given, the height is taken from `GetHeight(r, c)`; the vector is
            // built in (r, c, height) order.
            DungeonEngine.se.Ring(new Vector3(r.Value, c.Value, h ?? DungeonEngine.ctrl.GetHeight(r.Value, c.Value)), se);
        }else{
            SoundPlayer.RingSE(se, 1f, 0);
        }
        return null;
    }
}

internal class SystemAirCmd : EventCmd, ISyncableEvent
{
    private DungeonEnvironment.SpecialAir air;

    public SystemAirCmd(string air) {
        // Case-insensitive enum parse; a name that is not a `SpecialAir` member throws.
        this.air = (DungeonEnvironment.SpecialAir)System.Enum.Parse(typeof(DungeonEnvironment.SpecialAir), air, true);
    }
    
    public override IEnumerator Execute()
    {
        DungeonEngine.ctrl.SetAir(air);
        return null;
    }
}


// auto（soundがなくなったら早送りを解除)を有効/無効にする
internal class SystemTalkAutoCmd : EventCmd, ISyncableEvent
{
    private readonly int? speed = null;

    public SystemTalkAutoCmd(string speed)
    {
        // Any text that is not an integer, such as "off", stores null, which `Execute` writes
        // through unchanged.
        if(int.TryParse(speed, out int tmp)){
            this.speed = tmp;
        }else{
            this.speed = null;
        }
    }
    public override IEnumerator Execute()
    {
        Speaker.AutoEvent.auto = speed;
        return null;
    }
}


internal class SystemGoalFoundCmd : EventCmd
{
    private readonly int r;
    private readonly int c;
    public SystemGoalFoundCmd(string[] cmdline)
    {
        r = int.Parse(cmdline[1]);
        c = int.Parse(cmdline[2]);
    }
    public override IEnumerator Execute()
    {
        // The `as` cast yields null when nothing lies at r, c or it is not a `GoalObject`; then
        // nothing happens.
        var goal = DungeonEngine.ctrl.GetLyingAt(r,c) as GoalObject;
        if(goal != null) goal.OnBeFound(DungeonEngine.ctrl.GetMainChara());
        return null;
    }
}

internal class SystemGoalCloseCmd : FriendsCmd, ISyncableEvent
{
    private readonly int r;
    private readonly int c;
    public SystemGoalCloseCmd(string[] cmdline)
    {
        r = int.Parse(cmdline[1]);
        c = int.Parse(cmdline[2]);
    }
    public override IEnumerator Execute()
    {
        ((DungeonEngine.ctrl.GetLyingAt(r,c)) as GoalObject).Close();
        return null;
    }
}

/// <summary>
/// ゴールが爆発する
/// </summary>
internal class SystemGoalBurstCmd : EventCmd
{
    private readonly int r;
    private readonly int c;
    private readonly int h;
    
    public SystemGoalBurstCmd(string[] cmdline)
    {
        r = int.Parse(cmdline[1]);
        c = int.Parse(cmdline[2]);
        h = int.Parse(cmdline[3]);
    }
    
    /// <summary>
    /// Opens the goal and waits for that to finish, stops if there is no cover, then sprays
    /// sandstars, plays a sound and throws the cover up while spinning it before hiding it.
    /// </summary>
    public override IEnumerator Execute()
    {
        var goal = (DungeonEngine.ctrl.GetLyingAt(r,c)) as GoalObject;
        if(goal == null) yield break;
        
        yield return goal.Open(Direction.DL, 0f);
        var cover = goal.Cover;
        if(cover == null) yield break;
        
        // 砂星を出す
        var sg = goal.gameObject.AddComponent<SandstarGenerator>();
        // The step argument is randomised, so each burst differs.
        sg.SetParameters(frequency:0.02f, life:2, deviation:0.25f, size:SandstarSize.Normal, step:FriendsUtil.RandRatio());
        sg.SetClean(false);
        sg.RandomPopRate = 0.5f;
        sg.enabled = true;
        // 21 `Generate` calls in total: one at 1f, then 20 more with a random addition.
        sg.Generate(1f);
        for(int i=0; i<20; i++)
        {
            sg.Generate(1f+FriendsUtil.RandRatio());
        }
        
        DungeonEngine.se.Ring(goal, "doon");
        
        float t = 0;
        var pos = cover.transform.localPosition;
        // Peak height scales with h: h=3 gives topH=60.
        int topH = h*20;
        while(t < 1){
            // `MoveTowards` lands exactly on 1, so the loop always ends.
            t = Mathf.MoveTowards(t, 1, FriendsUtil.Dt(60));
            // 2t−t² rises from 0 to 1 and flattens at t=1, so the cover decelerates upward; with
            // topH=60, y is 55 at t=0.5 and 70 at t=1.
            pos.y = 10 + topH * (2*t-t*t);
            cover.transform.localPosition = pos;
            // t*3600 degrees is ten full turns about the forward axis over the flight.
            cover.transform.localRotation = Quaternion.AngleAxis(t*3600, Vector3.forward);
            yield return null;
        }
        cover.gameObject.SetActive(false);

    }
}

internal class SystemGoalCoverCmd : EventCmd, ISyncableEvent
{
    private readonly int r;
    private readonly int c;
    public SystemGoalCoverCmd(string[] cmdline)
    {
        r = int.Parse(cmdline[1]);
        c = int.Parse(cmdline[2]);
    }
    public override IEnumerator Execute()
    {
        var goal = (DungeonEngine.ctrl.GetLyingAt(r,c)) as GoalObject;
        if(goal != null)
        {
            // Disables every `SandstarGenerator` on the goal, including the one
            // `SystemGoalBurstCmd` adds.
            var sgs = goal.GetComponents<SandstarGenerator>();
            foreach(var sg in sgs)
            {
                sg.enabled = false;
            }
        }
        return null;
    }
}

internal class SystemClearCmd : EventCmd, ISyncableEvent
{
    public override IEnumerator Execute()
    {
        DungeonEngine.navi.GoNext();
        return null;
    }
}

internal class SystemEndingCmd : EventCmd, ISyncableEvent
{
    public override IEnumerator Execute()
    {
        DungeonEngine.navi.GoToEnging();        
        return null;
    }
}

internal class SystemGameOverCmd : EventCmd, ISyncableEvent
{
    public override IEnumerator Execute()
    {
        DungeonEngine.navi.GiveUp();        
        return null;
    }
}

internal class SystemGameEndCmd : EventCmd, ISyncableEvent
{
    private bool needsUpdate = false;

    public SystemGameEndCmd(string[] cmdline)
    {
        // The flag is optional and defaults to false; `bool.Parse` accepts only "true" or "false"
        // in any case and throws on anything else.
        if(cmdline.Length>1) needsUpdate = bool.Parse(cmdline[1]);
    }
    public override IEnumerator Execute()
    {
        DungeonEngine.navi.GoToResult(needsUpdate);
        return null;
    }
}

internal class SystemCleanCharaCmd : EventCmd
{
    /// <summary>
    /// First freezes every active thinking chara into event mode and clears reservations and
    /// effects, then after two seconds fades out the enemies one per frame.
    /// </summary>
    public override IEnumerator Execute()
    {
        List<ThinkingChara> enemies = new List<ThinkingChara>();
        foreach(var obj in QuarterObject.AllObjects)
        {
            if(!obj.enabled) continue;
            
            var thinker = obj as ThinkingChara;
            // Disabled objects, non-thinkers and knocked-down charas are left as they are.
            if(thinker == null || thinker.IsKnockDown) continue;
            
            // `EndEventMode` runs first and `EventMode` is then set, so each processed thinker
            // ends in event mode.
            thinker.EndEventMode();
            thinker.EventMode = true;
            // A lifted chara is not sent the stop action.
            if(!thinker.IsLifted()) thinker.Action(CharaAction.stop, false);
            
            if(thinker is EnemyChara)
            {
                enemies.Add(thinker);
            }
        }
        DungeonEngine.ctrl.CleanAllReserve();
        SingletonMonoBehaviour<EffectFactory>.Instance.StopAllEffect();
        yield return new WaitForSeconds(2f);

        foreach(var chara in enemies)
        {
            // Occupancy is cleared before the fade, and the fade runs on the chara's own coroutine
            // so it continues after this loop moves on.
            DungeonEngine.ctrl.ClearOccupy(chara);
            chara.StartCoroutine(chara.FadeAnimation(null, false, false));
            // Disabling the component does not halt that coroutine, but it makes later
            // `AllObjects` passes that check `enabled` skip this chara.
            chara.enabled = false;
            yield return null; // 1体ずつ消してく
        }
    }
}

internal class SystemCleanAllCmd : EventCmd, ISyncableEvent
{
    public override IEnumerator Execute()
    {
        foreach(var obj in QuarterObject.AllObjects)
        {
            // Players, goals and blocks survive; every other object is removed.
            if((obj is PlayerChara) || (obj is GoalObject) || (obj is BlockObject)) continue;
            DungeonEngine.ctrl.RemoveObject(obj);
        }
        return null;
    }
}


internal class RemoveObjCmd : EventCmd, ISyncableEvent
{
    public enum Type{
        Chara,
        Lying,
        Block
    }
    
    
    private readonly int r;
    private readonly int c;
    private readonly Type type;
    public RemoveObjCmd(string[] cmdline, Type type)
    {
        r = int.Parse(cmdline[1]);
        c = int.Parse(cmdline[2]);
        this.type = type;
    }
    public override IEnumerator Execute()
    {
        QuarterObject target = null;
        switch(type)
        {
        case Type.Chara: target = DungeonEngine.ctrl.GetCharaAt(r,c); break;
        case Type.Lying: target = DungeonEngine.ctrl.GetLyingAt(r,c); break;
        case Type.Block: target = DungeonEngine.ctrl.GetBlockAt(r,c); break;
        }
        // Unity's bool conversion is false for both null and destroyed objects, so an empty cell
        // is ignored.
        if(target) DungeonEngine.ctrl.RemoveObject(target);
        return null;
    }
}

internal class ChangeBlockCmd : EventCmd, ISyncableEvent
{
    private readonly BlockID block;
    private readonly int r;
    private readonly int c;
    public ChangeBlockCmd(string[] cmdline)
    {
        // Argument order here is block, r, c, unlike the other positional commands, which read r
        // and c from indices 1 and 2.
        block = (BlockID)System.Enum.Parse(typeof(BlockID), cmdline[1], true);
        r = int.Parse(cmdline[2]);
        c = int.Parse(cmdline[3]);
    }
    public override IEnumerator Execute()
    {
        var obj = DungeonEngine.ctrl.GetBlockAt(r,c);
               
        SingletonMonoBehaviour<BlockFactory>.Instance.ChangeBlock(obj, block);
        return null;
    }
}
