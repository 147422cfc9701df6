/*
 * Rings a named sound at the parent QuarterObject, or through SoundPlayer when there is no such
 * parent.
 */
using UnityEngine;

public class EffectEventController : MonoBehaviour
{
	private void RingSE(string name)
	{
		QuarterObject component = base.transform.parent?.GetComponent<QuarterObject>();
		if ((bool)component)
		{
			DungeonEngine.se.Ring(component, name);
		}
		else
		{
			SoundPlayer.RingSE(name, 1f, 0f);
		}
	}
}
