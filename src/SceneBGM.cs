/*
 * Plays the configured BGM on Start; if that track is already playing, it continues uninterrupted.
 */
using UnityEngine;

public class SceneBGM : MonoBehaviour
{
	[SerializeField] string bgm = "";

	void Start()
	{
		SoundPlayer.PlayBGM( bgm );
	}
}
