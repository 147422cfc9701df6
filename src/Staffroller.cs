/*
 * Displays the credit roll. ShowRoll sets the text, chooses a black or clear background, fades the
 * curtain in, waits until it stops playing, and then holds for sec seconds. CloseRoll starts the
 * fade-out without waiting for it. SetCurtainColor blends the background colour over several
 * frames, and ResetCurtainColor restores black.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Staffroller : MonoBehaviour {

    [SerializeField]
    Image backImage = default;
    [SerializeField]
    Text rollText = default;
    [SerializeField]
    HudPresenterFade curtain = default;

    public void ShowCurtain(bool show) {
        rollText.text = "";
        curtain.Play(show, false);
    }

    /// <summary> クレジット文字を表示する </summary>
    /// <param name="title"> クレジット先見出し </param>
    /// <param name="names"> 表示メンバー名 </param>
    /// <param name="overlay"> オーバーレイ表示(背景黒無し) </param>
    public IEnumerator ShowRoll(string title, string names, float sec, bool overlay = false) {
        string title2;
        // When names is non-empty, it goes under a tinted heading after a blank line; otherwise
        // only the title is shown.
        if (names?.Length > 0) {
            // 見出しにちょっと色を付ける
            title2 = "<color=#FFFCDF>" + title + "</color>" + "\n\n" + names;
        }
        else {
            title2 = title;
        }

        rollText.text = title2;
        backImage.color = overlay ? Color.clear : Color.black;
        curtain.Play(true, true);
        yield return WaitFade();
        // A sec of 0 or less returns as soon as the fade stops.
        if (sec > 0)
            yield return new WaitForSeconds(sec);
    }

    public IEnumerator CloseRoll() {
        curtain.Play(false, true);
        return null;
    }

    IEnumerator WaitFade() {
        yield return new WaitUntil(() => !curtain.IsPlaying);
    }

    /// <summary> 背景色の変更を(滑らかに)出来る </summary>
    public IEnumerator SetCurtainColor(Color color)
    {
        var orig = backImage.color;
        float f = 0;
        while (f < 1) {
            // f advances by FriendsUtil.Dt(60)/3 each frame until it reaches 1. The blend starts
            // from the colour the image had when the call began.
            f = Mathf.MoveTowards(f, 1, FriendsUtil.Dt(60) / 3);
            backImage.color = Color.Lerp(orig, color, f);
            yield return null;
        }
    }

    public void ResetCurtainColor() {
        backImage.color = Color.black;
    }
}
