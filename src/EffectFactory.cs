/*
 * Spawns visual effects and drives them as coroutines. Effects are animated tile effects
 * (EffectObject from effectPrefab), screen-front sprites (FrontEffectObject from frontPrefab,
 * placed at z frontOffset), or sandstar particles from SandstarFactory. Each instance is a child
 * of this object, so StopAllEffect can find and destroy it. Many effects call back into game logic
 * at a fixed point in the animation, through damage, changed, covered, enemy or up/down callbacks.
 * busyCount tracks coroutines run through WrapCoroutine so that TornadeEffect can wait for them
 * between phases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EffectFactory : SingletonMonoBehaviour<EffectFactory>
{
	[SerializeField]
	private GameObject effectPrefab;

	[SerializeField]
	private GameObject frontPrefab;

	[SerializeField]
	private float frontOffset;

	[SerializeField]
	private EffectAnimatorBundle bundle;

	/// <summary>
	/// Number of coroutines started through WrapCoroutine that have not yet finished; TornadeEffect
	/// waits for it to reach zero between its phases.
	/// </summary>
	private int busyCount;

	/// <summary>
	/// Plays a one-shot animated effect at tile coordinates (r, c); when h is null the height comes
	/// from the ground at the rounded tile. Waits until the animation's first pass ends, then
	/// destroys the object unless IsKeepEffect says to keep it.
	/// </summary>
	public IEnumerator PopEffect(AnimationEffect effect, float r, float c, float? h = null)
	{
		if (effect == AnimationEffect.Jelly)
		{
			DungeonEngine.se.Ring(new Vector3(r, c, h ?? DungeonEngine.ctrl.GetHeight(Mathf.RoundToInt(r), Mathf.RoundToInt(c))), "puyon");
		}
		EffectObject effectObj = MakeEffect(effect);
		yield return effectObj.Pop(r, c, h);
		if (!effect.IsKeepEffect())
		{
			UnityEngine.Object.Destroy(effectObj.gameObject);
		}
	}

	public void StopAllEffect()
	{
		EffectObject[] componentsInChildren = GetComponentsInChildren<EffectObject>(includeInactive: true);
		foreach (EffectObject effectObject in componentsInChildren)
		{
			effectObject.StopAllCoroutines();
			UnityEngine.Object.Destroy(effectObject.gameObject);
		}
		// Stopping coroutines here skips the busyCount decrement at the end of WrapCoroutine, so
		// the count is reset explicitly; otherwise a later TornadeEffect would wait forever.
		StopAllCoroutines();
		busyCount = 0;
	}

	/// <summary>
	/// Bursts sandstars outward from centerQ (row, column, height). After one second it applies
	/// damageAction to each ThinkingChara on a checked tile within radius, one per frame, then ends
	/// after another half second.
	/// </summary>
	public IEnumerator ExplosionEffect(Vector3 centerQ, float radius, Action<ThinkingChara> damageAction)
	{
		float r0 = centerQ.x;
		float c0 = centerQ.y;
		float h0 = centerQ.z;
		float radius2 = radius * radius;
		float life = 1f;
		float yoin = 0.5f;
		HashSet<(int, int)> set = new HashSet<(int, int)>();
		set.Add((Mathf.RoundToInt(r0), Mathf.RoundToInt(c0)));
		// Offsets are sampled on a half-unit grid over the square around the center and kept only
		// inside the circle, skipping the center itself; each kept offset launches one star.
		for (float a = 0f - radius; a <= radius; a += 0.5f)
		{
			for (float b = 0f - radius; b <= radius; b += 0.5f)
			{
				float dist2 = a * a + b * b;
				if (dist2 != 0f && !(dist2 > radius2))
				{
					// Copied because a and b are single variables shared by every closure; without
					// the copies every star would read their final values.
					float ao = a;
					float bo = b;
					// Stars nearer the center fly higher, forming a dome: for radius 2 and offset
					// (1, 1), dist2 is 2 and height is sqrt(2) + 0.5, about 1.91.
					float height = Mathf.Sqrt(radius2 - dist2) + 0.5f;
					Vector3 v = FriendsUtil.ScatterRC(centerQ, 0.2f);
					Sandstar star = SingletonMonoBehaviour<SandstarFactory>.Instance.PopSandStar(v, SandstarSize.Normal);
					star.life = life + yoin;
					star.AlphaAction = (Sandstar s) => s.life / life;
					// As s.life goes from 1.5 down to 0.5, raw t goes from 1 to 0 and 1 - t^4 from
					// 0 to 1, easing the star out to its full offset. Below 0.5, fall goes from 0
					// to -1, so the star sinks by up to half a unit.
					star.PopAction = delegate(Sandstar s)
					{
						if (s.life >= yoin)
						{
							float t = (s.life - yoin) / life;
							t = 1f - (t * t * t * t);
							return new Vector3(v.x + t * ao, v.y + t * bo, v.z + t * height);
						}
						float fall = s.life / yoin - 1f;
						return new Vector3(v.x + ao, v.y + bo, v.z + height + fall / 2f);
					};
					// Records the tile each star ends over, rounded from its scattered start plus
					// its offset; with the center tile these are the only tiles checked for
					// damage.
					set.Add((Mathf.RoundToInt(v.x + ao), Mathf.RoundToInt(v.y + bo)));
				}
			}
		}
		DungeonEngine.se.Ring(centerQ, "hanabi");
		yield return new WaitForSeconds(life);
		foreach (var item in set)
		{
			(int, int) tuple = item;
			int r = tuple.Item1;
			int c = tuple.Item2;
			Tile tile = DungeonEngine.ctrl.GetTile(r, c);
			if (tile == null)
			{
				continue;
			}
			float dr = (float)r - r0;
			float dc = (float)c - c0;
			// Height difference counts half, and a tile below the center is raised by one and
			// capped at zero, so tiles up to two levels lower count as level. A tile at h0 - 1
			// gives dh -0.5, then 0.5, then 0.
			float dh = ((float)(int)tile.height - h0) / 2f;
			if (dh < 0f)
			{
				dh = Mathf.Min(0f, dh + 1f);
			}
			if (dr * dr + dc * dc + dh * dh > radius2)
			{
				continue;
			}
			if (DungeonEngine.ctrl.GetCharaAt(r, c) is ThinkingChara chara)
			{
				damageAction(chara);
				yield return null;
			}
		}
		yield return new WaitForSeconds(yoin);
	}

	/// <summary>
	/// Moves a fire animation from centerQ lifted by heightOffset toward the neighbouring tile in
	/// direction to, or straight down to centerQ's height when to is null, carrying a light. It
	/// then waits for the animation to end and destroys it.
	/// </summary>
	public IEnumerator FireEffect(Vector3 centerQ, float heightOffset, Direction? to)
	{
		float r0 = centerQ.x;
		float c0 = centerQ.y;
		float h0 = centerQ.z + heightOffset;
		float r1 = r0;
		float c1 = c0;
		float h1 = centerQ.z;
		if (to.HasValue)
		{
			r1 += to.Value.R();
			c1 += to.Value.C();
			int height = DungeonEngine.ctrl.GetHeight(Mathf.RoundToInt(r1), Mathf.RoundToInt(c1));
			// A neighbour more than two levels higher blocks the flame, which stops 0.4 of a tile
			// out; the end height is clamped within two of centerQ.z, so with z 3 and neighbour
			// height 7 the flame ends at height 5.
			if ((float)height > h1 + 2f)
			{
				r1 = r0 + 0.4f * to.Value.R();
				c1 = c0 + 0.4f * to.Value.C();
			}
			h1 = Mathf.Clamp(height, h1 - 2f, h1 + 2f);
		}
		EffectObject fire = MakeEffect(AnimationEffect.Fire);
		// Pop places and starts the animation; its returned wait is not used because WaitAnimation
		// is awaited after the movement.
		fire.Pop(r0, c0, h0);
		DungeonLight lit = fire.gameObject.AddComponent<DungeonLight>();
		DungeonEngine.se.Ring(centerQ, "fire");
		float k = 0f;
		while (k < 1f)
		{
			k = Mathf.MoveTowards(k, 1f, FriendsUtil.Dt(10));
			fire.SetPosQ(Mathf.Lerp(r0, r1, k), Mathf.Lerp(c0, c1, k), Mathf.Lerp(h0, h1, k));
			// The light radius swells from 2 to a peak of 2.5 at k = 0.5 and returns to 2 at the
			// end of the move.
			lit.radius = 2f + 2f * (k - k * k);
			yield return null;
		}
		yield return fire.WaitAnimation();
		UnityEngine.Object.Destroy(fire.gameObject);
	}

	/// <summary>
	/// Grows a Light sprite over the screen and calls changed once it is fully grown. After half a
	/// second it plays a sound and fades the sprite out. The bundle must supply a sprite for
	/// SpriteEffect.Light, because its texture width sets the target scale.
	/// </summary>
	public IEnumerator LightUpEffect(Vector3 centerQ, float power, Action changed)
	{
		FrontEffectObject effect = MakeFrontEffect(SpriteEffect.Light);
		SpriteRenderer component = effect.GetComponent<SpriteRenderer>();
		Vector3 xYZ = centerQ.ToXYZ();
		xYZ.z = frontOffset;
		effect.transform.position = xYZ;
		float current = 0f;
		// Scale at which the texture spans 1.5 window widths: a window width of 1280 and a
		// 256-pixel texture give 7.5.
		float target = (float)FriendsApp.windowAspectW * 1.5f / component.sprite.textureRect.width;
		Vector3 scale = new Vector3(current, current, 1f);
		while (current < target)
		{
			current = Mathf.MoveTowards(current, target, FriendsUtil.CalmDt(1));
			scale.x = current;
			scale.y = current;
			effect.transform.localScale = scale;
			yield return null;
		}
		changed();
		yield return new WaitForSeconds(0.5f);
		DungeonEngine.se.Ring(centerQ, "syakin");
		Color color = component.color;
		target = 0f;
		while (color.a > 0f)
		{
			color.a = Mathf.MoveTowards(color.a, target, FriendsUtil.CalmDt(60));
			component.color = color;
			yield return null;
		}
		UnityEngine.Object.Destroy(effect.gameObject);
	}

	/// <summary>
	/// Grows a rotating Vortex sprite to twice the window width and keeps it spinning while k
	/// climbs to 1. It then calls coveredAction, shrinks the sprite away and destroys it.
	/// </summary>
	public IEnumerator VortexEffect(Vector3 centerQ, Action coveredAction)
	{
		FrontEffectObject effect = MakeFrontEffect(SpriteEffect.Vortex);
		SpriteRenderer component = effect.GetComponent<SpriteRenderer>();
		Vector3 xYZ = centerQ.ToXYZ();
		xYZ.z = frontOffset;
		effect.transform.position = xYZ;
		float k = 0f;
		float target = (float)FriendsApp.windowAspectW * 2f / component.sprite.textureRect.width;
		Vector3 scale = new Vector3(k, k, 1f);
		Vector3 zAxis = new Vector3(0f, 0f, 1f);
		float angle = 0f;
		DungeonEngine.se.Ring(centerQ, "dark");
		while (k < target)
		{
			k = Mathf.MoveTowards(k, target, FriendsUtil.Dt(1));
			scale.x = k;
			scale.y = k;
			effect.transform.localScale = scale;
			angle += FriendsUtil.Dt(3);
			// Rotate adds the whole of angle each frame while angle itself keeps growing, so the
			// spin speeds up; in the shrink phase angle grows twice as fast.
			effect.transform.Rotate(zAxis, angle);
			yield return null;
		}
		k = 0f;
		target = 1f;
		while (k < target)
		{
			k = Mathf.MoveTowards(k, target, FriendsUtil.Dt(60));
			angle += FriendsUtil.Dt(3);
			effect.transform.Rotate(zAxis, angle);
			yield return null;
		}
		coveredAction();
		// scale.x still holds the full size reached in the first phase, so shrinking starts from
		// there.
		k = scale.x;
		target = 0f;
		while (k > target)
		{
			k = Mathf.MoveTowards(k, target, FriendsUtil.Dt(2));
			scale.x = k;
			scale.y = k;
			effect.transform.localScale = scale;
			angle += FriendsUtil.Dt(6);
			effect.transform.Rotate(zAxis, angle);
			yield return null;
		}
		UnityEngine.Object.Destroy(effect.gameObject);
	}

	/// <summary>
	/// Launches num large sandstars two frames apart, each scattered slightly around centerQ and
	/// rising 32 height units over eachSec. A pon sound rings per star and once more at the end, so
	/// num of zero or less plays only the final sound.
	/// </summary>
	public IEnumerator RiseStarEffect(Vector3 centerQ, int num, float eachSec = 0.25f)
	{
		int i = 0;
		while (i < num)
		{
			Vector3 startQ = FriendsUtil.ScatterRC(centerQ, 0.2f);
			Sandstar star = SingletonMonoBehaviour<SandstarFactory>.Instance.PopSandStar(startQ, SandstarSize.Large);
			star.life = eachSec;
			star.AlphaAction = (Sandstar s) => 1f;
			star.PopAction = delegate(Sandstar s)
			{
				// With eachSec 0.25, s.life 0.125 gives z 16, halfway up.
				float z = (eachSec - s.life) / eachSec * 32f;
				Vector3 result = startQ;
				result.z += z;
				return result;
			};
			DungeonEngine.se.Ring(centerQ, "pon");
			yield return null;
			yield return null;
			i++;
		}
		DungeonEngine.se.Ring(centerQ, "pon");
	}

	/// <summary>
	/// Drops up to num stars onto random tiles near centerQ. Once they have landed and bounced
	/// halfway, it calls enemyAction on each enabled EnemyChara, one per frame.
	/// </summary>
	public IEnumerator ShowerStarEffect(Vector3 centerQ, int num, Action<EnemyChara> enemyAction)
	{
		int r0 = Mathf.RoundToInt(centerQ.x);
		int c0 = Mathf.RoundToInt(centerQ.y);
		// A 1280 by 720 window gives half 32 and half2 18, so r and c are each drawn within 50 of
		// the center.
		int half = FriendsApp.windowAspectW / 20 / 2;
		int half2 = FriendsApp.windowAspectH / 20 / 2;
		int range = half + half2;
		int count = 0;
		float sec = 0.25f;
		float sec2 = sec + 1f;
		Vector3 xyz = default(Vector3);
		int i = 0;
		// The loop is capped at num * 10 tries, so it ends even if few tiles qualify. Only tiles
		// with height from 1 to 31 are accepted, and each accepted tile takes one frame.
		while (i < num * 10 && count < num)
		{
			int r = r0 + FriendsUtil.Rand(-range, range + 1);
			int c = c0 + FriendsUtil.Rand(-range, range + 1);
			int height = DungeonEngine.ctrl.GetHeight(r, c);
			if (height > 0 && height < 32)
			{
				count++;
				xyz.x = r;
				xyz.y = c;
				xyz.z = height + 32;
				xyz = FriendsUtil.ScatterRC(xyz, 0.4f);
				Sandstar star = SingletonMonoBehaviour<SandstarFactory>.Instance.PopSandStar(xyz, SandstarSize.Large);
				star.life = sec2;
				Vector3 targetQ = xyz;
				targetQ.z = height;
				// Alpha stays 1 during the first 0.25 seconds of the fall, then equals s.life
				// divided by 1, reaching 0 with s.life. The coin sound rings only while s.Alpha
				// still reads 1, as the fade begins.
				star.AlphaAction = delegate(Sandstar s)
				{
					if (s.life < sec2 - sec)
					{
						if (s.Alpha == 1f)
						{
							DungeonEngine.se.Ring(s.posQ, "coin");
						}
						return s.life / (sec2 - sec);
					}
					return 1f;
				};
				// During the first 0.25 seconds the star falls from 32 above the tile to the tile,
				// as 32 * (1 - t^2). After that it hops, as 2 * (t2 - t2^2), peaking 0.5 above the
				// tile halfway through the remaining second.
				star.PopAction = delegate(Sandstar s)
				{
					float elapsed = sec2 - s.life;
					if (elapsed < sec)
					{
						float t = (elapsed - 0f) / (sec - 0f);
						Vector3 result = targetQ;
						result.z = targetQ.z + 32f * (1f - t * t);
						return result;
					}
					float t2 = (elapsed - sec) / (sec2 - sec);
					Vector3 result2 = targetQ;
					result2.z = targetQ.z + 2f * (t2 - t2 * t2);
					return result2;
				};
				yield return null;
			}
			i++;
		}
		// Waits 0.75 seconds, the fall plus half the hop, which is the hop's peak for the last
		// star spawned.
		yield return new WaitForSeconds(sec + (sec2 - sec) / 2f);
		// Enemies are gathered first because the coroutine cannot yield inside the ForEachChara
		// callback, and each enemyAction call gets its own frame.
		List<EnemyChara> enemys = new List<EnemyChara>();
		DungeonEngine.ctrl.ForEachChara(delegate(ActionChara chara)
		{
			if (chara is EnemyChara enemyChara && enemyChara.enabled)
			{
				enemys.Add(enemyChara);
			}
		});
		foreach (EnemyChara item in enemys)
		{
			enemyAction(item);
			yield return null;
		}
	}

	/// <summary>
	/// Runs a tornado in phases, waiting for all wrapped coroutines between them. It first spawns
	/// 30 tornado visuals, one per frame. It then runs upAction on each enabled object with
	/// non-negative R, C and H, marking each Busy, and runs downAction on those same objects.
	/// Finally each of them is set Idle.
	/// </summary>
	public IEnumerator TornadeEffect(Vector3 centerQ, Func<QuarterObject, IEnumerator> upAction, Func<QuarterObject, IEnumerator> downAction)
	{
		if (busyCount > 0)
		{
			yield return new WaitUntil(() => busyCount <= 0);
		}
		DungeonEngine.se.Ring(centerQ, "tornade");
		for (int j = 0; j < 30; j++)
		{
			StartCoroutine(WrapCoroutine(TornadeEffect(FriendsUtil.ScatterRC(centerQ, 4f))));
			yield return null;
		}
		List<QuarterObject> upped = new List<QuarterObject>();
		foreach (QuarterObject allObject in QuarterObject.AllObjects)
		{
			if (!(allObject.enabled && allObject.R >= 0 && allObject.C >= 0 && allObject.H >= 0))
			{
				continue;
			}
			// A null routine means the object is not lifted, so it is neither marked Busy nor
			// passed to downAction.
			IEnumerator routine = upAction(allObject);
			if (routine != null)
			{
				StartCoroutine(WrapCoroutine(routine));
				allObject.Busy();
				upped.Add(allObject);
				yield return null;
				yield return null;
			}
		}
		// This wait also covers the 30 tornado visuals, since they were wrapped too.
		if (busyCount > 0)
		{
			yield return new WaitUntil(() => busyCount <= 0);
		}
		foreach (QuarterObject item in upped)
		{
			IEnumerator routine = downAction(item);
			if (routine != null)
			{
				StartCoroutine(WrapCoroutine(routine));
				yield return null;
				yield return null;
			}
		}
		if (busyCount > 0)
		{
			yield return new WaitUntil(() => busyCount <= 0);
		}
		foreach (QuarterObject item2 in upped)
		{
			item2.Idle();
		}
	}

	/// <summary>
	/// A single tornado visual starts half a window height below centerQ on screen. It rises a full
	/// window height while growing to scale 2, both easing in with the square of progress.
	/// </summary>
	public IEnumerator TornadeEffect(Vector3 centerQ)
	{
		FrontEffectObject effect = MakeFrontEffect(AnimationEffect.Tornade);
		effect.GetComponent<SpriteRenderer>();
		Vector3 xYZ = centerQ.ToXYZ();
		xYZ.y -= FriendsApp.windowAspectH / 2;
		xYZ.z = frontOffset;
		effect.transform.position = xYZ;
		float y0 = xYZ.y;
		float current = 0f;
		Vector3 scale = new Vector3(current, current, 1f);
		while (current < 1f)
		{
			current = Mathf.MoveTowards(current, 1f, FriendsUtil.CalmDt(30));
			scale.x = 2f * current * current;
			scale.y = 2f * current * current;
			xYZ.y = y0 + (float)FriendsApp.windowAspectH * current * current;
			effect.transform.position = xYZ;
			effect.transform.localScale = scale;
			yield return null;
		}
		UnityEngine.Object.Destroy(effect.gameObject);
	}

	/// <summary>
	/// Grows a SmellFog sprite until it spans three window widths, at half the growth rate
	/// LightUpEffect uses, then fades it out and destroys it.
	/// </summary>
	public IEnumerator SmellFogEffect(Vector3 centerQ)
	{
		FrontEffectObject effect = MakeFrontEffect(SpriteEffect.SmellFog);
		SpriteRenderer component = effect.GetComponent<SpriteRenderer>();
		Vector3 xYZ = centerQ.ToXYZ();
		xYZ.z = frontOffset;
		effect.transform.position = xYZ;
		float k = 0f;
		float target = (float)FriendsApp.windowAspectW * 3f / component.sprite.textureRect.width;
		Vector3 scale = new Vector3(k, k, 1f);
		while (k < target)
		{
			k = Mathf.MoveTowards(k, target, FriendsUtil.CalmDt(1) / 2f);
			scale.x = k;
			scale.y = k;
			effect.transform.localScale = scale;
			yield return null;
		}
		Color color = component.color;
		target = 0f;
		while (color.a > 0f)
		{
			color.a = Mathf.MoveTowards(color.a, target, FriendsUtil.CalmDt(30));
			component.color = color;
			yield return null;
		}
		UnityEngine.Object.Destroy(effect.gameObject);
	}

	/// <summary>
	/// Instantiates the effect under this object so StopAllEffect can find it; an id missing from
	/// the bundle leaves the prefab's animator as it is.
	/// </summary>
	private EffectObject MakeEffect(AnimationEffect effect)
	{
		EffectObject component = UnityEngine.Object.Instantiate(effectPrefab, base.transform).GetComponent<EffectObject>();
		if (bundle.TryGetEffect(effect, out var def))
		{
			component.SetAnimator(def.controller, def.color);
		}
		return component;
	}

	private FrontEffectObject MakeFrontEffect(SpriteEffect effect)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(frontPrefab, base.transform);
		SpriteRenderer component = gameObject.GetComponent<SpriteRenderer>();
		if (bundle.TryGetEffect(effect, out var def))
		{
			component.color = def.color;
			component.sprite = def.sprite;
		}
		return gameObject.GetComponent<FrontEffectObject>();
	}

	/// <summary>
	/// For animated front effects, an Animator is added to the new object and given the bundle's
	/// controller instead of a sprite.
	/// </summary>
	private FrontEffectObject MakeFrontEffect(AnimationEffect effect)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(frontPrefab, base.transform);
		SpriteRenderer component = gameObject.GetComponent<SpriteRenderer>();
		Animator animator = gameObject.AddComponent<Animator>();
		if (bundle.TryGetEffect(effect, out var def))
		{
			component.color = def.color;
			animator.runtimeAnimatorController = def.controller;
		}
		return gameObject.GetComponent<FrontEffectObject>();
	}

	/// <summary>
	/// Counts a coroutine in busyCount while it runs; yielding the enumerator runs it as a nested
	/// coroutine, and this one resumes only when that finishes.
	/// </summary>
	private IEnumerator WrapCoroutine(IEnumerator action)
	{
		busyCount++;
		yield return action;
		busyCount--;
	}
}
