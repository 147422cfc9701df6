/*
 * Each LateUpdate copies the player's HP and SP into two bars and tints the HP frame for poison or
 * hunger. Each bar or frame is written only when its detector reports a change. Initialize hides
 * the panel when there is no player, and nothing updates until an owner is set.
 */
using UnityEngine;

public class HudStatus : MonoBehaviour {
    [SerializeField]
    private HudLifeBar hpBar;
    [SerializeField]
    private HudLifeBar spBar;

    [SerializeField]
    private Color poisonColor;
    [SerializeField]
    private Color hungryColor;

    /// <summary>
    /// The detectors start at (-1, -1) so that the first real reading counts as a change and the
    /// bars draw on the first frame.
    /// </summary>
    private ChangeDetector<(int Max, int Value)> hpDetector = new ChangeDetector<(int Max, int Value)>((-1, -1));
    private ChangeDetector<(int Max, int Value)> spDetector = new ChangeDetector<(int Max, int Value)>((-1, -1));

    private ChangeDetector<Color?> colorDetector = new ChangeDetector<Color?>(null);

    private RectTransform rect;
    private PlayerChara owner;

    public void Initialize(PlayerChara target) {
        gameObject.SetActive(target != null);
        rect = GetComponent<RectTransform>();
        owner = target;
    }

    private void LateUpdate() {
        if (owner == null) {
            return;
        }
        UpdateValue();
    }

    private void UpdateValue() {
        if (hpDetector.Update((owner.Parameter.HP.Max, owner.Parameter.HP.Value))) {
            hpBar.Param = owner.Parameter.HP;
        }
        if (spDetector.Update((owner.Parameter.SP.Max, owner.Parameter.SP.Value))) {
            spBar.Param = owner.Parameter.SP;
        }
        Color? c = null;
        // Poison takes precedence over hunger; with neither, null restores the frame's normal
        // colors.
        if (owner.IsPoison) {
            c = poisonColor;
        } else if (owner.IsHungry) {
            c = hungryColor;
        }

        if (colorDetector.Update(c)) {
            hpBar.FrameColor = c;
        }
    }
}
