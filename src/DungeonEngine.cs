using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ダンジョンシーンの制御。フロアを組み立ててターンを回し、窓口(ctrl, ui, se ...)を公開する。
/// The statics are set in Awake and cleared in OnDestroy, so they are null outside the scene.
/// </summary>
public partial class DungeonEngine : MonoBehaviour
{
	public static DungeonController ctrl;
	public static DungeonUI ui;
	public static DungeonSE se;
	public static DungeonThrowing throwing;
	public static DungeonWarp warp;
	public static DungeonNavi navi;
	public static DungeonRouter router;

	[SerializeField] private Field field = default;
	[SerializeField] private TileFactory tileFactory = default;
	[SerializeField] private FriendsFenec fenec = default;
	[SerializeField] private FriendsAraisan araisan = default;
	[SerializeField] private CharaCamera charaCamera = default;
	[SerializeField] private DungeonEnvironment environment = default;
	[SerializeField] private DungeonHudController hudController = default;
	[SerializeField] private EventPlayer eventPlayer = default;
	[SerializeField] private EventSkipIndicator skipIndicator = default;
	[SerializeField] private StartCaller startCaller = default;

	const int kThinkRetryMax = 10;
	BalloonLayer balloons;

	void Awake()
	{
		ctrl = new DungeonController(this);
		ui = new DungeonUI(this);
		se = new DungeonSE(this);
		throwing = new DungeonThrowing(this);
		warp = new DungeonWarp(this);
		navi = new DungeonNavi(this);
		router = new DungeonRouter(this);
	}

	void OnDestroy()
	{
		if (balloons)
		{
			balloons.UnregisterEar(fenec.Ear);
			balloons.UnregisterEar(araisan.Ear);
		}
		// The next floor's engine may already have taken the slots.
		if (ctrl == null || ctrl.engine != this) return;
		ctrl = null;
		ui = null;
		se = null;
		throwing = null;
		warp = null;
		navi = null;
		router = null;
	}

	void Start()
	{
		StartCoroutine(Run());
	}

	IEnumerator Run()
	{
		// A resumed floor was saved after the scene of its turn had played.
		bool resume = FriendsData.Turn >= 0;
		yield return SetupFloor(resume);
		yield return RunTurns(resume);
	}

	void Update()
	{
		skipIndicator.IsSkippable = eventPlayer.IsSkippable;
		if (skipIndicator.IsSkipFired)
		{
			eventPlayer.Skip();
		}
	}

	void LateUpdate()
	{
		if (ctrl.lightMap == null) return;
		charaCamera.UpdatePos();
		ctrl.UpdateLights(charaCamera);
	}

	/// <summary>
	/// Builds the floor of FriendsData: a saved turn of 0 or more resumes it where it was saved,
	/// -1 is a fresh floor that the popper fills and the friends drop into.
	/// </summary>
	IEnumerator SetupFloor(bool resume)
	{
		var level = FriendsData.CurrentLevel;
		var data = FriendsData.CurrentField;
		var main = ctrl.GetMainChara();
		var partner = ctrl.GetPartnerChara(main);
		main.gameObject.AddComponent<InputBrain>();
		partner.gameObject.AddComponent<PartnerBrain>();

		field.Generate(data);
		field.BuildSprites(tileFactory);
		ctrl.lightMap = new LightMap(field.rows, field.columns, FriendsApp.maxQposHeight + 1, FriendsData.Light);
		ctrl.knownMap = new KnownMap(field.rows, field.columns);
		fenec.SetKnownMap(ctrl.knownMap);
		araisan.SetKnownMap(ctrl.knownMap);

		FriendsData.Restore(fenec, araisan);
		if (resume)
		{
			FriendsData.RestoreKnownMap(ctrl.knownMap);
		}
		ctrl.charas.Add(fenec);
		ctrl.charas.Add(araisan);
		// The friends hear what is said in the scene's balloons.
		balloons = BalloonLayer.Instance;
		balloons.RegisterEar(fenec.Ear);
		balloons.RegisterEar(araisan.Ear);

		bool pop = !resume && level.option.pop;
		ctrl.popper = new DungeonPopper(data, FriendsData.PopRecipe);
		ctrl.popper.PutObjects(data, fenec, araisan, pop, FriendsData.Mode.IsAraisan());
		if (pop)
		{
			FriendsData.IsCellienRoom = ctrl.popper.TryPopHouse(level.option.house, FriendsData.DownByFall);
		}
		// 上に残った相方・落ちた相方は見せない
		if (partner.IsFarAway)
		{
			partner.Fade(false);
		}

		environment.SetAir(FriendsData.Light, FriendsData.Level);
		if (!string.IsNullOrEmpty(level.bgm))
		{
			environment.MainBGM = level.bgm;
		}
		environment.StartBGM();
		charaCamera.Follow(main.gameObject);
		hudController.SetTargetChara(main);
		hudController.SetDepth(FriendsData.Depth);
		hudController.Show(true, true);
		eventPlayer.Initialize(level.events, charaCamera);
		eventPlayer.Prepare(FriendsData.Turn);

		yield return startCaller.Play(FriendsData.Depth);

		if (!resume)
		{
			// PutFriendsChara leaves new arrivals 32 above the floor.
			foreach (var chara in new PlayerChara[] { fenec, araisan })
			{
				if (!chara.IsFarAway && !chara.IsLifted())
				{
					chara.ActionCoroutine(chara.FallPop());
				}
			}
			yield return WaitIdle();
			FriendsData.SetTurn(0);
		}
	}

	/// <summary>
	/// One loop is one turn: events of the turn, a late partner's drop, the save, the main's choice
	/// and then everyone else (twice, for double speed), and the end of turn.
	/// </summary>
	IEnumerator RunTurns(bool resume)
	{
		while (true)
		{
			if (!resume)
			{
				eventPlayer.OnStartTurn(FriendsData.Turn);
			}
			resume = false;
			yield return WaitReady();
			yield return JoinPartner();
			SaveRun();

			yield return ThinkAll(false);
			yield return ThinkAll(true);
			yield return EndTurn();

			var main = ctrl.GetMainChara();
			var partner = ctrl.GetPartnerChara(main);
			if (main.IsKnockDown && (partner.IsKnockDown || partner.IsFarAway))
			{
				ui.NotifyAsync(partner.IsFarAway ? NoticeType.AloneOver : NoticeType.GameOver, main);
				yield return new WaitForSeconds(2f);
				navi.GiveUp();
				yield break;
			}
		}
	}

	/// <summary>
	/// Holds the turn while an overlay has disabled the engine, a scene plays or the floor is left.
	/// </summary>
	IEnumerator WaitReady()
	{
		while (!enabled || eventPlayer.IsPlaying || navi.IsLeaving)
		{
			yield return null;
		}
	}

	IEnumerator WaitIdle()
	{
		yield return new WaitUntil(() => ctrl.PhaseTimer.IsIdling && ctrl.charas.TrueForAll(c => !c || c.IsIdling));
	}

	bool Think(ThinkingChara chara, bool isDoubleTurn)
	{
		// A disabled character has been beaten or cleaned away.
		if (!chara || !chara.enabled) return true;
		chara.Eye.Clear();
		return chara.Thinking(isDoubleTurn);
	}

	/// <summary>
	/// The main character chooses first; then the partner and the enemies think side by side, each
	/// command waiting on the phase timer or its target as it needs.
	/// </summary>
	IEnumerator ThinkAll(bool isDoubleTurn)
	{
		var main = ctrl.GetMainChara();
		while (!Think(main, isDoubleTurn))
		{
			hudController.TryRefreshCommandHelps(main);
			yield return null;
			yield return WaitReady();
		}
		hudController.SetActiveCommand(main.LastCommand);

		var others = ctrl.charas.FindAll(c => c != main);
		var retries = new Dictionary<ThinkingChara, int>();
		while (true)
		{
			// A brain that keeps choosing what costs no turn (a blocked walk only turns in place)
			// is told to stay.
			others.RemoveAll(c =>
			{
				retries.TryGetValue(c, out var n);
				retries[c] = c.IsIdling ? n + 1 : n;
				if (n == kThinkRetryMax && c) c.Brain.StayOrder();
				return Think(c, isDoubleTurn);
			});
			if (others.Count == 0) break;
			yield return null;
			yield return WaitReady();
		}
		yield return WaitIdle();
		foreach (var chara in ctrl.charas)
		{
			if (chara) chara.ResetCommand();
		}
	}

	IEnumerator EndTurn()
	{
		yield return WaitReady();
		var busy = new List<ITurnEndUpdater>();
		foreach (var updater in ctrl.GetUpdaters())
		{
			if (updater.OnEndTurn()) busy.Add(updater);
		}
		foreach (var chara in ctrl.charas.ToArray())
		{
			if (chara is EnemyChara && !chara.enabled)
			{
				ctrl.RemoveObject(chara);
			}
			else if (chara)
			{
				chara.RepairStatusTurn();
			}
		}
		fenec.FadeKnown();
		if (FriendsData.CurrentLevel.option.pop)
		{
			ctrl.PopRandomEnemy(false);
		}
		FriendsData.SetTurn(FriendsData.Turn + 1);
		FriendsData.AddTotalTurn();

		yield return new WaitUntil(() => busy.TrueForAll(u => !(u is Component o) || !o || o.GetComponentInParent<QuarterObject>().IsIdling));
		yield return WaitIdle();
	}

	/// <summary>
	/// A partner left above drops in beside the main character once fallJoinTurn is reached.
	/// </summary>
	IEnumerator JoinPartner()
	{
		var main = ctrl.GetMainChara();
		var partner = ctrl.GetPartnerChara(main);
		if (!partner.IsStayAbove || FriendsData.Turn < FriendsApp.fallJoinTurn || main.IsFarAway) yield break;

		bool put = false;
		foreach (var dir in main.Dir.EachDir())
		{
			if (main.IsAttackableDirection(main, dir) && ctrl.TryPut(partner, main.R + dir.R(), main.C + dir.C(), true))
			{
				put = true;
				break;
			}
		}
		if (!put && !ctrl.popper.TryRandomPut(partner, true)) yield break;

		partner.ActionCoroutine(JoinFallReaction.Instance.Fire(partner, main));
		yield return WaitIdle();
	}

	/// <summary>
	/// The run is saved at each turn start: the floor with everything on it, the turn, both friends
	/// and the map memory, with the system data's known lists, so that Continue resumes here.
	/// </summary>
	void SaveRun()
	{
		FriendsData.SetField(ctrl.MakeFieldData(), FriendsData.CurrentEnv);
		FriendsData.SaveCharaData(fenec, araisan);
		FriendsData.SaveKnownMap(ctrl.knownMap);
		FriendsData.SaveItemDictionary();
		FriendsData.Save();
		SystemSaveData.Save();
	}

	/// <summary>
	/// シーン遷移の窓口
	/// </summary>
	public class DungeonNavi
	{
		readonly DungeonEngine engine;

		internal bool IsLeaving { get; private set; }

		public DungeonNavi(DungeonEngine engine)
		{
			this.engine = engine;
		}

		public void GoNext()
		{
			if (IsLeaving) return;
			IsLeaving = true;
			FriendsNavi.GoNext(engine.fenec, engine.araisan);
			// 体験版の区切りでは GameOverScene へ進むので、続きは残さない
			if (FriendsNavi.CurrentSceneName == FriendsScenes.GameOverScene)
			{
				FriendsData.ClearSave();
			}
		}

		public void GoToEnging()
		{
			if (IsLeaving) return;
			IsLeaving = true;
			FriendsNavi.GoToEnding(engine.fenec, engine.araisan);
		}

		public void GiveUp()
		{
			if (IsLeaving) return;
			IsLeaving = true;
			FriendsData.ClearSave();
			FriendsNavi.OverGame();
		}

		public void BreakGame()
		{
			GiveUp();
		}

		/// <summary>
		/// The run is over: its save is cleared, and with needsUpdate the known lists are written.
		/// </summary>
		public void GoToResult(bool needsUpdate)
		{
			IsLeaving = true;
			if (needsUpdate)
			{
				SystemSaveData.Save();
			}
			FriendsData.ClearSave();
			engine.StartCoroutine(Overlay.Pop("ResultMenu", engine));
		}

		public void GoToTitle()
		{
			FriendsData.ClearSave();
			FriendsNavi.BackToTitle();
		}
	}
}
