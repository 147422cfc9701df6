/*
 * Builds help text for whatever lies in front of the actor and shows it as a system message
 * without using a turn. GetHelpString follows a fixed priority: darkness, a missing or
 * out-of-range tile, a height step the actor cannot take, a helpable partner or enemy, a block, an
 * item, a visible trap, and finally the tile type. Text comes from the HelpExt tables, and partner
 * and enemy lines are built in one shared buffer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary >
/// ヘルプ
/// </summary>
public class CheckHelpCommand : SingletonBehaviour<CheckHelpCommand>, IActionCommand
{
	protected static ActionCommandCondition condition
		= new ActionCommandCondition(
			determined:true,
			physical:ActionCommandCondition.Physical.act
		);

	/// <summary>
	/// Cleared at the start of each builder; ShowEnemyHelp returns a copy via ToArray, so no caller
	/// keeps the list itself.
	/// </summary>
	private List<string> buf = new List<string>();

	public string Name { get { return "ヘルプ"; } }
	public bool UseTurn { get { return false; } }
	public bool CanDo(ThinkingChara actor, ActionContext context)
	{
		if (!condition.CanDo(actor, context)) return false;

		return true;
	}

	public IEnumerator Fire(ThinkingChara actor, ActionContext context)
	{
		yield return DungeonEngine.ui.ShowSystemMessage(Name, GetHelpString(actor, context));
		yield return new WaitForSeconds(FriendsInput.intervalSec);
	}

	/// <summary>
	/// ヘルプメッセージの取得
	/// </summary>
	public string[] GetHelpString(ThinkingChara actor, ActionContext context)
	{
		if (actor.IsDark) return HelpExt.ExtraHelp.Dark.Description();
		if (context.front?.tile == null) return HelpExt.ExtraHelp.OutOfRoom.Description();
		// Heights of 32 or more read as outside the room, and 0 or less as an abyss.
		if (context.front.tile.height >= 32)
			return HelpExt.ExtraHelp.OutOfRoom.Description();
		if (context.front.tile.height <= 0)
			return HelpExt.ExtraHelp.Abyss.Description();
		// Example: front height 5, actor H 2 and UpStep 2 give a difference of 3 > 2, so OverStep;
		// front height 0 is caught earlier as Abyss.
		if (context.front.tile.height - actor.H > actor.UpStep)
			return HelpExt.ExtraHelp.OverStep.Description();
		if (context.front.tile.height - actor.H < -actor.DownStep)
			return HelpExt.ExtraHelp.UnderStep.Description();

		var pchara = context.front.chara as PlayerChara;
		if (pchara != null && pchara.Helpable()) return ShowPartnerHelp(pchara);

		var enemy = context.front.chara as EnemyChara;
		if (enemy != null && enemy.Helpable())
		{
			// Asking for help on an enemy marks it known in the system save data.
			SystemSaveData.SetEnemyKnown(enemy.id);
			return ShowEnemyHelp(enemy);
		}
		
		if (context.front.block != null) return context.front.block.Block.id.Description();
		var item = context.front.obj as ItemObject;
		if (item != null)
		{
			return new string[]{
				$"{item.Item.DisplayName()} が\n落ちている"
			};
		}
		var trap = context.front.obj as TrapObject;
		if (trap != null && trap.Helpable()) return trap.Trap.id.Description();
		return context.front?.tile.Type.Description();
	}

	private string[] ShowPartnerHelp(PlayerChara chara)
	{
		string line1 = $"{chara.nickname}\nHP:{chara.Parameter.HP.Value} SP:{chara.Parameter.SP.Value}";
		
		buf.Clear();
		chara.GetStatusNames(ref buf);
		// Requires GetStatusNames to add at least one entry; only the first two are shown.
		string line2 = buf[0];
		if (buf.Count >= 2) line2 += "\n" + buf[1];
		
		return new string[]{line1, line2};
	}

	private string[] ShowEnemyHelp(EnemyChara enemy)
	{
		SystemSaveData.SetEnemyKnown(enemy.id);
		string head = enemy.id.Name() + "\n" + enemy.id.family.Name();
		// Levels are zero-based: level 0 displays as レベル1, and any negative level shows as
		// unknown.
		if (enemy.id.level >= 0) head += $" レベル{enemy.id.level+1}";
		else                     head += " レベル？？";

		buf.Clear();
		buf.Add(head);
		buf.AddRange(enemy.id.Description());

		return buf.ToArray();
	}
}
