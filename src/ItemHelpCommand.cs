/*
 * Shows item help and lets the player name unidentified items, both without using a turn. Help is
 * refused only for an item the item dictionary reports as unknown; firing marks the item known and
 * shows its description, or a no-item line. Naming is the complement: it needs an item reported as
 * not known, then opens a text input and keeps a non-empty name.
 */
using System.Collections;
using UnityEngine;

/// <summary >
/// ヘルプ
/// </summary>
public class ItemHelpCommand : SingletonBehaviour<ItemHelpCommand>, IActionCommand
{
	/// <summary>
	/// アクションコマンド受付条件
	/// </summary>
	protected static ActionCommandCondition condition
		= new ActionCommandCondition(
			determined:true
		);

	/// <summary>
	/// Shown when the command runs with no item selected.
	/// </summary>
	private static string[] noItemDesc = new string[]{
		"今は何も持っていない",
	};

	public string Name { get { return "ヘルプ"; } }
	public bool UseTurn { get { return false; } }
	public bool CanDo(ThinkingChara actor, ActionContext context)
	{
		if (!condition.CanDo(actor, context)) return false;

		if (context.item != null)
		{
			// The == false test means a missing ItemDict still allows help, and no item is allowed
			// too.
			if (FriendsData.ItemDict?.IsKnown(context.item.id) == false) return false;
		}

		return true;
	}

	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		if (context.item != null) SystemSaveData.SetItemKnown(context.item.id);
		yield return DungeonEngine.ui.ShowSystemMessage(Name, GetHelpString(actor, context));
		yield return new WaitForSeconds(FriendsInput.intervalSec);
	}

	/// <summary>
	/// ヘルプメッセージの取得
	/// </summary>
	public string[] GetHelpString(ThinkingChara actor, ActionContext context)
	{
		if (context.item == null) return noItemDesc;
		return context.item.id.Description();
	}
}

/// <summary >
/// 名前付け
/// </summary>
public class ItemNameCommand : SingletonBehaviour<ItemNameCommand>, IActionCommand
{
	protected static ActionCommandCondition condition
		= new ActionCommandCondition(
			determined:true
		);

	public string Name { get { return "名前付け"; } }
	public bool UseTurn { get { return false; } }
	public bool CanDo(ThinkingChara actor, ActionContext context)
	{
		if (!condition.CanDo(actor, context)) return false;
		if (context.item == null) return false;

		// With ?? true a missing ItemDict refuses naming, as does an item already known.
		if (FriendsData.ItemDict?.IsKnown(context.item.id) ?? true) return false;

		return true;
	}

	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		SoundPlayer.RingSE("ok");
		// The UI input coroutine is returned directly, so the ok sound plays when Fire is called.
		// The callback ignores null or empty text, so cancelling keeps the current name.
		return DungeonEngine.ui.Input("アイテムに名前を付ける", "", 9,
			newName =>
			{
				if (newName != null && newName.Length > 0)
				{
					FriendsData.ItemDict.SetName(context.item.id, newName);
					DungeonEngine.ui.UpdateItemName();
				}
			}
		);
	}
}
