/*
 * Persistent sound singleton. Static calls create it from a prefab on demand, then send music to
 * its one BGM channel and effects to every SE channel that holds the name. It listens for settings
 * changes and scales channel volumes from SystemSaveData.
 */
using UnityEngine;

public class SoundPlayer : SingletonMonoBehaviour<SoundPlayer>, ISystemSaveDataListener
{
	private SoundChannelBGM BGM;
	private SoundChannelSE[] SEs;

	private static void Init()
	{
		if( !SingletonMonoBehaviour<SoundPlayer>.instance )
		{
			GameObject.Instantiate( Resources.Load( "prefabs/Sound Player" ) );
			foreach( var se in Instance.SEs ) se.LoadAll();
		}
	}

	public static void PlayBGM( string name )
	{
		Init();
		Instance.BGM.Play( name );
	}
	public static void LoadBGM( string name )
	{
		Init();
		Instance.BGM.Load(name);
	}
	public static void StopBGM( float fade_sec = 1f )
	{
		// Unlike the play calls, stopping does not create the player when none exists.
		if( !SingletonMonoBehaviour<SoundPlayer>.instance ) return;
		Instance.BGM.Stop( fade_sec );
	}
	public static string PlayingBGM()
	{
		return instance?.BGM?.PlayingName ?? "";
	}

	public static void RingSE( string name, float volumeRate = 1, float pan = 0, float pitchMin = 1 )
	{
		Init();
		foreach( var info in Instance.SEs )
		{
			// A name present in several channels rings on each of them.
			if( info.HasClip(name) ) info.Play( name, volumeRate, pan, pitchMin );
		}
	}

	public static void StopAllSe()
	{
		if( !SingletonMonoBehaviour<SoundPlayer>.instance ) return;
		foreach( var info in Instance.SEs )
		{
			info.Stop();
		}
	}

	[SerializeField] private float bgmRate = 0.8f;

	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad( this.gameObject );

		SingletonBehaviour<SystemSaveEventDispatcher>.Instance.RegisterListener( this );
		this.BGM = base.GetComponentInChildren<SoundChannelBGM>();
		this.SEs = base.GetComponentsInChildren<SoundChannelSE>();

		OnChanged( "BgmVolume" );
		OnChanged( "SeVolume" );
	}

	public void OnChanged( string name )
	{
		if( name == "BgmVolume" )
		{
			// bgmRate scales the stored setting: a setting of 1.0 plays at 0.8 with the default
			// rate.
			BGM.Volume = SystemSaveData.BgmVolume * bgmRate;
			return;
		}
		if( name == "SeVolume" )
		{
			foreach( var info in this.SEs )
			{
				info.Volume = SystemSaveData.SeVolume;
			}
			return;
		}
	}
}
