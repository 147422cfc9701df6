/*
 * Shows a held item half a cell out in the parent's facing direction, using front or back draw
 * order according to that direction.
 */
using UnityEngine;

/// <summary>
/// 使用中アイテム表示
/// </summary>
public class UsingParts : BodyParts
{
	protected Direction Dir { get { return GetComponentInParent<QuarterObject>().Dir; } }
	protected override FriendsApp.ZOffsetOrder PartsOrder { get { return Dir.IsFront() ? FriendsApp.ZOffsetOrder.FrontUse : FriendsApp.ZOffsetOrder.BackUse; } }

	ChangeDetector<int> posDetector = new ChangeDetector<int>(-1);
	protected override bool IsParentDirty(QuarterObject parent)
	{
		// Recomputes only when the parent's Dir changes. The starting value of -1 differs from any
		// Dir value cast to int that is not negative.
		return posDetector.Update((int)parent.Dir);
	}

	protected override void AdjustPos(float r = 0, float c = 0, float h = 0f)
	{
		var dir = Dir;
		// Ignores its r, c and h arguments and uses height 1. A direction with R 1 and C 0 puts
		// the item at row 0.5, and z comes straight from ToXYZ.
		var pos = FriendsApp.ToXYZ((dir.R() * 0.5f) + fadeR, (dir.C() * 0.5f) + fadeC, 1, PartsOrder);
		pos.y += 10;
		if (IsFloatable)
		{
			pos.z -= 1;
		}

		transform.localPosition = pos;
	}
}
