/*
 * Singleton holding a debug flag and a Text reference; it has no behaviour here.
 */
using UnityEngine;

using UnityEngine.UI;

public class HudDebug : SingletonMonoBehaviour<HudDebug>
{
    [SerializeField] private bool debug;
    [SerializeField] private Text text;
}
