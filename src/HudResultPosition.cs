/*
 * Places a result panel in one top corner of its parent with a 20-unit inset and pins the
 * character image to the matching bottom corner. The image is mirrored horizontally on the left
 * and left unmirrored on the right.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class HudResultPosition : MonoBehaviour {
    [SerializeField]
    private RectTransform charaImage;

    public void SetLeftPosition() {
        var rect = GetComponent<RectTransform>();
        // (0, 1) anchors and pivots the panel at its parent's top-left corner.
        rect.anchorMin = Vector2.up;
        rect.anchorMax = Vector2.up;
        rect.pivot = Vector2.up;
        rect.anchoredPosition = new Vector2(20, 0);
        // The image is anchored bottom-left and shifted 20 units inward.
        charaImage.anchorMin = Vector2.zero;
        charaImage.anchorMax = Vector2.zero;
        charaImage.anchoredPosition = new Vector2(20, 0);
        charaImage.localScale = new Vector3(-1, 1, 1);
    }

    public void SetRightPosition() {
        var rect = GetComponent<RectTransform>();
        // (1, 1) anchors and pivots the panel at the top-right corner, so the inset is negative.
        rect.anchorMin = Vector2.one;
        rect.anchorMax = Vector2.one;
        rect.pivot = Vector2.one;
        rect.anchoredPosition = new Vector2(-20, 0);
        // The image is anchored bottom-right and shifted 20 units inward.
        charaImage.anchorMin = Vector2.right;
        charaImage.anchorMax = Vector2.right;
        charaImage.anchoredPosition = new Vector2(-20, 0);
        charaImage.localScale = new Vector3(1, 1, 1);
    }
}
