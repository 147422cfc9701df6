/*
 * Shows or hides a help window through its CanvasGroup alpha, writing it only when the
 * ChangeDetector on the selection flag reports an update.
 */
using UnityEngine;

public class HelpWindowSwitcher : HelpItemSwitcher
{
    [SerializeField] CanvasGroup helpWindow;

    ChangeDetector<bool> Selected = new ChangeDetector<bool>(false);

    public override void Switch(bool isSelected)
    {
        if (Selected.Update(isSelected))
        {
            helpWindow.alpha = isSelected ? 1 : 0;
        }
    }
}
