/*
 * Checks the first steps of a dungeon run from Play's seeded new game, in which floor 0 comes out
 * the same each time. Each test types key lines through Play.Type, then checks the printed text
 * and the DungeonController state reached through DungeonEngine.ctrl. Positions are read back
 * through GetCharaAt, turns through FriendsData.Turn, and each chara's last decision through
 * Brain.prevJudge.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The dungeon run's first jobs, one short test a job, from a new game.</summary>
public class DungeonTests : Play
{
	/// <summary>
	/// This is read on every use, so it follows whichever controller the current boot made.
	/// </summary>
	DungeonEngine.DungeonController Ctrl => DungeonEngine.ctrl;
	PlayerChara Fennec => Ctrl.GetFenecChara();

	[Fact]
	public void New_game_builds_floor_0_with_the_friends_enemies_items_and_goal()
	{
		var shown = NewGame();
		Assert.Contains("[LevelCall] ちか 0m", shown);
		Assert.Contains("[HP] 20", shown);
		Assert.Contains("[Voice] ここが ちかの アナの 入り口なのだ！", shown);
		Assert.Equal(0, FriendsData.Turn);
		// Fennec must also be registered in the controller's grid at her own cell, not only carry
		// R and C.
		Assert.Same(Fennec, Ctrl.GetCharaAt(Fennec.R, Fennec.C));
		Assert.Same(Ctrl.GetAraisanChara(), Ctrl.GetCharaAt(Ctrl.GetAraisanChara().R, Ctrl.GetAraisanChara().C));
		// More than two means at least one chara is on the floor besides the two friends.
		Assert.True(Ctrl.GetCharaCount() > 2);
		Assert.NotNull(Ctrl.GetGoalObject(false));
		// Type returns everything the map line printed, and F, * and the Zako entry are looked for
		// anywhere in that text.
		var map = Type("map");
		Assert.Contains("F", map);
		Assert.Contains("*", map);
		Assert.Contains("Zako lv0", map);
	}

	[Fact]
	public void A_typed_key_is_one_turn_after_which_partner_and_enemies_act()
	{
		NewGame();
		// FreeDir picks a diagonal whose cell is free, empty and within Fennec's step. The move
		// cannot be blocked, so the target (r, c) is known before typing.
		var dir = FreeDir();
		var (r, c) = (Fennec.R + dir.R(), Fennec.C + dir.C());
		var others = Object.FindObjectsOfType<ThinkingChara>().Where(t => t != Fennec).ToList();
		// Every other chara's last judgement is set to Thinking first. Any other value after the
		// key then proves that chara judged during this turn.
		others.ForEach(t => t.Brain.prevJudge = BrainJudge.Thinking);
		Type(Key(dir));
		Assert.Equal(1, FriendsData.Turn);
		Assert.Equal((r, c), (Fennec.R, Fennec.C));
		Assert.NotEqual(BrainJudge.Thinking, Ctrl.GetAraisanChara().Brain.prevJudge);
		// At least one enemy must have judged; the check does not require every enemy to.
		Assert.Contains(others, t => t is EnemyChara && t.Brain.prevJudge != BrainJudge.Thinking);
	}

	[Fact]
	public void Rotate_turns_in_place_and_stay_spends_a_turn()
	{
		NewGame();
		var (r, c) = (Fennec.R, Fennec.C);
		// The target differs from the current facing, so the direction check can only pass if the
		// rotate really turned her.
		var dir = Fennec.Dir == Direction.UR ? Direction.DL : Direction.UR;
		// Holding a with a direction only turns her, and the Turn check below shows this costs no
		// turn. a+c then stays in place and costs one.
		Type("a+" + Key(dir));
		Assert.Equal(dir, Fennec.Dir);
		Assert.Equal(0, FriendsData.Turn);
		Type("a+c");
		Assert.Equal(1, FriendsData.Turn);
		Assert.Equal((r, c, dir), (Fennec.R, Fennec.C, Fennec.Dir));
	}

	[Fact]
	public void Attack_deals_the_calculated_damage_and_a_beaten_enemy_drops_its_item()
	{
		NewGame();
		var dir = FreeDir();
		var (r, c) = (Fennec.R + dir.R(), Fennec.C + dir.C());
		// This builds a level-0 Drop enemy with HP.Reset(1) and faces it back toward Fennec with
		// dir.Inv(), so a few swings are enough to beat it.
		var id = new EnemyID { family = EnemyFamily.Drop, level = 0 };
		var parameter = id.DefaultParameter();
		parameter.HP.Reset(1);
		var enemy = EnemyFactory.Instance.CreateObject(new EnemyData { id = id, direction = dir.Inv(), parameter = parameter });
		Assert.True(Ctrl.TryPut(enemy, r, c));
		Assert.Contains("[HandHelp] たたく", Type("a+" + Key(dir)));
		// The items present before the fight are recorded, so the drop can be found afterwards as
		// the one new ItemObject.
		var items = Object.FindObjectsOfType<ItemObject>();
		// Up to five swings are made, since a swing can miss, and the loop stops as soon as the
		// enemy is disabled.
		for (int i = 0; i < 5 && enemy.enabled; i++)
		{
			var hp = enemy.Parameter.HP.Value;
			var shown = Type("z");
			// The printed line must match the HP change: MISS when HP did not move, otherwise the
			// difference. For example, 1 before and 0 after prints 1.
			Assert.Contains("[Drop damage] " + (hp == enemy.Parameter.HP.Value ? "MISS" : (hp - enemy.Parameter.HP.Value).ToString()), shown);
		}
		Assert.False(enemy.enabled);
		Assert.Null(Ctrl.GetCharaAt(r, c));
		// Single fails if the beaten enemy dropped nothing or more than one item.
		var drop = Object.FindObjectsOfType<ItemObject>().Except(items).Single();
		Assert.Same(drop, Ctrl.GetLyingAt(drop.R, drop.C));
	}

}
