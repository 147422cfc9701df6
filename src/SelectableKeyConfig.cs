/*
 * Shows and changes the keyboard and pad binding of one FButton in the key config menu. Rows that
 * are not interactable, and the Help and Cancel buttons, are not configurable: their labels are
 * not filled, GetKey returns an empty string and SetKey does nothing. SetKey stores the new key in
 * FriendsInput.config and then refreshes only the label of that device. Both labels take the row's
 * state colour on every state change.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectableKeyConfig : SelectableItem
{
    [SerializeField]
    private FButton button = FButton.Hand;
    [SerializeField]
    private Text keyboradText = default;
    [SerializeField]
    private Text gamePadText = default;

    public bool IsConfigurable
    {
        get
        {
            return interactable && button != FButton.Help && button != FButton.Cancel;
        }
    }

    protected override void Start()
    {
        if (IsConfigurable == false)
        {
            return;
        }
        ShowKeyboardConfig();
        ShowPadConfig();
    }


    protected override void UpdateProperties()
    {
        base.UpdateProperties();

        // Either label may be left unset in the inspector, so each one is checked.
        if (keyboradText != null)
        {
            keyboradText.color = StateColor;
        }

        if (gamePadText != null)
        {
            gamePadText.color = StateColor;
        }
    }

    /// <summary>
    /// Returns the stored key string, not the display form the labels show; an unhandled type also
    /// gives an empty string.
    /// </summary>
    public string GetKey(FriendsInputConfigure.Type type)
    {
        if (IsConfigurable == false)
        {
            return "";
        }

        switch (type)
        {
            case FriendsInputConfigure.Type.Keyboard:
                return FriendsInput.config.Keyboard(button);
            case FriendsInputConfigure.Type.Pad:
                return FriendsInput.config.Pad(button);
        }
        return "";
    }

    public void SetKey(FriendsInputConfigure.Type type, string key)
    {
        if (IsConfigurable == false)
        {
            return;
        }

        switch (type)
        {
            case FriendsInputConfigure.Type.Keyboard:
                FriendsInput.config.Keyboard(button, key);
                ShowKeyboardConfig();
                break;
            case FriendsInputConfigure.Type.Pad:
                FriendsInput.config.Pad(button, key);
                ShowPadConfig();
                break;
        }
    }

    private void ShowKeyboardConfig()
    {
        if (IsConfigurable == false)
        {
            return;
        }

        if (keyboradText != null)
        {
            // The label shows the display text converted from the stored key.
            keyboradText.text = FriendsInputConfigure.KeyButtonToDisplay(FriendsInput.config.Keyboard(button));
        }
    }

    private void ShowPadConfig()
    {
        if (IsConfigurable == false)
        {
            return;
        }

        if (gamePadText != null)
        {
            gamePadText.text = FriendsInputConfigure.PadButtonToDisplay(FriendsInput.config.Pad(button));
        }
    }
}
