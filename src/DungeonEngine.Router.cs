using System.Collections.Generic;

public partial class DungeonEngine
{
	/// <summary>
	/// 経路探索。A cheapest-first flood over the four directions by the mover's step rules; a cell
	/// holding another character is reached but not passed, a block is never entered.
	/// </summary>
	public class DungeonRouter
	{
		public class RouterOption
		{
			public int maxRange;
			public ThinkingChara ignoreChara;
		}

		static readonly Direction[] dirs = { Direction.UL, Direction.UR, Direction.DL, Direction.DR };
		const uint kDangerRisk = 10;

		public DungeonRouter(DungeonEngine engine)
		{
		}

		/// <summary>
		/// Scores every cell that partner can walk to from (r, c) facing dir, within option.maxRange
		/// turns when given; the start cell has turn 0.
		/// </summary>
		public DungeonRouteScoreMap CreateRouteScores(int r, int c, Direction dir, ThinkingChara partner = null, RouterOption option = null)
		{
			var fielder = DungeonEngine.ctrl;
			if (partner == null || fielder.GetTile(r, c) == null) return null;

			var map = new DungeonRouteScoreMap(fielder.Rows, fielder.Columns);
			map.Clear();
			map.SetInitialPos(r, c, dir);
			var done = new bool[fielder.Rows, fielder.Columns];
			var open = new List<(int r, int c)> { (r, c) };
			var next = new DungeonRouteScore();
			while (open.Count > 0)
			{
				int best = 0;
				for (int i = 1; i < open.Count; i++)
				{
					if (map[open[i].r, open[i].c].CompareTo(map[open[best].r, open[best].c]) < 0) best = i;
				}
				var (cr, cc) = open[best];
				open.RemoveAt(best);
				if (done[cr, cc]) continue;
				done[cr, cc] = true;

				var cur = map[cr, cc];
				if (map.ObjMap.Contains((cr, cc))) continue;
				if (option != null && cur.turn >= option.maxRange) continue;

				int h = fielder.GetHeight(cr, cc);
				foreach (var d in dirs)
				{
					int nr = cr + d.R();
					int nc = cc + d.C();
					var tile = fielder.GetTile(nr, nc);
					if (tile == null || done[nr, nc] || fielder.GetBlockAt(nr, nc) != null || !partner.IsMovable(tile, h)) continue;

					var trap = fielder.GetLyingAt(nr, nc) as TrapObject;
					next.Assign(cur);
					next.AddingScore(d, tile.height - h, (trap != null && partner.IsDanger(trap.Trap)) ? kDangerRisk : 0);
					if (map[nr, nc].turn != DungeonRouteScore.InvalidTurn && next.CompareTo(map[nr, nc]) >= 0) continue;

					map.Assign(nr, nc, next);
					var chara = fielder.GetCharaAt(nr, nc);
					map.RecordObject(nr, nc, chara != null && chara != partner && chara != option?.ignoreChara);
					open.Add((nr, nc));
				}
			}
			return map;
		}

		/// <summary>
		/// Routes, nearest first, to the characters in sight (only touching ones while dark), to
		/// the characters and goal the condition checks at any range, to the patrol target, and to
		/// the farthest reachable cells.
		/// </summary>
		public void FindRoutes(ThinkingChara body, RouterCondition cond, ref List<DungeonRoute> routes)
		{
			var scores = CreateRouteScores(body.R, body.C, body.Dir, body);
			if (scores == null) return;

			var fielder = DungeonEngine.ctrl;
			uint sight = cond.checks.HasFlag(RouterCondition.CheckTarget.chara) ? 1 : cond.sightRange;
			for (int r = 0; r < scores.rows; r++)
			{
				for (int c = 0; c < scores.columns; c++)
				{
					var turn = scores[r, c].turn;
					if (turn == 0 || turn == DungeonRouteScore.InvalidTurn) continue;

					var chara = fielder.GetCharaAt(r, c) as ThinkingChara;
					if (chara != null && (turn <= sight
						|| (chara is FriendsAraisan && cond.checks.HasFlag(RouterCondition.CheckTarget.araisan))
						|| (chara is FriendsFenec && cond.checks.HasFlag(RouterCondition.CheckTarget.fennec))))
					{
						Add(scores, r, c, chara, routes);
					}
					if (fielder.GetLyingAt(r, c) is GoalObject goal && (turn <= sight || cond.checks.HasFlag(RouterCondition.CheckTarget.goal)))
					{
						Add(scores, r, c, goal, routes);
					}
					if (cond.target == (r, c) || turn == scores.MaxTurn)
					{
						Add(scores, r, c, null, routes);
					}
				}
			}
			routes.Sort();
		}

		void Add(DungeonRouteScoreMap scores, int r, int c, QuarterObject target, List<DungeonRoute> routes)
		{
			var route = scores.MakeRoute(r, c, target);
			if (route != null) routes.Add(route);
		}
	}
}
