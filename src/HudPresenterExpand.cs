/*
 * Opens vertically by scaling height to 1 - (1 - p)², which grows fast and then settles; at p =
 * 0.5 the height is 0.75.
 */
using UnityEngine;

public class HudPresenterExpand : HudPresenter {
    private float progress;

    protected override float Progress {
        get => progress;
        set {
            progress = value;
            var c = 1f - progress;
            transform.localScale = new Vector3(1f, 1f - c * c, 1f);
        }
    }
}
