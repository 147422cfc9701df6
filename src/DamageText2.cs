/*
 * Sprite-based version of the damage popup, with one SpriteRenderer per glyph sprite. Each sprite
 * is laid out left to right with a small depth step, and the whole object is shifted left by half
 * the total width so the row is centred. The pop flow matches the Text version: Hide, fill, lay
 * out, activate, then a coroutine that animates the labels and deactivates them after a fixed
 * delay. When bulk is set, all labels animate at once instead of in sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DamageText2 : MonoBehaviour
{
    public enum Type
    {
        Damage,
        Critical,
        Recover,
        GrowthUp,
        GrowthDown
    }

    [SerializeField] private SpriteRenderer labelPrefabs;

    [SerializeField] private Color damageColor = Color.white;
    [SerializeField] private Color recoverColor = Color.green;
    [SerializeField] private Color growthUpColor = Color.yellow;
    [SerializeField] private Color growthDownColor = Color.red;

    /// <summary>
    /// Pool of renderers, each placed under its own "DamageBox" parent object; the active renderers
    /// always form a prefix of the list.
    /// </summary>
    private List<SpriteRenderer> labels = new List<SpriteRenderer>();
    private Coroutine popRoutine;
    private bool isHidable = true;

    public bool IsHidable
    {
        get { return isHidable || labels.Count <= 0 || !labels[0].gameObject.activeSelf; }
    }

    public void Pop(List<Sprite> sprites, Type type, bool bulk)
    {
        // Clears any running popup, so a reused object restarts cleanly; the object is reactivated
        // before StartCoroutine because Hide deactivates it.
        Hide();

        isHidable = false;
        SetText(sprites, type, bulk);
        RearrangeLabels();
        gameObject.SetActive(true);
        popRoutine = StartCoroutine(PopCoroutine(type == Type.Critical, bulk));
    }

    public void Hide()
    {
        if (popRoutine != null)
        {
            StopCoroutine(popRoutine);
            popRoutine = null;
        }

        gameObject.SetActive(false);
        isHidable = true;
    }

    private void SetText(List<Sprite> sprites, Type type, bool bulk)
    {
        var color = TypeColor(type);

        // Here bulk does not merge anything: every sprite, null ones included, gets its own
        // renderer.
        while (sprites.Count > labels.Count)
        {
            var p = new GameObject("DamageBox");
            p.transform.parent = transform;
            labels.Add(Instantiate(labelPrefabs, p.transform));
		}

        for (var i = 0; i < sprites.Count; ++i)
        {
            labels[i].sprite = sprites[i];
            labels[i].color = color;
            labels[i].gameObject.SetActive(true);
		}

        for (var i = sprites.Count; i < labels.Count; ++i)
        {
            labels[i].gameObject.SetActive(false);
        }
    }

    private void RearrangeLabels()
    {
        var sizePoint = new Vector3(0f, 0f, 0f);
        for (var i = 0; i < labels.Count; ++i)
        {
            if (!labels[i].gameObject.activeSelf)
            {
                break;
			}

            // Positions are written to the DamageBox parent rather than to the renderer itself.
            labels[i].transform.parent.localPosition = sizePoint;
            var sprite = labels[i].sprite;
            // The width is the sprite rect minus 2, which removes the 1-pixel padding on each side
            // that DamageTextBundle adds; a null sprite for an unknown character still reserves 4
            // units.
            var width = (sprite != null) ? sprite.rect.width - 2 : 4;
            sizePoint.x += width;
            // Each glyph sits 0.001 lower in z than the previous one, so neighbouring sprites
            // never share the same depth.
            sizePoint.z -= 0.001f;
        }
        // This is half the total width, rounded up: widths 10, 12 and 9 give 31, so the object's x
        // becomes -16 and the row is centred on its parent.
        var totalWidth = Mathf.CeilToInt(sizePoint.x / 2f);
        var tf = transform.localPosition;
        tf.x = -totalWidth;
        transform.localPosition = tf;
    }

    IEnumerator PopCoroutine(bool critical, bool bulk)
    {
        isHidable = false;
        for(var i = 0; i < labels.Count; ++i)
        {
            if (!labels[i].gameObject.activeSelf)
            {
                break;
            }

            var animator = labels[i].GetComponent<Animator>();
            if (animator != null)
            {
                animator.Play(critical? "Pop Critical": "Pop");
            }
            if (!bulk)
            {
                // In bulk mode all animations start on the same frame with no stagger.
                yield return new WaitForSeconds(0.05f);
            }
        }

        yield return new WaitForSeconds(0.5f);
        // From this point the object counts as hidable, which leaves a 0.25 s window in which Pop
        // may take it over.
        isHidable = true;
        yield return new WaitForSeconds(0.25f);

        labels.ForEach((text) => { text.gameObject.SetActive(false); });
        gameObject.SetActive(false);
	}

    private Color TypeColor(Type type)
    {
        switch (type)
        {
            case Type.Damage: return damageColor;
            case Type.Recover: return recoverColor;
            case Type.GrowthUp: return growthUpColor;
            case Type.GrowthDown: return growthDownColor;
            default: return damageColor;
        }
    }
}
