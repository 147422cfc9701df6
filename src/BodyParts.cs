/*
 * Body sprite whose material receives a character ID shifted left by one bit (3 becomes 6), and a
 * self-light value of 0.5 or 0.
 */
using UnityEngine;

public class BodyParts : SpriteParts, IHaveCharaId {

    [SerializeField]
    protected FriendsApp.ZOffsetOrder order = FriendsApp.ZOffsetOrder.CharaBody;

    protected override bool IsFloatable { get => true; }
    protected override FriendsApp.ZOffsetOrder PartsOrder { get => order; }

    public void SetCharaID(int id) {
        Sprite.material.SetInt("_CharaID", id << 1);
    }

    public void SetOverLight(bool shine) {
        Sprite.material.SetFloat("_SelfLight", shine ? 0.5f : 0f);
    }
}
