/*
 * Holds a bounded, serializable list of Items with a selected index. An Item with its own pocket
 * acts as a sub-pocket, and Add, Erase, Replace, IsFull and GetCurrentItem recurse into it.
 * Auto-collection items merge into a matching unfull stack before taking a slot. Most mutations
 * notify listeners through Dispatch and then repair the selection, which is -1 when nothing is
 * selected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ポケット管理クラス
/// </summary>
[System.Serializable]
public class ItemPocket : ListenerDispatcher<ItemPocket.IListener>
{
    public interface IListener
    {
        void OnItemChanged(ItemPocket pocket);
        void OnCurrentChanged(ItemPocket pocket);
        void OnParameterChanged(ItemPocket pocket, Item item);
    }

    [SerializeField] int capacity;  // ポケットサイズ
    /// <summary>
    /// A value of -1 means no selection. It can briefly point past the end, and UseIndex hides that
    /// by clamping to Count - 1.
    /// </summary>
    [SerializeField] int useIndex = -1;    // 使用中インデックス
    [SerializeField] List<Item> items = new List<Item>();  // 格納しているアイテム

    public int Capacity => capacity;
    public int Count => items.Count;
    /// <summary>
    /// An empty pocket gives -1 here.
    /// </summary>
    public int UseIndex => Math.Min(useIndex, Count - 1);

    public ItemPocket(int num)
    {
        ResizePocket(num);
    }

    /// <summary>
    /// アイテム追加が失敗するか調べます。
    /// </summary>
    /// <param name="new_item"></param>
    /// <param name="escapeSubPocket">サブポケットの空きを考慮するか</param>
    /// <returns></returns>
    public bool IsFull(ItemID? new_item = null, bool escapeSubPocket = true)
    {
        // A free slot accepts anything. A full pocket still accepts an auto-collection id with a
        // matching unfull stack, or any sub-pocket with room, and that check recurses with its
        // default escapeSubPocket of true.
        if (items.Count < capacity)
        {
            return false;
        }
        if (new_item?.IsAutoCollection() == true && items.Exists(item => item.id == new_item && !item.IsCollectFull()))
        {
            return false;
        }
        if(escapeSubPocket)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].HasPocket && !items[i].pocket.IsFull(new_item))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// ポケットサイズを変更
    /// </summary>
    /// <param name="num">新しいポケットサイズ</param>
    public void ResizePocket(int num)
    {
        capacity = num;
        // Shrinking discards trailing items; if the selection pointed into them, it moves to the
        // new last item and fires OnCurrentChanged.
        if (items.Count > num)
        {
            items.RemoveRange(num, items.Count - num);
            if (useIndex >= Count)
            {
                Select(Count - 1);
            }
        }
    }

    /// <summary>現在選択されているアイテムの取得</summary>
    public Item GetCurrentItem(bool includeSubPocket = true)
    {
        // Resolves through nesting. When the selected item's pocket has its own current item, that
        // inner item is returned, or null if includeSubPocket is false; the inner lookup always
        // goes deeper.
        if (useIndex < 0 || useIndex >= items.Count)
        {
            return null;
        }

        var item = items[useIndex];
        if (item.HasPocket)
        {
            var sub = item.pocket.GetCurrentItem(true);
            if (sub != null)
            {
                if (includeSubPocket)
                {
                    item = sub;
                }
                else
                {
                    return null;
                }   
            }
        }

        return item;
    }

    // アイテムの使用
    public void Select(int value)
    {
        // Empty or negative input gives -1, and oversized input clamps to the last index (Count 3,
        // Select(7) gives 2). OnCurrentChanged fires even when the index is unchanged.
        if(Count == 0 || value < 0)
        {
            value = -1;
        }

        useIndex = Math.Min(value, Count - 1);
        Dispatch(t => t.OnCurrentChanged(this));
    }

    // アイテム番号をリセットする
    public void ResetSelection()
    {
        Select(-1);
    }

    // アイテムを追加する
    public bool Add(Item item, bool withInitSelect = true)
    {
        // 自動回収できるものは容量範囲内に同じものがあればそちらに加わる
        if (item.id.IsAutoCollection())
        {
            // Only the first matching stack that is not full receives the merged enhance value.
            var index = items.FindIndex(i => i.id == item.id && !i.IsCollectFull());
            if (index >= 0)
            {
                this.items[index].enhance += item.enhance;
                DispatchItemChanged(withInitSelect);
                return true;
            }
        }

        if (items.Count < capacity)
        {
            // 自分に空きがある
            items.Add(item);
            DispatchItemChanged(withInitSelect);
            return true;
        }

        // サブポケットを見る
        for (var i = 0; i < items.Count; i++)
        {
            // Sub-pockets get withInitSelect false so their selection is not auto-set. This level
            // dispatches nothing on that path, and only the inner pocket's listeners hear it.
            if (items[i].HasPocket && items[i].pocket.Add(item, false))
            {
                return true;
            }
        }

        return false;
    }
	
	// 要素を除外する
    public bool Erase(Item item)
    {
        bool isHit = false;
        var index = items.FindIndex(i => i == item);
        if (index >= 0)
        {
            // 自分に含まれてた
            items.RemoveAt(index);
            // Removing an item before the selection shifts the index down so the same item stays
            // selected. Removing the selected item leaves the index on the next item, or past the
            // end, which DispatchItemChanged then clamps.
            if (useIndex > index)
            {
                --useIndex;
            }
            isHit = true;
        }
        else
        {
            // ヒットしてないので下層のポケットを探す
            for(int i = 0; i < items.Count; ++i)
            {
                if (items[i].HasPocket)
                {
                    isHit = items[i].pocket.Erase(item);
                    if (isHit)
                    {
                        break;
                    }
                }
            }
        }

        // Runs at every level on the path, so a hit inside a sub-pocket also clears the owner and
        // dispatches again here for the outer listeners.
        if(isHit)
        {
            // 除外時にオーナーを消しておく
            item.ClearOwner();
            DispatchItemChanged(true);
        }
        return isHit;
    }

    // アイテムを置き換える
    public bool Replace(Item oldItem, Item newItem)
    {
        var index = items.FindIndex(item => item == oldItem);
        if (index >= 0)
        {
            // 自分に含まれてた
            Overwrite(index, newItem);
            return true;
        }

        // ヒットしてないので下層のポケットを探す
        for (int i = 0; i < items.Count; ++i)
        {
            if (items[i].HasPocket && items[i].pocket.Replace(oldItem, newItem))
            {
                // The inner Overwrite already dispatched to the sub-pocket; this level dispatches
                // too so its own listeners see the change.
                DispatchItemChanged(false);
                return true;
            }
        }
        return false;
    }

    // 上書きする
    public void Overwrite(int index, Item newItem)
    {
        // Indexes at or above Count are ignored with no dispatch.
        if(index < items.Count)
        {
            items[index].ClearOwner();
            items[index] = newItem;
            DispatchItemChanged(false);
        }
    }

    /// <summary>
    /// Listeners hear OnItemChanged first, then the selection is repaired. A pocket with no
    /// selection picks slot 0 when allowed, and an index past the end moves to the last item, or to
    /// -1 via Select when the pocket is empty.
    /// </summary>
    void DispatchItemChanged(bool withInitSelect)
    {
        Dispatch(t => t.OnItemChanged(this));

        if(withInitSelect && Count > 0 && useIndex < 0)
        {
            Select(0);
        }

        if(useIndex >= Count)
        {
            Select(Count - 1);
        }
    }

    public Item ItemAt(int index)
    {
        if (index < 0 || index >= items.Count)
        {
            return null;
        }

        return items[index];
    }

    // ポケットの内容を直接操作する
    // List<Item>はPublicにしたくないので、取っ掛かり作っとく
    public void ForEach(System.Action<int, Item> action)
    {
        // Loops to capacity rather than Count, so empty slots are reported with a null item.
        for (int i = 0; i < capacity; ++i)
        {
            action(i, ItemAt(i));
        }
    }

    // 先頭の要素から、指定された条件で最初に見つかった位置のインデックスを返す
    public int FindIndex(Predicate<Item> predicate)
    {
        return items.FindIndex(predicate);
    }

    // ポケット内での該当する要素のリストを返す
    public List<Item> FindAll(Predicate<Item> predicate)
    {
        return items.FindAll(predicate);
    }

    // ポケットを整理する
    public void Sort()
    {
        if (items.Count < 2)
        {
            return;
        }

        // ItemAt range-checks, so -1 yields null. The selected container's inner selection is
        // cleared, but useIndex itself is kept, so after sorting it points at whatever item lands
        // in that slot.
        var item = this.ItemAt(useIndex);
        if (item?.HasPocket == true)
        {
            item.pocket?.ResetSelection();
        }

        items.Sort((item1, item2) =>
        {
            // Null items sort last through MaxValue. Equal orders compare as 0, and List.Sort is
            // unstable, so items of equal rank may swap.
            var val1 = item1 != null ? item1.id.SortOrder() : int.MaxValue;
            var val2 = item2 != null ? item2.id.SortOrder() : int.MaxValue;
            if (val1 == val2)
            {
                return 0;
            }
            return val1 < val2 ? -1 : 1;
        });

        DispatchItemChanged(false);
    }

    // ポケットの中身をまとめる
    public void Join()
    {
        // Folds duplicates of collection or badge ids into their first occurrence: enhance is
        // summed, flag and dirty are ORed, and secret is ANDed. j walks backward so removals keep
        // the remaining indexes valid. Join fires no listeners itself.
        for (int i = 0; i < items.Count - 1; i++)
        {
            var item = items[i];
            if (item.id.IsCollection() || item.id.IsBadge())
            {
                for (int j = items.Count - 1; j > i; j--)
                {
                    var target = items[j];
                    if (target.id == item.id)
                    {
                        item.enhance += target.enhance;
                        item.flag |= target.flag;
                        item.dirty |= target.dirty;
                        item.secret &= target.secret;
                        items.RemoveAt(j);
                    }
                }
            }
        }
    }

    // 特定のアイテムに変化があったとき
    public void DispatchChangedParameter(Item item)
    {
        // Only items held directly in this pocket trigger the notification; sub-pockets are not
        // searched.
        if(items.FindIndex(t => t == item) >= 0)
        {
            Dispatch(t => t.OnParameterChanged(this, item));
        }
    }
}
