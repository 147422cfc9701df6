/*
 * Marks a set of idling objects busy and later releases them together. Lock waits until a target
 * is idle before marking it, while Add marks it at once. UnlockAndWait waits until no target is
 * held busy by anyone else, then calls Idle on each target. Targets are held by weak reference,
 * and the finalizer also releases any left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectIdlingMutex
{
    List<WeakReference<IIdlingObject>> targets = new List<WeakReference<IIdlingObject>>();

    ~ObjectIdlingMutex()
    {
        Clear();
    }

    public IEnumerator Lock(IIdlingObject target)
    {
        if (!target.IsIdling)
        {
            yield return new WaitUntil(() => { return target.IsIdling; });
        }
        Add(target);
    }

    public void Add(IIdlingObject target)
    {
        target.Busy();
        targets.Add(new WeakReference<IIdlingObject>(target));
    }

    public IEnumerator UnlockAndWait()
    {
        yield return new WaitUntil(() => {
            return !targets.Exists(t =>
            {
                // A BusyCount above 1 means another holder besides this mutex still keeps the
                // object busy, so the release waits until only this mutex's count remains.
                return t.TryGetTarget(out var target) && target != null && target.BusyCount > 1;
            });
        });

        Clear();
    }

    private void Clear()
    {
        targets.ForEach(t =>
        {
            if (t.TryGetTarget(out var target) && target != null)
            {
                target.Idle();
            }
        });

        targets.Clear();
    }
}
