/*
 * Builds the settings overlay: a canvas, an event system and a SettingsMenu, then eight
 * SettingsOptionItems and a key-config button, handed in order to Make.Chain. Item reads its
 * strings as key and label pairs and makes one invisible child text per pair, tagged with its key.
 * It also routes the item's value changes to SettingsMenu.OnValueChanged.
 */
using UnityEngine;

/// <summary>The "OptionMenu" overlay: one SettingsOptionItem a setting, each with its values, and the key config button.</summary>
public static class OptionMenuScene
{
	public static void Build()
	{
		var canvas = Make.OverlayCanvas();
		Make.EventSystem();
		var menu = Make.Obj<SettingsMenu>("SettingsMenu", canvas);
		// Each key is paired with its label, so "0.3" shows as "3". The 22 strings give 11 volume
		// steps, from 0.0 to 1.0.
		var volume = new[] { "0.0", "0", "0.1", "1", "0.2", "2", "0.3", "3", "0.4", "4", "0.5", "5", "0.6", "6", "0.7", "7", "0.8", "8", "0.9", "9", "1.0", "10" };
		var onOff = new[] { "0", "なし", "1", "あり" };
		Make.Chain(
			Item(menu, SettingsID.BGM, "BGM", volume),
			Item(menu, SettingsID.SE, "SE", volume),
			Item(menu, SettingsID.UpDirection, "うえキー", "UL", "ひだりうえ", "UR", "みぎうえ", "DR", "みぎした", "DL", "ひだりした"),
			Item(menu, SettingsID.UseHelp, "ヘルプ", "0", "なし", "1", "すこし", "2", "ふつう", "99", "ぜんぶ"),
			Item(menu, SettingsID.ShowKeyBind, "キー表示", onOff),
			Item(menu, SettingsID.WindowRatio, "がめん", "0", "フルスクリーン", "1", "x1", "2", "x2", "3", "x3", "4", "x4"),
			Item(menu, SettingsID.MessageSpeed, "メッセージ", "0", "いっき", "1", "はやい", "2", "ふつう", "3", "おそい"),
			Item(menu, SettingsID.SaveDelete, "セーブ消去", onOff),
			Make.Button("KeyConfig", menu.gameObject, "キーコンフィグ", menu.OpenKeyConfig));
	}

	/// <summary>An item whose values are (key, shown text) pairs; only the chosen value is drawn (the others are clear).</summary>
	static SettingsOptionItem Item(SettingsMenu menu, SettingsID id, string label, params string[] values)
	{
		var item = Make.Item<SettingsOptionItem>(id.ToString(), menu.gameObject, label);
		item.id = id;
		var colors = item.colors;
		colors.disabledColor = Color.clear;
		item.colors = colors;
		Make.Set(item, "onValueChanged", Make.Event(() => menu.OnValueChanged(item)));
		// The loop steps two at a time, so values needs an even length. With an odd count,
		// values[i + 1] would read past the end.
		for (int i = 0; i < values.Length; i += 2)
		{
			var text = Make.Text(id + values[i], item.gameObject, values[i + 1]);
			text.color = Color.clear;
			text.gameObject.AddComponent<SettingsOptionText>().key = values[i];
		}
		return item;
	}
}
