/*
 * Draws a round shadow at the height of the tile under its parent and fades it with distance above
 * that tile. It recomputes only when the parent's posQ changes, rounding x and y to pick the tile.
 * It hides itself when the tile height is not positive, is above the parent, or the tile is water.
 */
using UnityEngine;

/// <summary>
/// キャラの足元に表示される丸影
/// </summary>
public class ShadowParts : SpriteParts
{
	protected override bool IsFloatable { get { return true; } }
	protected override FriendsApp.ZOffsetOrder PartsOrder { get { return FriendsApp.ZOffsetOrder.Shadow; } }

	ChangeDetector<Vector3> posDetector = new ChangeDetector<Vector3>(new Vector3(-1, -1, -1));

	protected override void UpdateImpl(QuarterObject parent, PartsRenderContext context)
	{
		Vector3 parent_pos = parent.posQ;
		int r = Mathf.RoundToInt(parent_pos.x);
		int c = Mathf.RoundToInt(parent_pos.y);
		Tile tile = DungeonEngine.ctrl.GetTile(r, c);
		// A missing tile counts as height 0, which the test below hides.
		var height = tile == null ? 0 : tile.height;

		// The offset is relative to the parent, so height - z moves the shadow down to the tile
		// surface.
		AdjustPos(0, 0, height - parent_pos.z);

		Color color = Sprite.color;

		// 影の濃さは0.76
		color.a = parent.ShawdowAlpha * fadeAlpha * 0.76f * (1f / Mathf.Max((parent_pos.z - height) - 2, 1));

		// 影の条件

		// 地面なら
		// 浮いてるなら
		// 水面なら
		if (height <= 0 || height > parent_pos.z || (tile != null && tile.Type.IsWater()))
		{
			color.a = 0f;
		}

		// 透明度を反映
		Sprite.color = color;
		// Records the colour as the last applied one without the base class fade, so the shadow
		// changes at once.
		ResetColor(color);
	}

	protected override bool IsParentDirty(QuarterObject parent)
	{
		return posDetector.Update(parent.posQ);
	}
}
