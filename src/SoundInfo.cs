/*
 * Describes one named sound file and derives the Resources path used to load it.
 */
using System.IO;
using UnityEngine;
using Category = System.String;
using Name = System.String;
using Path = System.String;

[System.Serializable]
public class SoundInfo
{
	public Name name;
	[PathAttribute]
	public Path file;
	public bool isLoop;

	public Path AssetName
	{
		get
		{
			// Resources paths carry no extension, so it is removed: "bgm/title.ogg" becomes
			// "bgm/title".
			var ext = System.IO.Path.GetExtension( file );
			if( string.IsNullOrEmpty( ext ) ) return file;
			return file.Replace( ext, string.Empty );
		}
	}

	public bool Valid => file != "";
}

public class ClipCache
{
	public AudioClip clip;
	public bool isLoop;
}
