/*
 * Animates an aura sprite that alternates two images and mirrors them on the second half of each
 * cycle, tinted with the parent's body colour at reduced alpha.
 */
using UnityEngine;

public class AuraParts : SpriteParts {
    [SerializeField]
    private Sprite auraSprite1;
    [SerializeField]
    private Sprite auraSprite2;

    protected override bool IsFloatable { get => true; }
    protected override FriendsApp.ZOffsetOrder PartsOrder { get => FriendsApp.ZOffsetOrder.Unknown; }

    private int index = -1;
    private float time;

    /// <summary>
    /// Each time more than 0.1 s has built up, index steps through 0, 1, 2, 3, giving sprites 1, 2,
    /// 1, 2 with the last two flipped; time resets to zero, so any overshoot is dropped.
    /// </summary>
    private void Update() {
        time += Time.deltaTime;
        if (time > 0.1f) {
            time = 0;
            index = (index + 1) % 4;
            Sprite.sprite = index % 2 == 0 ? auraSprite1 : auraSprite2;

            // 下２つは横反転
            Sprite.flipX = index >= 2;
        }
    }
    protected override void UpdateImpl(QuarterObject parent, PartsRenderContext context) {
        AdjustPos();

        var color = parent.BodyColor;
        // For example, a body alpha of 1 and a fade alpha of 1 give 0.75.
        color.a *= 0.75f * GetFadeAlpha();
        AdjustColoring(color);
    }
}
