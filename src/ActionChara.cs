/*
 * Drives a grid character's body animator, its movement, its falls and its carrying of another
 * character. WalkAnimation, JumpAnimation and FallAnimation are coroutines that step the position
 * each frame with Mathf.MoveTowards at a rate taken from moveFrame. SetMoveSpeed, EventMode and
 * OnLighting recompute moveFrame. SetLiftOn links a carrier with the character it carries, and the
 * carrier's LateUpdate then keeps that character one level above it, facing the same way and
 * sharing its slide and fade. Subclasses react to arriving and landing by overriding
 * OnPosCompleted and OnFallCompleted.
 */
using UnityEngine;
using System.Collections;

public abstract class ActionChara : QuarterObject, IQuarterMovable
{
	/// <summary>
	/// Frames needed to cross one tile at the current speed, passed to FriendsUtil.Dt in every
	/// movement loop; UpdateMoveSpeed rewrites it.
	/// </summary>
	private int moveFrame = kMoveUnitFrame;
	private float moveRatio = 1;
	private bool eventMode;

	private float animationSpeed = 1;

	/// <summary>
	/// Shared constant: it is the parabola coefficient of the walk arc and a speed factor for
	/// jumping and falling.
	/// </summary>
	private static readonly float K = 4f;
	private static readonly int kMoveUnitFrame = 12; // 1マス移動にかかるフレーム数
	private static readonly float stepWait = 0.15f; // 着地後の停止時間

	public abstract int UpStep { get; }
	public abstract int DownStep { get; }
	public abstract MoveType MoveType { get; }
	public abstract float GetKnown(int r, int c); // 0:最低から100:完全知覚まで

	private CharaAnimator animator_body;
	private CharaAnimator AnimatorBody {
		get {
			// The body animator lives on a child object and is looked up once, on first use.
			if(animator_body == null) { animator_body = GetComponentInChildren<CharaAnimator>(); }
			return animator_body;
		}
	}
	protected void SetAnimatorController(RuntimeAnimatorController controller)
	{
		AnimatorBody.SetAnimatorController(controller);
	}

	public void Action(CharaAction action, bool skipAnimation = false)
	{
		AnimatorBody.Action(action, skipAnimation);
	}

	public IEnumerator ActionAsync(CharaAction action, float wait_sec = 0, CharaAnimator.EventListener listener = null)
	{
		AnimatorBody.listener = listener;
		yield return AnimatorBody.ActionAsync(action, wait_sec);
		AnimatorBody.listener = null;
	}

	public bool EventMode {
		get { return eventMode; }
		// Speeds are reset to 1 only when event mode turns on; turning it off leaves the speeds as
		// they are until OnLighting changes them.
		set {
			if(!eventMode) {
				if(value) {
					SetMoveSpeed(1);
					AnimatorBody.SetSpeed(1);
					AnimatorBody.SetWalkSpeedMode(CharaAnimator.WalkSpeed.Normal);
				}
			}
			eventMode = value;
			UpdateMoveSpeed();
		}
	}

	public void SetMoveSpeed(float ratio = 1f)
	{
		moveRatio = ratio;
		UpdateMoveSpeed();
	}

	/// <summary>
	/// Frames per tile are 12 divided by the ratio, halved again in event mode. For example, ratio
	/// 1 in event mode gives 12/0.5 = 24 frames, and ratio 10 gives ceil(1.2) = 2 frames.
	/// </summary>
	private void UpdateMoveSpeed()
	{
		var ratio = moveRatio;
		if(eventMode) { ratio /= 2; }
		moveFrame = Mathf.CeilToInt(kMoveUnitFrame / ratio);
	}

	public void Rotate(Direction dir)
	{
		AnimatorBody.Rotate(dir);
		Dir = dir;

		// A carried character turns together with its carrier.
		if(liftingChara != null) {
			liftingChara.Rotate(dir);
		}
	}

	protected virtual int headOffset { get { return 0; } }

	/// <summary>
	/// On the carrier: the character it is holding up.
	/// </summary>
	protected ActionChara liftingChara;
	/// <summary>
	/// On the carried character: the one holding it up. IsLifted tests this field.
	/// </summary>
	protected ActionChara liftedChara;

	/// <summary>
	/// Called on the carrier. It links both sides and places the carried character at once, with
	/// force set so its face is synced immediately.
	/// </summary>
	public void SetLiftOn(ActionChara chara)
	{
		liftingChara = chara;
		if(chara != null) {
			chara.liftedChara = this;
			chara.SynchronizeLiftedChara(this, true);
		}
	}

	/// <summary>
	/// Breaks both links, stops the released character and refreshes its lighting, then returns it
	/// to the caller; returns null if nothing was carried.
	/// </summary>
	protected ActionChara SetLiftOff()
	{
		var chara = liftingChara;
		liftingChara = null;
		if(chara != null) {
			chara.liftedChara = null;
			chara.Action(CharaAction.stop);
			chara.InvalidateLightCache();
		}
		return chara;
	}

	public bool IsLifted()
	{
		return liftedChara != null;
	}

	public ActionChara GetLiftedChara()
	{
		return liftedChara;
	}

	public ActionChara GetLiftingChara()
	{
		return liftingChara;
	}


	void LateUpdate()
	{
		// 持ち上がってるやつを持ち上げてるやつに同期させる
		if(liftingChara != null)
		{
			liftingChara.SynchronizeLiftedChara(this);
		}
	}

	/// <summary>
	/// Runs on the carried character, with the carrier as the argument. It is called every
	/// LateUpdate and once from SetLiftOn.
	/// </summary>
	private void SynchronizeLiftedChara(ActionChara lifting_chara, bool force = false)
	{
		Rotate(lifting_chara.Dir);

		var pos = lifting_chara.posQ;
		pos.z++;
		SetPosQ(pos);

		// While the carrier plays down but its pose has not yet reached sit or down, the down head
		// offset is used so the carried character does not hang at the standing height.
		var pose = lifting_chara.AnimatorBody.CurrentPose;
		// ダウン中に「掴む」するとたまに失神のポーズODに入る（ゲームオーバー）
		if(lifting_chara.AnimatorBody.CurrentAction == CharaAction.down
		&& pose != CharaAnimator.Pose.sit && pose != CharaAnimator.Pose.down) {
			pose = CharaAnimator.Pose.down;
		}
		int dx, dy;
		pose.GetHeadOffset(out dx, out dy);
		// The head offset shifts the sprite within the tile; dx is mirrored when the character
		// faces left.
		dy += lifting_chara.headOffset;
		var tr = transform.localPosition;
		tr.x += dx * (Dir.IsLeft() ? -1 : 1);
		tr.y += dy;
		transform.localPosition = tr;

		// 持ち上げ先にspeed系の変数を受け渡し
		var ac = lifting_chara.GetComponentInChildren<SpriteParts>();
		float slide_dir, slide_len;
		ac.GetSlideStep(out slide_dir, out slide_len);
		var fade_alpha = ac.GetFadeAlpha();
		// The slide and fade state is read from the carrier's first SpriteParts and copied to
		// every part, inactive ones included, so the pair slides and fades as one.
		var all_parts = GetComponentsInChildren<SpriteParts>(true);
		foreach(var parts in all_parts) {
			parts.SetSlideStep(slide_dir, slide_len);
			parts.SetFadeAlpha(fade_alpha);
		}

		// The single | evaluates both sides. The face follows the carrier's mood (damage, down or
		// sleep count as sad) only while this character plays a lifted action, or on the forced
		// first call.
		if(AnimatorBody.CurrentAction.IsLifted() | force) {
			SynchronizeFaceAction(lifting_chara.AnimatorBody.CurrentAction.IsSad());
		}

		InvalidateLightCache();
	}

	protected virtual void SynchronizeFaceAction(bool isSad)
	{
	}

	// 移動完了時アクション判定
	protected virtual IEnumerator OnPosCompleted(int r, int c)
	{
		return null;
	}

	public virtual int UpAttack { get { return 2; } }	// 上の階に対する攻撃判定値
	public virtual int DownAttack { get { return 2; } }	// 下に対する攻撃判定値
	public virtual bool IsDanger(Trap trap) { return false; }
	public virtual bool CanSoftLanding {
		get { return MoveType.HasFlag(global::MoveType.Fly); }
	}

	/// <summary>
	/// Moves one tile to dst_quater. Rises of more than one level are first jumped up to one level
	/// below the target. The last level up, or the first level down, is covered by an arc during
	/// the walk, and any larger drop ends in a fall. A non-null trigger is kept Busy for the whole
	/// move.
	/// </summary>
	public IEnumerator WalkAnimation(Vector3Int dst_quater, Damage trigger = null, CharaAction? pose = null)
	{
		trigger?.Busy();

		AnimatorBody.Action(pose ?? (trigger != null ? CharaAction.damagekeep : CharaAction.walk));
		var srcH = posQ.z;
		var srcQ = posQ;
		var dstQ = (Vector3)dst_quater;
		// For example, from z 2 to z 4 (2 < 3) a jump is needed, but from z 2 to z 3 the walk arc
		// alone is enough.
		var needsJump = (srcQ.z < dstQ.z-1);
		IIdlingObject srcRes = null;
		if(needsJump) {
			srcRes = DungeonEngine.ctrl.GetReserveAt(R, C);
			srcRes?.Busy();
		}
		var dstRes = DungeonEngine.ctrl.GetReserveAt(dst_quater.x, dst_quater.y);
		// Waits for whatever holds the destination reservation to go idle before moving.
		if(dstRes?.IsIdling == false) { yield return new WaitUntil(() => { return dstRes.IsIdling; }); }
		if(needsJump) {
			yield return JumpAnimation(srcQ.z, dstQ.z, -1);
			AnimatorBody.Action(CharaAction.walk);
		}
		srcRes?.Idle();

		float level = 0;
		// The arc is z = anchor - 4(level - 0.5)^2. Going up from 3 to 4, z is 3 at level 0 and
		// reaches 4 at level 0.5. Going down from 4, z stays at 4 until level 0.5 and reaches 3 at
		// level 1.
		var anchor_h = Mathf.Max(srcQ.z, dstQ.z);
		while(srcQ.x != dstQ.x || srcQ.y != dstQ.y) {
			srcQ.x = Mathf.MoveTowards(srcQ.x, dstQ.x, FriendsUtil.Dt(moveFrame));
			srcQ.y = Mathf.MoveTowards(srcQ.y, dstQ.y, FriendsUtil.Dt(moveFrame));
			level = Mathf.MoveTowards(level, 1, FriendsUtil.Dt(moveFrame));
			if((srcQ.z < dstQ.z && level < 0.5f) || (srcQ.z > dstQ.z && level > 0.5f)) {
				var x = level - 0.5f;
				srcQ.z = anchor_h - K * x * x;
			}
			SetPosQ(srcQ);
			if(srcQ.x == dstQ.x && srcQ.y == dstQ.y) { break; }
			yield return null;
		}

		// The arc drops only one level, so a deeper destination is still below the character here
		// and is reached by falling.
		if(posQ.z > dstQ.z)
		{
			yield return FallAnimation(posQ.z, dstQ.z, false, trigger?.attacker ?? SingletonBehaviour<DummayAttacker>.Instance);
		}
		// 落ちてなくても、目的地が水中だったら
		else if(srcH > dstQ.z)
		{
			// A one-level step down is treated as a fall of 1, which can still trigger the
			// subclass's landing reaction or the water splash.
			var ret = OnFallCompleted(1, trigger?.attacker ?? SingletonBehaviour<DummayAttacker>.Instance, (srcH >= 32), out var landing);
			if(ret != null) { yield return ret; }
			else if(landing) { RindLandingSe(false); }
		}
		// 最終地点に強制同期
		SetPosQ(dstQ);
		if(!eventMode) {
			var ret = OnPosCompleted(R, C);
			if(ret != null) { yield return ret; }
		}
		trigger?.Idle();
	}

	/// <summary>
	/// Crouches, then rises to dstH + dstOffset. The rise gets faster the more distance remains:
	/// with 3 levels to go, k = 4 * 2 = 8.
	/// </summary>
	private IEnumerator JumpAnimation(float srcH, float dstH, float dstOffset = 0)
	{
		if(srcH >= dstH + dstOffset) { yield break; }

		var wait = stepWait;
		// A faster move ratio shortens the crouch: ratio 2 gives 0.075 s.
		if(moveRatio > 1) { wait /= moveRatio; }
		yield return AnimatorBody.ActionAsync(CharaAction.sitkeep, wait);
		bool happy = false;
		if(dstH - srcH > 3) {
			AnimatorBody.Action(CharaAction.happy);
			happy = true;
		}
		while(srcH < dstH + dstOffset) {
			var k = K * (1 + (dstH + dstOffset - srcH) / 3f); // 上にあるほど上がる速度アップ
			srcH = Mathf.MoveTowards(srcH, dstH, FriendsUtil.Dt(moveFrame) * k);
			SetPosQ(null, null, srcH);
			if(happy && dstH - srcH <= 1) {
				AnimatorBody.Action(CharaAction.stop);
				happy = false;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Drops from the current height to the floor height of the current tile. If withWait is set,
	/// it stands up (unless knocked down) and pauses for half a second.
	/// </summary>
	public IEnumerator FallPop(IBattlable trigger = null, System.Action<float> landingAction = null, bool withWait = true)
	{
		var dstH = DungeonEngine.ctrl.GetHeight(R, C);
		var srcH = posQ.z;
		if(srcH <= dstH) { yield break; }
		yield return FallAnimation(srcH, dstH, true, trigger, landingAction);
		if(withWait) {
			var p = this as ICharaPhysical;
			if(p == null || !p.IsKnockDown) {
				AnimatorBody.Action(CharaAction.stop);
			}
			yield return new WaitForSeconds(0.5f);
		}
	}

	private IEnumerator FallAnimation(float srcH, float dstH, bool firstFall = false,
		IBattlable trigger = null, System.Action<float> landingAction = null)
	{
		AnimatorBody.Action(CharaAction.happy);

		// A negative floor height means there is no floor, so the sprites fade out as the
		// character drops below 0.
		SpriteParts[] fades = null; // 床すら無い場合は消えていく
		if(dstH < 0) {
			fades = GetComponentsInChildren<SpriteParts>();
		}

		var level = srcH;
		float fallSpeed = 0;
		// The fall speed scale is 0.5 for a first fall and 5.6 when dropping from another floor.
		var fallK = K * (firstFall ? 0.125f : 1.4f); // 別床から落ちる場合は高速に
		var rotate = firstFall && (trigger != null); // 敵の攻撃で落ちた時だけ回転する
		if(CanSoftLanding) { rotate = false; }

		if(rotate) { AnimatorBody.Action(CharaAction.damagekeep); }
		var prev_h = H;
		while(level > dstH) {
			// fallSpeed ramps up toward fallK and is added to each step, so the fall accelerates.
			fallSpeed = Mathf.MoveTowards(fallSpeed, fallK, FriendsUtil.Dt(moveFrame) / 2);
			level = Mathf.MoveTowards(level, dstH, FriendsUtil.Dt(moveFrame) * fallK + fallSpeed);
			SetPosQ(null, null, level);
			// A spinning fall turns the character once each time its integer height H changes.
			if(rotate && prev_h != H) {
				Rotate(Dir.Rot());
				prev_h = H;
			}
			if(level <= 0 && dstH < 0 && fades != null) {
				// The alpha goes from 1 at level 0 down to 0 at the floor: with dstH -4, level -2
				// gives (-4 + 2) / -4 = 0.5.
				var alpha = (dstH - level) / dstH;
				foreach(var p in fades) { p.SetFadeAlpha(alpha); }
			}
			yield return null;
		}
		if(level <= 0 && fades != null) { foreach(var p in fades) { p.SetFadeAlpha(0); } }

		var dH = srcH - dstH;
		// landingAction runs only for a real drop onto a floor above 0.
		if(landingAction != null && dstH > 0 && dH > 0) { landingAction(dH); }

		// A subclass coroutine replaces the default landing. Otherwise a landing crouches, with
		// sound only when this was not a first fall.
		var i = OnFallCompleted(dH, trigger, (srcH >= 32), out var landing);
		if(i != null) { yield return i; }
		else if(landing) { yield return OnLandAction(!firstFall); }
	}

	/// <summary>
	/// By default the landing is ignored and no coroutine is run.
	/// </summary>
	protected virtual IEnumerator OnFallCompleted(float dH, IBattlable trigger, bool isFloorFall, out bool landing)
	{
		landing = false;
		return null;
	}

	public IEnumerator OnLandAction(bool withSe = true)
	{
		if(withSe) { RindLandingSe(true); }
		var wait = stepWait;
		if(moveRatio > 1) { wait /= moveRatio; }
		yield return ActionAsync(CharaAction.sitkeep, wait);
	}

	/// <summary>
	/// Silent in event mode. Water always plays the splash sound; dry ground plays the landing
	/// sound only when withSit is set.
	/// </summary>
	public void RindLandingSe(bool withSit)
	{
		if(eventMode) { return; }
		var water = DungeonEngine.ctrl?.InWater(posQ) == true;
		if(!water && withSit) {
			DungeonEngine.se.Ring(this, "landing");
		}
		else if(water) {
			DungeonEngine.se.Ring(this, "zyabo1");
		}
	}

	/// <summary>
	/// Plays the speech through the Speaker. If a pose is given, it shows that pose meanwhile and
	/// then returns to the base action, unless the character is being carried.
	/// </summary>
	protected IEnumerator CallAnimation(string message, MessageType type,
		bool is_first, float sec = 0, bool auto_close = true, CharaAction? pose = null)
	{
		var speaker = gameObject.GetComponent<Speaker>();
		if(speaker == null) { yield break; }
		var prev = AnimatorBody.BaseAction;
		if(pose != null && !prev.IsLifted()) { AnimatorBody.Action(pose.Value); }
		yield return speaker.Call(message, type, is_first, sec, auto_close);
		if(pose != null && !prev.IsLifted()) { AnimatorBody.Action(prev); }
	}

	public void Shutup()
	{
		gameObject.GetComponent<Speaker>()?.Shutup();
	}

	public IEnumerator HappyJumpAnimation()
	{
		var dir0 = Dir;
		var h0 = posQ.z;
		var act0 = AnimatorBody.BaseAction;
		yield return new WaitForSeconds(0.25f);

		yield return AnimatorBody.ActionAsync(CharaAction.sit);
		AnimatorBody.Action(CharaAction.happy);
		DungeonEngine.se.Ring(this, "happy");

		// v runs from 0 to 2. The height 1 - (v - 1)^2 peaks at 1 when v is 1 and is back to 0
		// when v is 2.
		float v = 0, a = 0;
		var dir = dir0;
		int step = 0;
		while(v < 2) {
			// Turns once each time v * 2.5 passes a new integer, so the character spins while in
			// the air.
			if(Mathf.FloorToInt(v * 5 / 2) != step) {
				dir = dir.Rot();
				Rotate(dir);
				step++;
			}
			v = Mathf.MoveTowards(v, 2, FriendsUtil.Dt(20));
			a = -(v - 1) * (v - 1) + 1;
			SetPosQ(null, null, h0 + a);
			yield return null;
		}
		SetPosQ(null, null, h0);

		yield return AnimatorBody.ActionAsync(CharaAction.sit);
		AnimatorBody.Action(act0);
	}

	/// <summary>
	/// Shakes the body sideways in steps of a whole unit. ceil(cos) is mostly 1 or 0, and the shake
	/// is mirrored for left-facing characters.
	/// </summary>
	public IEnumerator VibrateAnimation(int loop_count = 1, int oneloop_frame = 14)
	{
		float v = 0;
		var body = AnimatorBody;
		var org = body.transform.localPosition;
		while(v < loop_count) {
			v = Mathf.MoveTowardsAngle(v, loop_count, FriendsUtil.Dt(oneloop_frame));
			var w = Mathf.Ceil(Mathf.Cos(v * 360 * Mathf.Deg2Rad));
			body.transform.localPosition = org + new Vector3(w * (Dir.IsLeft() ? -1 : 1), 0, 0);
			yield return null;
		}
		body.transform.localPosition = org;
	}

	/// <summary>
	/// Fades all sprite parts from GetFadeParam's start value to its end value, one step per
	/// moveFrame. When immediate is set, it applies only the end value.
	/// </summary>
	public IEnumerator FadeAnimation(Direction? dir = null, bool isFadeIn = false, bool immediate = false)
	{
		AnimatorBody.Action(CharaAction.walk);

		var fades = GetComponentsInChildren<SpriteParts>();
		float s, e;
		SpriteParts.GetFadeParam(isFadeIn, out s, out e);
		if(immediate) {
			foreach(var p in fades) { p.SetFadeStep(dir, e); }
			yield break;
		}

		while(s != e) {
			s = Mathf.MoveTowards(s, e, FriendsUtil.Dt(moveFrame));
			foreach(var p in fades) { p.SetFadeStep(dir, s); }
			yield return null;
		}
	}

	public void Slide(Direction dir, float length = 0.15f)
	{
		var all_parts = GetComponentsInChildren<SpriteParts>(true);
		foreach(var parts in all_parts) {
			parts.SetSlideStep(dir, length);
		}
	}

	public void ResetSlide()
	{
		// A length of 0 removes the slide, so the direction given does not matter.
		Slide(Direction.DL, 0);
	}

	public IEnumerator SlideAnimation(Direction dir, float length, float from = 0, int? frame = null)
	{
		var fades = GetComponentsInChildren<SpriteParts>();
		float v = from;
		while(v != length) {
			// frame overrides the move speed, so a slide can run at its own pace.
			v = Mathf.MoveTowards(v, length, FriendsUtil.Dt(frame ?? moveFrame));
			foreach(var p in fades) { p.SetSlideStep(dir, v); }
			yield return null;
		}
	}

	/// <summary>
	/// Characters outside the view run 10x faster, and those in near darkness (0.1 or less) run
	/// 1.2x; the speeds are reset only when that choice changes.
	/// </summary>
	protected override void OnLighting(float lighting, bool inFrame)
	{
		if(eventMode) { return; }

		var speed = 1.0f;
		if(!inFrame) { speed = 10.0f; }
		else if(lighting <= 0.1f) { speed = 1.2f; }

		if(animationSpeed != speed) {
			SetMoveSpeed(speed);
			AnimatorBody.SetSpeed(speed);
			animationSpeed = speed;
		}

		// The walk clip variant follows the character's turn status.
		var p = this as ICharaPhysical;
		if(p != null) {
			var s = p.TurnStatus;
			if(s == CharaStatus.HalfAction) {
				AnimatorBody.SetWalkSpeedMode(CharaAnimator.WalkSpeed.Half);
			}
			else if(s == CharaStatus.DoubleAction) {
				AnimatorBody.SetWalkSpeedMode(CharaAnimator.WalkSpeed.Double);
			}
			else {
				AnimatorBody.SetWalkSpeedMode(CharaAnimator.WalkSpeed.Normal);
			}
		}
	}
}
