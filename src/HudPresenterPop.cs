/*
 * Scales up with an overshoot, v = p(2t - p) / (2t - 1), which peaks at p = t and ends at 1 when p
 * = 1; with t = 0.8, p = 0.8 gives about 1.07.
 */
using UnityEngine;

public class HudPresenterPop : HudPresenter {
    [SerializeField, Range(0.6f, 1f)]
    private float topProgress = 0.8f;

    [SerializeField]
    private bool boundClose;

    private float progress;

    protected override float Progress {
        // Unless boundClose is set, a close starts from p = 2t - 1, where the scale is exactly 1,
        // so the overshoot is not replayed.
        get => boundClose ? progress : Mathf.Min(progress, 2 * topProgress - 1);
        set {
            progress = value;
            var v = value * (2 * topProgress - value) / (2 * topProgress - 1);
            transform.localScale = new Vector3(v, v, 1f);
        }
    }
}
