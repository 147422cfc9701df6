/*
 * Sets its Text once on Start: "DEMO MODE" in demo mode, otherwise "ver." followed by the app
 * version string.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>バージョンを表示する</summary>
[RequireComponent( typeof(Text) )]
public class VersionText : MonoBehaviour
{
	private void Start()
	{
		var text = this.GetComponent<Text>();

		if(FriendsApp.demoMode)
		{
            text.text = "DEMO MODE";
			return;
		}

		text.text = "ver." + FriendsApp.GetVersionString();
	}
}
