/*
 * Sandstar pond that sparkles from Start using a generator with SetClean(false). When stepped on,
 * it applies Damage(null, 1) to a non-null target, emits ten bursts, stops the generator and
 * removes itself.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 臭い砂溜り
/// </summary>
[RequireComponent(typeof(SandstarGenerator))]
public class TrapSandstarLowerPond : TrapObject, IMineTrap, IStepOnEventable {

    private SandstarGenerator generator;

    void Start() {
        generator = GetComponent<SandstarGenerator>();

        generator.SetParameters(.01f, 2, 0.2f, SandstarSize.Small, FriendsUtil.RandRatio());
        generator.SetClean(false);
        generator.RandomPopRate = .5f;
        generator.enabled = true;
        generator.Generate(1f);

        Body.gameObject.SetActive(true);
    }

    /// <summary>
    /// This is not an iterator: everything happens at call time and it returns null, so callers
    /// have nothing to wait on.
    /// </summary>
    public IEnumerator FireEvent(PlayerChara target, bool isFirst, bool force = false) {
        if (target != null) {
            target.Receive(new Damage(null, 1));
        }

        DungeonEngine.se.Ring(this, "boko");

        generator.SetParameters(.05f, 1, 0.4f, SandstarSize.Normal, 0f);
        for (int i = 0; i < 10; i++) {
            generator.Generate(5f);
        }
        generator.enabled = false;

        DungeonEngine.ctrl.RemoveObject(this);

        return null;
    }
}
