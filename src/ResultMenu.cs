/*
 * Runs the result overlay. When a dungeon controller exists, it fills both character panels and
 * the total turn count. It then puts the mode's character on the left and the other on the right.
 * Any input closes it, fading the background music over one second and returning to the title.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultMenu : MonoBehaviour {
    [SerializeField]
    private HudCharaInfo fenecInfo;
    [SerializeField]
    private HudCharaInfo araisanInfo;
    [SerializeField]
    private Text turnText;

    // Start is called before the first frame update
    private void Start() {
        // Without a controller the panels keep their existing content, but they are still
        // positioned below.
        if (DungeonEngine.ctrl != null) {
            fenecInfo.Apply(DungeonEngine.ctrl.GetFenecChara());
            araisanInfo.Apply(DungeonEngine.ctrl.GetAraisanChara());
            turnText.text = FriendsData.TotalTurn.ToString();
        }
        var fenecPos = fenecInfo.GetComponent<HudResultPosition>();
        var araisanPos = araisanInfo.GetComponent<HudResultPosition>();

        if (FriendsDefs.IsFennec(FriendsData.Mode)) {
            fenecPos.SetLeftPosition();
            araisanPos.SetRightPosition();
        } else {
            araisanPos.SetLeftPosition();
            fenecPos.SetRightPosition();
        }
    }

    // Update is called once per frame
    private void Update() {
        // Any pressed button closes the overlay; Menu is also checked on its own.
        if (FriendsInput.IsAnyDown() || FriendsInput.IsDown(FButton.Menu)) {
            Close();
            return;
        }
    }

    private void Close() {
        Overlay.CloseInvolvedOverlay(gameObject);
        SoundPlayer.StopBGM(1f);
        DungeonEngine.navi.GoToTitle();
    }
}
