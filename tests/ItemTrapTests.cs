/*
 * Tests items, the pocket menu, traps, blocks, the partner, help and light. Each test places
 * objects straight into the dungeon controller, types key lines through Play.Type, and then checks
 * the printed text and the game state. Every test starts from NewGameWithoutEnemies, so the seeded
 * floor 0 holds only the pair. Most tests then call Front to face Fennec toward a free cell, which
 * the Block, Lay and Trap helpers or a TryPut of the partner fill. Those helpers assert that
 * TryPut succeeds, so a failed placement stops the test at setup rather than at the behaviour
 * under test.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Items, the pocket menu, traps, the goal, the partner, help and light, one short test a job.</summary>
public class ItemTrapTests : Play
{
	/// <summary>
	/// Re-read on each access, so after a floor change these follow whatever DungeonEngine.ctrl
	/// holds at that moment.
	/// </summary>
	DungeonEngine.DungeonController Ctrl => DungeonEngine.ctrl;
	PlayerChara Fennec => Ctrl.GetFenecChara();
	PlayerChara Araisan => Ctrl.GetAraisanChara();

	/// <summary>A new game on floor 0 with its opening read through and the enemies cleaned away.</summary>
	void NewGameWithoutEnemies()
	{
		NewGame();
		// FindObjectsOfType collects the enemies first and RemoveObject then takes each one off,
		// so later turns and printed text come only from the pair and the placed objects.
		foreach (var e in Object.FindObjectsOfType<EnemyChara>()) Ctrl.RemoveObject(e);
	}

	/// <summary>Turns Fennec (no turn) to a free cell and returns it.</summary>
	(int r, int c) Front()
	{
		// FreeDir tries UL, UR, DL and DR in that order, and its First call throws when none of
		// them is free, empty and walkable.
		var dir = FreeDir();
		// Holding "a" with a direction turns Fennec in place, so this spends no turn; for DR the
		// typed line is "a+down+right".
		Type("a+" + Key(dir));
		// Fennec has not moved, so this is the cell right next to her in the chosen direction.
		return (Fennec.R + dir.R(), Fennec.C + dir.C());
	}


	Item Give(ItemID id, int enhance = 0)
	{
		var item = new Item { id = id, enhance = enhance };
		Fennec.Pocket.Add(item);
		// Selects the entry just added, so the next use, give or throw key acts on it and not on
		// an older item.
		Fennec.Pocket.Select(Fennec.Pocket.FindIndex(i => i == item));
		return item;
	}

	ItemObject Lay(ItemID id, int r, int c)
	{
		// The Item carries only an id, with every other field left at its default.
		var obj = ItemFactory.Instance.CreateObject(new Item { id = id });
		Assert.True(Ctrl.TryPut(obj, r, c));
		return obj;
	}

	TrapObject Trap(TrapID id, int r, int c, bool found = true)
	{
		// With found left at true the trap is placed already visible; the event-tile test passes
		// false to hide it.
		var obj = TrapFactory.Instance.CreateTrap(new Trap { id = id, found = found });
		Assert.True(Ctrl.TryPut(obj, r, c));
		return obj;
	}

	BlockObject Block(BlockID id, int r, int c, string info = null)
	{
		// MakeRandomData fills the rest of the block's data, and strInfo is then replaced: for a
		// signboard it is the text shown, where "\n" splits the lines.
		var block = BlockFactory.MakeRandomData(id);
		block.strInfo = info;
		var obj = BlockFactory.Instance.CreateObject(block);
		Assert.True(Ctrl.TryPut(obj, r, c));
		return obj;
	}

	/// <summary>
	/// Reads the controller's non-public knownMap field through reflection; if that field is
	/// renamed, GetField returns null and this getter throws.
	/// </summary>
	KnownMap Known => (KnownMap)typeof(DungeonEngine.DungeonController).GetField("knownMap", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Ctrl);

	/// <summary>Lets a floor change run to its end, as a player would wait for it.</summary>
	void Arrive()
	{
		// Types "30" while FriendsNavi is running or the host still has scene operations pending;
		// the cap of 20 rounds stops a change that never settles from hanging the test.
		for (int i = 0; i < 20 && (FriendsNavi.IsRunning || Host.PendingSceneOperations > 0); i++) Type("30");
	}

	/// <summary>
	/// Joins the item ids with commas, giving "" for an empty pocket or, for example,
	/// "StoneBall,Jaguar,Jaguar".
	/// </summary>
	string Pocket(PlayerChara p) => string.Join(",", p.Pocket.FindAll(i => true).Select(i => i.id));

	/// <summary>A free cell more than 6 steps from Fennec.</summary>
	(int r, int c) Far()
	{
		// Scans from row and column 1 for a cell whose step distance (rows plus columns) is over
		// 6; with Fennec at (5,5), (5,12) qualifies at distance 7.
		for (int r = 1; r < Ctrl.Rows; r++)
			for (int c = 1; c < Ctrl.Columns; c++)
				if (System.Math.Abs(r - Fennec.R) + System.Math.Abs(c - Fennec.C) > 6 && Ctrl.IsFreeTile(r, c) && Ctrl.GetLyingAt(r, c) == null) return (r, c);
		// Throws rather than returning a near cell, because the callers depend on the partner
		// being out of call range or out of the light.
		throw new System.Exception("no far cell");
	}

	[Fact]
	public void Hand_checks_the_signboard_lamp_and_fire_stand_in_front()
	{
		NewGameWithoutEnemies();
		var (r, c) = Front();
		var sign = Block(BlockID.Billboard, r, c, "いち\nに");
		// "z" reads the signboard in front and two returns page through it; each line of strInfo
		// prints as its own [System] line.
		var shown = Type("z", "return", "return");
		Assert.Contains("[Title] かんばん\n[System] いち\n[System] に", shown);
		Ctrl.RemoveObject(sign);
		var lamp = Block(BlockID.Lamp, r, c).GetComponent<LampBlock>();
		// The lamp's state is recorded first, because the test checks only that "z" flips it,
		// whatever its starting state.
		var lit = lamp.IsLighting;
		Type("z");
		Assert.NotEqual(lit, lamp.IsLighting);
		Ctrl.RemoveObject(lamp.GetComponent<BlockObject>());
		var fire = Block(BlockID.FireStand, r, c).GetComponent<FireStandBlock>();
		Type("z");
		Assert.True(fire.IsFired);
	}

	[Fact]
	public void Hitting_a_sandstar_block_breaks_it_and_leaves_nothing_behind_and_a_lowered_one_gives_fear()
	{
		NewGameWithoutEnemies();
		var (r, c) = Front();
		var fear = Fennec.FearMind;
		var lowest = Block(BlockID.LowestBlock, r, c);
		// "a+c" spends one turn; standing next to the lowered block during that turn adds exactly
		// 20 fear.
		Type("a+c");
		Assert.Equal(fear + 20, Fennec.FearMind);
		Ctrl.RemoveObject(lowest);
		var block = Block(BlockID.SandstarBlock, r, c);
		// A destroyed Unity object tests false, so the loop stops once the block breaks, or after
		// 40 hits.
		for (int i = 0; i < 40 && block; i++) Type("z");
		Assert.False(block);
		Assert.Null(Ctrl.GetBlockAt(r, c));
		Assert.Null(Ctrl.GetLyingAt(r, c));
		var turn = FriendsData.Turn;
		// With the block gone, the same key still advances the turn counter by exactly one.
		Type("a+c");
		Assert.Equal(turn + 1, FriendsData.Turn);
	}

	[Fact]
	public void Call_talks_to_the_partner_searches_cheers_and_sleeps()
	{
		NewGameWithoutEnemies();
		var (r, c) = Front();
		Assert.True(Ctrl.TryPut(Araisan, r, c, true));
		// A talk and a call from afar are answered.
		Assert.Matches(@"\[Name\] アライさん\s+\[Voice\] .+", Type("v", "return"));
		Type("return");
		var (fr, fc) = Far();
		// Far puts her more than 6 steps away, so the same key now prints Fennec's call before her
		// answer.
		Assert.True(Ctrl.TryPut(Araisan, fr, fc, true));
		Assert.Matches(@"\[Voice\] アライさーん、どこー？\s+\[Name\] アライさん\s+\[Voice\] .+", Type("v", "return"));
		Type("return");
		Assert.True(Ctrl.TryPut(Araisan, r, c, true));
		// HP 0 knocks her down, which makes the call below a cheer.
		Araisan.Parameter.HP.Value = 0;
		// A cheer wakes her, and she thanks for it.
		Assert.Matches(@"\[Voice\] がんばってー、アライさん[\s\S]*\[Voice\] おこしてくれて ありがとうなのだ！", Type("v", "return"));
		Type("return");
		Araisan.Parameter.HP.Value = 10;
		// HP goes back above 0 first, so only Fennec's sleep decides what the call prints.
		Fennec.IsSleep = true;
		Assert.Contains("すやすや", Type("v", "return"));
	}

	[Fact]
	public void Hand_lifts_and_sets_down_the_partner_gives_feeds_swaps_pockets_and_unbinds()
	{
		NewGameWithoutEnemies();
		var (r, c) = Front();
		var dir = Fennec.Dir;
		Assert.True(Ctrl.TryPut(Araisan, r, c, true));
		// "z" with the partner in front lifts her.
		Type("z");
		Assert.True(Araisan.IsLifted());
		var man = Give(ItemID.Japariman);
		// "s" opens the pocket and "z" gives the selected bun to the lifted partner.
		Type("s", "z");
		Assert.Contains(man, Araisan.Pocket.FindAll(i => true));
		// "right" moves over to her pocket, and "z" takes the bun back.
		Type("right", "z");
		Assert.Contains(man, Fennec.Pocket.FindAll(i => true));
		Type("s");
		// While lifted she is an Araisan entry in Fennec's pocket; using that entry sets her down.
		Fennec.Pocket.Select(Fennec.Pocket.FindIndex(i => i.id == ItemID.Araisan));
		Type("x");
		Assert.False(Araisan.IsLifted());
		Assert.Same(Araisan, Ctrl.GetCharaAt(Araisan.R, Araisan.C));

		Assert.True(Ctrl.TryPut(Araisan, r, c, true));
		var ball = Give(ItemID.StoneBall, 2);
		// Faces the cell Fennec was facing at the start, where the partner was just put back.
		Type("a+" + Key(dir));
		Assert.Contains("[Voice] ありがとうなのだ！", Type("s", "z", "return", "return"));
		Assert.Contains(ball, Araisan.Pocket.FindAll(i => true));
		Assert.True(Ctrl.TryPut(Araisan, r, c, true));
		Araisan.Parameter.HP.Value = 0;
		Give(ItemID.Japariman);
		// The pocket opened by the "s" above is still open when this Give adds the bun.
		Assert.True(DungeonEngine.ui.IsItemMenuExpanded());
		// Using the bun on the knocked-down partner in front feeds her, which brings her back up.
		Type("z", "return", "return");
		Assert.False(Araisan.IsKnockDown);
		Type("s");
		Assert.False(DungeonEngine.ui.IsItemMenuExpanded());

		Assert.True(Ctrl.TryPut(Araisan, r, c, true));
		var bind = (TrapBind)Trap(TrapID.Binder, r, c);
		// Fires the binder on the partner directly, and the typed "1" lets that coroutine run.
		Araisan.ActionCoroutine(bind.FireEvent((PlayerChara)Araisan, true, true));
		Type("1");
		Assert.True(Araisan.IsBind);
		var shown = "";
		// Each "z" acts on the bound partner in front, for at most 20 tries.
		for (int i = 0; i < 20 && Araisan.IsBind; i++) shown += Type("z");
		Assert.False(Araisan.IsBind);
		Assert.Contains("[System] ねばねばから ぬけだした", shown);
	}

	[Fact]
	public void Use_eats_equips_unequips_and_throws_straight_and_parabolic()
	{
		NewGameWithoutEnemies();
		var (r, c) = Front();
		var sp = Fennec.Parameter.SP.Value;
		Give(ItemID.Japariman);
		Type("x");
		Assert.True(Fennec.Parameter.SP.Value > sp);
		// The eaten bun was the only item, so the pocket string is empty.
		Assert.Equal("", Pocket(Fennec));
		var badge = Give(ItemID.Jaguar);
		// Once the badge is worn, the help for the use key reads as taking it off.
		Assert.Contains("[ItemHelp] バッジ外す", Type("x"));
		Assert.True(badge.IsEquiped);
		Type("x");
		Assert.False(badge.IsEquiped);
		var stones = Give(ItemID.StoneBall, 3);
		// A thrown stone takes one off the stack's enhance count (3 to 2) and lies on the map.
		Type("a+x", "1");
		Assert.Equal(2, stones.enhance);
		Assert.Contains(Object.FindObjectsOfType<ItemObject>(), o => o.Item.id == ItemID.StoneBall);
		// With the Pitchllien worn, the same use throws the stones again, now along a curve (2 to
		// 1).
		var pitch = Give(ItemID.Pitchllien);
		Type("x");
		Assert.True(pitch.IsEquiped);
		Fennec.Pocket.Select(Fennec.Pocket.FindIndex(i => i == stones));
		Type("x", "1");
		Assert.Equal(1, stones.enhance);
	}

	[Theory]
	[InlineData(ItemID.SandstarBomb, null)]
	[InlineData(ItemID.BlackHoleBomb, null)]
	[InlineData(ItemID.SleepBomb, null)]
	[InlineData(ItemID.LightBomb, null)]
	[InlineData(ItemID.TornadeBomb, null)]
	[InlineData(ItemID.LampBottle, null)]
	[InlineData(ItemID.CleanBomb, "持ちものが ぜんぶ きれいになった")]
	[InlineData(ItemID.SmellBomb, "敵に ねらわれている！")]
	[InlineData(ItemID.InspireBomb, "持ちものの 正体が ぜんぶ わかった")]
	[InlineData(ItemID.JoinOilBomb, "持ちものが まとまった")]
	[InlineData(ItemID.EmptyBomb, null)]
	public void Use_opens_a_bottle_and_does_what_is_inside(ItemID id, string notice)
	{
		NewGameWithoutEnemies();
		// Only the turn matters here; the cell Front returns is not used.
		Front();
		Give(id);
		// Recorded before use, because the tornado bottle must move Fennec off this cell.
		var (r, c) = (Fennec.R, Fennec.C);
		var shown = Type("x", "return", "return");
		Assert.DoesNotContain(Fennec.Pocket.FindAll(i => true), i => i.id == id);
		if (notice != null) Assert.Contains("[System] " + notice, shown);
		if (id == ItemID.TornadeBomb) Assert.NotEqual((r, c), (Fennec.R, Fennec.C));
	}

	[Fact]
	public void Use_rubs_a_firework_which_counts_down_and_explodes()
	{
		NewGameWithoutEnemies();
		Front();
		var hanabi = Give(ItemID.HanabiBomb);
		Type("x");
		// Five turns pass after the rub, and the explosion prints damage 5 against Fennec.
		Assert.Contains("[Fennec damage] 5", Type("a+c", "a+c", "a+c", "a+c", "a+c"));
		Assert.DoesNotContain(hanabi, Fennec.Pocket.FindAll(i => true));
	}

	[Fact]
	public void Pocket_menu_opens_moves_sorts_swaps_helps_and_names_an_unknown_item()
	{
		NewGameWithoutEnemies();
		Front();
		Give(ItemID.Japariman);
		Give(ItemID.StoneBall, 3);
		Give(ItemID.Jaguar);
		// The Jaguar badge was given last, so it is selected when "s" opens the pocket.
		Assert.Contains("[ItemHelp] 身に着ける", Type("s"));
		Assert.True(DungeonEngine.ui.IsItemMenuExpanded());
		// "left" moves the selection from index 2 to the stone at index 1.
		Assert.Contains("[ItemName] 小石", Type("left"));
		Assert.Equal(1, Fennec.Pocket.UseIndex);
		Assert.Contains("[System] 小さな石。 / 投げて ぶつける", Type("d", "return"));
		// Copies the badge at index 2 into slot 0, making the pocket Jaguar,StoneBall,Jaguar
		// before "a+s".
		Fennec.Pocket.Overwrite(0, Fennec.Pocket.ItemAt(2));
		Type("a+s");
		Assert.Equal("StoneBall,Jaguar,Jaguar", Pocket(Fennec));
		Type("s");
		Assert.False(DungeonEngine.ui.IsItemMenuExpanded());
		var index = Fennec.Pocket.UseIndex;
		// With the pocket closed, "a+s" moves the selection; the check below shows that no turn
		// has passed.
		Type("a+s");
		Assert.NotEqual(index, Fennec.Pocket.UseIndex);
		Assert.Equal(0, FriendsData.Turn);

		// Swaps in a fresh ItemDictionary through reflection and starts it in hardMode, so the
		// sleep bottle given next is unknown and can be named.
		typeof(FriendsData).GetProperty("ItemDict").SetValue(null, new ItemDictionary());
		FriendsData.ItemDict.Init(ItemDictionary.Category.hardMode);
		Give(ItemID.SleepBomb);
		var shown = Type("s", "d", "p", "o", "n", "return");
		Assert.Contains("[InputTitle] アイテムに名前を付ける", shown);
		Assert.Contains("[InputText] pon", shown);
		// The typed letters p, o and n become the name, stored with a trailing "？".
		Assert.Equal("pon？", FriendsData.ItemDict.GetName(ItemID.SleepBomb));
	}

	[Fact]
	public void Foot_and_the_open_pocket_pick_up_put_exchange_throw_away_dig_and_wash()
	{
		NewGameWithoutEnemies();
		var (r, c) = Front();
		Lay(ItemID.Japariman, r, c);
		// Stepping onto the cell with the bun picks it up.
		Type(Key(Fennec.Dir));
		Assert.Contains(Fennec.Pocket.FindAll(i => true), i => i.id == ItemID.Japariman);
		Give(ItemID.StoneBall, 3);
		// "s" then "c" puts the stones underfoot, and the pocket stays open.
		Type("s", "c");
		Assert.Equal(ItemID.StoneBall, (Ctrl.GetLyingAt(Fennec.R, Fennec.C) as ItemObject)?.Item.id);
		Assert.True(DungeonEngine.ui.IsItemMenuExpanded());
		// A second "c" trades the bun in the pocket for the stones underfoot.
		Assert.Contains("[System] 小石 3コ と とりかえた", Type("c"));
		Assert.Equal(ItemID.Japariman, (Ctrl.GetLyingAt(Fennec.R, Fennec.C) as ItemObject)?.Item.id);
		Type("s", "c");
		Assert.Null(Ctrl.GetLyingAt(Fennec.R, Fennec.C));
		var count = Fennec.Pocket.Count;
		Type("s", "a+z", "s");
		Assert.Equal(count - 1, Fennec.Pocket.Count);
		Assert.NotNull(Ctrl.GetLyingAt(Fennec.R, Fennec.C));
		Assert.Contains("を ひろった", Type("c"));
		// Digging finds something or nothing, depending on the seeded random, so either message is
		// accepted.
		Assert.Matches("ほりあてられなかった|を 見つけた", Type("c"));

		var (ar, ac) = (Araisan.R, Araisan.C);
		// The partner's cell is made water; she may move each turn, so she is put back before each
		// of the at most 15 turns.
		Ctrl.GetTile(ar, ac).meta = MetaType.Water;
		var dirty = new Item { id = ItemID.Japariman, dirty = true };
		Araisan.Pocket.Add(dirty);
		var shown = "";
		for (int i = 0; i < 15 && dirty.IsDirty; i++)
		{
			Assert.True(Ctrl.TryPut(Araisan, ar, ac, true));
			shown += Type("a+c");
		}
		Assert.False(dirty.IsDirty);
		Assert.Contains("[System] ジャパリまん を あらった", shown);
	}

	[Fact]
	public void The_pocket_opens_again_with_an_item_underfoot_and_the_turn_goes_on()
	{
		NewGameWithoutEnemies();
		Give(ItemID.StoneBall, 3);
		// Open, put the stones down, close, then open again with an item underfoot.
		Type("s", "c", "s", "s");
		Assert.True(DungeonEngine.ui.IsItemMenuExpanded());
		var turn = FriendsData.Turn;
		Type("s", "a+c");
		Assert.Equal(turn + 1, FriendsData.Turn);
	}

	[Theory]
	[InlineData(TrapID.Binder, "ねばねばに つかまった！")]
	[InlineData(TrapID.Fall, "おとしあなを 見つけた")]
	[InlineData(TrapID.Warp, null)]
	[InlineData(TrapID.Unequip, "ジャガーバッジ が はずれて 落ちた")]
	[InlineData(TrapID.Ink, null)]
	[InlineData(TrapID.Downless, null)]
	[InlineData(TrapID.SandstarPond, null)]
	[InlineData(TrapID.LowerPond, null)]
	[InlineData(TrapID.MineItem, " を 見つけた")]
	[InlineData(TrapID.MineGoal, "ゴールを 見つけた！")]
	public void Digging_finds_a_hidden_trap_which_fires_or_digs_out_what_is_buried(TrapID id, string notice)
	{
		NewGameWithoutEnemies();
		var badge = Give(ItemID.Jaguar);
		// The badge is worn so that the Unequip case has something to knock off.
		Type("x");
		var (r, c) = (Fennec.R, Fennec.C);
		// MineItem needs random data for its buried item; the other traps use a bare Trap with
		// only an id.
		var t = TrapFactory.Instance.CreateTrap(id == TrapID.MineItem ? TrapFactory.MakeRandomData(id) : new Trap { id = id });
		Assert.True(Ctrl.TryPut(t, r, c));
		var shown = Type("c");
		// Fall and the goal change the floor, so the wait runs before the checks.
		Arrive();
		if (notice != null) Assert.Contains(notice, shown);
		switch (id)
		{
		case TrapID.Binder: Assert.True(Fennec.IsBind); break;
		case TrapID.Fall: Assert.Equal(1, FriendsData.Level); break;
		case TrapID.Warp: Assert.NotEqual((r, c), (Fennec.R, Fennec.C)); break;
		case TrapID.Unequip: Assert.False(badge.IsEquiped); break;
		case TrapID.Ink: Assert.True(Fennec.IsDark); break;
		case TrapID.Downless: Assert.True(Fennec.IsDownless); break;
		// Two items: the worn badge plus the one dug up.
		case TrapID.MineItem: Assert.Equal(2, Fennec.Pocket.Count); break;
		case TrapID.MineGoal: Assert.IsType<GoalObject>(Ctrl.GetLyingAt(r, c)); break;
		// The pond traps pass if the trap was destroyed or disabled after firing.
		default: Assert.False(t && t.enabled); break;
		}
	}

	[Fact]
	public void Foot_fires_or_breaks_a_found_trap_and_stepping_fires_an_event_tile()
	{
		NewGameWithoutEnemies();
		var (r, c) = Front();
		var (fr, fc) = (Fennec.R, Fennec.C);
		var warp = Trap(TrapID.Warp, fr, fc);
		var shown = Type("c");
		// A found trap may be dodged, so either the dodge message or a warp passes.
		Assert.True(shown.Contains("[System] ワナを よけた") || (fr, fc) != (Fennec.R, Fennec.C));
		Ctrl.RemoveObject(warp);
		Assert.True(Ctrl.TryPut(Fennec, fr, fc, true));
		var bind = Trap(TrapID.Binder, fr, fc);
		shown = Type("c");
		// The binder may break (disabled), be dodged, or bind Fennec; any of these passes.
		Assert.True(!bind.enabled || shown.Contains("[System] ワナを よけた") || Fennec.IsBind);
		if (bind.enabled) Ctrl.RemoveObject(bind);
		Fennec.IsBind = false;
		// A hidden event tile whose strInfo "alt_clear" is expected to end the floor once Fennec
		// steps on it.
		Trap(TrapID.Event, r, c, false).Trap.strInfo = "alt_clear";
		Type(Key(Fennec.Dir), "return", "return");
		Arrive();
		Assert.Equal(1, FriendsData.Level);
	}

	[Fact]
	public void Foot_on_the_goal_descends_with_the_partner_following()
	{
		NewGameWithoutEnemies();
		var (r, c) = Front();
		Assert.True(Ctrl.TryPut(Araisan, r, c, true));
		Trap(TrapID.Goal, Fennec.R, Fennec.C);
		var shown = Type("c", "return", "return");
		Arrive();
		Assert.Equal(1, FriendsData.Level);
		Assert.Contains("[LevelCall] ちか 10m", shown);
		// Standing next to Fennec, the partner follows her down.
		Assert.False(Araisan.IsStayAbove);
	}

	[Fact]
	public void A_partner_left_above_joins_later()
	{
		NewGameWithoutEnemies();
		var (r, c) = Far();
		Assert.True(Ctrl.TryPut(Araisan, r, c, true));
		Araisan.Parameter.HP.Value = 0;
		Trap(TrapID.Goal, Fennec.R, Fennec.C);
		// The extra returns answer the prompt about leaving the knocked-down partner behind.
		var shown = Type("c", "return", "return", "return", "return");
		Arrive();
		Assert.Equal(1, FriendsData.Level);
		Assert.Contains("[System] アライさんを置いて / 先に進みますか？", shown);
		Assert.True(Araisan.IsStayAbove);
		Type("300");
		// Sets the turn one short of FriendsApp.fallJoinTurn, so the two turns typed next reach
		// it.
		FriendsData.SetTurn(FriendsApp.fallJoinTurn - 1);
		shown = Type("a+c", "a+c", "return", "return");
		Assert.Contains("[Voice] おまたせなのだ！", shown);
		Assert.False(Araisan.IsStayAbove);
	}

	[Fact]
	public void Help_tells_what_is_in_front()
	{
		NewGameWithoutEnemies();
		var (r, c) = Front();
		// With nothing in front, help describes the terrain, including its bonus.
		Assert.Contains("地形ボーナス", Type("d", "return", "return"));
		var block = Block(BlockID.Rock, r, c);
		Assert.Contains("[System] 大きな岩。じゃまで 通れない", Type("d", "return"));
		Ctrl.RemoveObject(block);
		Lay(ItemID.Japariman, r, c);
		Assert.Contains("[System] ジャパリまん が / 落ちている", Type("d", "return"));
		Ctrl.RemoveObject(Ctrl.GetLyingAt(r, c));
		Trap(TrapID.Binder, r, c);
		Assert.Contains("[System] ねばねばの ワナ。 / ふむと 動けなくなる", Type("d", "return"));
		Ctrl.RemoveObject(Ctrl.GetLyingAt(r, c));
		var id = new EnemyID { family = EnemyFamily.Zako, level = 0 };
		// The enemy faces Fennec (Dir.Inv); its level 0 is shown as level 1.
		var enemy = EnemyFactory.Instance.CreateObject(new EnemyData { id = id, direction = Fennec.Dir.Inv(), parameter = id.DefaultParameter() });
		Assert.True(Ctrl.TryPut(enemy, r, c));
		Assert.Contains("[System] ザコリアン / ノーマルタイプ レベル1", Type("d", "return", "return"));
		Ctrl.RemoveObject(enemy);
		Fennec.Parameter.status |= CharaStatus.Dark;
		Assert.Contains("[System] まっくらで なにも 見えない", Type("d", "return"));
	}

	[Fact]
	public void Light_bottle_lamps_and_the_map_memory()
	{
		NewGameWithoutEnemies();
		var (r, c) = Front();
		var (fr, fc) = Far();
		// A surrounding light of 0 leaves only nearby light; the turn after it recomputes lighting
		// and the known map.
		Ctrl.SetEnvLight(0);
		Type("a+c");
		Assert.True(Ctrl.GetLighting(Fennec.R, Fennec.C) > 0 && Ctrl.GetLighting(fr, fc) == 0);
		Assert.True(Known.GetKnown(Fennec.R, Fennec.C) > 0 && Known.GetKnown(fr, fc) == 0);
		var lamp = Block(BlockID.Lamp, r, c).GetComponent<LampBlock>();
		// "z" lights the lamp, and the turn after it lets its light reach the lamp's cell.
		Type("z", "a+c");
		Assert.True(lamp.IsLighting && Ctrl.GetLighting(r, c) > 0);
		Give(ItemID.LightBomb);
		// The light bottle raises the surrounding light, so even the far cell is lit.
		Type("x", "a+c");
		Assert.True(Ctrl.GetEnvLight() > 0 && Ctrl.GetLighting(fr, fc) > 0);
	}
}
