/*
 * Keeps a lazily created list of weak references to listeners, so registering does not keep a
 * listener alive. Registering skips a listener already present by Equals. Dispatch runs an action
 * on each live listener in registration order, and DispatchFirst scans from an index for the first
 * listener a predicate accepts. Dead references stay in the list until CleanListeners drops them.
 */
using System;
using System.Collections.Generic;

public class ListenerDispatcher<T> where T : class
{
    List<WeakReference<T>> listeners;
    List<WeakReference<T>> Listeners
    {
        get {
            if (listeners == null) { listeners = new List<WeakReference<T>>(); }
            return listeners;
        }
    }

    public void RegisterListener(T listener) {
        if (Listeners.Exists(m => m.TryGetTarget(out var l) && l.Equals(listener))) { return; }
        Listeners.Add(new WeakReference<T>(listener));
    }
    public void UnregisterListener(T listener) {
        Listeners.RemoveAll(m => m.TryGetTarget(out var l) && l.Equals(listener));
    }
    protected void CleanListeners() {
        Listeners.RemoveAll(m => !m.TryGetTarget(out var l));
    }
    protected void ClearAllListeners() {
        Listeners.Clear();
    }
    public void Dispatch(Action<T> action) {
        Listeners.ForEach(m =>
        {
            if (m.TryGetTarget(out var l) && l != null)
            {
                action.Invoke(l);
            }
        });
    }
    /// <summary>
    /// Returns the list position of the first live listener from startIndex for which func returns
    /// true, or null if there is none; passing that position plus one resumes the scan after it.
    /// </summary>
    public int? DispatchFirst(int startIndex, Func<T, bool> func) {
        for (int i = startIndex; i < Listeners.Count; ++i) {
            if (!Listeners[i].TryGetTarget(out var listener) || listener == null) { continue; }
            if (func.Invoke(listener)) {
                return i;
            }
        }
        return null;
    }
}
