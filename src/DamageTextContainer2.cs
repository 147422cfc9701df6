/*
 * Pools DamageText2 sprite popups under this object and hands each new message to the first one
 * that reports IsHidable. When none is free, it creates a new instance offset upward and toward
 * the camera. Hide clears every pooled popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageTextContainer2 : MonoBehaviour
{
    [SerializeField] private DamageText2 damagePrefabs;
    private List<DamageText2> queue;

    public void Pop(List<Sprite> sprites, DamageText2.Type colorType, bool bulk)
    {
        // The container is activated first, so the popup's coroutine can start.
        gameObject.SetActive(true);
        PopText().Pop(sprites, colorType, bulk);
    }

    public void Hide()
    {
        if (queue != null)
        {
            queue.ForEach((t) => t.Hide());
        }
    }

    private DamageText2 PopText()
    {
        if (queue == null)
        {
            queue = new List<DamageText2>();
        }

        var hidable = queue.Find((t) => t.IsHidable);
        if (hidable != null)
        {
            return hidable;
        }

        var t_ = Instantiate(damagePrefabs);
        t_.transform.SetParent(transform);
        // Each new instance is placed 8 units higher and 0.01 lower in z than the one before, so
        // the third sits at (0, 16, -0.02); DamageText2 later overwrites x to centre itself.
        var posy = queue.Count * 8f;
		var posz = queue.Count * -0.01f;
        t_.transform.localPosition = new Vector3(0, posy, posz);
        queue.Add(t_);
        return t_;
    }
}
