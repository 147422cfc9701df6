/*
 * Sandstar pond shown from Start with a sparkling generator. Stepping on it applies Damage(null,
 * null, null, -1) to a non-null target, then bursts, stops the generator and removes the pond.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// キラキラ砂たまり
/// </summary>
[RequireComponent(typeof(SandstarGenerator))]
public class TrapSandstarPond : TrapObject, IMineTrap, IStepOnEventable {
    
    private SandstarGenerator generator;

    void Start() {
        generator = GetComponent<SandstarGenerator>();

        generator.SetParameters(.01f, 2, 0.2f, SandstarSize.Small, FriendsUtil.RandRatio());
        generator.RandomPopRate = .5f;
        generator.enabled = true;
        generator.Generate(1f);

        Body.gameObject.SetActive(true);
    }

    public IEnumerator FireEvent(PlayerChara target, bool isFirst, bool force = false) {
        if (target != null) {
            target.Receive(new Damage(null, null, null, -1));
        }

        DungeonEngine.se.Ring(this, "kirakira");

        // Switches to Normal-size particles and emits ten Generate(5f) bursts in the same frame
        // before disabling; this runs at call time and returns null.
        generator.SetParameters(.05f, 1, 0.4f, SandstarSize.Normal, 0f);
        for (int i = 0; i < 10; i++) {
            generator.Generate(5f);
        }
        generator.enabled = false;

        DungeonEngine.ctrl.RemoveObject(this);

        return null;
    }
}
