using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The prefabs that the code loads from Resources: the transition curtain and the sound player.</summary>
public static class Prefabs
{
	/// <summary>prefabs/Curtain Canvas: TransitionCurtain over a RawImage with its ImageFader.</summary>
	public static GameObject Curtain()
	{
		var canvas = Make.Obj<Canvas>("Curtain Canvas");
		var curtain = canvas.gameObject.AddComponent<TransitionCurtain>();
		// One blank 320x240 rule is shared by the light rule, the dark rule and the fader.
		var rule = Make.Texture(320, 240);
		Make.Set(curtain, "lightColor", Color.white);
		Make.Set(curtain, "darkColor", new Color(0.1f, 0.1f, 0.2f, 1f));
		Make.Set(curtain, "lightRule", rule);
		Make.Set(curtain, "darkRule", rule);
		var image = Make.Obj<RawImage>("Curtain", canvas.gameObject);
		// The full-screen curtain must not catch clicks or taps meant for what lies under it.
		image.raycastTarget = false;
		Make.Set(image.gameObject.AddComponent<ImageFader>(), "fadeRule", rule);
		return canvas.gameObject;
	}

	/// <summary>prefabs/Sound Player: SoundPlayer with one music channel and two effect channels.</summary>
	public static GameObject SoundPlayer()
	{
		var player = Make.Obj<SoundPlayer>("Sound Player");
		Make.Set(player, "bgmRate", 0.8f);
		// A name maps to folder + name + extension, for example "title" becomes "bgm/title.ogg".
		// Only the music channel loops.
		Channel<SoundChannelBGM>(player.gameObject, "BGM", "bgm/", ".ogg", true, "title main");
		Channel<SoundChannelSE>(player.gameObject, "SystemSE", "se/", ".wav", false, "ok cancel cursor get");
		Channel<SoundChannelSE>(player.gameObject, "GameSE", "se/", ".wav", false,
			"attack bind bomun boko break bukubuku burn coin curse dark debuf dirty doon eat enbuf equip fall fire gasagasa growth hanabi happy " +
			"hungry kin kirakira landing lift miss open paccan pikon pon poyon puyon roar smoke smoke2 switch syakin throw tornade unbind voice wash zyabo1");
		return player.gameObject;
	}

	static T Channel<T>(GameObject player, string name, string folder, string ext, bool loop, string names) where T : SoundChannel
	{
		var go = Make.Obj(name, player);
		go.AddComponent<AudioSource>();
		var channel = go.AddComponent<T>();
		// The names are split on single spaces. A double space would give an empty name and a file
		// such as "se/.wav".
		Make.Set(channel, "infos", names.Split(' ').Select(n => new SoundInfo { name = n, file = folder + n + ext, isLoop = loop }).ToList());
		return channel;
	}
}
