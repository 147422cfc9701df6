/*
 * Shows the floor start call. Play activates the object and formats the depth into the normal
 * template, or into the alert template after SetNeedsAlert. It fades the text curtain in, holds
 * it, and fades it out. If a boss exists, it then shows a boss call while the camera moves to the
 * boss and back to the main character. Play ends by setting isEnded and deactivating the object,
 * so HasCalled stays true afterwards while IsCalling covers only the run. Awake hides the object
 * at start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StartCaller : MonoBehaviour {
    // フォーカス演出
    [SerializeField]
    private CanvasGroup levelCurtain = default;
    [SerializeField]
    private Text levelCallText = default;
    [SerializeField]
    private Text bossCallText = default;
    [SerializeField, Multiline]
    string normalCall = default;
    [SerializeField, Multiline]
    string alertCall = default;

    [SerializeField]
    private float fadeInSec = 0.4f;
    [SerializeField]
    private float showSec = 0.8f;
    [SerializeField]
    private float fadeOutSec = 0.4f;

    public bool IsCalling {
        get { return gameObject.activeSelf; }
    }

    public bool HasCalled {
        get { return isEnded || IsCalling; }
    }

    bool isEnded;
    string alertMessage;

    void Awake() {
        gameObject.SetActive(false);
    }

    public IEnumerator Play(int depth) {
        gameObject.SetActive(true);

        if (alertMessage == null) {
            // normalCall receives the depth as {0}; alertCall receives the message as {0} and the
            // depth as {1}. N0 adds digit grouping to the depth.
            levelCallText.text = string.Format(normalCall, depth.ToString("N0"));
        }
        else {
            levelCallText.text = string.Format(alertCall, alertMessage, depth.ToString("N0"));
        }

        // The text is sized to its preferred width and height before it fades in.
        levelCallText.rectTransform.sizeDelta = new Vector2(levelCallText.preferredWidth, levelCallText.preferredHeight);
        yield return Fade(levelCurtain, 0, 1, fadeInSec);
        yield return new WaitForSeconds(showSec);
        yield return Fade(levelCurtain, 1, 0, fadeOutSec);

        var boss = DungeonEngine.ctrl.GetBossChara();
        if (boss != null) {
            yield return PopBossCall(boss);
        }

        isEnded = true;
        gameObject.SetActive(false);
    }

    IEnumerator Fade(CanvasGroup group, float from, float to, float sec) {
        float alpha = from;
        // Exact equality ends the loop because MoveTowards lands exactly on the target. Each frame
        // moves alpha by deltaTime/sec, so a full 0-to-1 fade takes about sec seconds.
        while (alpha != to) {
            group.alpha = alpha = Mathf.MoveTowards(alpha, to, Time.deltaTime / sec);
            yield return null;
        }
    }

    // BOSS表示用
    IEnumerator PopBossCall(EnemyChara boss) {
        bossCallText.text = boss.id.Name() + "を\nたおせ！";
        var bossCanvas = bossCallText.GetComponent<CanvasGroup>();
        yield return DungeonEngine.ctrl.MoveCamara(boss.gameObject, 6);
        yield return Fade(bossCanvas, 0, 1, 0.25f);
        yield return new WaitForSeconds(1.5f);
        yield return Fade(bossCanvas, 1, 0, 0.25f);
        yield return new WaitForSeconds(0.25f);
        yield return DungeonEngine.ctrl.MoveCamara(DungeonEngine.ctrl.GetMainChara().gameObject, 6);
    }

    /// <summary>
    /// 一歩も動くことなく始まった後の演出(安否確認要請)に、
    /// 使われるメッセージを確定させる
    /// </summary>
    public void SetNeedsAlert(string message) {
        alertMessage = message;
    }
}
