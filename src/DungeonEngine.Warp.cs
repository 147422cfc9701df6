using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class DungeonEngine
{
	/// <summary>
	/// ランダムワープ: 空へ飛んでいき、空いているマスへ落ちてくる
	/// </summary>
	public class DungeonWarp
	{
		static readonly float kSkyHeight = 12f;   // 飛んでいく高さ

		public DungeonWarp(DungeonEngine engine)
		{
		}

		public IEnumerator WarpRandomAsync(ThinkingChara target, CharaAction pose)
		{
			yield return RiseUp(target, pose);
			WarpRandom(target);
			yield return FallDown(target);
		}

		/// <summary>
		/// Puts the object on a random free cell at once; with no free cell it stays where it is.
		/// </summary>
		public void WarpRandom(QuarterObject obj)
		{
			var cells = new List<(int r, int c)>();
			for (int r = 0; r < ctrl.Rows; r++)
			{
				for (int c = 0; c < ctrl.Columns; c++)
				{
					if (ctrl.IsFreeTile(r, c)) cells.Add((r, c));
				}
			}
			if (cells.Count == 0) return;

			var cell = cells[FriendsUtil.Rand(0, cells.Count)];
			ctrl.TryPut(obj, cell.r, cell.c, true);
		}

		/// <summary>
		/// Characters on their own feet and items fly up out of sight; carried characters,
		/// blocks, traps and effects stay (null).
		/// </summary>
		public IEnumerator RiseUp(QuarterObject obj, CharaAction pose)
		{
			var chara = obj as ActionChara;
			if (chara != null ? chara.IsLifted() : !(obj is ItemObject)) return null;
			return Rise(obj, chara, pose);
		}

		IEnumerator Rise(QuarterObject obj, ActionChara chara, CharaAction pose)
		{
			if (chara != null) chara.Action(pose);
			float h = obj.posQ.z, top = h + kSkyHeight, v = 0;
			while (h < top)
			{
				v += FriendsUtil.CalmDt(60);
				h = Mathf.MoveTowards(h, top, v);
				obj.SetPosQ(null, null, h);
				yield return null;
			}
			obj.Fade(false);
		}

		/// <summary>
		/// Drops the object from the sky onto its cell. Characters land as from a pop, without
		/// fall damage.
		/// </summary>
		public IEnumerator FallDown(QuarterObject obj)
		{
			float ground = ctrl.GetHeight(obj.R, obj.C);
			obj.SetPosQ(null, null, ground + kSkyHeight);
			obj.Fade(true);

			var chara = obj as ActionChara;
			if (chara != null)
			{
				yield return chara.FallPop(null, null, false);
				(chara as ThinkingChara)?.ResetPose();
				yield break;
			}

			float h = obj.posQ.z, v = 0;
			while (h > ground)
			{
				v += FriendsUtil.CalmDt(60);
				h = Mathf.MoveTowards(h, ground, v);
				obj.SetPosQ(null, null, h);
				yield return null;
			}
		}
	}
}
