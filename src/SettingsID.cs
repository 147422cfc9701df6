/*
 * Identifiers for settings: audio, controls, display, message speed and save deletion.
 */
using UnityEngine;

public enum SettingsID {
    BGM,
    SE,
    UpDirection,
    UseHelp,
    ShowKeyBind,
    WindowRatio,
    MessageSpeed,
    SaveDelete,
}
