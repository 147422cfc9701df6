/// <summary>
/// Flags; Walk is 0, so HasFlag(Walk) is true for every value.
/// </summary>
public enum MoveType
{
	Walk,
	Swim = 1 << 0,
	Fly = 1 << 1,
}

public static class MoveTypeExt
{
	public static string ToLabel(this MoveType type)
	{
		if (type.HasFlag(MoveType.Swim))
		{
			// Swim wins over Fly when both flags are set.
			return "水";
		}
		return "地";
	}
}
