using UnityEngine;

using UnityEngine.UI;

public class HudInfo : MonoBehaviour
{
    [SerializeField, Multiline] private string depthFormat = "{0}";

    [SerializeField] private Text depthLabel;

    public void SetDepth(int depth)
    {
        // "N0" inserts group separators for the current culture, so a depth of 1234 becomes
        // "1,234" under a culture that uses commas before it is put into depthFormat.
        depthLabel.text = string.Format(depthFormat, depth.ToString("N0"));
    }
}
