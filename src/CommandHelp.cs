/*
 * Shows one on-screen help entry: the name of the first ability the player can use for a
 * configured button, plus an optional key label. Refresh picks the command, SetText and
 * ShowKeyBind resize the element through UpdateWidth, and helpWidth reports that size to layout
 * code.
 */
using UnityEngine;
using UnityEngine.UI;

using static InputMapping;

[RequireComponent(typeof(CanvasGroup))]
public class CommandHelp : MonoBehaviour
{
    [SerializeField] Text text = default;
    [SerializeField] Text key = default;
    [SerializeField] FButton button = FButton.Hand;
    [SerializeField] int order = 1;
    /// <summary>
    /// Text x offset used while the key label is shown; offX is used while it is hidden.
    /// </summary>
    [SerializeField] int onX = 16;
    [SerializeField] int offX = 12;

    IActionCommand cmd;
    RectTransform rect;

    public int Order => order;
    /// <summary>
    /// 設定されたヘルプの長さを返す
    /// </summary>
    /// <remarks>
    /// ヘルプテキストの長さから自動的に計算する。
    /// 非アクティブ時やヘルプテキストが空の時は、0を返す。
    /// </remarks>
    public float helpWidth
    {
        get
        {
            //アクティブでない/rectはないのなら、カウントしない
            if (!gameObject.activeSelf || rect == null) return 0;

            if (text.text == null || text.text.Length == 0) return 0;

            // Example: a preferred text width of 40 with the key shown at onX 16 gives a rect
            // width of 56, so this returns 60.
            return rect.sizeDelta.x + 4;
        }
    }

    public void Refresh(PlayerChara player, bool shifted, bool onMenu)
    {
        // Cleared first so SetActiveCommand cannot highlight a command left over from an earlier
        // refresh.
        cmd = null;
        if (!player || player.IsDontAct)
        {
            SetText(null);
            return;
        }

        var judge = InputMapping.GetJudge(button, shifted, onMenu);
        var ctx = new ActionContext(player, null, null);
        // Takes the first ability, in the collection's enumeration order, whose key equals the
        // judge for this button and state and whose CanDo passes.
        foreach (var p in player.Abilities)
        {
            if (p.Key != judge)
                continue;

            if (!p.Value.CanDo(player, ctx))
                continue;

            cmd = p.Value;
            break;
        }
        SetText(cmd?.Name);
    }

    void SetText(string help)
    {
        text.text = help ?? "-";
        // Resetting to white also removes any highlight set by SetActiveCommand.
        text.color = new Color(1, 1, 1, 1);
        UpdateWidth();
    }

    public void RefreshBindKey(FriendsInputConfigure.Type type)
    {
        if (type == FriendsInputConfigure.Type.Keyboard)
            key.text = FriendsInput.config.KeyShortName(button);
        else
            key.text = FriendsInput.config.PadShortName(button);
    }

    public void ShowKeyBind(bool show)
    {
        key.gameObject.SetActive(show);
        var pos = text.rectTransform.anchoredPosition;
        pos.x = show ? onX : offX;
        // The width includes the text's x offset, so it is recomputed after the move.
        text.rectTransform.anchoredPosition = pos;
        UpdateWidth();
    }

    public void SetActiveCommand(IActionCommand fired)
    {
        if (fired == null)
            return;

        if (cmd != fired)
            return;

        text.color = new Color(1f, 0.7f, 0.4f);
    }

    void UpdateWidth()
    {
        if (rect == null)
            rect = GetComponent<RectTransform>();

        var width = text.preferredWidth + text.rectTransform.anchoredPosition.x;
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
    }


}
