using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class DungeonEngine
{
	/// <summary>
	/// 盤面(地形・キャラ・配置物)とターンの窓口。
	/// Each cell holds at most one character, one block and one lying object (item, trap or goal).
	/// </summary>
	public class DungeonController : IDungeonFielder
	{
		internal readonly DungeonEngine engine;
		internal readonly List<ThinkingChara> charas = new List<ThinkingChara>();
		internal LightMap lightMap;
		internal KnownMap knownMap;
		internal DungeonPopper popper;

		readonly ObjectMap<ActionChara> charaMap = new ObjectMap<ActionChara>();
		readonly ObjectMap<BlockObject> blockMap = new ObjectMap<BlockObject>();
		readonly ObjectMap<LyingObject> lyingMap = new ObjectMap<LyingObject>();
		readonly ReserveMap reserveMap = new ReserveMap();
		readonly List<ITurnEndUpdater> updaters = new List<ITurnEndUpdater>();
		readonly List<float> lights = new List<float>();

		public DungeonController(DungeonEngine engine)
		{
			this.engine = engine;
		}

		// Board

		public int Rows => engine.field.rows;
		public int Columns => engine.field.columns;

		public Tile GetTile(int r, int c)
		{
			if (r < 0 || c < 0 || r >= Rows || c >= Columns) return null;
			return engine.field.Tiles[r, c];
		}

		/// <summary>
		/// Off the board reads as 0, which is not enterable.
		/// </summary>
		public int GetHeight(int r, int c) => GetTile(r, c)?.height ?? 0;
		public float GetLighting(int r, int c) => lightMap.GetLighting(r, c, GetHeight(r, c));
		public ActionChara GetCharaAt(int r, int c) => charaMap.Get(r, c);
		public BlockObject GetBlockAt(int r, int c) => blockMap.Get(r, c);
		public LyingObject GetLyingAt(int r, int c) => lyingMap.Get(r, c);
		public IIdlingObject GetReserveAt(int r, int c) => reserveMap.Get(r, c);

		/// <summary>
		/// 潜っている: on a water cell, below the surface.
		/// </summary>
		public bool InWater(Vector3 posQ)
		{
			var tile = GetTile(Mathf.RoundToInt(posQ.x), Mathf.RoundToInt(posQ.y));
			return tile != null && tile.Type.IsWater() && posQ.z < tile.height + FriendsApp.waterHeightRate;
		}

		public bool IsFreeTile(int r, int c)
		{
			var h = GetHeight(r, c);
			return h > 0 && h < 32 && charaMap.Get(r, c) == null && blockMap.Get(r, c) == null && lyingMap.Get(r, c) == null;
		}

		public bool IsPuttable(ThinkingChara actor, int r, int c)
		{
			return GetTile(r, c) != null && CanPut(actor, r, c);
		}

		bool CanPut(QuarterObject obj, int r, int c)
		{
			var chara = charaMap.Get(r, c);
			var block = blockMap.Get(r, c);
			var lying = lyingMap.Get(r, c);
			if (obj is ActionChara) return (chara == null || chara == obj) && block == null;
			if (obj is BlockObject) return chara == null && lying == null && (block == null || block == obj);
			return block == null && (lying == null || lying == obj);
		}

		// Placement

		/// <summary>
		/// Puts obj on the floor of an enterable cell. withClear first frees the cell obj held.
		/// What a factory could not make is never put.
		/// </summary>
		public bool TryPut(QuarterObject obj, int r, int c, bool withClear = false)
		{
			var tile = GetTile(r, c);
			if (!obj || tile == null || tile.height <= 0 || tile.height >= 32 || !CanPut(obj, r, c)) return false;
			if (withClear)
			{
				ClearOccupy(obj);
			}
			obj.SetPosQ(r, c, tile.height);
			Occupy(obj, r, c);
			return true;
		}

		void Occupy(QuarterObject obj, int r, int c)
		{
			if (obj is ActionChara chara)
			{
				charaMap.Set(chara, r, c);
				if (chara is ThinkingChara thinker && !charas.Contains(thinker))
				{
					charas.Add(thinker);
				}
			}
			else if (obj is BlockObject block)
			{
				blockMap.Set(block, r, c);
			}
			else if (obj is LyingObject lying)
			{
				lyingMap.Set(lying, r, c);
			}
		}

		public void ClearOccupy(QuarterObject obj)
		{
			if (obj is ActionChara chara) charaMap.Clear(chara);
			else if (obj is BlockObject block) blockMap.Clear(block);
			else if (obj is LyingObject lying) lyingMap.Clear(lying);
		}

		/// <summary>
		/// Moves obj's hold to the destination before it walks there; false when another holds it.
		/// </summary>
		public bool ReserveMoveTarget(QuarterObject obj, int r, int c)
		{
			QuarterObject other;
			if (obj is ActionChara) other = charaMap.Get(r, c);
			else if (obj is BlockObject) other = blockMap.Get(r, c);
			else other = lyingMap.Get(r, c);
			if (other != null && other != obj) return false;

			ClearOccupy(obj);
			Occupy(obj, r, c);
			return true;
		}

		public void CleanAllReserve()
		{
			reserveMap.ClearAll();
		}

		/// <summary>
		/// Takes obj off the board; a busy object is deleted once it idles.
		/// </summary>
		public void RemoveObject(QuarterObject obj)
		{
			// DungeonPopper passes what a factory could not make, too.
			if (!obj) return;
			ClearOccupy(obj);
			if (obj is ThinkingChara thinker) charas.Remove(thinker);
			if (obj is ITurnEndUpdater updater) updaters.Remove(updater);
			if (obj.IsIdling)
			{
				Destroy(obj.gameObject);
			}
			else
			{
				obj.delayDelete = true;
			}
		}

		// Characters

		public PlayerChara GetMainChara() => FriendsData.Mode.IsFennec() ? (PlayerChara)engine.fenec : engine.araisan;
		public PlayerChara GetFenecChara() => engine.fenec;
		public PlayerChara GetAraisanChara() => engine.araisan;
		public PlayerChara GetPartnerChara(PlayerChara chara) => chara == engine.fenec ? (PlayerChara)engine.araisan : engine.fenec;
		public EnemyChara GetBossChara() => charas.Find(c => c is EnemyChara e && e.id.IsBoss()) as EnemyChara;
		public int GetCharaCount() => charaMap.Count;

		public void ForEachChara(Action<ActionChara> action)
		{
			foreach (var chara in charas.ToArray())
			{
				if (chara) action(chara);
			}
		}

		public EnemyChara PopRandomEnemy(bool force) => popper.PopRandomEnemy(force);
		public void SetEnemyPopRate(float rate) => popper.SetEnemyPopRate(rate);
		public Item MakeRandomItem() => popper.MakeRandomItem();

		public void RegisterUpdateObject(ITurnEndUpdater o)
		{
			if (!updaters.Contains(o)) updaters.Add(o);
		}

		public void UnregisterUpdateObject(ITurnEndUpdater o)
		{
			updaters.Remove(o);
		}

		/// <summary>
		/// The registered updaters still alive, then the two friends (their pockets count down).
		/// </summary>
		internal List<ITurnEndUpdater> GetUpdaters()
		{
			updaters.RemoveAll(u => u is UnityEngine.Object o && !o);
			var list = new List<ITurnEndUpdater>(updaters);
			list.Add(engine.fenec);
			list.Add(engine.araisan);
			return list;
		}

		// Turn

		public int Turn => FriendsData.Turn;
		public bool IsTurnOver => Turn >= FriendsApp.overTurn;
		public DungeonPhaseTimer PhaseTimer { get; } = new DungeonPhaseTimer();

		// Items, traps, goal and events

		/// <summary>
		/// Identifies the kind of item: its dummy name and secret go, and the library learns it.
		/// </summary>
		public void SetItemKnown(Item item)
		{
			item.secret = false;
			FriendsData.ItemDict?.SetKnown(item.id);
			SystemSaveData.SetItemKnown(item.id);
			ui.UpdateItemName();
		}

		public void SetItemKnown(PlayerChara player, Item item)
		{
			if (!item.IsSecret) return;
			SetItemKnown(item);
			ui.NotifyAsync(NoticeType.SetKnown, player, item.FullName());
		}

		public GoalObject GetGoalObject(bool onlyFound)
		{
			return lyingMap.Find(o => o is GoalObject g && (!onlyFound || g.Trap.found)) as GoalObject;
		}

		public void DiscoverAllTrap(ThinkingChara founder)
		{
			lyingMap.ForEach(o => (o as TrapObject)?.OnBeFound(founder));
		}

		public void UnbindTrap(ThinkingChara chara)
		{
			if (GetLyingAt(chara.R, chara.C) is TrapBind bind)
			{
				bind.Open(chara);
			}
			else
			{
				chara.IsBind = false;
			}
		}

		/// <summary>
		/// The character drops below the floor. The main character takes the floor down with it and
		/// leaves a standing partner above; a partner is gone until the next floor; an enemy is
		/// gone.
		/// </summary>
		public IEnumerator FallOut(ThinkingChara chara)
		{
			ClearOccupy(chara);
			chara.SetPosQ(null, null, FriendsApp.minQposHeight);
			chara.Fade(false);
			if (!(chara is PlayerChara player))
			{
				RemoveObject(chara);
				yield break;
			}

			player.Achieve(PlayerAchieve.Type.FallDown);
			var main = GetMainChara();
			if (player != main)
			{
				ui.NotifyAsync(NoticeType.FallDown, main, player.nickname);
				yield break;
			}

			var partner = GetPartnerChara(main);
			if (!partner.IsFarAway && !partner.IsLifted())
			{
				partner.Parameter.status |= CharaStatus.StayAbove;
			}
			yield return new WaitForSeconds(0.5f);
			navi.GoNext();
		}

		public IEnumerator FireEvent(string eventScript)
		{
			return engine.eventPlayer.StartInstantEvent(eventScript);
		}

		public void StartOutroEvent()
		{
			engine.eventPlayer.StartOutroEvent();
		}

		// Environment and camera

		public float GetEnvLight() => lightMap.GetEnvLight();

		public void SetEnvLight(float power)
		{
			lightMap.SetEnvLight(power);
			FriendsData.Light = power;
			engine.environment.SetAir(power, FriendsData.Level);
		}

		public void SetAir(DungeonEnvironment.SpecialAir air)
		{
			engine.environment.SetSpecialAir(air);
		}

		/// <summary>
		/// Pans to target at speed x and keeps following it.
		/// </summary>
		public IEnumerator MoveCamara(GameObject target, float x)
		{
			engine.charaCamera.Follow(target, x);
			yield return engine.charaCamera.WaitPan();
		}

		public void VibrateCamara(float sec, float power)
		{
			engine.charaCamera.Vibrate(sec, power);
		}

		// Engine side

		/// <summary>
		/// Bakes every light, marks what the friends' lights reach as known, then lights the objects
		/// and the tiles.
		/// </summary>
		internal void UpdateLights(CharaCamera cam)
		{
			lightMap.Clear();
			foreach (var obj in QuarterObject.AllObjects)
			{
				if (obj.TryGetHavingLight(out var radius, out var offset))
				{
					lightMap.BakeLight(obj.posQ, radius, offset, obj as IKnownMapper);
				}
			}
			foreach (var obj in QuarterObject.AllObjects)
			{
				obj.Lighting(lightMap.GetLighting(obj.R, obj.C, obj.H), cam.IsInFrame(obj.R, obj.C, obj.H, obj.H + 2));
			}
			var lights = this.lights;
			for (int r = 0; r < Rows; r++)
			{
				for (int c = 0; c < Columns; c++)
				{
					var tile = GetTile(r, c);
					lightMap.GetLightings(r, c, tile.MaxHeight, ref lights);
					tile.SetLightings(knownMap.GetKnown(r, c), ref lights);
				}
			}
		}

		/// <summary>
		/// The floor as it is now, everything on it placed where it stands, for the save.
		/// </summary>
		internal FieldData MakeFieldData()
		{
			var field = FriendsData.CurrentField;
			var data = new FieldData { columns = field.columns, heights = field.heights, types = field.types, metaTypes = field.metaTypes };
			if (field.metaTypes?.Length > 0)
			{
				// Dried water keeps its new meta.
				data.metaTypes = new MetaType[field.types.Length];
				for (int i = 0; i < Rows * Columns; i++)
				{
					data.metaTypes[i] = GetTile(i / Columns, i % Columns).meta;
				}
			}

			var traps = new List<TrapData>();
			var items = new List<ItemData>();
			var blocks = new List<BlockData>();
			var enemys = new List<EnemyData>();
			lyingMap.ForEach(o =>
			{
				if (o is TrapObject trap) traps.Add(new TrapData { data = trap.Trap, posQ = trap.posQ });
				else if (o is ItemObject item) items.Add(new ItemData { data = item.Item, posQ = item.posQ });
			});
			blockMap.ForEach(b => blocks.Add(new BlockData { data = b.Block, posQ = b.posQ }));
			charaMap.ForEach(o =>
			{
				if (o is EnemyChara e && e.enabled)
				{
					enemys.Add(new EnemyData { id = e.id, posQ = e.posQ, direction = e.Dir, parameter = e.Parameter, pattern = e.MovePattern, item = e.HandItem });
				}
			});
			data.traps = traps.ToArray();
			data.items = items.ToArray();
			data.blocks = blocks.ToArray();
			data.enemys = enemys.ToArray();
			return data;
		}
	}
}
