/*
 * Provides the base for sprite pieces placed under a QuarterObject. Each instance stays in
 * AllParts from Awake to OnDestroy. UpdateParts finds the parent through a weak reference and
 * calls UpdateImpl only when something changed: fade, the parent's BodyColor, subclass-reported
 * parent state, or the context, or when no colour has been recorded yet. UpdateImpl positions the
 * part, then either applies the parent's colour at once or fades to it in a coroutine from the
 * last applied colour. Fade alpha and the slide offsets fadeR and fadeC feed both position and
 * colour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 立ち絵（の何か）
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public abstract class SpriteParts : MonoBehaviour
{
	public static HashSet<SpriteParts> AllParts { get; } = new HashSet<SpriteParts>();

	/// <summary>
	/// Multiplied into the final alpha by AdjustColoring, and read directly by ShadowParts.
	/// </summary>
	[SerializeField]
	protected float fadeAlpha = 1f;
	[SerializeField]
	Color defaultColor = Color.white;
	/// <summary>
	/// Slide offsets in row and column units, added to the position in AdjustPos.
	/// </summary>
	protected float fadeR = 0f;
	protected float fadeC = 0f;

	SpriteRenderer sprite_;
	/// <summary>
	/// Set on the first UpdateParts. GetComponentInParent also checks this GameObject itself.
	/// </summary>
	System.WeakReference<QuarterObject> parent;
	/// <summary>
	/// The last colour taken from the parent. Null means none, which forces UpdateImpl to run and
	/// apply the colour without fading.
	/// </summary>
	Color? prevColor;
	/// <summary>
	/// The running fade, kept so that a new update can stop it before starting another.
	/// </summary>
	IEnumerator routineColoring;

	ChangeDetector<float> alphaDetector = new ChangeDetector<float>(1);
	ChangeDetector<float> fadeRDetector = new ChangeDetector<float>(0);
	ChangeDetector<float> fadeCDetector = new ChangeDetector<float>(0);
	ChangeDetector<Color> colorDetector = new ChangeDetector<Color>(Color.white);

	protected abstract FriendsApp.ZOffsetOrder PartsOrder { get; }
	protected virtual bool IsFloatable { get { return false; } }

	protected SpriteRenderer Sprite
	{
		get
		{
			if (sprite_ == null)
			{
				sprite_ = GetComponent<SpriteRenderer>();
			}
			return sprite_;
		}
	}

	/// <summary>
	/// Scales white by the value; for example, 0.5 gives grey 0.5, and the alpha is later replaced
	/// by fadeAlpha. The last recorded colour is applied again so the change shows at once.
	/// </summary>
	public float DefaultBright
	{
		set
		{
			defaultColor = Color.white * value;
			if (prevColor.HasValue)
			{
				AdjustColoring(prevColor.Value);
			}
		}
	}

	private void Awake()
	{
		AllParts.Add(this);
	}
	private void OnDestroy()
	{
		AllParts.Remove(this);
	}

	public void SetSprite(Sprite s)
	{
		Sprite.sprite = s;
	}

	public void SetFlip(Direction dir)
	{
		Sprite.flipX = !dir.IsLeft();
	}

	public void UpdateParts(PartsRenderContext context)
	{
		if (parent == null)
		{
			parent = new System.WeakReference<QuarterObject>(GetComponentInParent<QuarterObject>());
		}
		QuarterObject p;
		// Unity's == also treats a destroyed parent as null. A part that has lost its parent logs
		// a warning and destroys itself.
		if (!parent.TryGetTarget(out p) || p == null)
		{
			Debug.LogWarning("lonely parts!");
			Destroy(gameObject);
			return;
		}

		// All detectors are updated before the test so none is skipped by short-circuiting and
		// each keeps the current value.
		bool fade_dirty = IsFadeDirty();
		bool color_dirty = colorDetector.Update(p.BodyColor);
		bool parent_dirty = IsParentDirty(p);
		// fade, color, parentのいずれかに変化があった時は再計算
		if (fade_dirty || color_dirty || parent_dirty || !prevColor.HasValue || context.Dirty)
		{
			UpdateImpl(p, context);
		}
	}

	private bool IsFadeDirty()
	{
		bool alpha = alphaDetector.Update(fadeAlpha);
		bool r = fadeRDetector.Update(fadeR);
		bool c = fadeCDetector.Update(fadeC);
		return alpha || r || c;
	}

	protected virtual bool IsParentDirty(QuarterObject parent)
	{
		return false;
	}

	protected virtual void UpdateImpl(QuarterObject parent, PartsRenderContext context)
	{
		AdjustPos();
		if (routineColoring != null)
		{
			// Stops any running fade so two coroutines never write the colour at once.
			StopCoroutine(routineColoring);
			routineColoring = null;
		}

		Color color = parent.BodyColor;

		// 灼熱感知が有効ならキャラを赤くする
		if (context.HeatSensor > 0 && parent.Temperature >= context.HeatSensor)
		{
			// Heat sensing turns the sprite red. For example, BodyColor alpha 0.6 becomes r 0.9, g
			// and b 0.6, and alpha 1.
			float val = color.a;
			color.r = (3 + val) / 4;
			color.g = val;
			color.b = val;
			color.a = 1f;
		}

		// とりあえず一回リセットしておく
		if (!prevColor.HasValue || !gameObject.activeSelf)
		{
			AdjustColoring(color);
			return;
		}

		// 色を指定カラーまでフェードさせる
		routineColoring = FadeColoring(prevColor.Value, color);
		StartCoroutine(routineColoring);
	}

	private IEnumerator FadeColoring(Color current_color, Color target_color)
	{
		Color color = current_color;
		while (true)
		{
			// Each channel moves by Dt(30) per frame. MoveTowards lands exactly on the target, so
			// the equality test ends the loop.
			float delta = FriendsUtil.Dt(30);
			color.r = Mathf.MoveTowards(color.r, target_color.r, delta);
			color.g = Mathf.MoveTowards(color.g, target_color.g, delta);
			color.b = Mathf.MoveTowards(color.b, target_color.b, delta);
			color.a = Mathf.MoveTowards(color.a, target_color.a, delta);
			AdjustColoring(color);

			if (color == target_color)
			{
				break;
			}
			yield return null;
		}
	}

	protected virtual void AdjustColoring(Color target_color)
	{
		// Stores the untinted parent colour, so the next fade starts from that colour and not from
		// the tinted result.
		ResetColor(target_color);

		Color color = defaultColor;
		color.a = fadeAlpha;
		// For example, defaultColor grey 0.8 with fadeAlpha 0.5 and a white target gives (0.8,
		// 0.8, 0.8, 0.5).
		color *= target_color;

		Sprite.color = color;
	}

	public void ResetColor(Color? color = null)
	{
		prevColor = color;
	}

	protected virtual void AdjustPos(float r = 0f, float c = 0f, float h = 0f)
	{
		var pos = FriendsApp.ToXYZ(r + fadeR, c + fadeC, h, PartsOrder);
		// x and y follow the fractional slide, but z uses the rounded cell, so draw order changes
		// only when the slide passes half a cell. Floatable parts are moved 1 further in z.
		pos.z = FriendsApp.ToRealZ(Mathf.Round(r + fadeR), Mathf.Round(c + fadeC), h, PartsOrder);
		pos.y += 10;
		if (IsFloatable)
		{
			pos.z -= 1;
		}

		transform.localPosition = pos;
	}

	//================================================================
	/// <summary>
	/// is_inによる始点と終点の数値を取得
	/// </summary>
	/// <param name="is_in"></param>
	/// <param name="s"></param>
	/// <param name="e"></param>
	public static void GetFadeParam(bool is_in, out float s, out float e)
	{
		// Fading in runs from -1 to 0, and fading out runs from 0 to 1.
		s = is_in ? -1 : 0;
		e = is_in ? 0 : 1;
	}

	/// <summary>
	/// スライド量を設定（方向+距離）
	/// </summary>
	/// <param name="dir"></param>
	/// <param name="step"></param>
	public void SetSlideStep(Direction dir, float step)
	{
		SetSlideStep(dir.R() * step, dir.C() * step);
	}

	/// <summary>
	/// スライド量を設定（座標）
	/// </summary>
	/// <param name="r"></param>
	/// <param name="c"></param>
	public void SetSlideStep(float r, float c)
	{
		fadeR = r;
		fadeC = c;
	}

	/// <summary>
	/// スライド量を取得
	/// </summary>
	/// <param name="r"></param>
	/// <param name="c"></param>
	public void GetSlideStep(out float r, out float c)
	{
		r = fadeR;
		c = fadeC;
	}

	/// <summary>
	/// フェードのアルファ値を設定
	/// </summary>
	/// <param name="alpha"></param>
	public void SetFadeAlpha(float alpha)
	{
		fadeAlpha = alpha;
	}

	/// <summary>
	/// フェードのアルファ値を取得
	/// </summary>
	/// <returns></returns>
	public float GetFadeAlpha()
	{
		return fadeAlpha;
	}

	/// <summary>
	/// フェードステップ（0～1）を設定
	/// ※ α値は1からステップの絶対値を引いた値になる
	/// </summary>
	/// <param name="dir"></param>
	/// <param name="step"></param>
	public void SetFadeStep(Direction? dir, float step)
	{
		// For example, a step of -0.5 gives alpha 0.5 and, when dir is given, a slide of half a
		// cell against dir.
		SetFadeAlpha(1 - Mathf.Abs(step));
		if (dir.HasValue)
		{
			SetSlideStep(dir.Value, step);
		}
	}
}
