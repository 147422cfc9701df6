/*
 * Rebinds controls in a key configuration menu. The first key or pad button pressed is assigned to
 * the selected entry, swapping with any entry that already had it, and the configuration is saved
 * when it changed.
 */
using UnityEngine;

public class KeyConfigMenu : MonoBehaviour
{
    private SelectableKeyConfig[] items;

    private void Start()
    {
        // Focuses the first interactable entry.
        items = GetComponentsInChildren<SelectableKeyConfig>();

        foreach(SelectableKeyConfig item in items)
        {
            if (item.interactable)
            {
                item.Select();
                break;
            }
        }
    }

    private void Update()
    {
        if (items == null)
        {
            return;
        }

        // Keyboard input is checked before pad input.
        if (Input.anyKeyDown)
        {
            string input;
            if (GetKeyboardInput(out input)) {
                SetConfig(input, FriendsInputConfigure.Type.Keyboard);
            }
            else if (GetPadInput(out input)) {
                SetConfig(input, FriendsInputConfigure.Type.Pad);
            }
        }
    }

    private bool GetKeyboardInput(out string key)
    {
        // Only the first character of this frame's typed text is used, lowercased. Enter becomes
        // return and a space becomes space; apart from those, only digits and a to z are accepted.
        // Keys that type nothing give an empty string and no result.
        key = Input.inputString;
        if (key.Length <= 0) {
            return false;
        }

        key = key.Substring(0, 1).ToLower();
        if (key == "\n" || key == "\r") {
            key = "return";
        }
        else if (key == " ") {
            key = "space";
        }
        else if (key[0] < '0' || key[0] > '9') {
            if (key[0] < 'a' || key[0] > 'z') {
                return false;
            }
        }

        return true;
    }

    private bool GetPadInput(out string pad)
    {
        // Returns the first held button, in PadButtons order.
        foreach(string p in FriendsInputConfigure.PadButtons) {
            if (Input.GetKey(p)) {
                pad = p;
                return true;
            }
        }

        pad = "";
        return false;
    }

    private void SetConfig(string key, FriendsInputConfigure.Type type)
    {
        SelectableKeyConfig selected = null;
        SelectableKeyConfig duplicated = null;

        // Finds the selected configurable entry and the first configurable entry that already
        // holds the key.
        foreach(SelectableKeyConfig item in items) {
            if (!item.IsConfigurable) {
                continue;
            }

            if (selected == null && item.IsSelected) {
                selected = item;
            }
            
            if (duplicated == null && item.GetKey(type) == key) {
                duplicated = item;
            }
        }

        if (selected == null) {
            return;
        }

        // Swaps bindings: if the selected entry has z and another has x, pressing x gives the
        // other entry z and the selected entry x.
        if (duplicated != null) {
            duplicated.SetKey(type, selected.GetKey(type));
        }
        selected.SetKey(type, key);
        SoundPlayer.RingSE("cursor");

        // Saves only when the configuration reports a change, and records whether the pad was the
        // device used.
        if (FriendsInput.config.isDirty) {
            FriendsInput.config.Save();
            SystemSaveData.UseGamepad = (type == FriendsInputConfigure.Type.Pad);
            SystemSaveData.Save();
        }
    }
}
