/*
 * Draws a numeric gauge whose bar width, text and colors follow an integer value, and briefly
 * shows any amount lost as a second bar that shrinks away. Setting MaxValue resizes the whole
 * widget. Setting Value resizes the bar and blends its color between two HSV endpoints cached in
 * Awake. It also compares the new value with the last shown one to decide whether to show the loss
 * bar. Param sets MaxValue before Value, so the color ratio uses the new maximum. Awake must run
 * before Value is first set, or both color endpoints are still zero.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Assertions;

public class HudLifeBar : MonoBehaviour {
    [SerializeField]
    private UnityEngine.UI.Text valueText;
    [SerializeField]
    private RectTransform valueBar;
    [SerializeField]
    private RectTransform diffBar;
    [SerializeField]
    private int currentValue;
    [SerializeField]
    private int maxValue;
    [SerializeField]
    private Color GoodBarColor = Color.green;
    [SerializeField]
    private Color BadBarColor = Color.red;

    [Header("frame"), SerializeField]
    private UnityEngine.UI.Text labelText = default;
    [SerializeField]
    private UnityEngine.UI.Image frameImage = default;
    [SerializeField]
    private Color frameColor = default;

    public int Value {
        set {
            currentValue = value;
            valueText.text = currentValue.ToString();
            // The bar never exceeds the maximum: with max 50 and value 60 the width is that of 50,
            // i.e. 100.
            var width = ValueToWidth(Mathf.Min(currentValue, maxValue));
            valueBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            // Fill ratio in width terms, e.g. value 30 of max 50 gives 60 / 100 = 0.6.
            var per = width / ValueToWidth(maxValue);
            // Hue, saturation, value and alpha are blended instead of RGB, and the ratio is raised
            // to the power 1.5 so the color stays nearer the bad color until the bar is fuller;
            // 0.6 becomes about 0.46.
            var c = Vector4.Lerp(hsvBad, hsvGood, Mathf.Pow(per, 1.5f));
            // The text keeps the blended hue and brightness but only 35% of the saturation, giving
            // a paler tint than the bar.
            valueText.color = Color.HSVToRGB(c.x, c.y * 0.35f, c.z);
            // The bar's RawImage is looked up once and cached for later calls.
            if (barImage == null) {
                barImage = valueBar.GetComponent<UnityEngine.UI.RawImage>();
            }
            var color = Color.HSVToRGB(c.x, c.y, c.z);
            color.a = c.w;
            barImage.color = color;
            if (prevValue != currentValue) {
                // Positive only when the value dropped, e.g. from 40 to 25 the lost width is 80 -
                // 50 = 30.
                var diff = ValueToWidth(Mathf.Min(prevValue, maxValue)) - width;
                if (diff > 0f) {
                    // The loss bar starts at the right end of the shortened value bar and covers
                    // the lost width.
                    var begin = valueBar.anchoredPosition.x + width;
                    diffBar.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, begin, diff);
                    diffBar.gameObject.SetActive(true);
                    // Stops any running loss animation, so only one coroutine resizes diffBar at a
                    // time.
                    StopAllCoroutines();
                    StartCoroutine(DamageAnimation(diff));
                } else {
                    // An increase hides the loss bar at once.
                    diffBar.gameObject.SetActive(false);
                }
                // prevValue starts at 0, so the first value set only hides the loss bar.
                prevValue = currentValue;
            }
        }
    }

    public int MaxValue {
        set {
            maxValue = value;
            var width = ValueToWidth(maxValue);
            // The widget is 4 units wider than a full bar at this maximum.
            selfRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width + 4f);
        }
    }

    public ParamValue Param {
        set {
            MaxValue = value.Max;
            Value = value.Value;
        }
    }

    public Color? FrameColor {
        set {
            if (value.HasValue) {
                // A tint is added on top of a quarter of the base frame color and on top of
                // half-white for the label; null restores both base colors.
                frameImage.color = frameColor * 0.25f + value.Value;
                labelText.color = Color.white * 0.5f + value.Value;
            } else {
                frameImage.color = frameColor;
                labelText.color = Color.white;
            }
        }
    }

    // ----

    private RectTransform selfRect;
    private UnityEngine.UI.RawImage barImage;
    private Vector4 hsvGood;
    private Vector4 hsvBad;
    private int prevValue;

    private void Awake() {
        selfRect = GetComponent<RectTransform>();
        float h, s, v;
        Color.RGBToHSV(BadBarColor, out h, out s, out v);
        float h2, s2, v2;
        Color.RGBToHSV(GoodBarColor, out h2, out s2, out v2);
        hsvBad.Set(h, s, v, BadBarColor.a);
        hsvGood.Set(h2, s2, v2, GoodBarColor.a);
    }

    private float ValueToWidth(int value) {
        // Two width units per point, capped at 200, so any value of 100 or more fills the same
        // width; 120 gives 200.
        return Mathf.Min(value * 2f, 200f);
    }

    /// <summary>
    /// Nudges the widget up one unit for two frames as a hit effect, waits half a second, then
    /// shrinks the loss bar to nothing and hides it.
    /// </summary>
    private IEnumerator DamageAnimation(float fromWidth) {
        var rect = GetComponent<RectTransform>();
        if (rect != null) {
            var org = rect.anchoredPosition;
            rect.anchoredPosition = org + Vector2.up;
            yield return null;
            yield return null;
            rect.anchoredPosition = org;
        }
        yield return new WaitForSeconds(0.5f);
        float v = 1f;
        while (v > 0f) {
            v = Mathf.MoveTowards(v, 0f, FriendsUtil.CalmDt(20));
            // The width eases out quadratically: at v = 0.5 the bar is a quarter of its starting
            // width.
            diffBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, fromWidth * v * v);
            yield return null;
        }
        diffBar.gameObject.SetActive(false);
    }
}
