/*
 * Tracks a serializable list of countdowns, one per status. RegisterStatus adds a timer or
 * overwrites the remaining turns of an existing one. UpdateStatus takes one turn from every timer,
 * removes those at 0 or below, and returns them ORed together. ClearTemporaryStatus removes and
 * returns every timer not covered by CharaStatus.CarryOverStatus. The list is created on the first
 * registration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class StatusTimers
{
	[Serializable]
	public class StatusTimer
	{
		public int turn;
		public CharaStatus status;
	}

	public List<StatusTimer> timers;

	public void RegisterStatus(CharaStatus status, int turn)
	{
		if (timers == null)
		{
			timers = new List<StatusTimer> { new StatusTimer { turn = turn, status = status } };
		}
		else
		{
			var index = timers.FindIndex(s => s.status == status);
			if (index >= 0)
			{
				// Registering again replaces the count rather than adding to it, so 5 turns left
				// plus a new registration of 20 leaves 20.
				timers[index].turn = turn;
			}
			else
			{
				timers.Add(new StatusTimer { turn = turn, status = status });
			}
		}
	}

	public void UnregisterStatus(CharaStatus status)
	{
		if (timers == null)
		{
			return;
		}
		var index = timers.FindIndex(s => s.status == status);
		if (index >= 0)
		{
			timers.RemoveAt(index);
		}
	}

	public CharaStatus UpdateStatus()
	{
		if (timers == null || timers.Count == 0)
		{
			return CharaStatus.Health;
		}
		CharaStatus rem_status = CharaStatus.Health;
		for (int i = 0; i < timers.Count; i++)
		{
			// A timer with 1 turn left expires on this call. A timer registered with 0 or less
			// expires on the next call.
			timers[i].turn--;
			if (timers[i].turn <= 0)
			{
				rem_status |= timers[i].status;
			}
		}
		if (rem_status == CharaStatus.Health)
		{
			// When nothing expired, the list is left untouched and Health is returned.
			return CharaStatus.Health;
		}

		timers.RemoveAll(s => s.turn <= 0);
		return rem_status;
	}

	public bool HasLimit(CharaStatus status)
	{
		if (timers == null)
		{
			return false;
		}
		return timers.FindIndex(s => s.status == status) >= 0;
	}

	/// <summary>
	/// 温存されるバッドステータスを除いたステータスを解除
	/// </summary>
	/// <returns></returns>
	public CharaStatus ClearTemporaryStatus()
	{
		if (timers == null)
		{
			return CharaStatus.Health;
		}
		CharaStatus result = CharaStatus.Health;
		// Walks backward so that RemoveAt does not shift entries not yet visited.
		for (int i = timers.Count - 1; i >= 0; i--)
		{
			var current = timers[i].status;
			// A timer is kept only if every bit of its status is included in CarryOverStatus.
			if (!CharaStatus.CarryOverStatus.HasFlag(current))
			{
				result |= timers[i].status;
				timers.RemoveAt(i);
			}
		}
		return result;
	}
}
