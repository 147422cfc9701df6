/*
 * Passes this item's selection state to its optional switcher whenever its properties update.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpMenuItem : SelectableItem
{
    [SerializeField] HelpItemSwitcher switcher;

	protected override void UpdateProperties()
	{
        if (switcher == null) return;
        switcher.Switch(IsSelected);
	}
}
