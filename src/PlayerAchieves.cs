/*
 * Keeps a serialized counter and a fired flag for each PlayerAchieve.Type. Done builds the array
 * on demand with one zeroed entry per enum value and then counts. Count, TryFired and Clear treat
 * a null array as empty and never create it. Clear resets only the count, so a type already fired
 * stays fired.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerAchieves
{
	[SerializeField]
	private PlayerAchieve[] achieves;

	public void Done(PlayerAchieve.Type type)
	{
		// Also rebuilds when the serialized array is empty, not only when it is null.
		if (achieves == null || achieves.Length <= 0)
		{
			var values = (PlayerAchieve.Type[])Enum.GetValues(typeof(PlayerAchieve.Type));
			achieves = Array.ConvertAll(values, t => new PlayerAchieve { type = t, count = 0, fired = false });
		}
		var index = Array.FindIndex(achieves, a => a.type == type);
		if (index < 0)
		{
			return;
		}
		achieves[index].count++;
	}

	public int Count(PlayerAchieve.Type type)
	{
		if (achieves == null)
		{
			return 0;
		}
		var index = Array.FindIndex(achieves, a => a.type == type);
		if (index < 0)
		{
			return 0;
		}
		return achieves[index].count;
	}

	public bool TryFired(PlayerAchieve.Type type)
	{
		if (achieves == null)
		{
			return false;
		}
		var index = Array.FindIndex(achieves, a => a.type == type);
		if (index < 0)
		{
			return false;
		}
		// TryFired succeeds once per type. For example, after two Done calls it returns true, and
		// every later call returns false.
		if (achieves[index].count <= 0 || achieves[index].fired)
		{
			return false;
		}
		achieves[index].fired = true;
		return true;
	}

	public void Clear(PlayerAchieve.Type type)
	{
		if (achieves == null)
		{
			return;
		}
		var index = Array.FindIndex(achieves, a => a.type == type);
		if (index < 0)
		{
			return;
		}
		achieves[index].count = 0;
	}
}
