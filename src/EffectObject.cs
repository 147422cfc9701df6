/*
 * Tile-placed effect whose child Animator plays a given controller. EffectFactory calls
 * SetAnimator after instantiating it, then Pop to place and start it, and uses WaitAnimation to
 * await the end of the animation.
 */
using System.Collections;
using UnityEngine;

public class EffectObject : QuarterObject
{
	private Animator animator;

	/// <summary>
	/// Found lazily among the children and cached on first use.
	/// </summary>
	private Animator Animator
	{
		get
		{
			if (animator == null)
			{
				animator = GetComponentInChildren<Animator>();
			}
			return animator;
		}
	}

	public void SetAnimator(RuntimeAnimatorController controller, Color color)
	{
		Animator.runtimeAnimatorController = controller;
		SpriteRenderer componentInChildren = GetComponentInChildren<SpriteRenderer>();
		componentInChildren.color = color;
		Vector3 position = componentInChildren.transform.position;
		// Sets the sprite's z depth from the TileEffect offset order.
		position.z = 0f - (1f + FriendsApp.ToOffsetZ(FriendsApp.ZOffsetOrder.TileEffect));
		componentInChildren.transform.position = position;
	}

	public IEnumerator Pop(float r, float c, float? h = null)
	{
		SetPosQ(r, c, h ?? DungeonEngine.ctrl.GetHeight(Mathf.RoundToInt(r), Mathf.RoundToInt(c)));
		Animator.Play(0);
		return WaitAnimation();
	}

	/// <summary>
	/// Completes when layer 0's current state reaches normalized time 1, the end of its first pass.
	/// </summary>
	public IEnumerator WaitAnimation()
	{
		return new WaitUntil(() => Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f);
	}
}
