/*
 * Lookup tables, filled in the Inspector, that map effect ids to an animator controller or a
 * sprite, each with a tint color. A lookup takes the first entry with a matching id. A missing id
 * gives the default struct, whose null controller or sprite makes TryGetEffect return false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EffectAnimatorBundle : MonoBehaviour
{
	[Serializable]
	public struct AnimatorDefine
	{
		public AnimationEffect id;

		public RuntimeAnimatorController controller;

		public Color color;
	}

	[Serializable]
	public struct SpriteDefine
	{
		public SpriteEffect id;

		public Sprite sprite;

		public Color color;
	}

	[SerializeField]
	private List<AnimatorDefine> defines;

	[SerializeField]
	private List<SpriteDefine> sprites;

	public bool TryGetEffect(AnimationEffect id, out AnimatorDefine def)
	{
		def = defines.Find((AnimatorDefine d) => d.id == id);
		return def.controller != null;
	}

	public bool TryGetEffect(SpriteEffect id, out SpriteDefine def)
	{
		def = sprites.Find((SpriteDefine d) => d.id == id);
		return def.sprite != null;
	}
}
