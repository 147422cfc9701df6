/*
 * Masks a character's sprite at the water line. Soak pins it to y 18 and a z in front by the
 * SoakMask offset, stretches its height by rate, and deactivates it when rate is 0 or below.
 */
using UnityEngine;

/// <summary>
/// 水面マスク
/// </summary>
public class SoakMaskParts : MonoBehaviour, IHaveCharaId
{
	public bool IsSoaked { get; private set; }

	public void SetCharaID(int id)
	{
		// The id is shifted left one bit, so 5 is written as 10.
		GetComponent<SpriteRenderer>().material.SetInt("_CharaID", id << 1);
	}
	public void Soak(float rate)
	{
		var pos = transform.localPosition;
		pos.y = 18f;

		pos.z = -(1 + FriendsApp.ToOffsetZ(FriendsApp.ZOffsetOrder.SoakMask, FriendsApp.ZOffsetOrder.Unknown));
		transform.localPosition = pos;
		var scale = transform.localScale;
		scale.y = rate;
		transform.localScale = scale;
		IsSoaked = rate > 0;
		gameObject.SetActive(IsSoaked);
	}
}
