using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore;

/// <summary>
/// The prefabs that the dungeon scene's objects hold (factories' objects, balloons, damage numbers), and the blank
/// art they carry: sprites, sheets, the damage font and the animator controllers with their clips' events.
/// </summary>
public static class DungeonPrefabs
{
	/// <summary>
	/// Each path is the Resources path the rest of the code loads. Chara and DamageText load other
	/// entries of this list by path, so a renamed path must change at both ends.
	/// </summary>
	public static readonly (string path, Func<GameObject> build)[] List = {
		("dungeon/Enemy", Enemy),
		("dungeon/Item", Item),
		("dungeon/Trap", Trap),
		("dungeon/Goal", Goal),
		("dungeon/Block", Block),
		("dungeon/Effect", Effect),
		("dungeon/FrontEffect", () => Make.Obj<SpriteRenderer>("FrontEffect").gameObject.AddComponent<FrontEffectObject>().gameObject),
		("dungeon/Voice Balloon", () => DungeonScene.Balloon("Voice Balloon", null, true).gameObject),
		("dungeon/DamageText", DamageText),
		("dungeon/DamageLabel", () => Make.Obj<SpriteRenderer>("DamageLabel").gameObject.AddComponent<Animator>().gameObject),
	};

	/// <summary>
	/// Resources.Load gives null for a path it cannot find, so this throws instead of returning
	/// null.
	/// </summary>
	public static T Load<T>(string path) where T : Component => Resources.Load<GameObject>(path).GetComponent<T>();

	/// <summary>
	/// Covers the whole texture, with its pivot at the bottom-left corner and 1 pixel per unit. A
	/// 16x16 sprite is therefore 16 units wide.
	/// </summary>
	public static Sprite Sprite(int w = 16, int h = 16) => UnityEngine.Sprite.Create(Make.Texture(w, h), new Rect(0, 0, w, h), Vector2.zero, 1);
	/// <summary>
	/// Each sprite gets its own new texture; none is shared.
	/// </summary>
	public static List<Sprite> Sprites(int n) => Enumerable.Range(0, n).Select(_ => Sprite()).ToList();

	/// <summary>A character: its body (animator, parts), shadow, aura, held item, soak mask and damage numbers.</summary>
	public static T Chara<T>(string name, RuntimeAnimatorController controller) where T : ThinkingChara
	{
		var chara = Make.Obj<T>(name);
		var body = Make.Obj("Body", chara.gameObject);
		body.AddComponent<BodyParts>();
		body.AddComponent<CharaAnimator>();
		// No Animator is added here, so the body must already hold one once CharaAnimator is on
		// it.
		body.GetComponent<Animator>().runtimeAnimatorController = controller;
		Make.Obj<ShadowParts>("Shadow", chara.gameObject);
		// The aura and the soak mask start hidden, as the trap's body does.
		Make.Obj<AuraParts>("Aura", chara.gameObject, false);
		Make.Obj<SpriteRenderer>("Soak", chara.gameObject, false).gameObject.AddComponent<SoakMaskParts>();
		// Every character's damage numbers come from the "dungeon/DamageText" entry.
		Make.Set(Make.Obj<DamageTextContainer2>("Damage", chara.gameObject), "damagePrefabs", Load<DamageText2>("dungeon/DamageText"));
		Make.Set(chara, "parameter", new CharaParameter());
		chara.MovePattern = new MovePattern();
		return chara;
	}

	static GameObject Enemy()
	{
		// The Enemy prefab's body starts with no animator controller.
		var enemy = Chara<EnemyChara>("Enemy", null);
		enemy.gameObject.AddComponent<EnemyBrain>();
		return enemy.gameObject;
	}

	static GameObject Item()
	{
		var item = Make.Obj<ItemObject>("Item");
		Make.Obj<BodyParts>("Body", item.gameObject);
		Make.Obj<ShadowParts>("Shadow", item.gameObject);
		return item.gameObject;
	}

	/// <summary>The trap factory adds the trap's own component; its body shows once the trap is found.</summary>
	static GameObject Trap()
	{
		var trap = Make.Obj("Trap");
		Make.Obj<TrapParts>("Body", trap, false);
		return trap;
	}

	static GameObject Goal()
	{
		var goal = Make.Obj<GoalObject>("Goal");
		Make.Obj<TrapParts>("Body", goal.gameObject);
		// DungeonLight is not added here, so it has to come with GoalObject. A radius of 0 makes
		// the goal give no light of its own.
		goal.GetComponent<DungeonLight>().radius = 0;
		foreach (var set in new[] { "normalSprite", "extraSprite" })
		{
			// Each of the two sprite sets is a new instance holding the same three blank sprite
			// fields.
			var value = DungeonScene.New(goal, set);
			foreach (var f in new[] { "closeGoal", "openGoal", "cover" }) Make.Set(value, f, Sprite());
		}
		Make.Set(goal, "fillLight", 3f);
		return goal.gameObject;
	}

	static GameObject Block()
	{
		var block = Make.Obj<BlockObject>("Block");
		Make.Obj<BodyParts>("Body", block.gameObject);
		Make.Obj<ShadowParts>("Shadow", block.gameObject);
		return block.gameObject;
	}

	static GameObject Effect()
	{
		var effect = Make.Obj<EffectObject>("Effect");
		Make.Obj<SpriteRenderer>("Sprite", effect.gameObject).gameObject.AddComponent<Animator>();
		return effect.gameObject;
	}

	static GameObject DamageText()
	{
		var text = Make.Obj<DamageText2>("DamageText");
		Make.Set(text, "labelPrefabs", Load<SpriteRenderer>("dungeon/DamageLabel"));
		return text.gameObject;
	}

	/// <summary>The damage font: one 8x10 glyph per character, glyph i at x = 10 i + 1 of the atlas.</summary>
	public const string Glyphs = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ+-";

	public static TMP_FontAsset Font()
	{
		// The atlas is 10 pixels wide per glyph, 38 x 10 = 380, and 12 high. This leaves a 1-pixel
		// margin around each 8x10 rect.
		var font = new TMP_FontAsset { atlasTexture = Make.Texture(Glyphs.Length * 10, 12) };
		for (int i = 0; i < Glyphs.Length; i++)
		{
			// The table is keyed by character, so a repeated glyph would replace the earlier one.
			// Glyph i's x is what Pops reads back.
			font.characterLookupTable[Glyphs[i]] = new TMP_Character
			{
				unicode = Glyphs[i],
				glyph = new Glyph
				{
					glyphRect = new GlyphRect { x = i * 10 + 1, y = 1, width = 8, height = 10 },
					metrics = new GlyphMetrics { horizontalAdvance = 8, horizontalBearingY = 10 },
				},
			};
		}
		return font;
	}

	/// <summary>
	/// A character's animator controller: a clip per state (action name, _f or _b, walk speed), whose events
	/// change the pose and, at the end of a one-shot action, restore the base action.
	/// </summary>
	public static RuntimeAnimatorController Controller(string name)
	{
		var clips = new List<AnimationClip>();
		foreach (CharaAction action in Enum.GetValues(typeof(CharaAction)))
		{
			// These actions get no clip at all.
			if (action.KeepAction() != null || action == CharaAction.diveForce) continue;
			var poses = Poses(action);
			// One pose event every 0.1 s, starting at 0. The int parameter is the pose.
			var events = poses.Select((p, i) => Event(i * 0.1f, "OnPoseChanged", (int)p)).ToList();
			// Poses gives one or two poses, so this is 0.2 or 0.3. The clip is therefore always
			// 0.4 s long.
			float length = Math.Max(0.4f, poses.Length * 0.1f + 0.1f);
			// The restore event sits at the very end, after every pose event.
			if (action.IsAutoEnd()) events.Add(Event(length, "RestoreAction"));
			foreach (var side in new[] { "_f", "_b" })
			{
				// Only walk gets the speed variants, for example "walk_f_double". Every other
				// action gets "" alone.
				foreach (var speed in action == CharaAction.walk ? new[] { "", "_double", "_half" } : new[] { "" })
				{
					// The clip name is action, side, speed, for example "attack_b". Every variant
					// of an action shares the same length and events.
					clips.Add(new AnimationClip { name = action + side + speed, length = length, isLooping = action.IsLoop(), events = events.ToArray() });
				}
			}
		}
		return new RuntimeAnimatorController { name = name, animationClips = clips.ToArray() };
	}

	static AnimationEvent Event(float time, string function, int value = 0) => new AnimationEvent { time = time, functionName = function, intParameter = value };

	static CharaAnimator.Pose[] Poses(CharaAction action)
	{
		switch (action)
		{
			case CharaAction.walk: case CharaAction.run: return new[] { CharaAnimator.Pose.walk1, CharaAnimator.Pose.walk2 };
			case CharaAction.attack: return new[] { CharaAnimator.Pose.attack1, CharaAnimator.Pose.attack2 };
			case CharaAction.special: return new[] { CharaAnimator.Pose.sp1, CharaAnimator.Pose.sp2 };
			case CharaAction.give: return new[] { CharaAnimator.Pose.give };
			case CharaAction.take: return new[] { CharaAnimator.Pose.give, CharaAnimator.Pose.seek };
			case CharaAction.eat: return new[] { CharaAnimator.Pose.give, CharaAnimator.Pose.eat };
			case CharaAction.sleep: return new[] { CharaAnimator.Pose.sleep1, CharaAnimator.Pose.sleep2 };
			case CharaAction.dive: return new[] { CharaAnimator.Pose.dive1, CharaAnimator.Pose.dive2 };
			case CharaAction.lifted: case CharaAction.liftedSad: return new[] { CharaAnimator.Pose.lifted };
			case CharaAction.talk: return new[] { CharaAnimator.Pose.call };
		}
		// Any other action uses the pose of the same name if there is one, otherwise stop. The
		// parse is case-sensitive.
		return Enum.TryParse(action.ToString(), out CharaAnimator.Pose pose) ? new[] { pose } : new[] { CharaAnimator.Pose.stop };
	}
}
