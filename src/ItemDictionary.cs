/*
 * Gives selected categories of item ids shuffled placeholder names; an id counts as unidentified
 * exactly while it has an entry. Init builds the table from the category flags, SetKnown removes
 * entries, and DictList converts it to and from a list of mappings.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;

/// <summary>
/// ラベルアイテム意味不明名テーブル。
/// </summary>
public class ItemDictionary
{
    [Flags]
    public enum Category
    {
        fruits = 1,
        ball = 2,
        bottle = 4,
        badge = 8,

        normalMode = 0,
        /// <summary>
        /// All four category flags together; normalMode selects none, leaving the table empty, so
        /// every id is known.
        /// </summary>
        hardMode = 15,
    }
    /// <summary>
    /// A null or empty map means every id is known.
    /// </summary>
    Dictionary<ItemID, string> map;

    public List<ItemMapping> DictList
    {
        get => map == null || map.Count == 0 ? null : map.Select (a => new ItemMapping{id = a.Key, name = a.Value}).ToList ();
        set
        {
            if (value == null || value.Count == 0)
                map = null;
            else
            {
                // Add throws on a duplicate id in the list, so each id may appear only once.
                map = new Dictionary<ItemID, string> (value.Count);
                foreach (var item in value)
                    map.Add (item.id, item.name);
            }
        }
    }

    public void Init (Category category)
    {
        var unknowns = MessageTextLoader.LoadHints<Category> ("unknowns");
        if (unknowns == null)
        {
            Debug.LogWarning ("Unable to load unknowns.text");
            // On a failed load the current map, possibly null, is kept.
            return;
        }
        map = new Dictionary<ItemID, string> ();

        // Each name list must hold at least as many names as its category has ids, or Dequeue
        // throws InvalidOperationException.
        Queue<string> fruits = (category.HasFlag (Category.fruits)) ? MakeDummyName (unknowns[Category.fruits]) : null;
        Queue<string> ball = (category.HasFlag (Category.ball)) ? MakeDummyName (unknowns[Category.ball]) : null;
        Queue<string> bottle = (category.HasFlag (Category.bottle)) ? MakeDummyName (unknowns[Category.bottle]) : null;
        Queue<string> badge = (category.HasFlag (Category.badge)) ? MakeDummyName (unknowns[Category.badge]) : null;

        foreach (ItemID id in System.Enum.GetValues (typeof (ItemID)))
        {
            // The else-if chain gives an id matching several categories to the first one only.
            if (fruits != null && id.IsFruits ()) map.Add (id, fruits.Dequeue ());
            else if(ball != null && id.IsMagicBall ()) map.Add (id, ball.Dequeue ());
            else if (bottle != null && id.IsBottle ()) map.Add (id, bottle.Dequeue ());
            else if (badge != null && id.IsBadge ()) map.Add (id, badge.Dequeue ());
        }
    }

    Queue<string> MakeDummyName(string[] names)
    {
        var list = new List<string> (names);
        FriendsUtil.Shuffle (list);
        return new Queue<string> (list);
    }

    public bool IsKnown (ItemID id)
    {
        return map?.ContainsKey (id) != true;
    }
    public void SetKnown (ItemID id)
    {
        map?.Remove (id);
    }
    /// <summary>
    /// 識別済みの名前なら null 。
    /// </summary>
    public string GetName (ItemID id)
    {
        if (IsKnown (id)) return null;
        return map[id] + "？";
    }
    public void SetName (ItemID id, string name)
    {
        if (IsKnown (id)) return;
        // Known ids are ignored, so this renames an existing entry but never creates one.
        map[id] = name;
    }

    public void Dump ()
    {
        string out_st = "";
        foreach (var v in map)
        {
            out_st += v.Key.Name () + "\t" + v.Value + "\n";
        }
        Debug.Log (out_st);
    }
}
