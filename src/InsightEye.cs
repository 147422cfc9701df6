/*
 * Caches the routes a character can see, so several brains can share one route search.
 * SearchRoutes rebuilds the search conditions and the route list only while the cache is dirty,
 * and only Clear marks it dirty again. Until then every caller gets the same list object, and
 * changes to sight, move state, darkness or patrol target have no effect on it.
 */
using System.Collections.Generic;

public class InsightEye {

    protected BodyReference owner;

    RouterCondition condition = new RouterCondition ();
    bool isCacheDirty = true;
    List<DungeonRoute> routes = new List<DungeonRoute> ();

    public InsightEye (ThinkingChara owner) {
        this.owner = new BodyReference (owner);
    }

    /// <summary>
    /// Callers receive the cached list itself, not a copy, so changes they make to it are seen by
    /// later callers until the next rebuild.
    /// </summary>
    public void SearchRoutes (out List<DungeonRoute> found_routes) {

        if (isCacheDirty) {
            UpdateCondition ();
            UpdateCache ();
        }

        found_routes = routes;
    }

    /// <summary>
    /// Each stalking flag maps to its own route check, darkness adds a check for any character, and
    /// the patrol cell is passed only when HasTarget is true.
    /// </summary>
    public void UpdateCondition () {

        var body = owner.Body;
        condition.sightRange = (uint) (body?.SightRange ?? 0);
        condition.checks = 0;
        if (body.MovePattern.MoveState == MovePattern.State.stalking) {
            if (body.MovePattern.Stalking.target.HasFlag (StalkingParam.Target.Goal)) {
                condition.checks |= RouterCondition.CheckTarget.goal;
            }
            if (body.MovePattern.Stalking.target.HasFlag (StalkingParam.Target.Araisan)) {
                condition.checks |= RouterCondition.CheckTarget.araisan;
            }
            if (body.MovePattern.Stalking.target.HasFlag (StalkingParam.Target.Fennec)) {
                condition.checks |= RouterCondition.CheckTarget.fennec;
            }
        }

        if (body.IsDark) {
            condition.checks |= RouterCondition.CheckTarget.chara;
        }

        // パトロール
        condition.target = null;
        if (body.MovePattern.Patrol != null && body.MovePattern.Patrol.HasTarget ()) {
            condition.target = (body.MovePattern.Patrol.r, body.MovePattern.Patrol.c);
        }
    }

    public void UpdateCache () {

        routes.Clear ();
        DungeonEngine.router.FindRoutes (owner.Body, condition, ref routes);
        isCacheDirty = false;
    }

    public void Clear () {
        routes.Clear ();
        isCacheDirty = true;
    }
}
