/*
 * Takes the party down through the goal on the actor's tile. Fire locks the phase timer and the
 * partner with an ObjectIdlingMutex, runs TryEnterGoal, and then unlocks. TryEnterGoal checks the
 * player and partner, asks CanGoal whether the partner can come, and then plays the entry in one
 * of three ways: carrying the partner in, having the partner walk in after, or going alone. It
 * finishes with navi.GoNext. CanGoal sets a line for the partner to speak. For a free partner it
 * also gets a route from CanApproachToGoal, which builds it by walking back from the goal through
 * a router score map.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GoalCommand : SingletonBehaviour<GoalCommand>, IActionCommand
{
	protected static ActionCommandCondition condition = new ActionCommandCondition(true, ActionCommandCondition.Physical.act);

	public string Name
	{
		get
		{
			return "下りる";
		}
	}

	public bool UseTurn
	{
		get
		{
			return true;
		}
	}

	public bool CanDo(ThinkingChara actor, ActionContext context)
	{
		if (!condition.CanDo(actor, context)) return false;
		if (!(context.under.obj is GoalObject)) return false;

		return true;
	}

	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		var player = actor as PlayerChara;
		var partner = DungeonEngine.ctrl.GetPartnerChara(player);
		var mutex = new ObjectIdlingMutex();
		// Both locks are taken before any animation, so the phase timer and the partner cannot
		// move on while the entry plays. UnlockAndWait releases them afterwards.
		yield return mutex.Lock(DungeonEngine.ctrl.PhaseTimer);
		yield return mutex.Lock(partner);
		yield return TryEnterGoal(player, partner, context.under.obj as GoalObject);
		yield return mutex.UnlockAndWait();
	}

	private IEnumerator TryEnterGoal(PlayerChara player,
		PlayerChara partner, GoalObject goal)
	{
		player.Action(CharaAction.footing);

		// もしだめなら数フレーム硬直しておしまい
		if (player.IsDownless)
		{
			DungeonEngine.ui.NotifyAsync(NoticeType.AfraidGoal, player);
			yield return new WaitForSeconds(0.25f);
			player.Action(CharaAction.stop);
			yield break;
		}
		// A partner already marked StayAbove makes the player refuse, and this mark is set below
		// when the player chooses to leave the partner behind.
		if (partner.IsStayAbove)
		{
			DungeonEngine.ui.NotifyAsync(NoticeType.SoloGoal, player, partner.nickname);
			yield return new WaitForSeconds(0.25f);
			player.Action(CharaAction.stop);
			yield break;
		}

		// The partner turns to face the player only when not carried and free to act.
		if (!partner.IsLifted() && !partner.IsDontAct)
		{
			partner.Action(CharaAction.stop);
			var partnerDir = partner.DirectionTo(player);
			if (partnerDir != null)
			{
				partner.Rotate(partnerDir.Value);
			}
		}

		List<Direction> partnerRoute = null;
		MessageType? msg;
		var ok = CanGoal(player, partner, goal, ref partnerRoute, out msg);
		
		if (msg != null)
		{
			yield return partner.Call(msg.Value);

			// おいてく
			if (msg.Value == MessageType.GoAhead && ok && partnerRoute == null)
			{
				yield return DungeonEngine.ui.Question("", partner.nickname + "を置いて\n先に進みますか？",
					"先に進む",
					() => ok = true,
					"進まない",
					() => ok = false);
				if (ok)
				{
					yield return partner.Call(MessageType.SoonJoin);
					partner.Parameter.status |= CharaStatus.StayAbove;
				}
			}
		}

		// When a message was set, the partner's call already gave the reason, so the solo notice
		// is shown only when there was no message.
		if (!ok)
		{
			if (msg == null)
			{
				DungeonEngine.ui.NotifyAsync(NoticeType.SoloGoal, player, partner.nickname);
				yield return new WaitForSeconds(0.25f);
				player.Action(CharaAction.stop);
			}
			yield break;
		}

		yield return null;	// coodinate partner
		player.RotateToGoal();

		// A carried partner is set down at the player's position after the player opens the goal.
		// A bound partner is pushed in, and any other partner turns to face away and opens the
		// goal on its own.
		if (player.GetLiftingChara() == partner)
		{
			
			// よし
			yield return player.OpenGoal(goal, -0.51f, 15);

			// あーんして
			player.LiftOff();
			partner.SetPosQ(player.posQ);
			if (partner.IsDontMove)
			{
				player.Action(CharaAction.talk);
				partner.EnterGoal();

				partner.ActionCoroutine(partner.Call(MessageType.FallForce, false, 1f));
				yield return new WaitForSeconds(0.5f);
				player.Action(CharaAction.footing);
			}
			else
			{
				partner.Rotate(player.Dir.InvH());
				yield return partner.OpenGoal(goal, -0.2f);
				partner.EnterGoal();
			}
			yield return new WaitForSeconds(0.5f);
		}
		else
		{
			// おさき
			yield return player.OpenGoal(goal, -0.2f);
		}

		player.EnterGoal();
		// あとからおいかけて
		if (partnerRoute != null)
		{
			yield return new WaitForSeconds(0.25f);
			yield return player.StartCoroutine(ApproachToGoal(partner, goal, partnerRoute));
			partner.EnterGoal();
		}

		// 次のフロアへ
		yield return new WaitForSeconds(1f);
		DungeonEngine.navi.GoNext();
	}

	private bool CanGoal(PlayerChara player,PlayerChara partner,
		GoalObject goal, ref List<Direction> routes, out MessageType? msg)
	{
		msg = null;
		// A partner who is missing, carried or far away never holds up the descent.
		if (partner == null || partner.IsLifted() || partner.IsFarAway) return true;

		if (partner.IsKnockDown)
		{
			if (player.IsRescuable(partner) && !DungeonEngine.ctrl.IsTurnOver)
			{
				msg = MessageType.HelpWait;
				return false;
			}

			msg = MessageType.GoAhead;
			return true;
		}

		if (partner.IsSleep)
		{
			msg = MessageType.Sleeping;
			return false;
		}

		if (partner.IsDontMove)
		{
			msg = MessageType.Bind;
			return false;
		}

		// The range is 5 tiles. The result is true only when a route list was actually built.
		if (!CanApproachToGoal(partner, goal, 5, ref routes))
			return false;
		return routes != null;
	}

	private bool CanApproachToGoal(PlayerChara partner,
		GoalObject goal, int maxRange, ref List<Direction> routes)
	{
		var x = partner.R;
		var y = partner.C;
		var goalx = goal.R;
		var goaly = goal.C;

		// This is a Manhattan distance check made before routing. A partner at (2,3) with the goal
		// at (5,5) gives 3+2=5 and passes, while a goal at (6,5) gives 6 and is turned down.
		if (Mathf.Abs(x - goalx) + Mathf.Abs(y - goaly) > maxRange)
		{
			return false;
		}

		// The player is ignored as a blocker, so the partner can route through the player's tile.
		var option = new DungeonEngine.DungeonRouter.RouterOption { maxRange = maxRange, ignoreChara = DungeonEngine.ctrl.GetPartnerChara(partner) };
		var scoreMap = DungeonEngine.router.CreateRouteScores(x, y, partner.Dir, partner: partner, option: option);
		if (scoreMap == null)
		{
			return false;
		}

		// A turn of 0 or less, or InvalidTurn, means the router never reached the goal.
		if (scoreMap[goalx, goaly].turn <= 0 ||
			scoreMap[goalx, goaly].turn == DungeonRouteScore.InvalidTurn)
		{
			return false;
		}

		x = goalx;
		y = goaly;
		routes = new List<Direction>();
		// Each cell's dir is the step that led into it, so subtracting it gives the cell before.
		// The walk stops at turn 1, the first step from the partner, and the list is then reversed
		// into partner-to-goal order. A goal at turn 3 gives three directions.
		while(true)
		{
			var score = scoreMap[x, y];
			if (score.turn <= 0 || score.turn == DungeonRouteScore.InvalidTurn)
			{
				return false;
			}

			routes.Add(score.dir);
			if (score.turn == 1)
			{
				routes.Reverse();
				return true;
			}
			x -= score.dir.R();
			y -= score.dir.C();
		}
	}

	private IEnumerator ApproachToGoal(PlayerChara partner,
		GoalObject goal, List<Direction> routes)
	{
		partner.EventMode = true;
		partner.SetMoveSpeed(2f);

		var posQ = new Vector3Int(partner.R, partner.C, 0);
		foreach(var dir in routes)
		{
			posQ.x += dir.R();
			posQ.y += dir.C();
			// The height is read again for each step so the walk follows the ground level.
			posQ.z = DungeonEngine.ctrl.GetHeight(posQ.x, posQ.y);

			partner.Rotate(dir);
			yield return partner.WalkAnimation(posQ);
		}
		partner.Action(CharaAction.footing);
		partner.RotateToGoal();
		yield return partner.OpenGoal(goal, -0.2f);
	}
}
