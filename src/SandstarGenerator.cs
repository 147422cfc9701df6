/*
 * Emits Sandstars around the QuarterObject on the same GameObject. Each frame step grows by
 * frequency, and once it passes 1, one star may be created depending on RandomPopRate, and 1 is
 * subtracted. Generate scatters the position by deviation, pops a star from SandstarFactory, and
 * applies this generator's life, speed rate and clean flag.
 */
using UnityEngine;

[RequireComponent(typeof(QuarterObject))]
public class SandstarGenerator : MonoBehaviour
{
	[SerializeField]
	float frequency = 0.01f;
	[SerializeField]
	float life = 5;
	[SerializeField]
	float deviation = 0.3f;
	[SerializeField]
	SandstarSize size = SandstarSize.Normal;
	[SerializeField]
	bool isClean = true;

	public float RandomPopRate { get; set; } = 1;

	float step = 0;
	QuarterObject obj;

	void Update()
	{
		// The counter is per frame, not per second, so a frequency of 0.01 makes an attempt
		// roughly every 100 frames.
		step += frequency;
		if (step > 1)
		{
			// With a rate of 0.3, a star is generated only when RandRatio returns less than 0.3.
			// The counter drops by 1 whether or not one is generated.
			if (RandomPopRate < 1 && FriendsUtil.RandRatio() >= RandomPopRate)
			{
				// ポップ率が1未満の場合はランダムチェックを通って初めて生成
			}
			else
			{
				Generate();
			}
			step -= 1;
		}
	}

	/// <summary>
	/// A null argument keeps the current setting, but step is always overwritten, which resets the
	/// counter to 0 by default.
	/// </summary>
	public void SetParameters(float? frequency = null, float? life = null, float? deviation = null, SandstarSize? size = null, float step = 0)
	{
		if (frequency.HasValue)
		{
			this.frequency = frequency.Value;
		}
		if (life.HasValue)
		{
			this.life = life.Value;
		}
		if (deviation.HasValue)
		{
			this.deviation = deviation.Value;
		}
		if (size.HasValue)
		{
			this.size = size.Value;
		}
		this.step = step;
	}

	public void SetClean(bool clean)
	{
		isClean = clean;
	}

	public void Generate(float speed_rate = 1f)
	{
		if (obj == null)
		{
			obj = GetComponent<QuarterObject>();
		}

		var pos = FriendsUtil.ScatterRC(obj.posQ, deviation);
		var star = SingletonMonoBehaviour<SandstarFactory>.Instance.PopSandStar(pos, size);
		star.life = life;
		// The star's speed was just reset to 1 by the factory, so the result equals speed_rate.
		star.speed = star.speed * speed_rate;
		star.SetClean(isClean);
	}
}
