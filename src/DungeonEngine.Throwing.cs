using System.Collections;
using UnityEngine;

public partial class DungeonEngine
{
	/// <summary>
	/// アイテムの投てき・落下
	/// The flying item is held Busy until it lies on the floor, so a mutex that holds it waits
	/// for the whole flight.
	/// </summary>
	public class DungeonThrowing
	{
		static readonly float kGravity = 0.02f;   // 高さ/frame^2
		static readonly float kSlide = 0.1f;      // マス/frame
		static readonly int kFlyFrame = 4;        // 1マス飛ぶのにかかるフレーム数
		static readonly int kRange = 10;          // まっすぐ投げた時の最大距離

		public DungeonThrowing(DungeonEngine engine)
		{
		}

		/// <summary>
		/// A free neighbour of (r,c), tried from dir round, that is not above height h.
		/// </summary>
		public Vector2Int? FindPuttablePos(int r, int c, int h, Direction dir)
		{
			foreach (var d in DirectionExt.EachDir(dir))
			{
				int nr = r + d.R(), nc = c + d.C();
				var nh = ctrl.GetHeight(nr, nc);
				if (nh <= h && ctrl.IsFreeTile(nr, nc))
				{
					return new Vector2Int(nr, nc);
				}
			}
			return null;
		}

		/// <summary>
		/// Lays the item on its cell, or on a free neighbour; with no room it is lost.
		/// owner: the item drops at the owner's feet instead of at its own position.
		/// </summary>
		public void DropItemObject(ItemObject obj, Direction dir, ThinkingChara owner = null)
		{
			var p = owner != null ? owner.posQ : obj.posQ;
			int r = Mathf.RoundToInt(p.x), c = Mathf.RoundToInt(p.y);
			if (ctrl.TryPut(obj, r, c)) return;

			var pos = FindPuttablePos(r, c, Mathf.RoundToInt(p.z), dir);
			if (pos == null || !ctrl.TryPut(obj, pos.Value.x, pos.Value.y))
			{
				Lose(obj);
			}
		}

		/// <summary>
		/// The item falls onto the cell it is over.
		/// f: how high it is tossed first (1 when thrown away, 0 when it just drops).
		/// b: it bounces once on landing (true where it springs off a tree or a trap).
		/// </summary>
		public IEnumerator FallItem(ItemObject obj, float f, Direction dir, ThinkingChara actor, bool b = false)
		{
			obj.Busy();
			yield return Drop(obj, obj.R, obj.C, f, dir, b);
			obj.Idle();
		}

		public IEnumerator FlyParabolic(ItemObject obj, Vector3 targetQ, ThinkingChara thrower)
		{
			obj.Busy();
			var src = obj.posQ;
			var dir = DirectionExt.FromRC(targetQ.x - src.x, targetQ.y - src.y);
			var dist = Mathf.Max(Mathf.Abs(targetQ.x - src.x) + Mathf.Abs(targetQ.y - src.y), 1f);
			// The arc rises higher the farther it goes; top keeps the highest point for the damage.
			var arc = 1f + dist / 2;
			var top = src.z;
			float t = 0;
			while (t < 1)
			{
				t = Mathf.MoveTowards(t, 1, FriendsUtil.CalmDt(kFlyFrame) / dist);
				var p = Vector3.Lerp(src, targetQ, t);
				p.z += 4 * arc * t * (1 - t);
				top = Mathf.Max(top, p.z);
				obj.SetPosQ(p);
				yield return null;
			}

			int r = Mathf.RoundToInt(targetQ.x), c = Mathf.RoundToInt(targetQ.y);
			var chara = ctrl.GetCharaAt(r, c) as ThinkingChara;
			bool spent = false;
			if (chara != null && chara != thrower && targetQ.z >= chara.H && targetQ.z - chara.H < 2)
			{
				spent = Hit(obj, chara, thrower, dir, top - targetQ.z);
			}
			if (spent) Lose(obj);
			else yield return Drop(obj, r, c, 0, dir, false);
			obj.Idle();
		}

		public IEnumerator FlyStraight(ItemObject obj, Direction dir, ThinkingChara thrower)
		{
			obj.Busy();
			var h = obj.posQ.z;
			int r = Mathf.RoundToInt(obj.posQ.x), c = Mathf.RoundToInt(obj.posQ.y);
			ThinkingChara target = null;
			for (int i = 0; i < kRange; i++)
			{
				int nr = r + dir.R(), nc = c + dir.C();
				var tile = ctrl.GetTile(nr, nc);
				var chara = ctrl.GetCharaAt(nr, nc) as ThinkingChara;
				// A character whose body is at the item's height is hit; one far below is flown over.
				if (tile && tile.height <= h && chara && h - chara.H < 2)
				{
					target = chara;
				}
				// Walls, higher steps, blocks and characters stop the item at the edge of its cell.
				if (target || !tile || tile.height > h || ctrl.GetBlockAt(nr, nc))
				{
					yield return Move(obj, new Vector3(r + dir.R() * 0.5f, c + dir.C() * 0.5f, h));
					break;
				}
				r = nr;
				c = nc;
				yield return Move(obj, new Vector3(r, c, h));
			}

			// A hit item falls back in front of the target.
			if (target && Hit(obj, target, thrower, dir, Mathf.Max(0, h - target.H - 1)))
			{
				Lose(obj);
			}
			else
			{
				yield return Drop(obj, r, c, 0, dir, false);
			}
			obj.Idle();
		}

		/// <summary>
		/// Returns true when the item is spent: food is eaten and a magic ball works on a hit;
		/// anything else, or a miss, falls down.
		/// </summary>
		bool Hit(ItemObject obj, ThinkingChara target, ThinkingChara thrower, Direction dir, float downHeight)
		{
			var item = obj.Item;
			var damage = DungeonCalculator.EvalItemDamage(item, downHeight, thrower, target);
			target.Receive(damage, dir);
			thrower.AchieveThrow(target);
			if (damage.attr == Damage.Attribute.miss) return false;

			target.AchieveHitItem(item.id);
			return item.id.IsEatable() || item.id.IsMagicBall();
		}

		IEnumerator Move(ItemObject obj, Vector3 dst)
		{
			var p = obj.posQ;
			while (p != dst)
			{
				p = Vector3.MoveTowards(p, dst, FriendsUtil.CalmDt(kFlyFrame));
				obj.SetPosQ(p);
				yield return null;
			}
		}

		/// <summary>
		/// Falls onto (r,c) and lies there, or on a neighbour. Over a wall it drops back one cell
		/// toward where it came from; into the abyss it is lost.
		/// </summary>
		IEnumerator Drop(ItemObject obj, int r, int c, float toss, Direction dir, bool bounce)
		{
			var tile = ctrl.GetTile(r, c);
			if (!tile || tile.height > obj.posQ.z)
			{
				r -= dir.R();
				c -= dir.C();
			}
			var ground = ctrl.GetHeight(r, c);
			if (ground <= 0)
			{
				yield return Arc(obj, r, c, -3, toss);
				Lose(obj);
				yield break;
			}

			yield return Arc(obj, r, c, ground, toss);
			if (bounce)
			{
				yield return Arc(obj, r, c, ground, 0.5f);
			}
			if (!ctrl.TryPut(obj, r, c))
			{
				DropItemObject(obj, dir);
			}
		}

		IEnumerator Arc(ItemObject obj, int r, int c, float ground, float toss)
		{
			var p = obj.posQ;
			var vz = Mathf.Sqrt(2 * kGravity * toss);
			do
			{
				var dt = FriendsUtil.CalmDt(1);
				p.x = Mathf.MoveTowards(p.x, r, kSlide * dt);
				p.y = Mathf.MoveTowards(p.y, c, kSlide * dt);
				vz -= kGravity * dt;
				p.z = Mathf.Max(p.z + vz * dt, ground);
				obj.SetPosQ(p);
				yield return null;
			} while (p.z > ground || p.x != r || p.y != c);
		}

		/// <summary>
		/// A lost item hides at once; RemoveObject deletes it when nothing holds it busy any more.
		/// </summary>
		void Lose(ItemObject obj)
		{
			obj.Fade(false);
			ctrl.RemoveObject(obj);
		}
	}
}
