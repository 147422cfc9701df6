/*
 * Builds the mode selection menu from unlock state and save data. Araisan appears when enabled and
 * Fennec mode is cleared, and Continue appears when save data loads and passes the mode check.
 * When any of these is shown, Fennec is inserted first and the entries are linked in a wrapping
 * list; with neither shown, Fennec mode starts directly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ModeMenu : MonoBehaviour
{
	[SerializeField] private ModeMenuItem FenecMenu;
	[SerializeField] private ModeMenuItem AraisanMenu;
	[SerializeField] private ModeMenuItem ContinueMenu;
	private SaveData data;


	void Start()
	{
		List<Selectable> selectables = new List<Selectable>();

		FenecMenu.gameObject.SetActive(false);
		AraisanMenu.gameObject.SetActive(false);
		ContinueMenu.gameObject.SetActive(false);

		bool has_araisan = FriendsApp.AraisanModeEnable && SystemSaveData.FennecCleared;
		if (has_araisan) {
			AraisanMenu.gameObject.SetActive(true);
			selectables.Add(AraisanMenu.GetComponent<Selectable>());
		}

		data = FriendsDataIO.TryLoad();
		// | binds tighter than &&, so this reads data != null && (is_fenec_mode | has_araisan),
		// and the null check guards both field reads.
		if (data != null && data.is_fenec_mode | has_araisan) {
			ContinueMenu.gameObject.SetActive(true);
			ContinueMenu.SetSummary(data.is_fenec_mode, data.depth);
			selectables.Add(ContinueMenu.GetComponent<Selectable>());
		}

		// With no choice but Fennec, the menu is skipped. Update keeps calling StartFennecMode
		// while FriendsNavi is not running and the Fennec entry is hidden.
		if (selectables.Count == 0) {
			StartFennecMode();
		}
		else {
			FenecMenu.gameObject.SetActive(true);
			selectables.Insert(0, FenecMenu.GetComponent<Selectable>());

			// Links the entries in a ring: with 3 entries, up from index 0 goes to index 2, and
			// down from index 2 goes to index 0.
			int count = selectables.Count;
			for (int i = 0; i < count; i++) {
				Selectable selectable = selectables[i];
				Navigation nav = selectable.navigation;
				nav.selectOnUp = selectables[((i - 1) + count) % count];
				nav.selectOnDown = selectables[(i + 1) % count];
				selectable.navigation = nav;
			}

			// A shown Continue entry gets the initial focus.
			if (ContinueMenu.gameObject.activeSelf) {
				ContinueMenu.GetComponent<SelectableItem>().Select();
			}
			else {
				FenecMenu.GetComponent<SelectableItem>().Select();
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (FriendsInput.IsDown(FButton.Cancel))
		{
			SoundPlayer.RingSE("cancel");
			Overlay.CloseInvolvedOverlay(gameObject);
		}

		if (!FriendsNavi.IsRunning && !FenecMenu.gameObject.activeSelf) {
			StartFennecMode();
		}
	}



	public void StartFennecMode()
	{
		// Each start method does nothing while FriendsNavi is running, so repeated calls do not
		// start a second dungeon.
		if (FriendsNavi.IsRunning) {
			return;
		}

		FriendsNavi.StartDungeon(Mode.Fennec, FriendsApp.fenecDungeonName);
	}

	public void StartAraisanMode()
	{
		if (FriendsNavi.IsRunning) {
			return;
		}

		FriendsNavi.StartDungeon(Mode.Araisan, FriendsApp.araisanDungeonName);
	}

	public void ContinueFromSaveData()
	{
		if (FriendsNavi.IsRunning) {
			return;
		}

		FriendsNavi.ResumeDungeon(data);
	}


}
