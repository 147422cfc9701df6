/*
 * Drives the row of CommandHelp children that describe the available commands. It applies the
 * stored help level and key-bind settings, reacts when those settings change, and records whether
 * the last input came from a gamepad. RefreshCommandHelps refreshes every help only when the
 * tracked player state changes, when forced, or when a command has finished, and then lays the row
 * out from right to left.
 */
using UnityEngine;

public class HudHelp : MonoBehaviour, ISystemSaveDataListener
{
    private ChangeDetector<Direction?> directionDetector = new ChangeDetector<Direction?>(null);
    private ChangeDetector<bool> shiftDetector = new ChangeDetector<bool>(false);
    private ChangeDetector<bool> menuDetector = new ChangeDetector<bool>(false);
    private ItemChangeDetector itemDetector = new ItemChangeDetector();
    private ChangeDetector<bool> dontActDetector = new ChangeDetector<bool>(false);
    private ChangeDetector<bool?> userInputDetector = new ChangeDetector<bool?>(null);
	[SerializeField] private CommandHelp[] helps;

    void Awake()
    {
        // The serialized array is replaced by the CommandHelp components found among this object's
        // children.
        helps = GetComponentsInChildren<CommandHelp>();

        SingletonBehaviour<SystemSaveEventDispatcher>.Instance.RegisterListener(this);
        UseHelp(SystemSaveData.UseHelp);
        ShowKeyBind(SystemSaveData.ShowKeyBind);
    }

    void LateUpdate()
    {
        var type = FriendsInput.GetInputType();
        if (type != null)
        {
            var useGamepad = (type == FriendsInputConfigure.Type.Pad);
            if (SystemSaveData.UseGamepad != useGamepad)
            {
                // The device type is saved only when it changes, so it is not written to storage
                // every frame.
                SystemSaveData.UseGamepad = useGamepad;
                SystemSaveData.Save();
			}
        }
    }

    public void RefreshCommandHelps(PlayerChara target, bool shifted, bool onMenu, bool is_force)
    {
        var nochanged = false;

        var useGamepad = SystemSaveData.UseGamepad;
        if (userInputDetector.Update(useGamepad))
        {
            // The key-bind glyphs are switched only when the device flag changes from the value
            // seen on the previous refresh.
            RefreshKeyBind(useGamepad? FriendsInputConfigure.Type.Pad: FriendsInputConfigure.Type.Keyboard);
        }

        // The single "|" operators make every detector's Update run each call, so each one records
        // the latest value even when an earlier one already reported a change.
        if (nochanged
		| directionDetector.Update(target.Dir)
		| shiftDetector.Update(shifted)
		| menuDetector.Update(onMenu)
		| itemDetector.Update(target.Pocket.GetCurrentItem(true))
		| dontActDetector.Update(target.IsDontAct)
		|| is_force
		|| target.IsCommandDone
		)
        {
            foreach (var help in helps)
            {
    	        help.Refresh(target, shifted, onMenu);
            }
            LayoutHelps();
        }
    }

    public void SetActiveCommand(IActionCommand fired)
    {
        foreach (var help in helps)
        {
            help.SetActiveCommand(fired);
        }
    }

    public void OnChanged(string name)
    {
        if (name == "UseHelp")
        {
            UseHelp(SystemSaveData.UseHelp);
        }
        else if (name == "UseGamepad")
        {
            RefreshKeyBind(SystemSaveData.UseGamepad? FriendsInputConfigure.Type.Pad: FriendsInputConfigure.Type.Keyboard);
        }
        else if (name == "ShowKeyBind")
        {
            ShowKeyBind(SystemSaveData.ShowKeyBind);
        }
    }

    void UseHelp(int use)
    {
        foreach (var help in helps)
        {
            // The use value works as a level: helps whose Order is at or below it are shown, and 0
            // or less hides them all, in which case no layout is done.
            if (use > 0 && help.Order <= use)
            {
                help.gameObject.SetActive(true);
            }
            else
            {
                help.gameObject.SetActive(false);
            }
        }
        if (use > 0)
        {
            LayoutHelps();
        }
	}

    void RefreshKeyBind(FriendsInputConfigure.Type type)
    {
        foreach (var help in helps)
        {
            help.RefreshBindKey(type);
        }
    }

    void ShowKeyBind(bool show)
    {
        foreach (var help in helps)
        {
            help.ShowKeyBind(show);
        }
        LayoutHelps();
    }

    void LayoutHelps()
    {
        var offsetX = 0;
        // The last help is anchored at x = 0 and each earlier one is placed to its left; with
        // widths [30, 40.2], the second sits at 0 and the first at -41, since widths are rounded
        // up.
        for (var i = helps.Length - 1; i >= 0; --i)
        {
            var tf = helps[i].GetComponent<RectTransform>();
            var pos = tf.anchoredPosition;
            pos.x = offsetX;
            tf.anchoredPosition = pos;
            offsetX -= Mathf.CeilToInt(helps[i].helpWidth);
        }
	}
}
