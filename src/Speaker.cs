/*
 * Shows a character's speech balloon and types the message one character at a time with a voice
 * sound. It then waits for a set time, an automatic delay or a push before closing if asked.
 */
using UnityEngine;
using System.Collections;

[ RequireComponent(typeof(ThinkingChara)) ]
public class Speaker : MonoBehaviour
{
	public static class AutoEvent
	{
		/// <summary>
		/// When set, this replaces the message speed, disables skipping and swaps the wait for a
		/// push for a delay based on message length.
		/// </summary>
		public static int? auto ;
	}


	
	public BalloonLayer balloonLayer;
	Balloon myBalloon ;
	Balloon balloon;


	//セリフ読み上げ + タイプライター
	public IEnumerator Call(string message, MessageType type , bool is_first, float seconds , bool close_with_end ){
		ThinkingChara owner = GetComponent<ThinkingChara>();
		if(myBalloon == null){
			myBalloon = balloonLayer.CreateVoiceBalloon(owner);
		}

		balloon = myBalloon;
		balloon.Close(false);

		balloon.SetMessage(message, type, true);
		balloon.SetCursor(0);
		balloon.Show(is_first);
		yield return new WaitForSeconds(0.05f);

		var sound =  type.VoiceSound();
		int speed = SystemSaveData.MessageSpeed;
		if(AutoEvent.auto != null){
			speed = AutoEvent.auto.Value ;
		}

		for(int i = 0; i < message.Length; i++){
			balloon?.SetCursor(i + 1);
			if(sound != ""){
				DungeonEngine.se.Ring(owner, sound);
			}
			for(int t = 0; t < speed ; t++){
				// Skipping is allowed only from the fourth character on, and a cleared balloon
				// counts as a skip. With speed 3, ten characters take up to 30 frames.
				if(i > 2 && (balloon?.Skip() ?? true) && AutoEvent.auto == null){
					break;
				}
				yield return null;
			}
		}
		balloon?.SetCursor(-1);
		
		if(seconds > 0 ){
			yield return balloon?.WaitSec(seconds);
		} else if(AutoEvent.auto != null){
			// Waits 0.5 s plus 0.1 s per character, so a 20-character message waits 2.5 s.
			yield return balloon?.WaitSec(0.5f + 0.1f * message.Length) ;
		} else {
			yield return balloon?.WaitPush();
		}
		if(close_with_end){
			Shutup();
		}
	}
	
	public void Shutup(){
		balloon?.Close(true);
		// myBalloon is kept for reuse. Clearing balloon turns the remaining balloon calls in a
		// running Call into no-ops.
		balloon = null;
	}
}
