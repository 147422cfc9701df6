/*
 * Holds animator controllers for enemy kinds in named public fields and looks one up by name
 * through reflection. A name string must match a field name exactly, including case.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class EnemySpriteBundle : MonoBehaviour
{
    [Header("enemy")]
    public RuntimeAnimatorController Bomb;
    public RuntimeAnimatorController Copy;
    public RuntimeAnimatorController Copy2;
    public RuntimeAnimatorController Dirty;
    public RuntimeAnimatorController Dragon;
    public RuntimeAnimatorController Drop;
    public RuntimeAnimatorController Feather;
    public RuntimeAnimatorController Fish;
    public RuntimeAnimatorController Ghost;
    public RuntimeAnimatorController Heavy;
    public RuntimeAnimatorController Lamp;
    public RuntimeAnimatorController Pitcher;
    public RuntimeAnimatorController Push;
    public RuntimeAnimatorController Status;
    public RuntimeAnimatorController Tackle;
    public RuntimeAnimatorController Zako;

    [Header("boss")]
    public RuntimeAnimatorController CopyKing;

    public bool TryGetAnimatorController(string enemyName, out RuntimeAnimatorController controller)
    {
        // Type.GetField without binding flags finds only public fields. An unknown name gives
        // null, and an unassigned field or one of another type fails the cast, so in each of these
        // cases the method returns false.
        var c = typeof(EnemySpriteBundle).GetField(enemyName)?.GetValue(this);
        controller = c as RuntimeAnimatorController;

        return controller != null;
    }
}
