/*
 * Runs the game-over scene. It lays out a small square of ground tiles, one per entry in types,
 * then plays the game-over animation. In demo mode past the demo level, it instead shows the demo
 * label and plays a looping happy and stop demo. Any key press returns to the title.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

public class GameOverSceneController : MonoBehaviour
{
	[SerializeField] private HudPresenterFade overLabel;
	[SerializeField] private UnityEngine.UI.Text demoLabel;
	[SerializeField] private TileFactory ground;
	[SerializeField] private CharaAnimator fenec;
	[SerializeField] private CharaAnimator araisan;
	[SerializeField] private TileType[] types;

	// Start is called before the first frame update
	void Start()
	{
		CreateField();

		if (FriendsApp.demoMode && FriendsData.Level > FriendsApp.demoLevel)
		{
			demoLabel?.gameObject.SetActive(true);
			overLabel.gameObject.SetActive(false);
			StartCoroutine(OverDemo());
		}
		else
		{
			StartCoroutine(OverGame());
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (Input.anyKeyDown)
		{
			FriendsNavi.BackToTitle();
		}
	}


	private void CreateField()
	{
		// Columns are the ceiling of the square root, so 5 types give 3 columns and fill cells
		// (0,0) to (1,1) row by row.
		int count = types.Length;
		int columns = Mathf.CeilToInt(Mathf.Sqrt(count));

		for (int i = 0; i < count; i++)
		{
			int r = i / columns;
			int c = i % columns;
			Tile tile = TileFactory.CreateTile(r, c, types[i], 1, MetaType.None, ground.transform);

			Sprite L, R;
			ground.GetTopSprites(types[i], out L, out R);

			SpriteRenderer lsr = ground.CreateTileSprite(tile.gameObject, "L");
			lsr.sprite = L;
			lsr.material.SetInt("_HasEdge", c == 0 ? 1 : 0);
			lsr.material.SetVector("_NormalDir", new Vector4(0, 0, 1, 0));
			lsr.transform.localPosition = FriendsApp.ToXYZ(0, 0, 1, FriendsApp.ZOffsetOrder.TileTop);
			tile.SetTopSprite(Tile.Dir.L, lsr);

			SpriteRenderer rsr = ground.CreateTileSprite(tile.gameObject, "R");
			rsr.sprite = R;
			rsr.material.SetInt("_HasEdge", r == 0 ? 1 : 0);
			rsr.material.SetVector("_NormalDir", new Vector4(0, 0, 1, 0));
			rsr.transform.localPosition = FriendsApp.ToXYZ(0, 0, 1, FriendsApp.ZOffsetOrder.TileTop);
			tile.SetTopSprite(Tile.Dir.R, rsr);
		}
	}



	private IEnumerator OverGame()
	{
		// The label appears after one second, and the characters go down half a second later.
		yield return new WaitForSeconds(1);
		overLabel.Play(true);

		yield return new WaitForSeconds(0.5f);
		fenec.Action(CharaAction.down, false);
		araisan.Action(CharaAction.down, false);
	}




	private IEnumerator OverDemo()
	{
		// 100 cycles of one second each, happy then stop, for about 100 seconds in all.
		int count = 100;
		for (int i = 0; i < count; i++)
		{
			yield return new WaitForSeconds(0.5f);
			fenec.Action(CharaAction.happy, false);
			araisan.Action(CharaAction.happy, false);

			yield return new WaitForSeconds(0.5f);
			fenec.Action(CharaAction.stop, false);
			araisan.Action(CharaAction.stop, false);
		}
	}




}
