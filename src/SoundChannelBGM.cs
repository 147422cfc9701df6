/*
 * Plays one music track at a time. Play cancels any switch in progress and starts a coroutine that
 * fades the current track out, loads the new clip asynchronously and starts it. Load preloads a
 * clip into the same single slot, so a later switch to that name skips loading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundChannelBGM : SoundChannel
{
	(SoundInfo info, AudioClip) loadedBGM = (null, null);

	private Coroutine switchRoutine;
	float _volume = 1;
	bool isFadingOut;

	public string PlayingName { get; private set; }

	public float Volume
	{
		get { return _volume; }
		set
		{
			_volume = value;
			// While a fade runs, the new value is only stored; SwitchClip applies it when the next
			// clip starts.
			if(!isFadingOut) AudioSource.volume = value;
		}
	}

	public void Play( string name, float fade_sec = 0f)
	{
		// Requesting the current name does nothing, and Stop passes null, so a second Stop is also
		// ignored.
		if( PlayingName == name ) return;
		if( switchRoutine != null )
		{
			StopCoroutine( switchRoutine );
			switchRoutine = null;
		}
		PlayingName = name;

		switchRoutine = StartCoroutine( SwitchClip( name, fade_sec ) );
	}

	public void Load( string name )
	{
		StartCoroutine( LoadClip( name ) );
	}
	
	public void Stop( float fade_sec = 0f )
	{
		Play(null, fade_sec);
	}

	private IEnumerator SwitchClip( string name, float fadeout_sec = 0f )
	{
		yield return FadeOut( fadeout_sec );
		AudioSource.Stop();

		if( name == null ) yield break;
		yield return LoadClip( name );
		
		// Nothing plays when the name has no valid entry or the loaded asset is not an AudioClip.
		if( !loadedBGM.Item2 ) yield break;

		AudioSource.volume = Volume;
		AudioSource.loop = loadedBGM.info.isLoop;
		AudioSource.clip = loadedBGM.Item2;
		yield return null;
		AudioSource.Play();
		// The slot is emptied once the clip is playing, so the next switch loads again.
		loadedBGM = (null, null);
	}

	private IEnumerator LoadClip( string name )
	{
		if( loadedBGM.info != null && loadedBGM.info.name == name ) yield break;
		var info = TryGetInfo(name);
		if( info == null )
		{
			loadedBGM = (null, null);
			yield break;
		}

		var req = Resources.LoadAsync( info.AssetName );
		yield return new WaitUntil( () => req.isDone );
		loadedBGM = (info, req.asset as AudioClip);
	}

	IEnumerator FadeOut( float fade_sec = 0f )
	{
		isFadingOut = true;
		if( fade_sec > 0f )
		{
			while(AudioSource.volume != 0)
			{
				// Volume moves toward zero by deltaTime/fade_sec each frame, so the fade takes
				// volume × fade_sec seconds. From 0.8 with a fade_sec of 1, it lasts about 0.8 s.
				AudioSource.volume = Mathf.MoveTowards( AudioSource.volume, 0f, Time.deltaTime / fade_sec );
				yield return null;
			}
		}

		AudioSource.volume = 0;
		isFadingOut = false;
	}
}
