/*
 * Keeps the selected UI object inside the visible part of a vertical ScrollRect, with scrollMargin
 * of extra space above and below. It does this by easing the scroll a little every frame.
 * ScrollPos turns the normalized scroll position, where 1 is the top, into a distance from the top
 * of the content.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollToSelected : MonoBehaviour
{
    [SerializeField]
    private float scrollMargin = 50;
    [SerializeField]
    private float scrollSpeed = 10;

    private ScrollRect scrollRect;
    private RectTransform scrollTrans;

    private float ScrollableHeight
    {
        get { return scrollRect.content.rect.height - scrollTrans.rect.height; }
    }

    private float ScrollPos
    {
        get { return (1 - scrollRect.verticalNormalizedPosition) * ScrollableHeight; }
        set { scrollRect.verticalNormalizedPosition = 1 - Mathf.Clamp(value / ScrollableHeight, 0, 1); }
    }

    void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
        scrollTrans = GetComponent<RectTransform>();
    }

    void LateUpdate()
    {
        var target = EventSystem.current.currentSelectedGameObject;

        if (target == null)
        {
            return;
        }

        var rect = target.GetComponent<RectTransform>();

        if (rect == null || !rect.transform.IsChildOf(scrollRect.content.transform))
        {
            return;
        }

        UpdateScrollToSelected(rect);
    }

    private void UpdateScrollToSelected(RectTransform selectedRect)
    {
        var offsetTop = 0.0f;

        // Sums each level's top offset up to the content, which gives the item's distance below
        // the content top; an item with offsetMax.y of -120 directly under the content gives 120.
        for (var rect = selectedRect; rect != null && rect != scrollRect.content.transform; rect = rect.parent as RectTransform)
        {
            offsetTop -= rect.offsetMax.y;
        }

        var offsetBottom = offsetTop + selectedRect.rect.height;
        offsetTop -= scrollMargin;
        offsetBottom += scrollMargin;

        var scrollPos = ScrollPos;
        if (offsetTop < scrollPos)
        {
            // Moves scrollSpeed * deltaTime of the gap each frame. For example, 10 * 0.016 moves
            // 16%, so going from 100 toward 70 gives 95.2.
            ScrollPos = Mathf.Lerp(scrollPos, offsetTop, scrollSpeed * Time.deltaTime);
        }
        else if (offsetBottom > scrollPos + scrollTrans.rect.height)
        {
            ScrollPos = Mathf.Lerp(scrollPos, offsetBottom - scrollTrans.rect.height, scrollSpeed * Time.deltaTime);
        }
    }
}
