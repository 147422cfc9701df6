/// <summary>
/// IsMyTurn lets only Double-wait characters act in a double turn, and all but Skip otherwise.
/// After a turn-using command, DoubleAction alternates wait between Double and Normal, and
/// HalfAction between Skip and Normal. With no command, isDoubleTurn false resets wait to Normal,
/// while null or true leave it unchanged.
/// </summary>
public static class ThinkingCharaExt
{
	public static bool IsMyTurn(this CharaParameter parameter, bool isDoubleTurn)
	{
		if (isDoubleTurn)
		{
			return parameter.wait == WaitTurn.Double;
		}
		return parameter.wait != WaitTurn.Skip;
	}

	public static void UpdateWaitTurn(this CharaParameter parameter, CharaStatus turnStatus, IActionCommand cmd, bool? isDoubleTurn)
	{
		if (cmd != null)
		{
			if (cmd.UseTurn)
			{
				if (turnStatus.HasFlag(CharaStatus.DoubleAction) && parameter.wait != WaitTurn.Double)
				{
					parameter.wait = WaitTurn.Double;
				}
				else if (turnStatus.HasFlag(CharaStatus.HalfAction) && parameter.wait != WaitTurn.Skip)
				{
					parameter.wait = WaitTurn.Skip;
				}
				else
				{
					parameter.wait = WaitTurn.Normal;
				}
			}
		}
		else if (isDoubleTurn == false)
		{
			parameter.wait = WaitTurn.Normal;
		}
	}
}
