/*
 * Plays short effects by name from clips that are loaded synchronously and cached per name.
 * LoadAll warms the cache one clip per frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundChannelSE : SoundChannel
{
	[SerializeField] private bool overringable = true;
	public float Volume { get; set; }

	private Dictionary<string, ClipCache> caches = new Dictionary<string, ClipCache>();
	private float ringVolume = 0;

	public void LoadAll()
	{
		StartCoroutine( LoadAllSe() );
	}

	private IEnumerator LoadAllSe()
	{
		foreach( var info in infos )
		{
			if( !caches.ContainsKey( info.name ) )
			{
				Load( info );
				yield return null;
			}
		}
	}

	public void Play( string name, float volume, float pan, float pitchMin = 1 )
	{
		// With overringable, a new effect cuts off the current one unless the current one was more
		// than 0.1 louder. At a ringVolume of 1.0, a request at 0.8 is dropped while the sound
		// plays, but one at 0.95 replaces it.
		if( !overringable || (ringVolume - volume) > 0.1f )
		{
			if( AudioSource.isPlaying ) return;
		}

		var clip = GetClip(name);
		if( !clip ) return;

		AudioSource.Stop();
		ringVolume = volume;
		AudioSource.panStereo = pan;
		// Pitch is random in [pitchMin, 1]; the default of 1 gives a fixed pitch.
		AudioSource.pitch = Random.Range( pitchMin, 1f );
		AudioSource.PlayOneShot(clip, ringVolume * Volume);
	}

	private AudioClip GetClip( string name )
	{
		ClipCache cache;
		if( caches.TryGetValue(name, out cache) )
		{
			return cache.clip;
		}

		// Through SoundPlayer.RingSE, this runs only after HasClip has found an entry.
		var info = TryGetInfo( name );
		return Load( info );
	}

	private AudioClip Load( SoundInfo info )
	{
		// A missing asset is cached as null, so later plays of that name return early without
		// loading again.
		var clip = (AudioClip)Resources.Load( info.AssetName, typeof(AudioClip) );
		caches.Add( info.name, new ClipCache() { clip = clip, isLoop = info.isLoop } );
		return clip;
	}

	public void Stop()
	{
		AudioSource.Stop();
	}

}
