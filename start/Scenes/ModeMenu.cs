/*
 * Builds the mode-select overlay: a canvas, an event system and a ModeMenu, then three buttons
 * that call its Fennec, Araisan and continue handlers. Item adds a ModeMenuItem and an info text
 * to each button, and Build hands each item to Make.Set under a separate name.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>The "ModeMenu" overlay: Fennec mode, Araisan mode and continue.</summary>
public static class ModeMenuScene
{
	public static void Build()
	{
		var canvas = Make.OverlayCanvas();
		Make.EventSystem();
		var menu = Make.Obj<ModeMenu>("ModeMenu", canvas);
		Make.Set(menu, "FenecMenu", Item(menu, "Fennec", "フェネックモード", menu.StartFennecMode));
		Make.Set(menu, "AraisanMenu", Item(menu, "Araisan", "アライさんモード", menu.StartAraisanMode));
		Make.Set(menu, "ContinueMenu", Item(menu, "Continue", "つづきから", menu.ContinueFromSaveData));
	}

	static ModeMenuItem Item(ModeMenu menu, string name, string label, UnityAction onClick)
	{
		var button = Make.Button(name, menu.gameObject, label, onClick);
		var item = button.gameObject.AddComponent<ModeMenuItem>();
		Make.Set(item, "InfoText", Make.Text(name + "Info", button.gameObject, "地上から"));
		return item;
	}
}
