/*
 * Builds the dungeon pause overlay: a canvas and a PauseMenu given two character panels, four
 * chained buttons that call its handlers, and an event system made last with the first button
 * passed to it. CharaInfo.Build makes the panel that the result overlay also uses: a CanvasGroup
 * object with a HudPresenterFade whose playOnStart is false, a HudCharaInfo, an image and one text
 * per listed field.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>The "PauseMenu" overlay of the dungeon: the pair's info panels and the retire, option and help buttons.</summary>
public static class PauseMenuScene
{
	public static void Build()
	{
		var canvas = Make.OverlayCanvas();
		var menu = Make.Obj<PauseMenu>("PauseMenu", canvas);
		Make.Set(menu, "fenecInfo", CharaInfo.Build("FennecInfo", canvas));
		Make.Set(menu, "araisanInfo", CharaInfo.Build("AraisanInfo", canvas));
		// Both help buttons call OnHelpBtn, the enemy book with 0 and the item book with 1.
		var first = Make.Button("EnemyHelp", menu.gameObject, "てきずかん", () => menu.OnHelpBtn(0));
		Make.Chain(first,
			Make.Button("ItemHelp", menu.gameObject, "どうぐずかん", () => menu.OnHelpBtn(1)),
			Make.Button("Option", menu.gameObject, "せってい", menu.OnOptionBtn),
			Make.Button("Retire", menu.gameObject, "あきらめる", menu.OnRetireBtn));
		Make.EventSystem(first);
	}
}

/// <summary>A character's info panel (HudCharaInfo) as the pause and result overlays hold it.</summary>
public static class CharaInfo
{
	public static HudCharaInfo Build(string name, GameObject parent)
	{
		var panel = Make.Ui<CanvasGroup>(name, parent).gameObject;
		Make.Set(panel.AddComponent<HudPresenterFade>(), "playOnStart", false);
		var info = panel.AddComponent<HudCharaInfo>();
		Make.Set(info, "image", Make.Ui<Image>(name + "Image", panel));
		foreach (var field in new[] { "status", "hpValueText", "hpMaxText", "spValueText", "spMaxText", "moveTypeText", "stepBonusText",
			"strText", "strBonusText", "dexText", "dexBonusText", "intText", "intBonusText", "attackText", "throwText", "statusText" })
		{
			// Each text is named after the panel and the field, for example
			// FennecInfo.hpValueText.
			Make.Set(info, field, Make.Text(name + "." + field, panel));
		}
		Make.Set(info, "normalColor", Color.white);
		Make.Set(info, "plusBonusColor", new Color(1f, 0.7f, 0.4f));
		Make.Set(info, "minusBonusColor", new Color(0.5f, 0.6f, 1f));
		return info;
	}
}
