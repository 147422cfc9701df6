/*
 * Routes the game's scene changes through one persistent transition curtain. Each entry point
 * first prepares FriendsData or sound. StartScene then disables UI input, creates the curtain on
 * first use and starts its transition. Starting and resuming a dungeon both reset the run data.
 * GoNext carries both characters to the next level and then goes to the ending, the demo cutoff or
 * the next floor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public static class FriendsNavi
{
	private static TransitionCurtain curtain = null;
	public static FriendsScenes CurrentSceneName { get; private set; } = default;
	public static Scene CurrentScene => SceneManager.GetSceneByName( CurrentSceneName.ToString() );
	/// <summary>
	/// False until the first StartScene has created the curtain.
	/// </summary>
	public static bool IsRunning => curtain?.IsRunning ?? false;
	

	// -----------------------------------------------
	static void StartScene( FriendsScenes scene, TransitionCurtain.CurtainColor color, float transition_minimun_sec = 0f )
	{
		//トランジションが終了するまでは、操作不可
		if( EventSystem.current != null )EventSystem.current.enabled = false;
		// TransitionCurtain keeps its object across scene loads, so later calls reuse this curtain
		// unless it has been destroyed.
		if( curtain == null )
		{
			GameObject.Instantiate( Resources.Load( "prefabs/Curtain Canvas" ) );
			curtain = SingletonMonoBehaviour<TransitionCurtain>.Instance;
		}

		// Set before the transition starts, so it already names the target scene while the old
		// scene is still showing.
		CurrentSceneName = scene;
		curtain.SetCurtainColor( color );
		curtain.StartTransition( scene, transition_minimun_sec );
	}
	

	public static void StartDungeon( Mode mode, string dungeon_id )
	{
		SoundPlayer.StopBGM( 1f );
		FriendsData.Initialize();
		FriendsData.SetGameMode( mode );
		FriendsData.LoadDungeon(dungeon_id, true);
		FriendsData.ChangeLevel(0);
		StartScene( FriendsScenes.DungeonScene, TransitionCurtain.CurtainColor.dark, 1f );
	}
	
	public static void ResumeDungeon( SaveData dungeon_data )
	{
		SoundPlayer.StopBGM( 1f );
		FriendsData.Initialize( dungeon_data );
		FriendsData.LoadDungeon(dungeon_data.dungeon_id, true);
		FriendsData.InitPopRecipe();
		StartScene( FriendsScenes.DungeonScene, TransitionCurtain.CurtainColor.dark, 1f );
	}


	public static void GoNext( FriendsFenec fenec, FriendsAraisan arai, int downLevel = 1 )
	{
		// Temporary statuses and the lifted state are cleared on both characters before their data
		// is handed over to the next level.
		fenec.RemoveTemporaryStatus();
		fenec.LiftOff();
		arai.RemoveTemporaryStatus();
		arai.LiftOff();
		FriendsData.HandoverCharaData( fenec, arai );
		// Example: at level 3 with the default downLevel of 1, the next level is 4. In demo mode
		// with demoLevel 3, that goes to the game-over scene instead of a new floor.
		FriendsData.ChangeLevel( FriendsData.Level + downLevel );
		
		if(FriendsData.IsEndingLevel)
		{
			GoToEnding(fenec, arai);
		}
		else if( FriendsApp.demoMode && FriendsData.Level > FriendsApp.demoLevel )
		{
			StartScene( FriendsScenes.GameOverScene, TransitionCurtain.CurtainColor.dark, 0.5f );
		}
		else
		{
			StartScene( FriendsScenes.DungeonScene, TransitionCurtain.CurtainColor.light, 0.5f );
		}
	}

	public static void BackToTitle()
	{
		FriendsData.Reset();
		StartScene( FriendsScenes.TitleScene, TransitionCurtain.CurtainColor.dark, 1f );
	}

	public static void GoToEnding( FriendsFenec fenec, FriendsAraisan arai )
	{
		FriendsData.HandoverCharaData( fenec, arai );
		FriendsData.ChangeLevel( -1 );

		// The cleared flag for the current mode is written to disk right away. Any mode other than
		// these two records nothing.
		if(FriendsData.Mode == Mode.Fennec)
		{
			SystemSaveData.FennecCleared = true;
			SystemSaveData.Save();
		}
		else if( FriendsData.Mode == Mode.Araisan)
		{
			SystemSaveData.AraisanCleared = true;
			SystemSaveData.Save();
		}

		StartScene(FriendsScenes.DungeonScene, TransitionCurtain.CurtainColor.black, 0.5f);
	}
	
	public static void OverGame()
	{
		SoundPlayer.StopBGM( 1f );
		StartScene( FriendsScenes.GameOverScene, TransitionCurtain.CurtainColor.dark, 1f );
	}
}
