/*
 * Keeps reusable Sandstar objects as a singleton. PopSandStar takes a queued star if there is one
 * (clearing it, reactivating it and moving it to the last sibling) or creates a new child object,
 * then sets the position, a random sprite and the size. DestroyStar is called by a Sandstar when
 * its life ends. It destroys the star when more than 50 are queued, and otherwise clears,
 * deactivates and queues it.
 */
using System.Collections.Generic;
using UnityEngine;

public class SandstarFactory : SingletonMonoBehaviour<SandstarFactory>
{
	[SerializeField]
	Sprite[] sandstarNormals;

	Queue<Sandstar> starQueue = new Queue<Sandstar>();

	public Sandstar PopSandStar(Vector3 quarter, SandstarSize size = SandstarSize.Normal)
	{
		Sandstar star;
		if (starQueue.Count > 0)
		{
			star = starQueue.Dequeue();
			star.Clear();
			star.gameObject.SetActive(true);
			star.gameObject.transform.SetAsLastSibling(); // 親オブジェクト内で描画順を最後尾にする
		}
		else
		{
			// A new star's Start runs on a later frame, after its position, sprite and size have
			// already been set here.
			star = new GameObject("sandstar") { transform = { parent = gameObject.transform } }.AddComponent<Sandstar>();
		}
		star.SetPosQ(quarter);
		star.SetSprite(GetSprite());
		star.SetSize(size);
		return star;
	}

	private Sprite GetSprite()
	{
		// With no sprites assigned, the star gets a null sprite.
		if (sandstarNormals == null || sandstarNormals.Length == 0)
		{
			return null;
		}

		int rand = FriendsUtil.Rand<int>(0, sandstarNormals.Length);
		return sandstarNormals[rand];
	}

	internal void DestroyStar(Sandstar sandstar)
	{
		// キャッシュ数が上限を超えたら破棄する
		if (starQueue.Count > 50)
		{
			Destroy(sandstar.gameObject);
		}
		else
		{
			sandstar.Clear();
			sandstar.gameObject.SetActive(false);
			starQueue.Enqueue(sandstar);
		}
	}
}
