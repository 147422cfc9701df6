/*
 * Base for help list entries, which are told through Switch whether they are selected.
 */
using UnityEngine;

public abstract class HelpItemSwitcher : MonoBehaviour
{
    public abstract void Switch(bool isSelected);
}
