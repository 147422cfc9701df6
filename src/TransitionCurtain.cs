/*
 * Full-screen curtain that hides scene loads. SetCurtainColor picks a tint and a fader rule.
 * StartTransition runs one coroutine that locks input, covers the screen, loads the scene, frees
 * unused memory and uncovers the screen. The object survives scene loads, so the same curtain
 * spans the change.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TransitionCurtain : SingletonMonoBehaviour<TransitionCurtain>
{
	public enum CurtainColor
	{
		light,
		dark,
		black,
	}

	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad( this.gameObject );
	}

	[SerializeField] private Color lightColor = Color.white;
	[SerializeField] private Color darkColor = Color.white;
	[SerializeField] private Texture2D lightRule = null;
	[SerializeField] private Texture2D darkRule = null;

	public void SetCurtainColor( CurtainColor color = CurtainColor.light)
	{
        var screen = this.GetComponentInChildren<RawImage>();
        var fader  = this.GetComponentInChildren<ImageFader>();
        if(screen == null || fader == null) return;

        switch(color)
        {
		case CurtainColor.light:
			screen.color = lightColor;
			fader.SetRule(lightRule);
			break;
		case CurtainColor.dark:
			screen.color = darkColor;
			fader.SetRule(darkRule);
			break;
		// Black uses the dark rule with a pure black tint.
		case CurtainColor.black:
			screen.color = Color.black;
			fader.SetRule(darkRule);
			break;
        }
	}
	
	private bool m_IsRunning = false;
	public bool IsRunning => m_IsRunning;

	public void StartTransition( FriendsScenes scene, float transition_minimum_sec = 0f)
	{
		// A request made while a transition runs is dropped, not queued.
		if(m_IsRunning) return;
		m_IsRunning = true;

		StartCoroutine( TransitionCoroutine( scene.ToString(), transition_minimum_sec ) );
	}

	private IEnumerator TransitionCoroutine( string scene_name, float minimum_sec = 0f)
	{
		FriendsInput.Lock();

		//カーテン制御オブジェクト
		var fader = GetComponentInChildren<ImageFader>();

		//いっせーので機能を使うと、ボタンが押せるっぽい
		var g = fader.GetComponent<Graphic>();
		// The fader catches clicks for the whole transition, so UI underneath cannot be pressed.
		g.raycastTarget = true;

		//カーテンを開ける
		yield return fader.FadeIn(0.5f);
		// The minimum length is 0.5 + minimum_sec + load time + 0.03 + 0.5 seconds; StartDungeon's
		// 1 s minimum gives at least 2.03 s.
		if( minimum_sec > 0 ) yield return new WaitForSeconds(minimum_sec);
		yield return SceneManager.LoadSceneAsync(scene_name);

		Resources.UnloadUnusedAssets();
		System.GC.Collect();

		yield return new WaitForSeconds( 0.03f );

		//カーテンを閉じる
		yield return fader.FadeOut(0.5f);

		FriendsInput.Release();
		
		g.raycastTarget = false;
		m_IsRunning = false;
	}
}
