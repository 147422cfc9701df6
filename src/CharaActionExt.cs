/*
 * Maps CharaAction values to animator state names and classifies them by how they end, whether
 * they show a shadow, whether they are lifted poses and whether they look sad. It also gives
 * per-pose head offsets that ActionChara uses to stack a carried character.
 */
using UnityEngine;

public static class CharaActionExt
{
	private static System.Text.StringBuilder s_NameBuilder;

	/// <summary>
	/// Appends _f or _b to the base name: sitkeep facing front becomes "sit_f". One static builder
	/// is reused, and a new string is returned each time.
	/// </summary>
	public static string ToName(this CharaAction action, bool is_front)
	{
		if(s_NameBuilder == null) {
			s_NameBuilder = new System.Text.StringBuilder();
		}
		else {
			s_NameBuilder.Clear();
		}
		s_NameBuilder.Append(action.ToName());
		s_NameBuilder.Append(is_front ? "_f" : "_b");
		return s_NameBuilder.ToString();
	}

	public static string ToName(this CharaAction action)
	{
		// The keep variants share the clip of their base action.
		return action.KeepAction()?.ToString() ?? action.ToString();
	}

	public static CharaAction? KeepAction(this CharaAction action)
	{
		switch(action) {
			case CharaAction.sitkeep:       return CharaAction.sit;
			case CharaAction.damagekeep:    return CharaAction.damage;
			case CharaAction.attackkeep:    return CharaAction.attack;
			case CharaAction.specialkeep:   return CharaAction.special;
			case CharaAction.givekeep:		return CharaAction.give;
			default:						return null;
		}
	}

	public static bool IsLoop(this CharaAction action)
	{
		if(IsLifted(action)) { return true; } // Lifted関数で判断するように修正
		switch(action) {
			case CharaAction.rolling:
			case CharaAction.stop:
			case CharaAction.walk:
			case CharaAction.sleep:
			case CharaAction.hug:
				return true;
		}
		return false;
	}

	/// <summary>
	/// Non-loop actions end on their own, except damage, down, dive, diveForce and the keep
	/// variants, which hold until replaced. sit ends on its own; sitkeep and walk do not.
	/// </summary>
	public static bool IsAutoEnd(this CharaAction action)
	{
		if(action.IsLoop()) { return false; }
		switch(action) {
			// 一瞬で終わる
			case CharaAction.damage: case CharaAction.down:
			case CharaAction.dive: case CharaAction.diveForce:
				return false;
		}
		return action.KeepAction() == null;
	}

	public static bool IsShadowable(this CharaAction action)
	{
		if(action.IsLifted()) { return false; } // 持ちあがられ
		if(action == CharaAction.dive) { return false; } // ダイビング時
		return true;
	}

	public static bool IsLifted(this CharaAction action)
	{
		return action == CharaAction.lifted || action == CharaAction.liftedSad;
	}

	public static bool IsSad(this CharaAction action)
	{
		switch(action) {
			case CharaAction.damage:
			case CharaAction.down:
			case CharaAction.sleep:
				return true;
		}
		return false;
	}

	/// <summary>
	/// The offsets are in the same units as transform.localPosition; poses not listed give (0, 0).
	/// </summary>
	public static void GetHeadOffset(this CharaAnimator.Pose pose, out int dx, out int dy)
	{
		dx = 0;
		dy = 0;
		switch(pose) {
			case CharaAnimator.Pose.walk1: dy = 1; break;
			case CharaAnimator.Pose.walk2: dy = 1; break;
			case CharaAnimator.Pose.sit: dy = -4; break;
			case CharaAnimator.Pose.footing: dx = 2; dy = -8; break;
			case CharaAnimator.Pose.happy: dy = 1; break;
			case CharaAnimator.Pose.call: dx = 1; dy = 1; break;
			case CharaAnimator.Pose.seek: dx = 1; dy = -1; break;
			case CharaAnimator.Pose.attack1: dx = -1; dy = -1; break;
			case CharaAnimator.Pose.attack2: dx = 2; dy = -2; break;
			case CharaAnimator.Pose.damage: dx = -2; break;
			case CharaAnimator.Pose.down: dy = -17; break;
			case CharaAnimator.Pose.sleep1: dy = -17; break;
			case CharaAnimator.Pose.sleep2: dy = -16; break;
		}
	}
}
