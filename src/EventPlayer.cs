/*
 * Plays turn-triggered scripted scenes in a dungeon. `Initialize` stores the scene table, and
 * `cursorIndex` marks the next entry. `OnStartTurn` starts that entry only when its turn matches.
 * `StartEvent` loads the scene file, walks it line by line with `step`, builds a command for each
 * line with `CreateEventCmd`, and either runs it at once (syncable) or waits on it. `EndEvent`
 * tears down the shared state so the next scene starts fresh. `Prepare` can pre-run a scene's
 * opening init block, and `Skip` ends a scene early by running the replacement commands given on
 * its "Skip begin" line.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EventPlayer : MonoBehaviour
{
	/// <summary>
	/// Index into `eventInfos` of the next scene; it only increases, both on normal end and on
	/// `Skip`.
	/// </summary>
	private int cursorIndex;
	private DungeonEvent[] eventInfos;
	/// <summary>
	/// Loaded lines of the current scene; non-null means a scene is loaded, which `IsPlaying`
	/// reports.
	/// </summary>
	private List<EventData> events;
	private CharaCamera cam;
	private Coroutine eventRoutine;
	private EnemyChara enemy_;
	/// <summary>
	/// The latest "Skip begin" line of the running scene; while it is set, `Skip` is allowed and
	/// uses its arguments.
	/// </summary>
	private EventData skipEvent;
	/// <summary>
	/// Index of the current line in `events`; `ExecInitEvent` can leave it past an init block so
	/// that `StartEvent` resumes there.
	/// </summary>
	private int step = -1;
	/// <summary>
	/// Resolves the friend chara on every read rather than caching it.
	/// </summary>
	private CharaReference fenec = new CharaReference(EventChara.Fenec);
	private CharaReference araisan = new CharaReference(EventChara.Araisan);

	public EnemyChara Enemy
	{
		get { return enemy_; }
		// Assigning a chara puts it into event mode; assigning null just clears the field.
		set {
			enemy_ = value;
			if(enemy_ != null)
			{
				enemy_.EventMode = true;
			}
		}
	}

	public bool IsPlaying { get { return events != null && events.Count > 0; } }

	public void Initialize(DungeonEvent[] events, CharaCamera camera)
	{
		cursorIndex = 0;
		step = 0;
		eventInfos = events;
		cam = camera;
	}

	public void Prepare(int turn)
	{
		// Runs only for a negative turn, and only when the first scene entry belongs to turn 0.
		if(turn < 0 && eventInfos.Length != 0 && eventInfos[0].turn == 0)
		{
			ExecInitEvent();
		}
	}

	public bool OnStartTurn(int turn)
	{
		if(eventInfos == null || cursorIndex >= eventInfos.Length) return false;
		// A mismatch leaves `cursorIndex` unchanged: with entry turns [0,5], turn 3 returns false
		// and turn 5 still triggers later.
		if(turn != eventInfos[cursorIndex].turn) return false;

		eventRoutine = StartCoroutine(StartEvent(eventInfos[cursorIndex].file));
		return true;
	}

	IEnumerator StartEvent(string event_file)
	{
		// A list already loaded by `ExecInitEvent` is kept, so play continues from the `step` it
		// left rather than replaying the init block.
		if(events == null)
		{
			events = EventParser.Load(event_file);
			if(events == null) yield break;
		}
		skipEvent = null;
		fenec.Value.EventMode = true;
		araisan.Value.EventMode = true;

		while(step < events.Count)
		{
			var ev = events[step];
			// Exit stops reading lines but still falls through to the normal cursor advance and
			// cleanup.
			if(ev.action == EventAction.Exit) break;

			if(ev.action == EventAction.Skip)
			{
				// "Skip begin" makes the scene skippable from here; a Skip line with any other
				// argument turns skipping off again.
				skipEvent = (ev.cmdLine[1] == "begin") ? ev : null;
			}
			else
			{
				var cmd = CreateEventCmd(ev);
				if(cmd == null)
				{
					Debug.LogError(string.Format("event not implemented {0}", ev.action));
					// An unknown line is logged and costs one frame before play moves on.
					yield return null;
				}
				else
				{
					var syncable = cmd as ISyncableEvent;
					if(syncable != null)
					{
						// Syncable commands run inline without yielding, so a run of them
						// completes in a single frame.
						syncable.ExecuteSync();
					}
					else
					{
						// Yielding the nested enumerator makes this coroutine wait until the
						// command finishes; a null return waits one frame.
						yield return cmd.Execute();
					}
				}
			}
			// `step` is a field rather than a local so `InsertEvent` can splice lines directly
			// after the current one.
			step++;
		}
		// Advanced before cleanup, so a scene that has ended never plays again; Skip advances it
		// too.
		cursorIndex++;
		EndEvent();
	}

	void EndEvent()
	{
		// When the scene is skipped, `Skip` has already stopped and cleared the routine.
		if(eventRoutine != null) StopCoroutine(eventRoutine);
		
		// とりあえず思考ルーチン止めとく
		foreach(var obj in QuarterObject.AllObjects)
		{
			var thinker = obj as ThinkingChara;
			// Every thinker leaves event mode here, including the two friends placed into it by
			// `StartEvent`.
			if(thinker != null) thinker.EndEventMode();
		}
		SingletonMonoBehaviour<EffectFactory>.Instance.StopAllEffect();
		SoundPlayer.StopAllSe();
		cam.StopVibration();			
		DungeonEngine.ui.ShutupSystemMessage();

		// With `step` reset to 0 and `events` cleared, the next `StartEvent` reloads its file and
		// starts from the first line.
		step = 0;
		events = null;
		eventRoutine = null;
		skipEvent = null;

		// The backing field is cleared directly, bypassing the `Enemy` setter.
		enemy_ = null;
	}

	void ExecInitEvent()
	{
		// Loads scene 0 into the shared `events` list; it stays loaded even when no init block is
		// found, so that scene later plays from `step` 0.
		events = EventParser.Load(eventInfos[0].file);
		if(events == null) return;

		var ev = events[0];
		if(ev.chara != EventChara.System || ev.action != EventAction.Init) return;

		FriendsData.ResetClearState();
		FriendsData.ResetClearStateForEvent(fenec.Value);
		FriendsData.ResetClearStateForEvent(araisan.Value);

		// Starts after the opening System Init marker.
		step = 1;
		while(step < events.Count)
		{
			ev = events[step];
			if(ev.chara == EventChara.System && ev.action == EventAction.Init)
			{
				// The closing Init marker is consumed and `events` stays loaded, so the turn-0
				// scene resumes right after the block.
				step++;
				return;
			}
			// Lines in the init block that are not syncable are logged and skipped, never run.
			var cmd = CreateEventCmd(ev) as ISyncableEvent;
			if(cmd == null)
			{
				Debug.LogError(string.Format("Uninitable Event in Init Block! {0}", ev.action));
			}
			else
			{
				cmd.ExecuteSync();
			}
			step++;
		}
	}

	internal EventCmd CreateEventCmd(EventData ev)
	{
		// System lines map to system commands, including both Call and Talk to the same message
		// command; other line types return null.
		if(ev.chara == EventChara.System)
		{
			switch(ev.action)
			{
			case EventAction.Call:
			case EventAction.Talk:			return new SystemCallCmd(ev.cmdLine);
			case EventAction.Question:		return new SystemQuestionCmd(this, ev.cmdLine);
			case EventAction.Sleep:			return new SystemSleepCmd(ev.cmdLine[1]);
			case EventAction.Clear:			return new SystemClearCmd();
			case EventAction.NormalEnd:		return new SystemEndingCmd();
			case EventAction.GameOver:		return new SystemGameOverCmd();
			case EventAction.GameEnd:		return new SystemGameEndCmd(ev.cmdLine);
			case EventAction.CleanChara:	return new SystemCleanCharaCmd();
			case EventAction.CleanAll:		return new SystemCleanAllCmd();
			case EventAction.RemoveBlock:	return new RemoveObjCmd(ev.cmdLine, RemoveObjCmd.Type.Block);
			case EventAction.ChangeBlock:	return new ChangeBlockCmd(ev.cmdLine);
			case EventAction.ItemPut:		return new ItemPutCmd(ev.cmdLine);
			case EventAction.TrapPut:		return new TrapPutCmd(ev.cmdLine);
			case EventAction.Effect:		return new EffectCmd(ev.cmdLine);
			case EventAction.BGM:			return new SystemBgmCmd(ev.cmdLine[1]);
			case EventAction.LoadBGM:		return new SystemBgmLoadCmd(ev.cmdLine[1]);
			case EventAction.StopBGM:		return new SystemBgmStopCmd(ev.cmdLine[1]);
			case EventAction.SE:			return new SystemSeCmd(ev.cmdLine);
			case EventAction.Air:			return new SystemAirCmd(ev.cmdLine[1]);
			case EventAction.TalkAuto:		return new SystemTalkAutoCmd(ev.cmdLine[1]);
			case EventAction.GoalFound:		return new SystemGoalFoundCmd(ev.cmdLine);
			case EventAction.Curtain:		return new SystemCurtainCmd();
			case EventAction.CurtainEnd:	return new SystemCurtainEndCmd();
			case EventAction.CurtainSet:	return new SystemCurtainSetCmd(ev.cmdLine);
			case EventAction.CurtainW:		return new SystemCurtainColorCmd(Color.white);
			case EventAction.CurtainB:		return new SystemCurtainResetCmd();
			case EventAction.Staffroll:		return new SystemStaffrollCmd(ev.cmdLine);
			case EventAction.If:			return new SystemIfCmd(this, ev.cmdLine);
			case EventAction.GoalClose:		return new SystemGoalCloseCmd(ev.cmdLine);
			case EventAction.GoalBurst:		return new SystemGoalBurstCmd(ev.cmdLine);
			case EventAction.GoalCover:		return new SystemGoalCoverCmd(ev.cmdLine);
			}
			return null;
		}

		if(ev.chara == EventChara.Camera)
		{
			CameraCmd camCmd = null;
			switch(ev.action)
			{
			case EventAction.Position:	camCmd = new CameraPositionCmd(ev.cmdLine); break;
			case EventAction.Pan:		camCmd = new CameraPanCmd(ev.cmdLine, true); break;
			case EventAction.PanAuto:	camCmd = new CameraPanCmd(ev.cmdLine, false); break;
			case EventAction.PanChara:	camCmd = new CameraPanCharaCmd(ev.cmdLine[1], fenec, araisan); break;
			case EventAction.WaitPan:	camCmd = new CameraWaitPanCmd(); break;
			case EventAction.Vib:		camCmd = new CameraVibCmd(ev.cmdLine[1]); break;
			}
			// Camera commands receive the camera after construction; unknown camera actions return
			// null.
			if(camCmd != null) camCmd.SetCamera(cam);
			return camCmd;
		}

		if(ev.chara == EventChara.Enemy)
		{
			switch(ev.action)
			{
			case EventAction.Put:			return new EnemyPutCmd(this, ev.cmdLine);
			case EventAction.Pop:			return new EnemyPopCmd(this, ev.cmdLine);
			case EventAction.Pops:			return new EnemyPopsCmd(ev.cmdLine);
			case EventAction.Cursor:		return new EnemyCursor(this, ev.cmdLine);
			// `Enemy` is read when this line is reached, so the copy commands act on whichever
			// enemy was current at that moment.
			case EventAction.Walk:			return new CopyWalkCmd(Enemy, ev.cmdLine, 1f);
			case EventAction.Dash:			return new CopyWalkCmd(Enemy, ev.cmdLine, 2f);
			case EventAction.Position:		return new CopyPositionCmd(Enemy, ev.cmdLine);
			case EventAction.Rotate:		return new CopyRotateCmd(Enemy, ev.cmdLine);
			case EventAction.Pose:			return new CopyPoseCmd(Enemy, ev.cmdLine);
			case EventAction.Fall:			return new CopyFallCmd(Enemy, ev.cmdLine);
			case EventAction.CopyAttack:	return new CopyAttackCmd(Enemy, ev.cmdLine);
			case EventAction.CopyTarget:	return new CopyTargetCmd(Enemy);
			case EventAction.CopyNull:		return new CopyTargetNullCmd(Enemy);
			case EventAction.CopyEscape:	return new CopyEscapeCmd(Enemy, ev.cmdLine);
			case EventAction.CopyDirty:		return new CopyDirtyCmd(Enemy, ev.cmdLine);
			case EventAction.CopyLift:		return new CopyLiftCmd(Enemy, ev.cmdLine);
			case EventAction.BossAppeal:	return new BossAppealCmd(this, ev.cmdLine);
			}
			return null;
		}

		// Any chara that is not System, Camera or Enemy is handled as a friend.
		FriendsCmd friendsCmd = null;
		switch(ev.action)
		{
		case EventAction.Position:		friendsCmd = new FriendsPositionCmd(ev.cmdLine); break;
		case EventAction.Rotate:		friendsCmd = new FriendsRotateCmd(ev.cmdLine); break;
		case EventAction.Walk:			friendsCmd = new FriendsWalkCmd(ev.cmdLine, 1f); break;
		case EventAction.Dash:			friendsCmd = new FriendsWalkCmd(ev.cmdLine, 2f); break;
		case EventAction.Call:			friendsCmd = new FriendsCallCmd(ev.cmdLine, true); break;
		case EventAction.Talk:			friendsCmd = new FriendsCallCmd(ev.cmdLine, false); break;
		case EventAction.Shutup:		friendsCmd = new FriendsShutupCmd(); break;
		case EventAction.Pose:			friendsCmd = new FriendsPoseCmd(ev.cmdLine); break;
		case EventAction.PoseEnd:		friendsCmd = new FriendsPoseEndCmd(ev.cmdLine[1]); break;
		case EventAction.Slide:			friendsCmd = new FriendsSlideCmd(ev.cmdLine); break;
		case EventAction.Goal:			friendsCmd = new FriendsGoalCmd(); break;
		case EventAction.GoalOut:		friendsCmd = new FriendsGoalOutCmd(ev.cmdLine); break;
		case EventAction.Get:			friendsCmd = new FriendsGetCmd(ev.cmdLine[1]); break;
		case EventAction.ResetState:	friendsCmd = new FriendsResetStateCmd(); break;
		case EventAction.Hug:			friendsCmd = new FriendsHugCmd(ev.cmdLine); break;
		case EventAction.HugOff:		friendsCmd = new FriendsHugOffCmd(ev.cmdLine); break;
		case EventAction.BringBegin:	friendsCmd = new FriendsBringBeginCmd(); break;
		case EventAction.BringPos:		friendsCmd = new FriendsBringPosCmd(ev.cmdLine); break;
		case EventAction.BringWalk:		friendsCmd = new FriendsBringWalkCmd(ev.cmdLine); break;
		case EventAction.BringEnd:		friendsCmd = new FriendsBringEndCmd(); break;
		case EventAction.HappyLoop:		friendsCmd = new FriendsHappyLoop(ev.cmdLine); break;
		case EventAction.Wait:			friendsCmd = new FriendsWaitCmd(); break;
		case EventAction.FadeIn:		friendsCmd = new FriendsFadeCmd(ev.cmdLine[1], true); break;
		case EventAction.FadeOut:		friendsCmd = new FriendsFadeCmd(ev.cmdLine[1], false); break;
		case EventAction.PopIn:			friendsCmd = new FriendsPopCmd(ev.cmdLine[1], true); break;
		case EventAction.PopOut:		friendsCmd = new FriendsPopCmd(ev.cmdLine[1], false); break;
		case EventAction.Vanish:		friendsCmd = new FriendsVanishCmd(); break;
		case EventAction.Follow:		friendsCmd = new FriendsPatternFollowCmd(); break;
		case EventAction.Escape:		friendsCmd = new FriendsPatternEscapeCmd(); break;
		case EventAction.Fall:			friendsCmd = new FriendsFallCmd(ev.cmdLine[1]); break;
		case EventAction.Alone:			friendsCmd = new FriendsAloneCmd(); break;
		case EventAction.DownPop:		friendsCmd = new FriendsDownPopCmd(); break;
		case EventAction.Lift:			friendsCmd = new FriendsLiftCmd(ev.cmdLine); break;
		case EventAction.DropItem:		friendsCmd = new FriendsDropItemCmd(ev.cmdLine); break;
		case EventAction.Achieve:		friendsCmd = new FriendsAchieveCmd(ev.cmdLine[1]); break;
		}
		if(friendsCmd != null)
		{
			// Only Fenec gets its own reference; every other chara value is bound to araisan.
			friendsCmd.SetChara(ev.chara == EventChara.Fenec ? fenec : araisan);
		}
		return friendsCmd;
	}

	public bool IsSkippable { get { return skipEvent != null; } }

	public bool Skip()
	{
		// Requires both a "Skip begin" line and a routine still stored.
		if(!IsSkippable || eventRoutine == null) return false;
		
		StopCoroutine(eventRoutine);
		eventRoutine = null;
		
		// Runs the skip line's own arguments from index 2, past its action token and "begin", as
		// syncable commands.
		ExecSyncEvents(skipEvent.cmdLine, 2);
		
		cursorIndex++;
		EndEvent();
		return true;
	}
	
	public void ExecSyncEvents(string[] lines, int offset=0)
	{
		// Parses the raw lines from `offset` on; lines that are not syncable are logged and
		// skipped.
		var eventList = EventParser.ParseEvent(lines, offset);
		if(eventList == null) return;
		
		for(int i=0; i<eventList.Count; i++)
		{
			var ev = eventList[i];
			
			var cmd = CreateEventCmd(ev) as ISyncableEvent;
			if(cmd == null)
			{
				Debug.LogError(string.Format("Uninitable Event in Init Block! {0}", ev.action));
				continue;
			}			
			cmd.ExecuteSync();
		}
	}
	
	/// <summary>
	/// Requires a loaded scene; inserted lines run right after the current `step`.
	/// </summary>
	public void InsertEvent(List<EventData> data)
	{
		// イベントキューに強制挿入
		events.InsertRange(step+1, data);
	}

	
	/// <summary>
	/// Uses its own local list and leaves `events`, `step` and `cursorIndex` untouched; lines with
	/// no command just wait a frame. Both friends are silenced at the end.
	/// </summary>
	public System.Collections.IEnumerator StartInstantEvent(string eventName)
	{
		var events = EventParser.Load(eventName);
		if(events == null) yield break;
		
		for(int i=0; i<events.Count; i++)
		{
			var cmd = CreateEventCmd(events[i]);
			yield return cmd?.Execute();
		}
		fenec.Value.Shutup();
		araisan.Value.Shutup();
	}
	
	public void StartOutroEvent()
	{
		// Does nothing while a scene is loaded or a routine is stored.
		if(IsPlaying || eventRoutine != null) return;
		
		DungeonEngine.ui.FadeHud(false);
		
		// The outro is the entry with turn -99; when there is none, or no table, the "alt_clear"
		// file plays instead.
		var outroEvent = (eventInfos == null) ? null : System.Array.Find(eventInfos, (info)=>info.turn == -99);
		
		eventRoutine = StartCoroutine(StartEvent(outroEvent?.file ?? "alt_clear"));
	}
}

internal class CharaReference
{
	EventChara chara;

	public CharaReference(EventChara chara){ this.chara = chara;}

	/// <summary>
	/// Returns null for any chara other than Fenec or Araisan.
	/// </summary>
	public PlayerChara Value
	{
		get {
			switch(chara)
			{
			case EventChara.Fenec:	return DungeonEngine.ctrl.GetFenecChara();
			case EventChara.Araisan:	return DungeonEngine.ctrl.GetAraisanChara();
			}
			return null;
		}
	}
}
