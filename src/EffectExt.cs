/// <summary>
/// Only Rock counts as a kept effect, so PopEffect leaves it undestroyed.
/// </summary>
public static class EffectExt
{
	public static bool IsKeepEffect(this AnimationEffect effect)
	{
		return effect == AnimationEffect.Rock;
	}
}
