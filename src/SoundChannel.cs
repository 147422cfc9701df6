/*
 * Base for sound channels: wraps the required AudioSource and a list of named SoundInfo entries
 * that subclasses look up by name.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent( typeof(AudioSource) )]
public class SoundChannel : MonoBehaviour
{
	private AudioSource audioSource;
	protected AudioSource AudioSource
	{
		get
		{
			if( !audioSource )
			{
				audioSource = GetComponent<AudioSource>();
			}
			return audioSource;
		}
	}

	[SerializeField] protected List<SoundInfo> infos = new List<SoundInfo>();

	public bool Mute
	{
		get { return AudioSource.mute; }
		set { AudioSource.mute = value; }
	}

	public bool HasClip( string name )
	{
		return TryGetInfo( name ) != null;
	}

	protected SoundInfo TryGetInfo( string name )
	{
		// The first entry with that name wins, and an entry with an empty file path counts as
		// absent.
		var info = infos.Find(m => m.name == name);
		if(info == null || !info.Valid) return null;
		return info;
	}
}
