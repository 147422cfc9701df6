/*
 * Shows a short popup of text in a uGUI Text, either as one label or as one label per character.
 * Pop clears any earlier popup, fills and lays out the labels, then starts PopCoroutine, which
 * plays each label's animation in turn and deactivates everything after a fixed delay. Labels are
 * kept in a pool that is reused across pops. IsHidable lets a container tell when this object may
 * be reused for a new popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class DamageText : MonoBehaviour
{
    public enum Type
    {
        Damage,
        Critical,
        Recover,
        GrowthUp,
        GrowthDown
    }

    /// <summary>
    /// Template cloned for each label; every clone must carry a CanvasGroup, because SetText and
    /// PopCoroutine fetch it without a null check, and it may carry an Animator.
    /// </summary>
    [SerializeField] private Text labelPrefabs; // numtext

    [SerializeField] private Color damageColor = Color.white;
    [SerializeField] private Color recoverColor = Color.green;
    [SerializeField] private Color growthUpColor = Color.yellow;
    [SerializeField] private Color growthDownColor = Color.red;

    /// <summary>
    /// Pool of label instances, which grows and never shrinks; the active labels always form a
    /// prefix of the list, which is why RearrangeLabels and PopCoroutine stop at the first inactive
    /// one.
    /// </summary>
    private List<Text> labels = new List<Text>();
    private new RectTransform rectTransform;
    private Coroutine popRoutine;
    private bool isHidable = true;

    public bool IsHidable
    {
        // True after Hide, during the last 0.25 s of a pop, when no label exists yet, or when the
        // first label is inactive, so a container can reuse this object before its popup has fully
        // vanished.
        get { return isHidable || labels.Count <= 0 || !labels[0].gameObject.activeSelf; }
    }

    public void Pop(string message, Type type, bool bulk)
    {
        // Stops any running popup first, so a reused object restarts cleanly instead of running
        // two coroutines over the same labels.
        Hide();

        isHidable = false;
        SetText(message, type, bulk);
        RearrangeLabels();
        // Reactivated before StartCoroutine, because Hide has just deactivated the object and a
        // coroutine cannot start on an inactive one.
        gameObject.SetActive(true);
        popRoutine = StartCoroutine(PopCoroutine(type == Type.Critical));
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

    private void SetText(string message, Type type, bool bulk)
    {
        var color = TypeColor(type);

        // In bulk mode the whole message goes into one label; otherwise each character gets its
        // own label, so "123" uses three labels and can be animated in sequence.
        var displayCount = bulk ? 1 : message.Length;
        while (displayCount > labels.Count)
        {
            labels.Add(Instantiate(labelPrefabs, transform));
		}

        for (var i = 0; i < displayCount; ++i)
        {
            // When only one label is shown it receives the whole message, which also covers a
            // non-bulk message of length one.
            labels[i].text = displayCount == 1? message: message.Substring(i, 1);
            labels[i].color = color;
            labels[i].gameObject.SetActive(true);
            // Each label starts invisible here; PopCoroutine resets alpha to 0 again at the end of
            // a pop.
            labels[i].GetComponent<CanvasGroup>().alpha = 0;
		}

        for (var i = displayCount; i < labels.Count; ++i)
        {
            labels[i].gameObject.SetActive(false);
        }
    }

    private void RearrangeLabels()
    {
        var sizePoint = new Vector2(0f, 0f);
        for (var i = 0; i < labels.Count; ++i)
        {
            if (!labels[i].gameObject.activeSelf)
            {
                break;
			}

            labels[i].rectTransform.anchoredPosition = sizePoint;
            var width = labels[i].preferredWidth;
            labels[i].rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            sizePoint.x += width;
        }
        // The total width is rounded up to an even number, so a sum of 37 becomes ceil(18.5) * 2 =
        // 38.
        var totalWidth = Mathf.CeilToInt(sizePoint.x / 2f) * 2f;
        if (rectTransform == null)
        {
            rectTransform = GetComponent<RectTransform>();
        }
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, totalWidth);
    }

    IEnumerator PopCoroutine(bool critical)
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
            // Staggers the labels by 0.05 s each, so a per-character message pops in from left to
            // right.
            yield return new WaitForSeconds(0.05f);
        }

        yield return new WaitForSeconds(0.5f);
        // From this point the object counts as hidable, which leaves a 0.25 s window in which Pop
        // may take it over.
        isHidable = true;
        yield return new WaitForSeconds(0.25f);

        labels.ForEach((text) => { text.gameObject.SetActive(false); text.GetComponent<CanvasGroup>().alpha = 0; });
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
            // Critical has no colour of its own and uses damageColor; it differs only in the
            // animation state it plays.
            default: return damageColor;
        }
    }
}
