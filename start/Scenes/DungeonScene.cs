/*
 * Builds the dungeon scene in code and wires it together by name. The engine object is made first,
 * then the camera with its air sprites and colour sets, the field and tile factory, the object
 * factories, the HUD, the balloon canvas, the staff-roll canvas, the two friends and the event
 * player, and only then are they handed to the engine's fields through Make.Set. It also sets
 * Runner.Map and Runner.Watch, so the console host can print the floor on a typed "map" and report
 * damage numbers as they pop each frame.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The dungeon: the engine with its field and tile factory, the object factories, the two friends, the camera and
/// air, the HUD, the balloon layer, the curtain and staff roll, the event player and the start caller.
/// </summary>
public static class DungeonScene
{
	public static void Build()
	{
		// First, so that its statics are set before the others wake.
		var engine = Make.Obj<DungeonEngine>("DungeonEngine");
		// CharaCamera rides on the camera object, and Environment is handed that object for its
		// back and front air sprites.
		var cam = Make.Obj<Camera>("Main Camera");
		var charaCamera = cam.gameObject.AddComponent<CharaCamera>();
		var environment = Environment(cam.gameObject);

		// The tile factory gets its textures and material directly, not through Make.Set; the
		// game-over and editor scenes set up their tile factories the same way.
		var field = Make.Obj<Field>("Field");
		var tiles = Make.Obj<TileFactory>("TileFactory");
		tiles.tileTexture = Make.Texture(400, 180);
		tiles.tileEdgeTexture = Make.Texture(20, 20);
		tiles.tileMaterial = new Material(Shader.Find("Sprites/Default"));
		// Factories runs after the field and tile factory exist. It makes its own root objects,
		// which nothing in Build holds on to.
		Factories();

		// A null parent makes the HUD canvas a root object. Giving it the main camera ties the HUD
		// to the same view as the balloon and front canvases.
		var hud = Make.Ui<Canvas>("HUD Canvas", null);
		hud.worldCamera = cam;
		var hudController = hud.gameObject.AddComponent<DungeonHudController>();
		Make.Set(hudController, "hudCanvas", hud);
		// Each HUD part sits on its own faded panel, and the panel is built before the component
		// that the controller's field receives.
		Make.Set(hudController, "statusHUD", Status(Panel("Status", hud.gameObject)));
		Make.Set(hudController, "pocketHUD", Pocket(Panel("Pocket", hud.gameObject)));
		Make.Set(hudController, "helpHUD", Help(Panel("Help", hud.gameObject)));
		var info = Panel("Info", hud.gameObject).AddComponent<HudInfo>();
		// A composite format string with one slot for the depth. Filled with 12, it reads "ちか
		// 12m".
		Make.Set(info, "depthFormat", "ちか {0}m");
		Make.Set(info, "depthLabel", Make.Text("Depth", info.gameObject));
		Make.Set(hudController, "infoHUD", info);
		// The skip indicator gets a CanvasGroup from Make.Ui, and its bar field takes the
		// RectTransform of the SkipBar image, not the image itself.
		var skip = Make.Ui<CanvasGroup>("EventSkip", hud.gameObject).gameObject.AddComponent<EventSkipIndicator>();
		Make.Set(skip, "bar", Make.Ui<Image>("SkipBar", skip.gameObject).rectTransform);
		var caller = StartCaller(hud.gameObject);

		var layer = Balloons(cam);
		var staffroller = Staffroller(cam);
		// Both friends share one balloon layer, so their voice balloons go to the same canvas.
		// Each colour becomes the friend's personalColor.
		var fenec = Friend<FriendsFenec>("Fennec", "フェネック", new Color(0.9f, 0.75f, 0.5f), layer);
		var araisan = Friend<FriendsAraisan>("Araisan", "アライさん", new Color(0.6f, 0.65f, 0.8f), layer);
		var events = Make.Obj<EventPlayer>("EventPlayer");
		Make.EventSystem();

		// Every engine field is filled by its string name, so these names must match the engine's
		// declared fields exactly.
		Make.Set(engine, "field", field);
		Make.Set(engine, "tileFactory", tiles);
		Make.Set(engine, "fenec", fenec);
		Make.Set(engine, "araisan", araisan);
		Make.Set(engine, "charaCamera", charaCamera);
		Make.Set(engine, "environment", environment);
		Make.Set(engine, "hudController", hudController);
		Make.Set(engine, "eventPlayer", events);
		Make.Set(engine, "skipIndicator", skip);
		Make.Set(engine, "startCaller", caller);
		Make.Set(engine, "staffroller", staffroller);
		// These statics are only assigned here. Map prints "(no floor)" on its own when the engine
		// has no controller or no rows.
		Runner.Map = Map;
		Runner.Watch = Pops;
	}

	/// <summary>Sets a serializable class field to a new instance of its type (as the inspector holds one) and returns it.</summary>
	public static object New(object target, string field)
	{
		// Instance with both Public and NonPublic finds private serialized fields declared on the
		// target's own type. It misses static fields and private fields of base classes. If the
		// name matches nothing, f is null and the next line throws a NullReferenceException.
		var f = target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		// Passing true lets a non-public parameterless constructor be used. A type with no
		// parameterless constructor at all makes this throw.
		var value = Activator.CreateInstance(f.FieldType, true);
		f.SetValue(target, value);
		// The caller sets fields on the returned object. For a class type, that object is the same
		// instance now held by the field, so those settings show through the target.
		return value;
	}

	static DungeonEnvironment Environment(GameObject cam)
	{
		var environment = Make.Obj<DungeonEnvironment>("Environment");
		Make.Set(environment, "backAir", Make.Obj<SpriteRenderer>("BackAir", cam));
		Make.Set(environment, "frontAir", Make.Obj<SpriteRenderer>("FrontAir", cam));
		// Each tuple names a colour-set field with its base, over and front colours. The
		// underground and ground sets have a fully clear front colour, so only sunset and night
		// tint the front.
		foreach (var (set, baseColor, over, front) in new[] {
			("underColorSet", new Color(0.05f, 0.05f, 0.1f), new Color(0, 0, 0, 0.5f), Color.clear),
			("groundColorSet", new Color(0.5f, 0.75f, 1f), new Color(1, 1, 1, 0.3f), Color.clear),
			("sunsetColorSet", new Color(1f, 0.6f, 0.3f), new Color(1, 0.5f, 0.3f, 0.3f), new Color(1, 0.5f, 0.2f, 0.2f)),
			("nightColorSet", new Color(0.1f, 0.1f, 0.3f), new Color(0, 0, 0.2f, 0.5f), new Color(0, 0, 0.3f, 0.3f)) })
		{
			// New fills the set field with a fresh instance, and the three colours are then
			// written into that same instance.
			var colors = New(environment, set);
			Make.Set(colors, "baseColor", baseColor);
			Make.Set(colors, "overColor", over);
			Make.Set(colors, "frontColor", front);
		}
		Make.Set(environment, "mainBgm", "main");
		return environment;
	}

	/// <summary>The factories and bundles that build the floor's objects from the prefabs.</summary>
	static void Factories()
	{
		var blocks = Make.Obj<BlockFactory>("BlockFactory");
		var blockSprites = blocks.gameObject.AddComponent<BlockSpriteBundle>();
		Make.Set(blockSprites, "blockTexture", Make.Texture(320, 320));
		Make.Set(blockSprites, "spriteSize", new Vector2Int(32, 32));
		// One define per BlockID value, placed by its number: row = id / 10 and column = id % 10.
		// For example, value 23 gives row 2, column 3. A 320×320 texture with 32×32 cells holds 10
		// cells a row, which matches the modulo.
		Make.Set(blockSprites, "defines", Enum.GetValues(typeof(BlockID)).Cast<BlockID>().Select(id =>
			new BlockSpriteBundle.SpriteDefine { id = id, r = (int)id / 10, c = (int)id % 10, height = 1, shadow = 1 }).ToList());
		// Blocks and enemies get their prefab as a typed component through DungeonPrefabs.Load.
		// Items, traps, goals and effects get a GameObject through Resources.Load.
		Make.Set(blocks, "BlockPrefab", DungeonPrefabs.Load<BlockObject>("dungeon/Block"));
		Make.Set(blocks, "Bundle", blockSprites);

		var items = Make.Obj<ItemFactory>("ItemFactory");
		var itemSprites = items.gameObject.AddComponent<ItemSpriteBundle>();
		Make.Set(itemSprites, "itemTexture", Make.Texture(320, 640));
		Make.Set(itemSprites, "unknownTexture", Make.Texture(80, 32));
		Make.Set(itemSprites, "spriteSize", new Vector2Int(16, 16));
		Make.Set(items, "itemPrefab", Resources.Load<GameObject>("dungeon/Item"));
		Make.Set(items, "Bundle", itemSprites);
		// The counter array holds ten sprites from DungeonPrefabs.
		Make.Set(items, "counter", DungeonPrefabs.Sprites(10).ToArray());

		var traps = Make.Obj<TrapFactory>("TrapFactory");
		var trapSprites = traps.gameObject.AddComponent<TrapSpriteBundle>();
		// Event tiles and buried items are made without the prefab, so they have no sprite to show.
		Make.Set(trapSprites, "defines", Enum.GetValues(typeof(TrapID)).Cast<TrapID>().Except(new[] { TrapID.Event, TrapID.MineItem }).Select(id =>
			new TrapSpriteBundle.SpriteDefine { id = id, sprites = DungeonPrefabs.Sprites(4) }).ToList());
		Make.Set(traps, "trapPrefab", Resources.Load<GameObject>("dungeon/Trap"));
		Make.Set(traps, "goalPrefab", Resources.Load<GameObject>("dungeon/Goal"));
		Make.Set(traps, "Bundle", trapSprites);

		var enemys = Make.Obj<EnemyFactory>("EnemyFactory");
		var enemySprites = enemys.gameObject.AddComponent<EnemySpriteBundle>();
		// Type.GetFields() with no flags returns every public field. So each public
		// RuntimeAnimatorController field on the bundle is filled with the controller named after
		// that field, and a newly added field of that type is filled the same way.
		foreach (var f in typeof(EnemySpriteBundle).GetFields().Where(f => f.FieldType == typeof(RuntimeAnimatorController)))
		{
			f.SetValue(enemySprites, DungeonPrefabs.Controller(f.Name));
		}
		Make.Set(enemys, "EnemyPrefab", DungeonPrefabs.Load<EnemyChara>("dungeon/Enemy"));
		Make.Set(enemys, "Bundle", enemySprites);

		var effects = Make.Obj<EffectFactory>("EffectFactory");
		var effectSprites = effects.gameObject.AddComponent<EffectAnimatorBundle>();
		// Every AnimationEffect value gets its own new controller, named after the value so it can
		// be told apart, all tinted white.
		Make.Set(effectSprites, "defines", Enum.GetValues(typeof(AnimationEffect)).Cast<AnimationEffect>().Select(id =>
			new EffectAnimatorBundle.AnimatorDefine { id = id, controller = new RuntimeAnimatorController { name = id.ToString() }, color = Color.white }).ToList());
		// Every SpriteEffect value gets one sprite from DungeonPrefabs, also tinted white.
		Make.Set(effectSprites, "sprites", Enum.GetValues(typeof(SpriteEffect)).Cast<SpriteEffect>().Select(id =>
			new EffectAnimatorBundle.SpriteDefine { id = id, sprite = DungeonPrefabs.Sprite(), color = Color.white }).ToList());
		Make.Set(effects, "effectPrefab", Resources.Load<GameObject>("dungeon/Effect"));
		Make.Set(effects, "frontPrefab", Resources.Load<GameObject>("dungeon/FrontEffect"));
		Make.Set(effects, "frontOffset", -100f);
		Make.Set(effects, "bundle", effectSprites);

		Make.Set(Make.Obj<SandstarFactory>("SandstarFactory"), "sandstarNormals", DungeonPrefabs.Sprites(3).ToArray());
		// The damage font set here is the one whose glyph sprites Pops reads back to print damage
		// numbers.
		Make.Set(Make.Obj<DamageTextBundle>("DamageTextBundle"), "fontAsset", DungeonPrefabs.Font());
	}

	/// <summary>A HUD panel that DungeonHudController fades in and out.</summary>
	static GameObject Panel(string name, GameObject parent)
	{
		var panel = Make.Ui<CanvasGroup>(name, parent).gameObject;
		// With playOnStart off, a panel does not run its fade when the scene starts; the fade runs
		// when the controller calls it.
		Make.Set(panel.AddComponent<HudPresenterFade>(), "playOnStart", false);
		return panel;
	}

	static HudStatus Status(GameObject panel)
	{
		var status = panel.AddComponent<HudStatus>();
		// The HP and SP bars are built the same way and differ only in the names of their parts.
		Make.Set(status, "hpBar", Bar("HP", panel));
		Make.Set(status, "spBar", Bar("SP", panel));
		Make.Set(status, "poisonColor", new Color(0.6f, 0.2f, 0.8f));
		Make.Set(status, "hungryColor", new Color(0.8f, 0.5f, 0.1f));
		return status;
	}

	static HudLifeBar Bar(string name, GameObject parent)
	{
		var bar = Make.Ui<HudLifeBar>(name + "Bar", parent);
		Make.Set(bar, "valueText", Make.Text(name, bar.gameObject));
		Make.Set(bar, "valueBar", Make.Ui<RawImage>(name + "Value", bar.gameObject).rectTransform);
		Make.Set(bar, "diffBar", Make.Ui<RawImage>(name + "Diff", bar.gameObject, false).rectTransform);
		// The label is a bare Text from Make.Ui, while the value text comes from Make.Text.
		Make.Set(bar, "labelText", Make.Ui<Text>(name + "Label", bar.gameObject));
		Make.Set(bar, "frameImage", Make.Ui<Image>(name + "Frame", bar.gameObject));
		Make.Set(bar, "frameColor", Color.white);
		return bar;
	}

	static HudPocketCompact Pocket(GameObject panel)
	{
		var compact = panel.AddComponent<HudPocketCompact>();
		Make.Set(compact, "mainSlot", Slot("MainSlot", panel));
		Make.Set(compact, "nameLabel", Make.Text("ItemName", panel));
		Make.Set(compact, "unknownColor", new Color(1f, 1f, 0.6f));
		Make.Set(compact, "secretColor", new Color(0.7f, 0.9f, 1f));
		Make.Set(compact, "curseColor", new Color(1f, 0.5f, 0.5f));

		// The compact view shows one main slot and the item name. The expandable PocketMenu holds
		// the full pocket list beneath it.
		var menu = Make.Ui<HudPresenterExpand>("PocketMenu", panel);
		Make.Set(menu, "playOnStart", false);
		var pocket = Make.Ui<HudPocket>("Pocket", menu.gameObject);
		Make.Set(pocket, "backFrame", Make.Ui<Image>("PocketFrame", pocket.gameObject));
		Make.Set(pocket, "alpha", 0.8f);
		Make.Set(pocket, "pocketName", Make.Text("PocketName", pocket.gameObject));
		// The "からっぽ" label starts inactive, so Runner does not print it until something activates
		// it.
		var empty = Make.Text("Empty", pocket.gameObject, "からっぽ").gameObject;
		empty.SetActive(false);
		Make.Set(pocket, "emptyLabel", empty);
		// The one row slot is kept only as a child of the pocket object; no field here points to
		// it.
		Slot("slot.0", pocket.gameObject);
		Make.Set(menu.gameObject.AddComponent<HudPocketMenu>(), "mainPocket", pocket);
		// This fetches the HudPocketMenu added just above, so the compact view and the menu share
		// that one component.
		Make.Set(compact, "menu", menu.GetComponent<HudPocketMenu>());
		return compact;
	}

	static HudPocketSlot Slot(string name, GameObject parent)
	{
		var slot = Make.Ui<HudPocketSlot>(name, parent);
		Make.Set(slot, "back", Make.Ui<Image>("Back", slot.gameObject));
		Make.Set(slot, "frame", Make.Ui<Image>("Frame", slot.gameObject));
		Make.Set(slot, "icon", Make.Ui<Image>("Icon", slot.gameObject));
		Make.Set(slot, "mark", Make.Text("Rank", slot.gameObject));
		// All three owner colour sets get the same values: a white frame over a half-transparent
		// black back.
		var white = new HudPocketSlot.ColorSet { frameColor = Color.white, backColor = new Color(0, 0, 0, 0.5f) };
		Make.Set(slot, "fenecColorSet", white);
		Make.Set(slot, "araisanColorSet", white);
		Make.Set(slot, "otherColorSet", white);
		return slot;
	}

	static HudHelp Help(GameObject panel)
	{
		var order = 1;
		// Help entries are numbered 1 to 6 in this array's order, so Hand is 1 and Help is 6.
		// Rotate, Menu and Cancel get no help entry.
		foreach (var button in new[] { FButton.Hand, FButton.Item, FButton.Foot, FButton.Call, FButton.ItemMenu, FButton.Help })
		{
			var help = Make.Ui<CommandHelp>(button + "Help", panel);
			Make.Set(help, "text", Make.Text(button + "Help", help.gameObject));
			Make.Set(help, "key", Make.Text(button + "Key", help.gameObject));
			Make.Set(help, "button", button);
			Make.Set(help, "order", order++);
		}
		// HudHelp is added after its CommandHelp children exist.
		return panel.AddComponent<HudHelp>();
	}

	static StartCaller StartCaller(GameObject parent)
	{
		var caller = Make.Ui<StartCaller>("StartCaller", parent);
		var curtain = Make.Ui<CanvasGroup>("LevelCurtain", caller.gameObject);
		Make.Set(caller, "levelCurtain", curtain);
		Make.Set(caller, "levelCallText", Make.Text("LevelCall", curtain.gameObject));
		var boss = Make.Text("BossCall", caller.gameObject);
		// The boss call is hidden by its group alpha of 0. Runner's Shown looks only at the text's
		// own colour, so this alpha alone does not keep a non-empty boss text from being printed.
		boss.gameObject.AddComponent<CanvasGroup>().alpha = 0;
		Make.Set(caller, "bossCallText", boss);
		Make.Set(caller, "normalCall", "ちか {0}m");
		// The alert call puts the first value on its own line above the depth line. Runner prints
		// the line break as " / ".
		Make.Set(caller, "alertCall", "{0}\nちか {1}m");
		return caller;
	}

	/// <summary>The balloon layer with its system, choice and input balloons.</summary>
	static BalloonLayer Balloons(Camera cam)
	{
		// The balloon canvas is a root object of its own, tied to the same camera as the HUD.
		var canvas = Make.Ui<Canvas>("Balloon Canvas", null);
		canvas.worldCamera = cam;
		var layer = canvas.gameObject.AddComponent<BalloonLayer>();
		Make.Set(layer, "voiceBalloonPrefab", DungeonPrefabs.Load<Balloon>("dungeon/Voice Balloon"));
		Make.Set(layer, "systemBalloon", Balloon("System Balloon", canvas.gameObject, false));

		var choice = Make.Ui<ChoiceBalloon>("Choice Balloon", canvas.gameObject, false);
		Make.Set(choice.gameObject.AddComponent<HudPresenterPop>(), "playOnStart", false);
		var yes = Choice("Yes", choice);
		var no = Choice("No", choice);
		// The buttons are chained in Yes-then-No order, and the Choices array follows the same
		// order, Yes first.
		Make.Chain(yes, no);
		Make.Set(choice, "HomePosition", yes);
		Make.Set(choice, "Choices", new[] { yes.GetComponent<Text>(), no.GetComponent<Text>() });
		Make.Set(layer, "choiceBalloon", choice);

		var input = Make.Ui<InputBalloon>("Input Balloon", canvas.gameObject, false);
		Make.Set(input.gameObject.AddComponent<HudPresenterPop>(), "playOnStart", false);
		Make.Set(input, "titleText", Make.Text("InputTitle", input.gameObject));
		var field = Make.Ui<InputField>("Input", input.gameObject);
		Make.Set(input, "input", field);
		field.textComponent = Make.Text("InputText", field.gameObject);
		// These listeners are added in code, so each edit calls ChangeText and finishing the edit
		// calls EnterText.
		field.onValueChanged.AddListener(_ => input.ChangeText());
		field.onEndEdit.AddListener(_ => input.EnterText());
		Make.Set(input, "countText", Make.Text("InputCount", input.gameObject));
		Make.Set(layer, "inputBalloon", input);
		return layer;
	}

	static SelectableButton Choice(string name, ChoiceBalloon choice)
	{
		var button = Make.Item<SelectableButton>(name, choice.gameObject);
		button.gameObject.AddComponent<Text>();
		// The lambda captures this button, so each choice reports itself to OnChoiceSelected.
		Make.Set(button, "onClick", Make.Event(() => choice.OnChoiceSelected(button)));
		return button;
	}

	/// <summary>A speech balloon: the voice balloon prefab (the owner's name and words), or the system one.</summary>
	public static Balloon Balloon(string name, GameObject parent, bool voice)
	{
		var image = Make.Ui<Image>(name, parent, voice);
		Make.Set(image.gameObject.AddComponent<HudPresenterPop>(), "playOnStart", false);
		var balloon = image.gameObject.AddComponent<Balloon>();
		Make.Set(balloon, "arrow", Make.Ui<Image>("Arrow", image.gameObject));
		// The voice flag picks the part names: Name and Voice for a voice balloon, Title and
		// System for the system one. The message text sits under the Mask that becomes textMask.
		Make.Set(balloon, "nameLabel", Make.Text(voice ? "Name" : "Title", image.gameObject));
		var mask = Make.Ui<RectTransform>("Mask", image.gameObject);
		Make.Set(balloon, "textMask", mask);
		Make.Set(balloon, "messageText", Make.Text(voice ? "Voice" : "System", mask.gameObject));
		Make.Set(balloon, "pushMark", Make.Ui<Image>("Push", image.gameObject));
		return balloon;
	}

	static Staffroller Staffroller(Camera cam)
	{
		var canvas = Make.Ui<Canvas>("Front Canvas", null);
		canvas.worldCamera = cam;
		var roller = canvas.gameObject.AddComponent<Staffroller>();
		var curtain = Panel("Curtain", canvas.gameObject);
		// The curtain panel, which holds the roll's back image and text, starts inactive.
		curtain.SetActive(false);
		Make.Set(roller, "curtain", curtain.GetComponent<HudPresenterFade>());
		Make.Set(roller, "backImage", Make.Ui<Image>("RollBack", curtain));
		Make.Set(roller, "rollText", Make.Text("Roll", curtain));
		return roller;
	}

	static T Friend<T>(string name, string nickname, Color color, BalloonLayer layer) where T : PlayerChara
	{
		// Each friend's animator controller is looked up by the same name as the chara itself.
		var friend = DungeonPrefabs.Chara<T>(name, DungeonPrefabs.Controller(name));
		friend.nickname = nickname;
		friend.personalColor = color;
		friend.Achieves = new PlayerAchieves();
		// The inspector's friendship: 1 or less is angry (no carrying, "おこっている"), and nothing raises it.
		friend.Parameter.Friendship.Reset(5);
		Make.Obj<UsingParts>("Using", friend.gameObject, false);
		friend.gameObject.AddComponent<Speaker>().balloonLayer = layer;
		// Each friend carries a DungeonLight with radius 1.5.
		friend.gameObject.AddComponent<DungeonLight>().radius = 1.5f;
		return friend;
	}

	/// <summary>
	/// The typed "map": the floor from the game's state, a cell per tile: its height (## a wall, . a hole) and what
	/// is on it (F, A the friends, an enemy's initial in lower case, * an item, ^ a found trap, G the found goal,
	/// B a block), then the characters.
	/// </summary>
	static void Map(TextWriter o)
	{
		var ctrl = DungeonEngine.ctrl;
		if (ctrl == null || ctrl.Rows == 0)
		{
			o.WriteLine("(no floor)");
			return;
		}
		// A header line with floor, depth and turn is printed before the grid, and only once a
		// floor exists.
		o.WriteLine($"floor {FriendsData.Level}, {FriendsData.Depth}m, turn {FriendsData.Turn}");
		for (int r = 0; r < ctrl.Rows; r++)
		{
			var line = "";
			for (int c = 0; c < ctrl.Columns; c++)
			{
				int h = ctrl.GetHeight(r, c);
				// Each cell is three characters: two for height, then one mark. A height of 32 or
				// more prints "##" and 0 or less prints " .", so the numbers in between never need
				// more than two digits. For example, height 3 with Fennec on it gives " 3F".
				line += (h >= 32 ? "##" : h <= 0 ? " ." : h.ToString().PadLeft(2)) + Mark(ctrl, r, c);
			}
			// TrimEnd drops only trailing spaces from blank marks, so a trailing hole's "." stays.
			o.WriteLine(line.TrimEnd());
		}
		ctrl.ForEachChara(chara =>
		{
			// A chara is listed only when it is an enabled ThinkingChara that the grid holds at
			// its own cell, so ones not placed on the grid are left out.
			if (chara is ThinkingChara t && t.enabled && ctrl.GetCharaAt(t.R, t.C) == t)
			{
				// An enemy is named by family and level, for example "… lv2"; a friend is named by
				// nickname.
				var id = t is EnemyChara e ? $"{e.id.family} lv{e.id.level}" : t.nickname;
				o.WriteLine($"{Mark(ctrl, t.R, t.C)} {id} ({t.R},{t.C}) HP {t.Parameter.HP.Value}/{t.Parameter.HP.Max} {t.Dir}");
			}
		});
	}

	static char Mark(DungeonEngine.DungeonController ctrl, int r, int c)
	{
		// Precedence is chara, then block, then whatever lies on the tile. A cell with both an
		// enemy and an item shows the enemy's letter.
		switch (ctrl.GetCharaAt(r, c))
		{
			case FriendsFenec _: return 'F';
			case FriendsAraisan _: return 'A';
			case EnemyChara e: return char.ToLower(e.id.family.ToString()[0]);
		}
		if (ctrl.GetBlockAt(r, c) != null) return 'B';
		switch (ctrl.GetLyingAt(r, c))
		{
			case ItemObject _: return '*';
			// An unfound goal fails the goal case, and the trap case excludes goals, so an unfound
			// goal shows blank rather than ^.
			case GoalObject g when g.Trap.found: return 'G';
			case TrapObject t when t.Trap.found && !(t is GoalObject): return '^';
		}
		return ' ';
	}

	/// <summary>
	/// Keeps, for each damage text, what was last printed for it, or null while inactive, so each
	/// pop is printed once rather than every frame.
	/// </summary>
	static readonly System.Collections.Generic.Dictionary<DamageText2, string> popped = new System.Collections.Generic.Dictionary<DamageText2, string>();

	/// <summary>Prints the damage numbers that popped: the glyphs of the damage font, read back from their sprites.</summary>
	static bool Pops(TextWriter o)
	{
		bool printed = false;
		var pops = UnityEngine.Object.FindObjectsOfType(typeof(DamageText2)).Cast<DamageText2>().ToList();
		// Entries for pops that are gone are removed, so the dictionary holds only current
		// objects.
		foreach (var gone in popped.Keys.Except(pops).ToList()) popped.Remove(gone);
		foreach (var pop in pops)
		{
			var labels = pop.GetComponentsInChildren<SpriteRenderer>();
			// Each child sprite is one glyph, found by its x offset in the font texture divided by
			// 10. An x of 30 gives Glyphs[3], and a missing sprite gives a space.
			var text = new string(labels.Select(l => l.sprite == null ? ' ' : DungeonPrefabs.Glyphs[(int)l.sprite.rect.x / 10]).ToArray());
			// The first glyph's colour names the kind: green is recover, white is damage, and any
			// other colour is growth.
			var kind = labels.Length == 0 ? "" : labels[0].color == Color.green ? "recover" : labels[0].color == Color.white ? "damage" : "growth";
			var shown = pop.gameObject.activeInHierarchy ? kind + text : null;
			// An unchanged entry is skipped. A change to null is stored but not printed, so a pop
			// shown again after hiding prints again.
			if (popped.TryGetValue(pop, out var was) && was == shown) continue;
			popped[pop] = shown;
			if (shown == null) continue;
			// The label names the nearest ThinkingChara above the pop in the hierarchy.
			o.WriteLine($"[{pop.GetComponentInParent<ThinkingChara>().name} {kind}] {text}");
			printed = true;
		}
		return printed;
	}
}
