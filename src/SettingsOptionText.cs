/*
 * Marks a Text as one choice of a settings row; key is the value that choice stands for.
 */
using UnityEngine;

[RequireComponent(typeof(UnityEngine.UI.Text))]
public class SettingsOptionText : MonoBehaviour
{
    public string key;
}
