/*
 * Drives one sprite effect that drifts, fades and lights its surroundings, all from Update. Each
 * frame life falls by FriendsUtil.Dt(60), and when it reaches 0 the star returns itself to
 * SandstarFactory.DestroyStar. While alive, alpha comes from AlphaAction or the built-in ramp.
 * SetAlpha then derives opacity, scale, spin and the DungeonLight radius from alpha. Position
 * comes from PopAction or from a drift along the quarter z axis. Clear resets speed, life,
 * callbacks and the clean flag so the factory can reuse the object.
 */
using System;
using UnityEngine;
[RequireComponent(typeof(DungeonLight))]
public class Sandstar : QuarterObject
{
	SpriteRenderer body;

	public float speed = 1;
	public float life = 4;

	private float alpha = 0;
	public float Alpha { get { return alpha; } }

	/// <summary>
	/// Light strength set by SetSize. The light radius is power × alpha, and a power of 2 or more
	/// also doubles the sprite scale.
	/// </summary>
	private float power = 1.5f;
	/// <summary>
	/// When false, the light radius is forced to 0 and SetClean tints the sprite magenta.
	/// </summary>
	bool IsCleanStar = true;
	DungeonLight lit;
	Vector3 vec;

	/// <summary>
	/// Optional per-frame overrides. When set, they replace the built-in alpha ramp or drift and
	/// receive this star.
	/// </summary>
	public Func<Sandstar, float> AlphaAction;
	public Func<Sandstar, Vector3> PopAction;

	SpriteRenderer Body
	{
		get
		{
			if (body == null)
			{
				// The sprite lives on a child created on first access, offset 10 up and -1 in z
				// from this object.
				body = new GameObject("body").AddComponent<SpriteRenderer>();
				body.transform.parent = transform;
				body.transform.localPosition = new Vector3(0, 10, -1);
			}
			return body;
		}
	}

	DungeonLight Lit
	{
		get
		{
			if (lit == null)
			{
				lit = GetComponent<DungeonLight>();
			}
			return lit;
		}
	}

	public void SetSize(SandstarSize size)
	{
		switch (size)
		{
			// Any value not listed leaves power unchanged, and Clear does not reset power.
			default:
				break;
			case SandstarSize.Small:
				power = 0.8f;
				break;
			case SandstarSize.Normal:
				power = 1.5f;
				break;
			case SandstarSize.Large:
				power = 2.1f;
				break;
		}
	}

	void Start()
	{
		// The drift direction is +z in quarter coordinates, which UpdatePos scales by speed.
		vec = new Vector3(0, 0, 1);

		SetAlpha(0);
	}

	public void Clear()
	{
		speed = 1;
		life = 4;
		AlphaAction = null;
		PopAction = null;
		SetClean(true);
	}

	void Update()
	{
		if (life > 0)
		{
			// MoveTowards stops exactly at 0, so the equality test fires, and returning right away
			// keeps a star that has been handed back from changing any further.
			life = Mathf.MoveTowards(life, 0, FriendsUtil.Dt(60));
			if (life == 0)
			{
				// 消える
				SingletonMonoBehaviour<SandstarFactory>.Instance.DestroyStar(this);
				return;
			}
		}

		//===============================
		// 表示α、大きさ
		if (life > 0)
		{
			if (AlphaAction != null)
			{
				alpha = AlphaAction(this);
			}
			else
			{
				alpha = UpdateAlpha();
			}
			SetAlpha(alpha);
		}

		//===============================
		// 位置
		if (PopAction != null)
		{
			SetPosQ(PopAction(this));
		}
		else
		{
			SetPosQ(UpdatePos());
		}
	}

	protected override void OnPosUpdated(Vector3 quarter)
	{
		// マスの位置に合わせて奥行きを決める
		float r = quarter.x - 0.5f;
		float c = quarter.y - 0.5f;
		r = Mathf.Ceil(r + c);
		c = 0;
		var pos = gameObject.transform.localPosition;
		pos.z = FriendsApp.ToRealZ(r, c, quarter.z, FriendsApp.ZOffsetOrder.Unknown);
		gameObject.transform.localPosition = pos;
	}

	public void SetSprite(Sprite sprite)
	{
		Body.sprite = sprite;
	}

	public void SetAlpha(float alpha)
	{
		Color color = Body.color;
		// Opacity is capped at 0.9. Scale is (1 - (1 - alpha)²) × 0.5, so alpha 1 gives 0.5 and
		// alpha 0.5 gives 0.375. The sprite also turns 90 degrees per unit of life remaining.
		color.a = Mathf.Min(alpha, 0.9f);
		Body.color = color;
		float f = 1 - alpha;
		float scale = (1f - (f * f)) * 0.5f;
		if (power >= 2)
		{
			scale *= 2;
		}
		Body.transform.localScale = new Vector3(scale, scale, 1);

		Body.transform.localRotation = Quaternion.Euler(0, 0, life * 90);

		Lit.radius = IsCleanStar ? power * alpha : 0;
	}

	private float UpdateAlpha()
	{
		// Once less than 1 life is left, alpha follows life down to 0. Before that, it rises
		// toward 1 by Dt(60) per frame.
		if (life < 1)
		{
			alpha = life;
		}
		else if (alpha < 1)
		{
			alpha = Mathf.MoveTowards(alpha, 1, FriendsUtil.Dt(60));
		}
		return alpha;
	}

	private Vector3 UpdatePos()
	{
		return posQ + vec * speed * FriendsUtil.Dt(60);
	}

	public void SetClean(bool clean)
	{
		IsCleanStar = clean;
		// Only the RGB tint is set here; SetAlpha later replaces the alpha and keeps this tint.
		Body.color = clean ? Color.white : Color.magenta;
	}
}
