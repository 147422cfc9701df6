/*
 * Reserves the tile in front of an actor, and whatever stands on it, for the length of an action.
 * LockFront marks the tile reservation busy, then locks a thinking character there or, failing
 * that, an attackable reactable block. AddDamage puts a damage object under the same lock. Wait
 * then waits for the locked objects and returns everything to idle. LockFront has to run before
 * AddDamage and Wait.
 */
using System.Collections;
using UnityEngine;

public class FrontIdlingMutex
{
    ObjectIdlingMutex mutex;
    IIdlingObject tileReserve;

    public ThinkingChara Chara { get; private set; } = null;
    public ReactableBlock Block { get; private set; } = null;
    public Damage Damage { get; private set; } = null;

    public IEnumerator LockFront(ThinkingChara actor, Direction dir)
    {
        if (!actor.IsAttackableDirection(actor, dir))
        {
            // When the direction is not attackable, nothing is reserved and the caller gets no
            // coroutine.
            return null;
        }

        var r = actor.R + dir.R();
        var c = actor.C + dir.C();

        tileReserve = DungeonEngine.ctrl.GetReserveAt(r, c);
        // The tile reservation is taken even when nothing on the tile gets locked, and it is
        // released only in Wait.
        tileReserve?.Busy();

        // A character on the tile takes precedence over a block.
        Chara = DungeonEngine.ctrl.GetCharaAt(r, c) as ThinkingChara;
        if (Chara != null)
        {
            mutex = new ObjectIdlingMutex();
            return mutex.Lock(Chara);
        }

        var block = DungeonEngine.ctrl.GetBlockAt(r, c);
        Block = block?.GetComponent<ReactableBlock>();
        if (Block != null && Block.IsAttackable)
        {
            mutex = new ObjectIdlingMutex();
            return mutex.Lock(block);
        }

        return null;
    }

    public void AddDamage(Damage damage)
    {
        Damage = damage;
        if (damage != null)
        {
            // This adds to the mutex created in LockFront.
            mutex.Add(damage);
        }
    }

    public IEnumerator Wait()
    {
        if (mutex != null)
        {
            yield return mutex.UnlockAndWait();
        }
        tileReserve?.Idle();
    }
}
