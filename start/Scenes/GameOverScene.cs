/*
 * Builds the game-over scene: a camera, a tile factory used as ground, a canvas with the fading
 * over label and the demo label, and the fallen pair. All of these are then handed to
 * GameOverSceneController by field name, along with a fixed list of nine tile types.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>The game-over scene: a small tile field, the fallen pair, the over label and the demo label.</summary>
public static class GameOverScene
{
	public static void Build()
	{
		Make.Obj<Camera>("Main Camera");
		var ground = Make.Obj<TileFactory>("Ground");
		ground.tileTexture = Make.Texture(400, 180);
		ground.tileEdgeTexture = Make.Texture(20, 20);
		ground.tileMaterial = new Material(Shader.Find("Sprites/Default"));

		var canvas = Make.Obj<Canvas>("Canvas").gameObject;
		var over = Make.Obj<CanvasGroup>("OverLabel", canvas).gameObject.AddComponent<HudPresenterFade>();
		// The over label does not fade in on start; it waits for the controller.
		Make.Set(over, "playOnStart", false);
		Make.Text("GameOver", over.gameObject, "ゲームオーバー");
		var demo = Make.Text("DemoLabel", canvas, "体験版はここまで");
		// The demo label starts inactive, and nothing in this builder turns it on.
		demo.gameObject.SetActive(false);

		var controller = Make.Obj<GameOverSceneController>("GameOverSceneController");
		Make.Set(controller, "overLabel", over);
		Make.Set(controller, "demoLabel", demo);
		Make.Set(controller, "ground", ground);
		Make.Set(controller, "fenec", Make.Chara("Fennec", canvas));
		Make.Set(controller, "araisan", Make.Chara("Araisan", canvas));
		Make.Set(controller, "types", new[] { TileType.Grass, TileType.Green, TileType.Ground, TileType.Grass, TileType.Gravel, TileType.Green, TileType.Grass, TileType.Ground, TileType.Green });
	}
}
