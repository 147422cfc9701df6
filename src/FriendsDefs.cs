/// <summary>
/// Mode helpers; any mode other than Fennec counts as Araisan.
/// </summary>
public static class FriendsDefs
{
	public static bool IsFennec( this Mode mode )
	{
		return mode == Mode.Fennec;
	}

	public static bool IsAraisan( this Mode mode )
	{
		return mode.IsFennec() == false;
	}
}
