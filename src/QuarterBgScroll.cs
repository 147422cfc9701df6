/*
 * Scrolls a background diagonally, left twice as fast as down, and wraps each axis by the window
 * aspect size so it loops. With speed 1 and a 0.016 s frame, x drops 0.032 and y drops 0.016.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class QuarterBgScroll : MonoBehaviour
{
    [SerializeField]
    private float speed = 1.0f;
    private RectTransform bgTrans;

    void Start()
    {
        bgTrans = GetComponent<RectTransform>();
    }

    void Update()
    {
        var pos = bgTrans.anchoredPosition3D;

        var delta = Time.deltaTime * speed;
        pos.x -= delta * 2;
        pos.y -= delta;

        while (pos.x < -FriendsApp.windowAspectW) pos.x += FriendsApp.windowAspectW;
        while (pos.y < -FriendsApp.windowAspectH) pos.y += FriendsApp.windowAspectH;

        bgTrans.anchoredPosition3D = pos;
    }
}
