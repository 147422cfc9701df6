/*
 * Builds the title scene: a camera, a canvas, a background scrolling at speed 8, a version text
 * and a SceneBGM set to "title". It then adds a TitleMenu given urawazaCount 180, both characters
 * and their clear tile images. Four chained buttons call the menu's start, option, help and quit
 * handlers, and the event system is made last with Start passed to it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>The title: background, walking pair, clear tiles, version, music and the four items.</summary>
public static class TitleScene
{
	public static void Build()
	{
		Make.Obj<Camera>("Main Camera");
		var canvas = Make.Obj<Canvas>("Canvas").gameObject;
		Make.Set(Make.Obj<QuarterBgScroll>("Background", canvas), "speed", 8f);
		Make.Text("Version", canvas).gameObject.AddComponent<VersionText>();
		Make.Set(Make.Obj<SceneBGM>("SceneBGM"), "bgm", "title");

		var menu = Make.Obj<TitleMenu>("TitleMenu", canvas);
		Make.Set(menu, "urawazaCount", 180);
		Make.Set(menu, "fennec", Make.Chara("Fennec", canvas));
		Make.Set(menu, "araisan", Make.Chara("Araisan", canvas));
		Make.Set(menu, "fennecClearTile", Make.Obj<Image>("FennecClearTile", canvas, false).gameObject);
		Make.Set(menu, "araisanClearTile", Make.Obj<Image>("AraisanClearTile", canvas, false).gameObject);

		var start = Make.Button("Start", menu.gameObject, "はじめる", menu.FireStart);
		Make.Chain(start,
			Make.Button("Option", menu.gameObject, "せってい", menu.PopOption),
			Make.Button("Help", menu.gameObject, "ずかん", menu.PopHelp),
			Make.Button("Quit", menu.gameObject, "おわる", menu.QuitGame));
		Make.EventSystem(start);
	}
}
