using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Slot size and pop scale are both set through this RectTransform.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class HudPocketSlot : MonoBehaviour
{
    [SerializeField] Image icon = null;
    [SerializeField] Image frame = null;
    [SerializeField] Image back = null;
    [SerializeField] Text mark = null;
    /// <summary>
    /// Looked up by the owner's item id in GetColorSet; any other id uses otherColorSet.
    /// </summary>
    [SerializeField] ColorSet fenecColorSet;
    [SerializeField] ColorSet araisanColorSet;
    [SerializeField] ColorSet otherColorSet;
    /// <summary>
    /// Must be set through SlotColor before the slot first pops, or the frame and back get a
    /// default colour set.
    /// </summary>
    ColorSet popColorSet;
    Coroutine crtAnimation;
    bool iconClearPending;
    [SerializeField] int normalSize = 16;
    [SerializeField] int popSize = 20;

    public ColorSet GetColorSet(ItemID owner)
    {
        if (owner == ItemID.Fennec) return fenecColorSet;
        if (owner == ItemID.Araisan) return araisanColorSet;

        return otherColorSet;
    }

    RectTransform rectTrans
    {
        get
        {
            if (_rectTrans == null) _rectTrans = GetComponent<RectTransform>();
            return _rectTrans;
        }
    }
    RectTransform _rectTrans;

    /// <summary>
    /// 展開しているかどうか
    /// </summary>
    public bool IsPopped => popped.value;
    ChangeDetector<bool> popped = new ChangeDetector<bool>(false);

    /// <summary>
    /// スロット色を変更する
    /// </summary>
    public ItemID SlotColor
    {
        set
        {
            popColorSet = GetColorSet(value);

            // Only popped slots show colours; the new set is kept for the next Stand either way.
            if (IsPopped)
            {
                frame.color = popColorSet.frameColor;
                back.color = popColorSet.backColor;
            }
            else
            {
                frame.color = Color.clear;
                back.color = Color.clear;
            }
        }
    }

    /// <summary>
    /// アイテムを設定する
    /// </summary>
    /// <param name="item">アイテム</param>
    public void SetItem(Item item, bool animated = true)
    {
        if (icon != null)
        {
            // 新しいsprite情報
            var sprite = SingletonMonoBehaviour<ItemFactory>.Instance.GetSprite(item?.id);

            // 設定
            SetItemIcon(sprite.icon, animated);
        }

        if (mark != null)
        {
            // ランク表示の設定
            string rank = item?.Rank() ?? "";
            // Assigned only on change, which avoids needless text rebuilds.
            if (mark.text != rank) mark.text = rank;
        }
    }

    /// <summary>
    /// アイコンを設定する
    /// </summary>
    /// <param name="item_icon">アイコン画像</param>
    /// <param name="animated">アニメーションありか</param>
    void SetItemIcon(Sprite item_icon, bool animated)
    {
        // A running pop or icon animation would otherwise keep scaling or overwrite the sprite.
        if (crtAnimation != null)
        {
            StopCoroutine(crtAnimation);
            crtAnimation = null;
        }
        iconClearPending = false;

        // Coroutines cannot start on an inactive object, so hidden slots change instantly.
        if (animated && gameObject.activeInHierarchy)
        {
            crtAnimation = StartCoroutine(SetIconCoroutine(item_icon));
        }
        else
        {
            // Resets any scale left by a stopped animation.
            rectTrans.localScale = Vector3.one;
            icon.sprite = item_icon;
            icon.enabled = item_icon != null;
        }
    }

    /// <summary>
    /// アイコンの設定
    /// </summary>
    /// <param name="item_icon">アイコン画像</param>
    /// <returns>コルーチン</returns>
    IEnumerator SetIconCoroutine(Sprite item_icon)
    {
        // 設定
        bool enabled = item_icon != null;
        iconClearPending = !enabled;
        // A new icon shows before the bounce; a cleared icon is removed only after it, so the
        // empty slot still bounces.
        if (enabled)
        {
            icon.sprite = item_icon;
            icon.enabled = true;
        }

        // アニメーション
        if (rectTrans != null) yield return Appeal();

        // 無効の場合、アニメーションが終わった時点で消す
        if (!enabled)
        {
            iconClearPending = false;
            icon.sprite = null;
            icon.enabled = false;
        }
    }

    /// <summary>
    /// 立たせる
    /// </summary>
    public void Stand()
    {
        // ChangeDetector reports a change only, so repeated Stand calls don't restart the
        // animation.
        if (popped.Update(true)) ChangePopLayout(true);
    }

    /// <summary>
    /// 座る
    /// </summary>
    public void Sit()
    {
        if (popped.Update(false)) ChangePopLayout(false);
    }

    /// <summary>
    /// セルのポップ状態のレイアウト変更
    /// </summary>
    /// <param name="pop">ポップするか</param>
    void ChangePopLayout(bool pop)
    {
        if (crtAnimation != null)
        {
            StopCoroutine(crtAnimation);
            crtAnimation = null;
        }
        if (iconClearPending)
        {
            iconClearPending = false;
            icon.sprite = null;
            icon.enabled = false;
        }

        if (pop)
        {
            // 枠色の変更
            frame.color = popColorSet.frameColor;
            back.color = popColorSet.backColor;

            SetSize(popSize);

            if (gameObject.activeInHierarchy)
            {
                // キラキラ表示
                crtAnimation = StartCoroutine(Appeal());
            }
            else
            {
                // 画面上にない場合は拡縮を省略する
                rectTrans.localScale = new Vector3(1, 1, 1);
            }
        }
        else
        {
            // 枠色の変更
            frame.color = Color.clear;
            back.color = Color.clear;

            SetSize(normalSize);
            rectTrans.localScale = new Vector3(1, 1, 1);
        }
    }

    /// <summary>
    /// サイズ変更
    /// </summary>
    /// <param name="pixel">ピクセル</param>
    void SetSize(float pixel)
    {
        rectTrans.sizeDelta = new Vector2(pixel, pixel);
    }

    /// <summary>
    /// キラキラを表現するためのサイズアニメーション
    /// </summary>
    /// <returns>コルーチン</returns>
    IEnumerator Appeal()
    {
        float v = 0;
        // MoveTowards reaches exactly 1, so the exact comparison ends the loop.
        while (v != 1)
        {
            // v: 0 1/2  1
            // s: 1 1.25 1
            v = Mathf.MoveTowards(v, 1, FriendsUtil.Dt(6));

            // s = 1 + v(1 - v): 1 at the start and end, 1.25 at v = 0.5, which leaves a final
            // scale of 1.
            float s = 1 - v * (v - 1);
            rectTrans.localScale = new Vector3(s, s, 1);
            yield return null;
        }
    }

    /// <summary>
    /// ポケットの色設定
    /// </summary>
    [System.Serializable]
    public struct ColorSet
    {
        /// <summary>枠の色設定</summary>
        public Color frameColor;

        /// <summary>背景の色設定</summary>
        public Color backColor;
    }
}
