/*
 * Runs the tabbed help screen, with one page per tab; left and right move between tabs and cancel
 * closes the overlay that holds it. The first tab comes from the static initTab, which the opener
 * sets before loading the scene. On each tab change, the selected item of the page being left is
 * remembered by page index and focused again when that page returns.
 */
using System.Collections.Generic;
using UnityEngine;

public class HelpMenu : MonoBehaviour
{
    public static int initTab;

    int prevX = 0;
    [SerializeField]
    private int currentTab = 0;
    [SerializeField]
    private Vector3 slide = new Vector3(160f, 0, 0);
    [SerializeField]
    private HudPresenterFade[] pages = default;

    private Dictionary<int, int> selectedIndex = new Dictionary<int, int>();

    void Start()
    {
        SetCurrentTab(initTab, animation: false);
        for (var i = 0; i < pages.Length; i++)
        {
            if (i != initTab)
            {
                pages[i].Play(false, false);
            }
        }
    }

    void Update()
    {
        if (FriendsInput.IsDown(FButton.Cancel))
        {
            SoundPlayer.RingSE("cancel", 1.0f, 0.0f);
            Overlay.CloseInvolvedOverlay(gameObject);
            return;
        }

        var x = FriendsInput.GetAxisX();
        // Acts only on the frame the axis leaves zero, so one press moves one tab. The index
        // wraps: with three pages, tab 0 and left gives (0 - 1 + 3) % 3 = 2.
        if (prevX == 0 && x != 0)
        {
            SetCurrentTab((currentTab + x + pages.Length) % pages.Length, x);
        }
        prevX = x;
    }

    private void SetCurrentTab(int tab, int dir = 0, bool animation = true)
    {
        if (animation)
        {
            // ページ遷移しない場合は処理を飛ばす
            if (currentTab == tab)
            {
                return;
            }

            // 方向指定無しなら遷移方向を求める
            if (dir == 0)
            {
                dir = tab - currentTab;
                // A jump across the wrap is turned to point the other way. Going from 0 to 2 of
                // three pages gives 2, which becomes -1, as if moving left.
                if (dir < -1)
                {
                    dir = 1;
                }
                else if (dir > 1)
                {
                    dir = -1;
                }
            }

            // The leaving and entering pages get opposite offsets: with dir 1 the old page gets
            // +slide and the new one -slide.
            pages[currentTab].slide = slide * dir;
            pages[tab].slide = -slide * dir;
        }
        if (currentTab != tab)
        {
            // Recorded before the page is hidden and before currentTab changes, so the index is
            // stored under the page being left.
            RecordSelectItem(currentTab);
            pages[currentTab].Play(false, animation);
            if (animation)
            {
                SoundPlayer.RingSE("cursor", 1.0f, 0.0f);
            }
        }
        pages[tab].Play(true, animation);
        RestoreSelectItem(tab);
        currentTab = tab;
    }

    private void RecordSelectItem(int pageIndex)
    {
        var items = pages[pageIndex].GetComponentsInChildren<SelectableItem>();
        if (items == null)
        {
            return;
        }

        // When nothing is selected, 0 is stored, so the page comes back on its first item.
        var current = System.Array.FindIndex(items, item => item.IsSelected);
        if (current < 0)
        {
            current = 0;
        }

        selectedIndex[pageIndex] = current;
    }

    private void RestoreSelectItem(int pageIndex)
    {
        var items = pages[pageIndex].GetComponentsInChildren<SelectableItem>();
        if (items == null)
        {
            return;
        }

        if (!selectedIndex.TryGetValue(pageIndex, out var select))
        {
            select = 0;
        }
        items[select].Focus();
    }
}
