/*
 * Shows hold-to-skip progress. While the menu button is held, Update makes the canvas group
 * visible, records the time on the first held frame, and widens the bar as time passes. Once the
 * hold reaches skipIntervalSec, it raises IsSkipFired. Releasing the button resets the progress,
 * as do Open and Close, which also switch the object's active state.
 */
using UnityEngine;
using UnityEngine.UI;



/// <summary> 長押し入力されている状況を画面に表す </summary>
[RequireComponent(typeof(CanvasGroup))]
public class EventSkipIndicator : MonoBehaviour {

    [SerializeField]
    private RectTransform bar = default;
    [SerializeField]
    float skipIntervalSec = 2;
    [SerializeField]
    float barMaxWidth = 70;

    float? startTime;
    public bool IsSkipFired { get; internal set; } = false;

    /// <summary> 開閉するときのアクションを考慮しこちらを使用する事 </summary>
    public bool IsSkippable {
        get { return gameObject.activeSelf; }
        set {
            // Open or Close runs only when the value actually changes, so setting the same value
            // leaves the current progress untouched.
            if (IsSkippable != value) {
                if (value) {
                    Open();
                }
                else {
                    Close();
                }
            }
        }
    }

    private void Update() {
        if (FriendsInput.IsPress(FButton.Menu)) {
            GetComponent<CanvasGroup>().alpha = 1;
            if (startTime == null) {
                startTime = Time.time;
            }

            var delta = Time.time - startTime.Value;
            if (delta >= skipIntervalSec) {
                IsSkipFired = true;
            }
            // For example, with an interval of 2 and a bar width of 70, a 1-second hold gives a
            // rate of 0.5 and a bar 35 wide.
            var rate = delta / skipIntervalSec;
            bar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, barMaxWidth * rate);
        }
        else {
            ClearProgress();
        }
    }

    public void Open() {
        ClearProgress();
        gameObject.SetActive(true);
    }

    public void Close() {
        ClearProgress();
        gameObject.SetActive(false);
    }

    private void ClearProgress() {
        IsSkipFired = false;
        startTime = null;
        GetComponent<CanvasGroup>().alpha = 0;
        bar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
    }
}
