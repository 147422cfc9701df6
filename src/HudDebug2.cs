/*
 * Second singleton holding a debug flag and a Text reference; it has no behaviour here.
 */
using UnityEngine;

using UnityEngine.UI;

public class HudDebug2 : SingletonMonoBehaviour<HudDebug2>
{
    [SerializeField] private bool debug;
    [SerializeField] private Text text;
}
