/*
 * Hidden mine that holds an item stored as JSON and gives off a faint sandstar sparkle. It is
 * never marked found, and only a null founder triggers a burst.
 */
using UnityEngine;

/// <summary>
/// 返しミネ
/// </summary>
[RequireComponent(typeof(SandstarGenerator))]
public class TrapMineItem : TrapObject, IMineTrap {

    private SandstarGenerator generator;

    /// <summary>
    /// Deserializes strInfo on every read, so each access returns a new Item.
    /// </summary>
    public Item MinedItem { get => JsonUtility.FromJson<Item>(Trap.strInfo); }

    void Start() {
        generator = GetComponent<SandstarGenerator>();

        generator.SetParameters(.001f, 2, 0.2f, SandstarSize.Small, FriendsUtil.RandRatio());
        generator.RandomPopRate = 0.1f;
        generator.enabled = true;
    }

    public override bool OnBeFound(ThinkingChara founder) {
        if (founder == null) {
            generator.Generate(1f);
        }
        // この罠は発見されない
        return false;
    }
}
