/*
 * Wraps a Unity Animator, playing states named by CharaActionExt.ToName, with a speed suffix for
 * walking. It tracks the current action, the last looping action (BaseAction), the facing and the
 * pose reported through OnPoseChanged. ActionAsync and RestoreAction share isForceManualEnd, so a
 * timed action is not ended early by a restore.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class CharaAnimator : MonoBehaviour
{
	private Animator animator;
	/// <summary>
	/// While set, RestoreAction does nothing, so the timed branch of ActionAsync decides when the
	/// action ends.
	/// </summary>
	private bool isForceManualEnd;
	public delegate void EventListener(Pose pose);
	public EventListener listener;

	private bool isShadowSearched;
	private ShadowParts shadow;

	public CharaAction CurrentAction { get; private set; }
	public CharaAction BaseAction { get; private set; }
	public Direction CurrentDir { get; private set; } = Direction.DL;
	public Pose CurrentPose { get; private set; } = Pose.stop;
	/// <summary>
	/// Set by OnPoseChanged and cleared on each replay. It lets a replay of the same action resume
	/// from the animator's current time.
	/// </summary>
	private bool isAnimationChanged;

	/// <summary>
	/// Suffix appended to walk state names only.
	/// </summary>
	private string walkSpeedState = "";
	private WalkSpeed walkSpeedMode;

	public enum WalkSpeed {
		Normal,
		Double,
		Half,
	}

	//このenumはMonoControlling.csと同期をとる必要あり
	public enum Pose {
		walk1,
		stop,
		walk2,
		sit,
		footing,
		happy,
		damage,
		down,
		sleep1,
		sleep2,
		sp1,
		sp2,
		attack1,
		attack2,
		lifted,
		liftedSad,
		call,
		dive1,
		dive2,
		seek,
		give,
		eat,
		hug,
		none,

		kEnd,
		kCount = kEnd,
	}

	void Awake()
	{
		animator = GetComponent<Animator>();
	}

	public void SetAnimatorController(RuntimeAnimatorController controller)
	{
		animator.runtimeAnimatorController = controller;
	}

	public void Action(CharaAction action, bool skipAnimation = false)
	{
		Play(action, CurrentDir, skipAnimation);
	}

	public void Rotate(Direction dir)
	{
		Play(CurrentAction, dir, true);
	}

	/// <summary>
	/// The state restarts only when the action changes, the front/back facing changes, or force is
	/// set. A turn that keeps front or back only flips the sprite.
	/// </summary>
	public void Play(CharaAction action, Direction dir, bool skipAnimation = false, bool force = false)
	{
		if((action != CurrentAction || dir.IsFront() != CurrentDir.IsFront()) | force)
		{
			float normalizedTime = 0f;
			if(skipAnimation)
			{
				// 待機アニメは2秒に一回なので0秒スタートするとフォーカス解除直後に表示されるため、1フレームズラす
				normalizedTime = 0.990f;
			}
			else if(isAnimationChanged && action == CurrentAction)
			{
				normalizedTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
			}
			else if(action == CharaAction.diveForce) { // 1回目は指定normTから
				// diveForce plays the dive clip starting partway through, and CurrentAction is
				// recorded as dive.
				action = CharaAction.dive;
				normalizedTime = 15f / 26f;
			}
			isAnimationChanged = false;

			if(action == CharaAction.walk) {
				animator.Play(action.ToName(dir.IsFront()) + walkSpeedState, 0, normalizedTime);
			}
			else {
				animator.Play(action.ToName(dir.IsFront()), 0, normalizedTime);
			}

			CurrentAction = action;
			// Only looping actions become the base that RestoreAction returns to.
			if(action.IsLoop()) { BaseAction = action; }

			SetShadowEnabled(action.IsShadowable());
		}

		if(dir != CurrentDir)
		{
			// The sprite is flipped whenever the character faces right.
			GetComponent<SpriteRenderer>().flipX = !dir.IsLeft();
			CurrentDir = dir;
		}
	}

	private void SetShadowEnabled(bool enabled)
	{
		if(!isShadowSearched) {
			shadow = gameObject.transform.parent.GetComponentInChildren<ShadowParts>();
			isShadowSearched = true;
		}
		if(shadow != null) { shadow.gameObject.SetActive(enabled); }
	}

	/// <summary>
	/// アクションをしてアニメーションが終わるまで待機
	/// </summary>
	/// <returns>The async.</returns>
	public System.Collections.IEnumerator ActionAsync(CharaAction action, float wait_sec = 0)
	{
		if(!action.IsAutoEnd())
		{
			if(wait_sec <= 0) {
				Debug.LogError(action + " is not AutoEnd action.");
			}
			else {
				Action(action);
				yield return new WaitForSeconds(wait_sec);
			}
			yield break;
		}
		if(wait_sec <= 0)
		{
			isForceManualEnd = false;
			Action(action);
			yield return new WaitUntil(() => { return !(CurrentAction == action); });
		}
		else
		{
			isForceManualEnd = true;
			Action(action);
			yield return new WaitForSeconds(wait_sec);
			yield return new WaitUntil(() => { return animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1; });
			isForceManualEnd = false;
			RestoreAction();
		}
	}

	/// <summary>
	/// AutoEnd動作なら、Basic動作に戻す
	/// </summary>
	public void RestoreAction()
	{
		// Only auto-ending actions are replaced by BaseAction.
		if(isForceManualEnd) { return; }
		if(CurrentAction.IsAutoEnd()) {
			Action(BaseAction);
		}
	}

	void OnPoseChanged(int next_pose)
	{
		isAnimationChanged = true;
		CurrentPose = (Pose)next_pose;
		listener?.Invoke(CurrentPose);
	}

	public void SetSpeed(float speed)
	{
		animator.speed = speed;
	}

	public void SetWalkSpeedMode(WalkSpeed mode)
	{
		if(walkSpeedMode == mode) { return; }
		walkSpeedMode = mode;
		switch(mode) {
			case WalkSpeed.Normal:	walkSpeedState = ""; break;
			case WalkSpeed.Double:	walkSpeedState = "_double"; break;
			case WalkSpeed.Half:	walkSpeedState = "_half"; break;
		}
		// ループ中だったならアニメーションを更新
		if(CurrentAction == CharaAction.walk) {
			// force replays walk under the new state name even though the action is unchanged.
			// Because isAnimationChanged is usually set by then, the walk keeps its current time.
			Play(CharaAction.walk, CurrentDir, false, true);
		}
	}
}
