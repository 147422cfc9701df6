/// <summary>
/// Returns the water label whenever Swim is set, even alongside other flags, and the ground label
/// otherwise.
/// </summary>
public static class MoveTypeExt
{
	public static string ToLabel(this MoveType type)
	{
		if (type.HasFlag(MoveType.Swim))
		{
			return "水";
		}
		return "地";
	}
}
