using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ポケットメニュー
/// </summary>
[RequireComponent(typeof(HudPresenter))]
public class HudPocketMenu : MonoBehaviour, ItemPocket.IListener
{
    /// <summary>
    /// Template for every pocket window; the foot pocket and each sub pocket are instantiated as
    /// copies of it under this transform.
    /// </summary>
    [SerializeField] HudPocket mainPocket = null;

    ItemPocket footItemPocket;
    HudPocket footPocket;
    /// <summary>
    /// Grown by cloning and never shrunk; entries past the current container count are only
    /// deactivated, so reuse keeps their objects.
    /// </summary>
    List<HudPocket> subPockets = new List<HudPocket>();

    /// <summary>足元が有効か</summary>
    bool isFootEnable => footPocket?.gameObject.activeSelf ?? false;

    /// <summary>足元のアイテム</summary>
    public Item CurrentFootItem
    {
        get
        {
            if (!isFootEnable) return null;
            // Only reached when the foot pocket object exists and is active, which InitFootPocket
            // only allows after filling footItemPocket.
            return footItemPocket.GetCurrentItem();
        }
    }

    /// <summary>メイン窓の見せ方</summary>
    HudPresenter Presenter
    {
        get
        {
            if (presenter_ == null) presenter_ = GetComponent<HudPresenter>();
            return presenter_;
        }
    }
    HudPresenter presenter_;

    /// <summary>対象キャラ</summary>
    PlayerChara owner;

    /// <summary>カーソル</summary>
    Cursor cursor;

    /// <summary>各ポケットの「元の index・収納数」のキャッシュ</summary>
    Dictionary<int, (int, int)> pocketBuffer = new Dictionary<int, (int, int)>();

    /// <summary>
    /// 要素の間隔
    /// </summary>
    static readonly int span = 5;

    /// <summary>対象キャラを設定する</summary>
    public void Initialize(PlayerChara target)
    {
        // Must run before Expand, since opening and closing both dereference owner.
        owner = target;
    }

    /// <summary>破棄時に登録を解除する</summary>
    void OnDestroy()
    {
        // Undoes the RegisterListener in InitPocket; the null checks cover a menu that was never
        // initialized.
        owner?.Pocket?.UnregisterListener(this);
    }

    /// <summary>
    /// 展開しているか
    /// </summary>
    public bool IsExpanded => Presenter?.IsPresented ?? false;

    /// <summary>
    /// 展開・収納する
    /// </summary>
    /// <param name="open">開く</param>
    public void Expand(bool open)
    {
        if (open)
        {
            InitPocket();
        }
        else
        {
            // 収納時は手持ちを使えるようにする
            if (owner.Pocket.UseIndex < 0 && owner.Pocket.Count > 0)
            {
                // Closing with nothing selected in the owner's pocket (for example while the foot
                // item was chosen) falls back to the first held item.
                owner.Pocket.Select(0);
            }
        }

        Presenter?.Play(open);
    }

    /// <summary>ポケット追加</summary>
    void InitPocket()
    {
        mainPocket.SetPocket(owner.Pocket, owner.AsItemID);
        // Registered on every open, not only the first.
        owner.Pocket.RegisterListener(this);

        InitSubPockets();
        InitFootPocket();

        // Layout must follow both init calls, because it reads which pocket objects are active.
        UpdateSubPocketLayout();
        // Runs after the foot pocket is set up, since the cursor cache adds key -1 only when the
        // foot pocket is active.
        UpdateCursor();
    }

    /// <summary>
    /// サブポケットを初期化する
    /// </summary>
    void InitSubPockets()
    {
        // Pairs each container's inner pocket with its item id; the order follows the owner's
        // pocket, matching the page order in UpdatePocketSizeCache.
        var pockets = owner.Pocket.FindAll(item => item.HasPocket)
                                  .ConvertAll(item => (item.pocket, item.id));

        int pocketCount = pockets.Count;
        if (subPockets.Count != pocketCount)
        {
            // 要素数が変化したときは
            // 要素数をリセットして初期化する。

            // 無効にして余計なものを切り落とす
            for (int i = pocketCount; i < subPockets.Count; i++)
                subPockets[i].gameObject.SetActive(false);

            // 足りないものは複製で補充する
            while (subPockets.Count < pocketCount)
            {
                HudPocket sub = Instantiate(mainPocket, transform);
                subPockets.Add(sub);
            }
        }

        for (int i = 0; i < pockets.Count; i++)
        {
            // Reactivation is needed because a shrink on an earlier open may have hidden this
            // reused slot.
            subPockets[i].gameObject.SetActive(true);
            subPockets[i].SetPocket(pockets[i].Item1, pockets[i].Item2);
            subPockets[i].SetParentPocket(this);
        }
    }

    /// <summary>足元ポケットを初期化する</summary>
    void InitFootPocket()
    {
        // A non-ItemObject at the owner's cell yields null, so anything else lying there counts as
        // no foot item.
        var objFoots = DungeonEngine.ctrl.GetLyingAt(owner.R, owner.C) as ItemObject;

        // フィールド上にアイテムがない時は無効化する
        if (!objFoots)
        {
            footPocket?.gameObject.SetActive(false);
            return;
        }

        if (footPocket == null)
        {
            footPocket = Instantiate(mainPocket, transform);
        }
        footPocket.gameObject.SetActive(true);

        // フィールド上のアイテムをポケットに詰める
        footItemPocket = new ItemPocket(1);
        // A one-slot pocket wraps the floor item so it can be shown and selected like a held
        // pocket.
        footItemPocket.Add(objFoots.Item, false);

        // Empty owner id makes the slot colours fall back to the non-character colour set.
        footPocket.SetPocket(footItemPocket, ItemID.Empty);
        footPocket.SetParentPocket(this);
    }

    /// <summary>
    /// すべてのポケットのレイアウトを整える
    /// </summary>
    void UpdateSubPocketLayout()
    {
        // Stacks windows in order foot, held, then containers; each one starts span units past the
        // previous one's height. Example: heights 20 and 40 give y 0, 25, 70.
        float y = 0;
        UpdateSubPocketLayout(footPocket, ref y);
        UpdateSubPocketLayout(mainPocket, ref y);
        for (int i = 0; i < subPockets.Count; i++) UpdateSubPocketLayout(subPockets[i], ref y);
    }

    /// <summary>
    /// ポケットのレイアウトを整える
    /// </summary>
    /// <param name="pocket">ポケット</param>
    /// <param name="y">Y座標</param>
    void UpdateSubPocketLayout(HudPocket pocket, ref float y)
    {
        // Hidden or absent pockets take no space in the stack.
        if (pocket == null || !pocket.gameObject.activeSelf) return;

        var rt = pocket.GetComponent<RectTransform>();

        rt.anchoredPosition = new Vector2(0, y);
        y = rt.anchoredPosition.y + rt.sizeDelta.y + span;
    }

    /// <summary>
    /// カーソルを更新する
    /// </summary>
    void UpdateCursor()
    {
        // Clearing forces GetCursor to rebuild the size cache, so item count changes are picked
        // up.
        pocketBuffer.Clear();

        GetCursor(ref cursor);
        SetCursor(cursor);
    }

    /// <summary>
    /// ポケットサイズのキャッシュを更新する
    /// </summary>
    void UpdatePocketSizeCache()
    {
        // Keys: 0 = held items, -1 = floor item, 1.. = containers in pocket order. Values are
        // (index of the container in the owner's pocket, or -1; number of items).
        pocketBuffer.Clear();

        // 手持ちポケットを追加
        pocketBuffer.Add(0, (-1, owner.Pocket.Count));

        // 足元ポケットを追加
        if (isFootEnable) pocketBuffer.Add(-1, (-1, 1));

        // 持ち物のポケットを追加
        int page = 1;
        owner.Pocket.ForEach((index, item) =>
        {
            // page++ counts only containers, so a container at owner index 3 can be page 1.
            if (item != null && item.HasPocket) pocketBuffer.Add(page++, (index, item.pocket.Count));
        });
    }

    /// <summary>
    /// 選択中アイテムの index からカーソル位置を解決する。
    /// </summary>
    /// <param name="cursor">見て返すカーソル</param>
    void GetCursor(ref Cursor cursor)
    {
        // 空の場合はキャッシュの更新
        if (pocketBuffer.Count == 0) UpdatePocketSizeCache();

        int use = owner.Pocket.UseIndex;
        // UseIndex -1 means nothing held is selected; it reads as the foot item only while that
        // pocket is shown.
        if (use == -1 && isFootEnable)
        {
            // 足元を使っている場合は足元を選択状態にする
            cursor.pocket = -1;
            cursor.x = 0;
            cursor.y = 0;
        }
        else
        {
            // 選択中アイテムがサブポケットを持つなら、各ポケットを走査する
            Item item = owner.Pocket.ItemAt(use);
            if (item?.HasPocket == true)
            {
                // サブポケットを持つならそのポケット上の選択中 index をもろもろ取得
                // ポケットは固定長なので、添字は辞書の順番通り
                foreach (var pocket in pocketBuffer.Keys)
                {
                    // Keys 0 and -1 are not containers and have no owner index.
                    if (pocket <= 0) continue;
                    if (pocketBuffer[pocket].Item1 == use)
                    {
                        // 見つかった場合
                        int usesub = item.pocket.UseIndex;
                        // A container with no inner selection falls through to selecting the
                        // container itself in the held pocket.
                        if (usesub >= 0)
                        {
                            cursor.pocket = pocket;
                            ToXY(usesub, out cursor.x, out cursor.y);
                            return;
                        }
                    }
                }
            }

            // どこでもなければ手持ちを選択
            cursor.pocket = 0;
            ToXY(use, out cursor.x, out cursor.y);
        }
    }

    /// <summary>
    /// カーソル移動
    /// </summary>
    /// <param name="dx">移動量</param>
    public void MoveCursorX(int dx)
    {
        MoveCursor(dx, 0);
    }

    /// <summary>
    /// カーソル移動
    /// </summary>
    /// <param name="dy">移動量</param>
    public void MoveCursorY(int dy)
    {
        MoveCursor(0, dy);
    }

    /// <summary>
    /// カーソル移動
    /// </summary>
    /// <param name="dx">移動量</param>
    void MoveCursor(int dx, int dy)
    {
        // Works on copies; the cursor is only written and a sound played if the position really
        // changes.
        int pocket = cursor.pocket;
        int x = cursor.x;
        int y = cursor.y;

        // カーソルを移動
        if (dx != 0)
        {
            x += dx;
            if (x < 0)
            {
                // 左側にあふれたら前のページに行く
                if (y > 0)
                {
                    // 一行前の同じpocketに戻る
                    x = HudPocket.column - 1;
                    y -= 1;
                }
                else
                {
                    // 一つ前のポケットへ
                    pocket = GetNextPocket(pocket, 1);
                    // Lands on the last item of the previous pocket; an empty pocket gives -1,
                    // which ToXY turns into 0,0.
                    ToXY(pocketBuffer[pocket].Item2 - 1, out x, out y);
                }
            }
            else
            {
                if (x >= HudPocket.column)
                {
                    x = 0;
                    y += 1;
                }

                // Passing the last item or a short last row moves to the first item of the next
                // pocket.
                if (ToIndex(x, y) >= pocketBuffer[pocket].Item2)
                {
                    // 右側にあふれたら次のページに行く
                    pocket = GetNextPocket(pocket, -1);
                    x = 0;
                    y = 0;
                }
            }
        }
        else if (dy != 0)
        {
            y += dy;
            if (y < 0)
            {
                //  上にはみ出したら、前ページの末尾に行く
                pocket = GetNextPocket(pocket, 1);
                ToXY(pocketBuffer[pocket].Item2 - 1, out int index_of_end, out y);
                // Clamps x so the cursor stays on an item in a short last row.
                if (index_of_end < x) x = index_of_end;
            }
            else
            {
                ToXY(pocketBuffer[pocket].Item2 - 1, out int x2, out int y2);
                if (y > y2)
                {
                    // 下にはみ出したら次ページの先頭に行く
                    pocket = GetNextPocket(pocket, -1);
                    // Keeps the column when the next pocket's first row is long enough.
                    x = Mathf.Min(x, pocketBuffer[pocket].Item2 - 1);
                    y = 0;
                }
                else if (y == y2 && x > x2) x = x2;
            }
        }

        // 更新
        if (cursor.pocket != pocket || cursor.x != x || cursor.y != y)
        {
            cursor.pocket = pocket;
            cursor.x = x;
            cursor.y = y;

            SoundPlayer.RingSE("cursor");
            SetCursor(cursor);
        }
    }

    /// <summary>次のポケットを走査</summary>
    /// <param name="pocket">ポケット</param>
    /// <param name="step">ステップ</param>
    /// <returns>次のポケット</returns>
    int GetNextPocket(int pocket, int step)
    {
        // With only one pocket there is nowhere to move.
        if (pocketBuffer.Count <= 0 || pocketBuffer.Count <= 1) return pocket;

        int pocketMin = 0, pocketMax = 0;
        foreach (int p in pocketBuffer.Keys)
        {
            if (p < pocketMin) pocketMin = p;
            if (p > pocketMax) pocketMax = p;
        }

        // Without a foot pocket or containers, every move stays on the held pocket.
        if (pocketMin == 0 && pocketMax == 0) return 0;

        // 範囲内に収める
        while (pocket < pocketMin) pocket += pocketBuffer.Count;
        while (pocket > pocketMax) pocket -= pocketBuffer.Count;

        // 元の値
        int origin = pocket;

        // do-while
        do
        {
            // 走査
            pocket += step;

            // 左右のあふれはそれぞれ反転
            while (pocket < pocketMin) pocket += pocketBuffer.Count;
            while (pocket > pocketMax) pocket -= pocketBuffer.Count;

            // 要素が１個以上ある場合のみ返す
            if (pocketBuffer.TryGetValue(pocket, out var value) && value.Item2 > 0)
            {
                // Empty pockets are skipped; if all are empty the loop stops back at origin.
                break;
            }
        }
        while (pocket != origin);

        // Keys are contiguous from min to max, so wrapping by Count lands on a real key; e.g. keys
        // -1..2 and step 1 from 2 gives -1.
        return pocket;
    }

    /// <summary>
    /// インデックスをXY座標に変換する
    /// </summary>
    /// <param name="index">添字</param>
    /// <param name="x">見て返すX座標</param>
    /// <param name="y">見て返すY座標</param>
    static void ToXY(int index, out int x, out int y)
    {
        // Index -1 comes from an empty pocket (count - 1) or from no selection.
        if (index < 0)
        {
            // 採番不能なときは強制的に 0
            x = 0; y = 0;
        }
        else
        {
            // Row-major with HudPocket.column per row; e.g. with 6 columns, index 8 is x 2, y 1.
            x = index % HudPocket.column;
            y = index / HudPocket.column;
        }
    }

    /// <summary>
    /// XY座標をインデックスに変換する
    /// </summary>
    /// <param name="x">X座標</param>
    /// <param name="y">Y座標</param>
    /// <returns>換算後のインデックス</returns>
    static int ToIndex(int x, int y)
    {
        return y * HudPocket.column + x;
    }

    /// <summary>
    /// カーソルをセットする
    /// </summary>
    void SetCursor(Cursor cursor)
    {
        // 非表示ポケットのカーソルのみクリアして、指定されたポケットは触らない
        // ポケットのサイズをキャッシュしていて、その数しか見ていないので、pocketBuffer にないキーがあると null 参照になる
        foreach (int i in pocketBuffer.Keys)
        {
            // 指定されているものはスキップ
            if (i == cursor.pocket) continue;

            // Clears selection in every other pocket so only one pocket shows a cursor.
            if (i == -1) footItemPocket.ResetSelection();                         // 足元
            else if (pocketBuffer[i].Item1 >= 0) owner.Pocket.ItemAt(pocketBuffer[i].Item1).pocket.ResetSelection();
        }

        int index = ToIndex(cursor.x, cursor.y);
        if (cursor.pocket == 0)
        {
            // 手持ち
            owner.Pocket.Select(index);
        }
        else if (cursor.pocket == -1)
        {
            // 足元
            footItemPocket.Select(0);
            // Choosing the floor item unselects held items, which makes UseIndex -1 and lets
            // GetCursor map back to the foot.
            owner.Pocket.ResetSelection();
        }
        else
        {
            // ポケット
            int use = pocketBuffer[cursor.pocket].Item1;

            // Selects inside the container first, then the container in the held pocket so
            // UseIndex points at it.
            owner.Pocket.ItemAt(use).pocket.Select(index);
            owner.Pocket.Select(use);
        }
    }

    /// <summary>
    /// 収納アイテムの変更への反応
    /// </summary>
    /// <param name="pocket">ポケット</param>
    public void OnItemChanged(ItemPocket pocket)
    {
        // カーソルを更新する
        UpdateCursor();
    }

    /// <summary>
    /// アイテムの選択状態に変更への反応
    /// </summary>
    /// <param name="pocket">ポケット</param>
    public void OnCurrentChanged(ItemPocket pocket)
    {
    }

    /// <summary>
    /// 収納アイテムのパラメータ変更への反応
    /// </summary>
    /// <param name="pocket">ポケット</param>
    /// <param name="item">アイテム</param>
    public void OnParameterChanged(ItemPocket pocket, Item item)
    {
    }

    /// <summary>カーソル</summary>
    struct Cursor
    {
        /// <summary>
        /// ポケット
        /// </summary>
        public int pocket;

        /// <summary>
        /// X座標
        /// </summary>
        public int x;

        /// <summary>
        /// Y座標
        /// </summary>
        public int y;
    }
}
