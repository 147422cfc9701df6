/*
 * Opens the pause menu for user-controlled actors only, without using a turn; Fire calls Pause
 * immediately and returns null instead of a coroutine.
 */
using System.Collections;
using UnityEngine;

public class SystemMenuCommand : SingletonBehaviour<SystemMenuCommand>, IActionCommand {

	public string Name {
		get { return "メニュー"; }
	}

	public bool UseTurn { get { return false; } }

	protected static ActionCommandCondition condition = new ActionCommandCondition(
		isUser : true
	);

	public bool CanDo( ThinkingChara actor, ActionContext context )
	{
		if( !condition.CanDo( actor, context ) ) {
			return false;
		}

		return true;
	}

	public IEnumerator Fire( ThinkingChara actor, ActionContext context)
	{
		DungeonEngine.ui.Pause();

		return null;
	}
}
