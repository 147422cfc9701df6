/*
 * Sandstar-type block that glows according to how clean it is and bursts when hit. CleanRate is
 * param divided by status; it sets both the light radius and the odds that each popped star is
 * clean. Each hit plays a sound, may record an attack achievement, nudges the block and pops one
 * star. From the second hit on, each hit has a 25 percent chance to scatter 20 stars, remove the
 * block and place a trap in its cell.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(DungeonLight))]
public class SandstarBlock : ReactableBlock
{
    int life = 2;

    /// <summary>
    /// Example: param 1 and status 2 give a CleanRate of 0.5 and a light radius of 1.1 × 0.5 =
    /// 0.55.
    /// </summary>
    float Power { get => 1.1f * CleanRate; }

    public override bool IsCheckable { get => false; }
    public override bool IsAttackable { get => true; }

    public float CleanRate { get => block.Param / (float)block.Status; }

    public override void Initialize(BlockObject blockObj)
    {
        base.Initialize(blockObj);

        var lit = GetComponent<DungeonLight>();
        if (lit != null)
        {
            lit.radius = Power;
        }
    }

    public override IEnumerator OnChecked(ThinkingChara actor, Direction dir)
    {
        return null;
    }

    public override IEnumerator OnAttacked(ThinkingChara actor, Direction dir)
    {
        return Burst(actor, dir);
    }

    IEnumerator Burst(ThinkingChara actor, Direction dir)
    {
        DungeonEngine.se.Ring(block, "attack");
        if (actor is PlayerChara p)
        {
            if (FriendsUtil.RandBool(50))
            {
                p.Achieves.Done(PlayerAchieve.Type.Attack);
            }
        }

        var posQ = block.posQ;
        block.SetPosQ(posQ.x + 0.1f * dir.R(), posQ.y + 0.1f * dir.C());
        PopSandstar(posQ, 1f);
        yield return new WaitForSeconds(0.1f);

        // Life stops at 0, so every hit after the second rolls the break chance.
        if (life > 0) life--;

        if (life <= 0)
        {
            if (FriendsUtil.RandBool(25))
            {
                DungeonEngine.se.Ring(block, "paccan");

                for (int i = 0; i < 20; i++)
                {
                    Vector3 pos = FriendsUtil.ScatterRC(posQ, 0.2f);
                    PopSandstar(pos, FriendsUtil.RandRatio());
                }

                // The block is removed before the trap is created, so the trap can be put in its
                // cell.
                DungeonEngine.ctrl.RemoveObject(block);

                // A clean roll gives a TreasureStar, and any other roll gives a ColdGroundTrap.
                var trap = new Trap
                {
                    id = (PopCleanStar()) ? TrapID.TreasureStar : TrapID.ColdGroundTrap,
                };
                var trapObj = SingletonMonoBehaviour<TrapFactory>.Instance.CreateTrap(trap);
                // If the cell cannot take the trap, the trap is removed again.
                if (!DungeonEngine.ctrl.TryPut(trapObj, Mathf.RoundToInt(posQ.x), Mathf.RoundToInt(posQ.y)))
                {
                    DungeonEngine.ctrl.RemoveObject(trapObj);
                }
                // Leaving here skips the position reset, since the block has already been removed.
                yield break;
            }
        }
        block.SetPosQ(posQ.x, posQ.y);
    }

    void PopSandstar(Vector3 posQ, float offsetZ = 1f)
    {
        posQ.z += offsetZ;
        var s = SingletonMonoBehaviour<SandstarFactory>.Instance.PopSandStar(posQ, SandstarSize.Normal);
        s.speed = 2f;
        s.life = 1f;
        s.SetClean(PopCleanStar());
        // The star's height above its start is (1 − life³) × speed. It sits at the start at life
        // 1, and at life 0.5 it is 0.875 × 2 = 1.75 higher.
        s.PopAction = (Sandstar star) =>
        {
            var f = star.life;
            f = f * f * f;

            var p = posQ;
            p.z = posQ.z + (1 - f) * star.speed;

            return p;
        };
    }

    bool PopCleanStar()
    {
        return FriendsUtil.RandRatio() < CleanRate;
    }
}
