/*
 * Draws a trap sprite at Trap depth and writes the character id, shifted left one bit, into its
 * material.
 */
using UnityEngine;

/// <summary>
/// トラップ表示
/// </summary>
public class TrapParts : SpriteParts, IHaveCharaId
{
	protected override FriendsApp.ZOffsetOrder PartsOrder { get { return FriendsApp.ZOffsetOrder.Trap; } }

	public void SetCharaID(int id)
	{
		Sprite.material.SetInt("_CharaID", id << 1);
	}
}
