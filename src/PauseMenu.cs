/*
 * Runs the pause overlay. Its buttons retire from the game, open the options overlay or open the
 * help overlay. Start fills both character panels and presents only the one matching the play
 * mode. Each Update closes the overlay on Menu or Cancel, or swaps the shown panel on a fresh
 * horizontal press.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour {
    [SerializeField]
    private HudCharaInfo fenecInfo;
    [SerializeField]
    private HudCharaInfo araisanInfo;

    public void OnRetireBtn() {
        Overlay.CloseInvolvedOverlay(gameObject);
        DungeonEngine.navi.BreakGame();
    }

    public void OnOptionBtn() {
        StartCoroutine(Overlay.Pop("OptionMenu", this));
    }

    public void OnHelpBtn(int index) {
        // The tab is set before the overlay opens, so help starts on the requested tab.
        HelpMenu.initTab = index;
        StartCoroutine(Overlay.Pop("HelpMenu", this));
    }

    // ----

    private bool isFenecShown = true;

    // Start is called before the first frame update
    private void Start() {
        fenecInfo.Apply(DungeonEngine.ctrl.GetFenecChara());
        araisanInfo.Apply(DungeonEngine.ctrl.GetAraisanChara());

        if (FriendsDefs.IsFennec(FriendsData.Mode)) {
            fenecInfo.GetComponent<HudPresenter>()?.Play(true);
            isFenecShown = true;
        } else {
            araisanInfo.GetComponent<HudPresenter>()?.Play(true);
            isFenecShown = false;
        }
    }

    private int prevX;

    // Update is called once per frame
    private void Update() {
        if (FriendsInput.IsDown(FButton.Menu) || FriendsInput.IsDown(FButton.Cancel)) {
            SoundPlayer.RingSE("cancel", 1f);
            Overlay.CloseInvolvedOverlay(gameObject);
            // Returning here keeps the closing frame from also acting on cursor input.
            return;
        }
        var x = FriendsInput.GetAxisX(false);
        // Only the change from no input to some input toggles, so holding the stick does not flip
        // the panels every frame.
        if (prevX == 0 && x != 0) {
            SoundPlayer.RingSE("cursor");
            isFenecShown = !isFenecShown;
            // One panel animates in while the other animates out.
            fenecInfo.GetComponent<HudPresenter>()?.Play(isFenecShown);
            araisanInfo.GetComponent<HudPresenter>()?.Play(!isFenecShown);
        }
        prevX = x;
    }
}
