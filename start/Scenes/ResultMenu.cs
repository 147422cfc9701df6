using UnityEngine;

/// <summary>The "ResultMenu" overlay of the dungeon: the pair's info panels side by side and the turn count.</summary>
public static class ResultMenuScene
{
	public static void Build()
	{
		var canvas = Make.OverlayCanvas();
		Make.EventSystem();
		var menu = Make.Obj<ResultMenu>("ResultMenu", canvas);
		Make.Set(menu, "fenecInfo", Panel("FennecInfo", canvas));
		Make.Set(menu, "araisanInfo", Panel("AraisanInfo", canvas));
		Make.Text("TurnLabel", canvas, "ターン");
		Make.Set(menu, "turnText", Make.Text("Turn", canvas));
	}

	static HudCharaInfo Panel(string name, GameObject canvas)
	{
		var info = CharaInfo.Build(name, canvas);
		var position = info.gameObject.AddComponent<HudResultPosition>();
		Make.Set(position, "charaImage", Make.Obj<RectTransform>(name + "Chara", info.gameObject));
		return info;
	}
}
