/*
 * Slices a tile atlas into sets of sprites at startup, then builds the SpriteRenderer children
 * that draw each tile's top and side faces, adding raised faces and animation for water tiles.
 * Awake must run before BuildSprites or GetTopSprites, because both index the sprites array it
 * fills. Water tiles are registered with the one water animator, which is ticked every frame. On
 * teardown the animator is reset and the created sprites are destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileFactory : MonoBehaviour {
	[SerializeField] public Texture2D tileTexture;
	[SerializeField] public Texture2D tileEdgeTexture;
	[SerializeField] public Material tileMaterial;

	public float zOffsetForTop = 0.1f;

	private TileSprites[] sprites;
	private Vector4 normVecL = new Vector4(1,0,0,0);
	private Vector4 normVecR = new Vector4(0,1,0,0);
	private Vector4 normVecZ = new Vector4(0,0,1,0);

	private Dictionary<TileType, TileAnimator> animators = new Dictionary<TileType, TileAnimator>();

	private void Awake() {
		SetupSprites();
		SetupSpritesAnimation();
		tileMaterial.SetTexture("_EdgeTex", tileEdgeTexture);
	}

	private void SetupSprites() {
		int count = 30;
		float sizeX = 20f;
		float sizeY = 20f;
		sprites = new TileSprites[count];
		// Sets per atlas row: each set is two 20-pixel columns wide, so a 400-pixel-wide texture
		// holds 10 sets per row.
		int index = tileTexture.width / ((int)sizeX * 2);
		for (int i = 0; i < count; i++) {
			var x = (i % index) * ((int)sizeX * 2);
			var x2 = x + (int)sizeX;
			// Each set takes three 20-pixel rows counting down from the top edge: top, side,
			// side2. For i=12 with 10 sets per row, x=80, x2=100, y=h-80, y2=h-100 and y3=h-120.
			// Left halves pivot at their bottom-right and right halves at their bottom-left, so
			// the two halves meet at the origin.
			var y = tileTexture.height - (i / index) * (int)sizeY * 3 - (int)sizeY;
			var y2 = y - (int)sizeY;
			var y3 = y2 - (int)sizeY;
			var ts = new TileSprites {
				topL = Sprite.Create(tileTexture, new Rect(x, y, sizeX, sizeY), new Vector2(1,0), 1f),
				topR = Sprite.Create(tileTexture, new Rect(x2, y, sizeX, sizeY), new Vector2(0,0), 1f),
				sideL = Sprite.Create(tileTexture, new Rect(x, y2, sizeX, sizeY), new Vector2(1,0), 1f),
				sideR = Sprite.Create(tileTexture, new Rect(x2, y2, sizeX, sizeY), new Vector2(0,0), 1f),
				side2L = Sprite.Create(tileTexture, new Rect(x, y3, sizeX, sizeY), new Vector2(1,0), 1f),
				side2R = Sprite.Create(tileTexture, new Rect(x2, y3, sizeX, sizeY), new Vector2(0,0), 1f),
			};
			sprites[i] = ts;
		}
	}

	private void SetupSpritesAnimation() {
		// The water animator is built from sets 15 and 16; SetupWaterTile registers each water
		// tile with it.
		TileAnimator animator = new TileAnimator(0.75f);
		animator.SetTargetSprites(sprites[15]);
		animator.AddSprites(sprites[16]);
		animator.Start();
		animators[TileType.Water] = animator;
	}

	private void Update() {
		if (animators.Count > 0) {
			float deltaTime = Time.deltaTime;
			foreach (var kv in animators) {
				kv.Value.Update(deltaTime);
			}
		}
	}

	/// <summary>
	/// The animators are reset before the sprites they use are destroyed; those sprites came from
	/// Sprite.Create here, so this component releases them.
	/// </summary>
	private void OnDestroy() {
		foreach (var kv in animators) {
			kv.Value.Reset();
		}
		foreach (var ts in sprites) {
			Destroy(ts.topL);
			Destroy(ts.topR);
			Destroy(ts.sideL);
			Destroy(ts.sideR);
			Destroy(ts.side2L);
			Destroy(ts.side2R);
		}
	}

	/// <summary>
	/// Places the tile at ground level and initializes it, but creates no renderers; BuildSprites
	/// does that later.
	/// </summary>
	public static Tile CreateTile(int row, int column, TileType type, int height, MetaType meta, Transform parent = null) {
		var go = new GameObject(string.Format("tile_{0}_{1}", row, column));
		if (parent != null) { go.transform.parent = parent; }
		go.transform.localPosition = FriendsApp.ToXYZ(row, column, 0, FriendsApp.ZOffsetOrder.Unknown);
		Tile t = go.AddComponent<Tile>();
		t.Initialize(type, height, meta);
		return t;
	}

	public void BuildSprites(Tile tile) {
		int tHeight = tile.height;
		// A tile of height zero gets no renderers at all, not even a top.
		if (tHeight == 0) {
			return;
		}
		var ts = sprites[(int)tile.GroundType];
		foreach (var dir in Tile.dirs) {
			bool isEdge;
			// Side faces are made per level from 1 to the height, only where the tile asks for
			// them. Level i sits at z = i-1, and the top sits at z = height.
			for (int i = 1; i <= tHeight; i++) {
				if (tile.NeedsSideSprite(dir, i, out isEdge)) {
					var sprite = CreateTileSprite(tile.gameObject, $"side{dir}_{i}");
					sprite.material.SetInt("_HasEdge", isEdge ? 1 : 0);
					sprite.material.SetVector("_NormalDir", dir == 0 ? normVecL : normVecR);
					sprite.transform.localPosition = FriendsApp.ToXYZ(0, 0, (i - 1), FriendsApp.ZOffsetOrder.TileSide);
					tile.AddSideSprite(dir, i, sprite);
				}
			}
			var top = CreateTileSprite(tile.gameObject, $"top{dir}_{tHeight}");
			top.material.SetInt("_HasEdge", tile.NeedsTopEdge(dir) ? 1 : 0);
			top.material.SetVector("_NormalDir", normVecZ);
			top.transform.localPosition = FriendsApp.ToXYZ(0, 0, tHeight, FriendsApp.ZOffsetOrder.TileTop);
			tile.SetTopSprite(dir, top);
		}
		tile.SetTileSprites(ts);

		if (tile.Type.IsWater()) {
			SetupWaterTile(tile);
		}
	}

	/// <summary>
	/// Adds a second top raised 8 units in y and at most one side face per direction at level
	/// height+1, drawn just under the top. Both write stencil value 1.
	/// </summary>
	private void SetupWaterTile(Tile tile) {
		int tHeight = tile.height;
		var ts = sprites[15];
		int stencil = 1;
		var topPos = FriendsApp.ToXYZ(0, 0, tHeight, FriendsApp.ZOffsetOrder.TileTop);
		topPos.y += 8f;
		int tOffset = tHeight + 1;
		var sidePos = FriendsApp.ToXYZ(0, 0, tOffset - 1, FriendsApp.ZOffsetOrder.TileSide);
		sidePos.y -= 1.9999999f;
		var fallV = new bool[2];
		foreach (var dir in Tile.dirs) {
			var top = CreateTileSprite(tile.gameObject, $"topWater{dir}_{tHeight}");
			top.material.SetInt("_HasEdge", 0);
			top.material.SetInt("_Stencil", stencil);
			top.transform.localPosition = topPos;
			tile.SetOffsetTopSprite(dir, top);

			bool isEdge;
			if (tile.NeedsSideSprite(dir, tOffset, out isEdge)) {
				var side = CreateTileSprite(tile.gameObject, $"sideWater{dir}_{tOffset}");
				side.material.SetInt("_HasEdge", 0);
				side.material.SetVector("_NormalDir", dir == 0 ? normVecL : normVecR);
				side.material.SetInt("_Stencil", stencil);
				side.transform.localPosition = sidePos;
				tile.AddSideSprite(dir, tOffset, side);
				// A direction without a water side face keeps false here, so it never reports
				// falling water.
				fallV[(int)dir] = tile.ShouldFallWater(dir);
			}
		}
		tile.SetOffsetSprites(ts, fallV[0], fallV[1]);
		TileAnimator animator;
		if (animators.TryGetValue(TileType.Water, out animator)) {
			animator.AddTile(tile);
		}
	}

	public SpriteRenderer CreateTileSprite(GameObject parant, string name) {
		var go = new GameObject(name);
		var s = go.AddComponent<SpriteRenderer>();
		// Reading renderer.material gives this renderer its own instance, so per-face settings
		// stay local. The _EdgeTex set in Awake carries over.
		s.material = tileMaterial;
		s.material.SetInt("_HasEdge", 1);
		s.material.SetVector("_NormalDir", normVecZ);
		s.material.SetFloat("_Light", 1f);
		s.transform.parent = parant.transform;
		return s;
	}

	public void GetTopSprites(TileType type, out Sprite top_l, out Sprite top_r) {
		// The TileType is cast to an index into the same table that BuildSprites reads through
		// GroundType.
		var _sprites = sprites[(int)type];
		top_l = _sprites.topL;
		top_r = _sprites.topR;
	}
}

/// <summary>
/// Holds the six slices of one atlas set; Dir.L picks the left halves, and any other direction
/// picks the right halves.
/// </summary>
public class TileSprites {
	public Sprite topL;
	public Sprite topR;

	public Sprite sideL;
	public Sprite sideR;

	public Sprite side2L;
	public Sprite side2R;

	public Sprite TopSprite(Tile.Dir dir) {
		return dir == Tile.Dir.L ? topL : topR;
	}

	public Sprite SideSprite(Tile.Dir dir) {
		return dir == Tile.Dir.L ? sideL : sideR;
	}

	public Sprite SideSprite2(Tile.Dir dir) {
		return dir == Tile.Dir.L ? side2L : side2R;
	}
}
