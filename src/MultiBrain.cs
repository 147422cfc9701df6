/*
 * Runs a list of sub-brains as one brain. Each think asks the sub-brains that are active in the
 * hierarchy in list order, takes the first verdict other than Thinking along with that brain's
 * option, and falls back to Stay when all pass. Added brains become children of this object and
 * share its Body.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiBrain : Brain {

    List<Brain> sub = new List<Brain> ();

    protected T AddBrain<T> (bool is_active) where T : Brain {
        var brain = Brain.Make<T> (is_active);
        AddBrain (brain);
        return brain;
    }

    protected void AddBrain (Brain brain) {
        brain.transform.parent = gameObject.transform;
        brain.Body = Body;
        sub.Add (brain);
    }

    /// <summary>
    /// Rebuilds the list from child Brain components, inactive ones included, and drops this brain
    /// itself.
    /// </summary>
    protected void RefreshBrains () {
        sub.Clear ();

        sub.AddRange (GetComponentsInChildren<Brain> (true));
        sub.Remove (this);
    }

    /// <summary>
    /// The GameObject is destroyed only when the brain was in the list.
    /// </summary>
    protected void RemoveBrain (Brain brain) {
        if (sub.Remove (brain)) {
            GameObject.Destroy (brain.gameObject);
        }
    }

    protected override BrainJudge ThinkImpl () {

        for (var i = 0; i < sub.Count; i++) {
            var brain = sub[i];
            if (!brain.gameObject.activeInHierarchy) continue;

            var res_thinking = brain.Think ();
            if (res_thinking != BrainJudge.Thinking) {

                option = brain.option;
                return res_thinking;
            }
        }

        return BrainJudge.Stay;
    }

    public override void OnListen (ThinkingChara owner, MessageType type) {
        sub.ForEach (s => s.OnListen (owner, type));
    }
}
