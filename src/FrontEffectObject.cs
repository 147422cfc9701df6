/*
 * Empty marker component fetched from instances of the front prefab.
 */
using UnityEngine;

public class FrontEffectObject : MonoBehaviour
{
}
