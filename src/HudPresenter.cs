/*
 * Base for show and hide animations, where subclasses map a Progress from 0 to 1 onto visual
 * state. On the first Update, Progress is reset to 0 and, if playOnStart is set, an animated show
 * starts. Play cancels any running animation and either steps Progress toward the target each
 * frame in a coroutine or jumps straight to it. At 0, the object is deactivated unless a subclass
 * turns ZeroDeactive off.
 */
using System.Collections;
using UnityEngine;

[DisallowMultipleComponent]
public abstract class HudPresenter : MonoBehaviour {
    [SerializeField]
    private int animationFrame = 15;

    [SerializeField]
    private bool playOnStart = true;

    private bool initialized;
    private Coroutine routine;

    protected abstract float Progress { get; set; }
    public bool IsPresented;

    protected virtual bool ZeroDeactive => true;

    private void Update() {
        if (!initialized) {
            // If Play has already run, this reset and the automatic start are skipped.
            initialized = true;
            Progress = 0f;
            if (playOnStart) {
                Play(true, true);
            }
        }
    }

    public void Play(bool show, bool animation = true) {
        initialized = true;
        if (routine != null) {
            StopCoroutine(routine);
            routine = null;
        }
        IsPresented = show;
        var target = show ? 1f : 0f;
        if (animation) {
            // The object is activated first, because a coroutine cannot be started on an inactive
            // GameObject.
            gameObject.SetActive(true);
            routine = StartCoroutine(PresentRoutine(target));
            return;
        }
        Progress = target;
        SwitchPresent(show);
    }

    public bool IsPlaying => routine != null;

    private IEnumerator PresentRoutine(float target) {
        gameObject.SetActive(true);
        var v = Progress;
        // At least one frame, so that Play has stored routine before it is cleared below.
        do {
            // MoveTowards lands exactly on the target, so the exact comparison in the loop
            // condition ends it.
            v = Mathf.MoveTowards(v, target, FriendsUtil.CalmDt(animationFrame));
            Progress = v;
            yield return null;
        } while (v != target);
        SwitchPresent(target > 0);
        routine = null;
    }

    private void SwitchPresent(bool show) {
        if (show) {
            gameObject.SetActive(true);
        } else if (ZeroDeactive) {
            gameObject.SetActive(false);
        }
    }
}
