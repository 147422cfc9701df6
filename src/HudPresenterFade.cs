/*
 * Fades a CanvasGroup and slides the object in from an offset. A Progress set before Start is kept
 * in initProgress and applied as the alpha in Start. Position moves only after Start has recorded
 * the original position.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class HudPresenterFade : HudPresenter {
    public Vector3 slide = Vector3.zero;

    private CanvasGroup group;

    private Vector3? org;
    private float? initProgress;

    // Start is called before the first frame update
    private void Start() {
        group = GetComponent<CanvasGroup>();
        org = transform.localPosition;
        group.alpha = initProgress ?? 0f;
    }

    protected override float Progress {
        get {
            // Reads 0 until Start has fetched the CanvasGroup.
            return group?.alpha ?? 0;
        }
        set {
            if (org.HasValue) {
                var c = 1f - value;
                // The offset shrinks with (1 - p)²: at p = 0.5 the object sits at org - 0.25 *
                // slide.
                transform.localPosition = org.Value - c * c * slide;
            }
            if (group != null) {
                group.alpha = value;
            } else {
                initProgress = value;
            }
        }
    }
}
