/*
 * Speech balloon UI that sizes itself to its text, reveals the message progressively, and follows
 * its owning character on screen. Show hands the balloon to the parent BalloonLayer, which brings
 * it to the front and dims the others. Close, or a pending DelayClose, hides it through the
 * HudPresenter cached by Show, or by deactivating it when there is none. Coroutines let a script
 * wait for the full text, a timer or any key. Each LateUpdate re-anchors an owned, presented
 * balloon beside its owner, flipping sides or shifting it to stay inside the canvas.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Balloon : MonoBehaviour
{
    /// <summary>
    /// Full message text; SetCursor shows prefixes of it, and WaitMessageComplete compares the
    /// shown text against its length.
    /// </summary>
    private string m_Msg;
    public ThinkingChara owner;
    public MessageType type;
    [SerializeField] private Image arrow;
    [SerializeField] private Text nameLabel;
    [SerializeField] private RectTransform textMask;
    [SerializeField] private Text messageText;

    [SerializeField] private Image pushMark;

    private float delayCloseTime;
    private HudPresenter presenter;
    /// <summary>
    /// The owner's last canvas-local position; null forces AdjustPosition to lay the balloon out
    /// again, which SetMessage relies on.
    /// </summary>
    private Vector2? prevPos;

    /// <summary>
    /// Measures each message by assigning it to messageText and keeps the largest preferred width
    /// and height, so the balloon fits the biggest of them. messageText is left holding the last
    /// message, and an empty array sizes the balloon to 0 by 0.
    /// </summary>
    public void ReserveSize(params string[] messages)
    {
        float max_width = 0.0f, max_height = 0.0f;

        for (int i = 0; i < messages.Length; ++i) {
            messageText.text = messages[i];
            max_width = Mathf.Max(max_width, messageText.preferredWidth);
            max_height = Mathf.Max(max_height, messageText.preferredHeight);
        }

        ReserveSize(max_width, max_height);
    }


    public void ReserveSize(string messages)
    {
        float max_width = 0.0f, max_height = 0.0f;

        messageText.text = messages;
        max_width = Mathf.Max(max_width, messageText.preferredWidth);
        max_height = Mathf.Max(max_height, messageText.preferredHeight);

        ReserveSize(max_width, max_height);
    }

    /// <summary>
    /// The background size is the requested size minus the mask's sizeDelta. Width is at least 40
    /// and height is capped at three lines, e.g. fontSize 20 with lineSpacing 1 caps h at 60 before
    /// the subtraction.
    /// </summary>
    public void ReserveSize(float w, float h)
    {
        messageText.rectTransform.sizeDelta = new Vector2(0, h);

        Vector2 masksize = textMask.sizeDelta;
        float wd = Mathf.Max(w, 40) - masksize.x;
        float hd = Mathf.Min(h, messageText.fontSize * messageText.lineSpacing * 3) - masksize.y;
        gameObject.GetComponent<Image>().rectTransform.sizeDelta = new Vector2(wd, hd);
    }

    public void SetMessage(string message, MessageType type, bool adjust_size = true)
    {
        m_Msg = message;
        this.type = type;

        messageText.text = message;
        if (adjust_size) {
            ReserveSize(messageText.preferredWidth, messageText.preferredHeight);
        }

        if (owner != null) {
            SetName(owner.nickname);
        }

        prevPos = null;
        pushMark.enabled = false;
    }

    public void SetName(string name)
    {
        nameLabel.text = name;
    }

    /// <summary>
    /// A non-negative index shows the first index characters and must not exceed the message
    /// length; a negative index shows the whole message.
    /// </summary>
    public void SetCursor(int index)
    {
        if (index >= 0) {
            messageText.text = m_Msg.Substring(0, index);
        } else {
            messageText.text = m_Msg;
        }
    }

    /// <summary>
    /// Resetting delayCloseTime cancels any pending DelayClose. presenter is null when no
    /// HudPresenter is attached, and Close then just deactivates the object.
    /// </summary>
    public void Show(bool isFirst = true)
    {
        delayCloseTime = 0;
        presenter = gameObject.GetComponent<HudPresenter>();
        GetComponentInParent<BalloonLayer>().SetBalloonActive(this, isFirst);
    }

    public void Close(bool animation = true)
    {
        delayCloseTime = 0;
        pushMark.enabled = false;
        if (presenter != null) {
            presenter.Play(false, animation);
        } else {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// LateUpdate closes the balloon once Time.time reaches this moment; zero means no close is
    /// pending.
    /// </summary>
    public void DelayClose(float sec)
    {
        delayCloseTime = Time.time + sec;
    }

    private void ShowPushMark()
    {
        pushMark.enabled = true;
    }

    /// <summary>
    /// Waits 0.2 s before showing the push mark, then finishes on the first frame any input is
    /// down.
    /// </summary>
    public IEnumerator WaitPush()
    {
        yield return new WaitForSeconds(0.2f);
        ShowPushMark();
        yield return new WaitUntil(Skip);
        yield break;
    }

    public bool Skip()
    {
        return FriendsInput.IsAnyDown();
    }

    public IEnumerator WaitSec(float seconds)
    {
        yield return new WaitForSeconds(seconds);
    }

    /// <summary>
    /// Done when no presenter animation is running and SetCursor has brought the shown text to
    /// m_Msg's full length.
    /// </summary>
    public IEnumerator WaitMessageComplete()
    {
        yield return new WaitUntil(() => (!presenter || !presenter.IsPlaying) && messageText.text.Length == m_Msg.Length);
    }

    public void ToFront()
    {
        SetColor(1.0f);
        gameObject.SetActive(true);
        if (presenter != null) {
            presenter.Play(true, true);
        }
    }

    public void ToBack()
    {
        SetColor(0.5f);
        pushMark.enabled = false;
    }

    /// <summary>
    /// Tints the background with the owner's color, or white without an owner, scaled by rate with
    /// alpha forced to 1. Rate 0.5 dims it to half, and the name label becomes 0.95 × 0.5 = 0.475
    /// grey.
    /// </summary>
    public void SetColor(float rate)
    {
        Color color = Color.white;
        if (owner != null) {
            color = owner.personalColor;
        }

        color *= rate;
        color.a = 1;

        gameObject.GetComponent<Image>().color = color;
        if (owner != null) {
            arrow.color = color;

            color = Color.white * 0.95f * rate;
            color.a = 1;
            nameLabel.color = color;
        }
    }

    /// <summary>
    /// Repositioning uses the presenter cached by Show.
    /// </summary>
    private void LateUpdate()
    {
        if (delayCloseTime > 0 && Time.time >= delayCloseTime) {
            Close();
        }
        if (owner != null && presenter.IsPresented) {
            AdjustPosition();
        }
    }

    private void AdjustPosition()
    {
        Graphic graphic = gameObject.GetComponent<Graphic>();
        Canvas canvas = graphic.canvas;

        Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, owner.transform.position);

        RectTransform canvasRect = canvas.GetComponent<RectTransform>();
        Vector2 localPos = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenPoint, canvas.worldCamera, out localPos);

        // Skips layout while the owner has not moved on screen.
        if (prevPos != null && prevPos.Value == localPos) {
            return;
        }

        prevPos = localPos;

        Direction direction = owner.Dir;

        // Up to three placements are tried. A try that overflows the canvas on the side the
        // balloon opens toward flips the direction and retries; any other overflow is corrected by
        // shifting. If every try flips, the balloon stays where it was until the owner moves
        // again, because prevPos is already stored.
        for (int try_ = 0; try_ < 3; ++try_) {
            Vector2 pos = localPos;
            if (direction.IsLeft()) {
                pos.x += 24;
            } else {
                pos.x -= 24;
            }
            // Facing front puts the balloon 48 units above the owner with its bottom as the pivot;
            // otherwise it hangs below from its top.
            if (direction.IsFront()) {
                pos.y += 48;
                graphic.rectTransform.pivot = new Vector2(0.5f, 0);
            } else {
                graphic.rectTransform.pivot = new Vector2(0.5f, 1);
            }

            // A 12-unit margin is kept between the balloon and the canvas edge.
            float margine = 12;
            Rect balloon_rect = new Rect(
                pos.x - margine - graphic.rectTransform.sizeDelta.x * graphic.rectTransform.pivot.x,
                pos.y - margine - graphic.rectTransform.sizeDelta.y * graphic.rectTransform.pivot.y,
                graphic.rectTransform.sizeDelta.x + 2 * margine,
                graphic.rectTransform.sizeDelta.y + 2 * margine
                );

            float x_dist = 0, y_dist = 0;

            if (balloon_rect.xMin < canvasRect.rect.xMin) {
                if (!direction.IsLeft()) {
                    direction = direction.InvH();
                    continue;
                } else {
                    x_dist = canvasRect.rect.xMin - balloon_rect.xMin;
                }
            } else if (balloon_rect.xMax > canvasRect.rect.xMax) {
                if (direction.IsLeft()) {
                    direction = direction.InvH();
                    continue;
                } else {
                    x_dist = canvasRect.rect.xMax - balloon_rect.xMax;
                }
            }

            if (balloon_rect.yMin < canvasRect.rect.yMin) {
                if (!direction.IsFront()) {
                    direction = direction.InvV();
                    continue;
                } else {
                    y_dist = canvasRect.rect.yMin - balloon_rect.yMin;
                }
            } else if (balloon_rect.yMax > canvasRect.rect.yMax) {
                if (direction.IsFront()) {
                    direction = direction.InvV();
                    continue;
                } else {
                    y_dist = canvasRect.rect.yMax - balloon_rect.yMax;
                }
            }

            pos.x = Mathf.Round(pos.x + x_dist);
            pos.y = Mathf.Round(pos.y + y_dist);
            graphic.rectTransform.localPosition = pos;

            if (owner == null) {
                break;
            }

            // The arrow is mirrored so it points back toward the owner for the chosen direction.
            arrow.rectTransform.localScale = new Vector3(direction.IsLeft() ? -1 : 1, direction.IsFront() ? 1 : -1, 1);

            // The arrow moves opposite to the clamping shift so it still points at the owner,
            // staying 16 units inside each side. For example, width 200 gives max 84, and a
            // 30-unit shift to the right puts the arrow at -30.
            float max = Mathf.Max(0, graphic.rectTransform.sizeDelta.x / 2 - 16);
            float dir_offset = Mathf.Clamp(-x_dist, -max, max);

            if (direction.IsFront()) {
                arrow.rectTransform.anchorMin = arrow.rectTransform.anchorMax = new Vector2(0.5f, 0);
                arrow.rectTransform.localPosition = new Vector3(dir_offset, 2, 0);
                nameLabel.rectTransform.anchorMin = nameLabel.rectTransform.anchorMax = new Vector2(0, 1);
            } else {
                arrow.rectTransform.anchorMin = arrow.rectTransform.anchorMax = new Vector2(0.5f, 1);
                arrow.rectTransform.localPosition = new Vector3(dir_offset, -2, 0);
                nameLabel.rectTransform.anchorMin = nameLabel.rectTransform.anchorMax = new Vector2(0, 0);
            }

            break;
        }
    }
}
