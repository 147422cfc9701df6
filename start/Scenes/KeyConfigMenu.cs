/*
 * Builds the key configuration overlay. Each row is a selectable for one button, showing its
 * label, keyboard key and pad key. Seven editable rows are chained in order, and the Help and
 * Cancel rows are built outside the chain with fixed keys.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>The "KeyConfigMenu" overlay: a row a button, with its keyboard and pad key; Help and Cancel rows are fixed.</summary>
public static class KeyConfigMenuScene
{
	public static void Build()
	{
		var canvas = Make.OverlayCanvas();
		Make.EventSystem();
		var menu = Make.Obj<KeyConfigMenu>("KeyConfigMenu", canvas);
		// The chain order is the order the rows are joined, from Hand down to Menu.
		Make.Chain(
			Row(menu, FButton.Hand, "てにとる"),
			Row(menu, FButton.Item, "つかう"),
			Row(menu, FButton.Foot, "あしもと"),
			Row(menu, FButton.Call, "よぶ"),
			Row(menu, FButton.Rotate, "むきかえ"),
			Row(menu, FButton.ItemMenu, "ポケット"),
			Row(menu, FButton.Menu, "メニュー"));
		// The Help and Cancel rows are made non-interactable and are given their key texts
		// directly. The chained rows start with empty key texts.
		Row(menu, FButton.Help, "ヘルプ", "D", "Button6").interactable = false;
		Row(menu, FButton.Cancel, "キャンセル", "ESCAPE", "Button1").interactable = false;
	}

	static SelectableKeyConfig Row(KeyConfigMenu menu, FButton button, string label, string key = "", string pad = "")
	{
		var row = Make.Item<SelectableKeyConfig>(button.ToString(), menu.gameObject, label);
		Make.Set(row, "button", button);
		Make.Set(row, "keyboradText", Make.Text(button + "Key", row.gameObject, key));
		Make.Set(row, "gamePadText", Make.Text(button + "Pad", row.gameObject, pad));
		return row;
	}
}
