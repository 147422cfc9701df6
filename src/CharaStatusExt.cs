/*
 * Extension methods on the CharaStatus flags map a single status to a turn length and a display
 * label, and expand a combined flag value into a list of labels. DisplayNames tests bits 1 to 31
 * one at a time and passes each set bit to DisplayName. It keeps only bits that have a label and
 * skips labels it has already added. StatusTurn does not interact with the other two.
 */
using System.Collections.Generic;

/// <summary>
/// CharaStatusの拡張メソッド
/// </summary>
public static class CharaStatusExt
{
	/// <summary>
	/// Returns -1 for Wild, Bind, Swimmable and any value not listed. isBoss only changes Shine,
	/// Ghost, Dark and SkillLock; for example, Ghost gives 100 normally but 5 for a boss.
	/// </summary>
	public static int StatusTurn(this CharaStatus status, bool isBoss = false)
	{
		switch (status)
		{
			case CharaStatus.DoubleAction: return 40;
			case CharaStatus.HalfAction: return 20;
			case CharaStatus.Wild: return -1;
			case CharaStatus.Poison: return 20;
			case CharaStatus.Bind: return -1;
			case CharaStatus.Shine: return isBoss ? 10 : -1;
			case CharaStatus.Ghost: return isBoss ? 5 : 100;
			case CharaStatus.Dark: return isBoss ? 5 : 25;
			case CharaStatus.Sleep: return 40;
			case CharaStatus.Paralysis: return 40;
			case CharaStatus.Drunk: return 20;
			case CharaStatus.SkillLock: return isBoss ? 20 : -1;
			case CharaStatus.Downless: return 20;
			case CharaStatus.Weak: return 40;
			case CharaStatus.HitDown: return 40;
			case CharaStatus.Lucky: return 100;
			case CharaStatus.GrowUp: return 200;
			case CharaStatus.GrowDown: return 200;
			case CharaStatus.Swimmable: return -1;
			case CharaStatus.HealUp: return 100;
			case CharaStatus.HealDown: return 100;
			default: return -1;
		}
	}

	/// <summary>
	/// Matches single statuses only, so a combined flag value or an unlisted one returns null.
	/// DisplayNames uses that null to skip a bit.
	/// </summary>
	public static string DisplayName(this CharaStatus status)
	{
		switch (status)
		{
			case CharaStatus.DoubleAction: return "QUICK";
			case CharaStatus.HalfAction: return "SLOW";
			case CharaStatus.Wild: return "WILD";
			case CharaStatus.Poison: return "POISON";
			case CharaStatus.Bind: return "BIND";
			case CharaStatus.Shine: return "SHINE";
			case CharaStatus.Ghost: return "GHOST";
			case CharaStatus.Dark: return "DARK";
			case CharaStatus.Sleep: return "SLEEP";
			case CharaStatus.Drunk: return "DRUNK";
			case CharaStatus.Paralysis: return "STOP";
			case CharaStatus.Downless: return "DOWNLESS";
			case CharaStatus.SkillLock: return "LOCK";
			case CharaStatus.Weak: return "WEAK";
			case CharaStatus.HitDown: return "HIT DOWN";
			case CharaStatus.Lucky: return "LUCKY";
			case CharaStatus.GrowUp: return "GROW UP";
			case CharaStatus.GrowDown: return "NO GROW";
			case CharaStatus.Swimmable: return "WATER";
			case CharaStatus.HealUp: return "HEAL UP";
			case CharaStatus.HealDown: return "HEAL Down";
			default: return null;
		}
	}

	/// <summary>
	/// Health returns null rather than an empty list. Any other value returns a list, which is
	/// empty when no set bit has a label.
	/// </summary>
	public static List<string> DisplayNames(this CharaStatus status)
	{
		if (status == CharaStatus.Health)
		{
			return null;
		}
		List<string> result = new List<string>();
		// Starts at bit 1, so bit 0 is never tested, and labels come out in ascending bit order.
		for (int i = 1; i < 32; i++)
		{
			var check = (CharaStatus)(1 << i);
			if (status.HasFlag(check))
			{
				var name = check.DisplayName();
				if (name != null)
				{
					if (result == null)
					{
						result = new List<string>();
					}
					else if (result.Contains(name))
					{
						// A label already in the list is not added again, so two flags that share
						// a label appear once.
						continue;
					}
					result.Add(name);
				}
			}
		}
		return result;
	}
}
