/*
 * Pools DamageText popups under this object and hands each new message to the first one that
 * reports IsHidable. When none is free, a new instance is created and stacked 8 units above the
 * previous ones. Hide clears every pooled popup at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageTextContainer : MonoBehaviour
{
    [SerializeField] private DamageText damagePrefabs;
    private List<DamageText> queue;

    public void Pop(string message, DamageText.Type colorType, bool bulk)
    {
        // The container is activated first, because the popup starts a coroutine that needs an
        // active hierarchy.
        gameObject.SetActive(true);
        PopText().Pop(message, colorType, bulk);
    }

    public void Hide()
    {
        if (queue != null)
        {
            queue.ForEach((t) => t.Hide());
        }
    }

    private DamageText PopText()
    {
        if (queue == null)
        {
            queue = new List<DamageText>();
        }

        // An existing popup is reused as soon as its IsHidable check passes, which can happen
        // while its last 0.25 s is still running.
        var hidable = queue.Find((t) => t.IsHidable);
        if (hidable != null)
        {
            return hidable;
        }

        var t_ = Instantiate(damagePrefabs);
        t_.transform.SetParent(transform);
        // Stacking uses the pool size at creation time: the third instance is placed at y = 16.
        // Reused popups keep their original slot.
        var posy = queue.Count * 8;
        t_.GetComponent<RectTransform>().anchoredPosition3D = new Vector3Int(0, posy, 0);
        queue.Add(t_);
        return t_;
    }
}
