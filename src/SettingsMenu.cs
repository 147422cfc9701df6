/*
 * Ties the option rows of the settings screen to SystemSaveData. Start moves every row to its
 * saved value and selects the first row found. Each change then comes through OnValueChanged,
 * which writes the row's value back, applies it where needed and saves. Cancel closes the overlay
 * holding this menu, and OpenKeyConfig opens the key config scene as another overlay, during which
 * Overlay.Pop keeps this menu disabled.
 */
using UnityEngine;

public class SettingsMenu : MonoBehaviour
{
    void Start()
    {
        var optionItems = GetComponentsInChildren<SettingsOptionItem>();
        var firstSelected = false;
        foreach (var item in optionItems)
        {
            switch (item.id)
            {
                case SettingsID.BGM:
                    // The overload used follows the property's type. Volumes are floats, so their
                    // row keys must be written with one decimal, e.g. "0.5".
                    item.SelectOptionByValue(SystemSaveData.BgmVolume);
                    break;

                case SettingsID.SE:
                    item.SelectOptionByValue(SystemSaveData.SeVolume);
                    break;

                case SettingsID.UpDirection:
                    item.SelectOptionByValue(SystemSaveData.UpDirection);
                    break;

                case SettingsID.UseHelp:
                    item.SelectOptionByValue(SystemSaveData.UseHelp);
                    break;

                case SettingsID.ShowKeyBind:
                    item.SelectOptionByValue(SystemSaveData.ShowKeyBind);
                    break;

                case SettingsID.WindowRatio:
                    item.SelectOptionByValue(SystemSaveData.WindowRatio);
                    break;

                case SettingsID.MessageSpeed:
                    item.SelectOptionByValue(SystemSaveData.MessageSpeed);
                    break;

                case SettingsID.SaveDelete:
                    item.SelectOptionByValue(SystemSaveData.SaveDelete);
                    break;
            }

            // Only the first row in hierarchy order gets focus, whatever its id.
            if (!firstSelected)
            {
                item.Select();
                firstSelected = true;
            }
        }
    }

    void Update()
    {
        if (FriendsInput.IsDown(FButton.Cancel))
        {
            SoundPlayer.RingSE("cancel", 1.0f, 0.0f);
            Overlay.CloseInvolvedOverlay(gameObject);
        }
    }

    public void OnValueChanged(SettingsOptionItem item)
    {
        switch (item.id)
        {
            case SettingsID.BGM:
                SystemSaveData.BgmVolume = item.GetSelectedFloat();
                break;

            case SettingsID.SE:
                SystemSaveData.SeVolume = item.GetSelectedFloat();
                break;

            case SettingsID.UpDirection:
                var upDir = item.GetSelectedString();
                // The key is parsed into a Direction without regard to case; a key that matches no
                // name makes Enum.Parse throw before anything is saved.
                FriendsInput.config.UpDirection = (Direction)System.Enum.Parse(typeof(Direction), upDir, true);
                FriendsInput.config.Save();
                SystemSaveData.UpDirection = upDir;
                break;

            case SettingsID.UseHelp:
                SystemSaveData.UseHelp = item.GetSelectedInt();
                break;

            case SettingsID.ShowKeyBind:
                SystemSaveData.ShowKeyBind = item.GetSelectedBool();
                break;

            case SettingsID.WindowRatio:
                var ratio = item.GetSelectedInt();
                FriendsApp.SetWindowSize(ratio);
                SystemSaveData.WindowRatio = ratio;
                break;

            case SettingsID.MessageSpeed:
                SystemSaveData.MessageSpeed = item.GetSelectedInt();
                break;

            case SettingsID.SaveDelete:
                SystemSaveData.SaveDelete = item.GetSelectedBool();
                break;
        }

        // Saves after every call, including for ids that no case handles.
        SystemSaveData.Save();
    }

    public void OpenKeyConfig()
    {
        StartCoroutine(Overlay.Pop("KeyConfigMenu", this));
    }
}
