/*
 * Data-only component holding a light's height offset and radius. It requires a QuarterObject on
 * the same GameObject.
 */
using UnityEngine;

[RequireComponent(typeof(QuarterObject))]
public class DungeonLight : MonoBehaviour
{
    public float offsetHeight;
    public float radius = 1;
}
