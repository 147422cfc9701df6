/*
 * Drives the title screen. Its buttons open the mode, option and help scenes as overlays, which
 * disables this script until they close. The two characters switch to happy while the script is
 * disabled and back to walking when it returns. LateUpdate also counts frames of two held input
 * combinations; holding one long enough either sets FennecCleared or makes every item and enemy
 * level known, and then saves.
 */
using UnityEngine;

public class TitleMenu : MonoBehaviour
{
    [SerializeField]
    private int urawazaCount = 180;
    [SerializeField]
    private CharaAnimator fennec = default, araisan = default;
    [SerializeField]
    private GameObject fennecClearTile = default, araisanClearTile = default;

    private bool IsInitialized = false;

    // debug
    private int debugCommandCount = 0;

    public void FireStart()
    {
        StartCoroutine(Overlay.Pop("ModeMenu", this));
    }

    public void PopOption()
    {
        StartCoroutine(Overlay.Pop("OptionMenu", this));
    }

    public void PopHelp()
    {
        // Makes the help screen open on its first tab.
        HelpMenu.initTab = 0;
        StartCoroutine(Overlay.Pop("HelpMenu", this));
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    private void Start()
    {
        fennec.Action(CharaAction.walk, false);
        araisan.Action(CharaAction.walk, false);

        if (FriendsApp.AraisanModeEnable)
        {
            fennecClearTile.SetActive(SystemSaveData.FennecCleared);
            araisanClearTile.SetActive(SystemSaveData.AraisanCleared);
        }
    }

    private void LateUpdate()
    {
        // The counter climbs for Help, Call and left, and falls for Help, ItemMenu and right; the
        // clamp to zero restarts it when the combination changes. With urawazaCount at 180, the
        // 181st frame in a row triggers and resets it, so holding on repeats every 181 frames.
        if (FriendsInput.IsPress(FButton.Help) && FriendsInput.IsPress(FButton.Call) && FriendsInput.GetAxisX() < 0)
        {
            debugCommandCount = Mathf.Max(0, debugCommandCount + 1);
            if (debugCommandCount > urawazaCount)
            {
                debugCommandCount = 0;

                OpenAraisanMode();
            }
        }
        else if (FriendsInput.IsPress(FButton.Help) && FriendsInput.IsPress(FButton.ItemMenu) && FriendsInput.GetAxisX() > 0)
        {
            debugCommandCount = Mathf.Min(0, debugCommandCount - 1);
            if (debugCommandCount < -urawazaCount)
            {
                debugCommandCount = 0;

                OpenAllLibrary();
            }
        }
        else
        {
            debugCommandCount = 0;
        }
    }

    void OnEnable()
    {
        // OnEnable also runs before Start, so the walk reset waits until a first OnDisable has set
        // IsInitialized.
        if (IsInitialized)
        {
            fennec.Action(CharaAction.walk, false);
            araisan.Action(CharaAction.walk, false);
        }
    }

    void OnDisable()
    {

        IsInitialized = true;

        fennec.Action(CharaAction.happy, false);
        araisan.Action(CharaAction.happy, false);
    }

    private void OpenAraisanMode()
    {
        SoundPlayer.RingSE("get", 1.0f, 0.0f);

        SystemSaveData.FennecCleared = true;
        SystemSaveData.Save();

        fennecClearTile.SetActive(SystemSaveData.FennecCleared);
    }

    private void OpenAllLibrary()
    {
        SoundPlayer.RingSE("get", 1.0f, 0.0f);

        foreach (ItemID itemId in System.Enum.GetValues(typeof(ItemID)))
        {
            SystemSaveData.SetItemKnown(itemId);
        }
        foreach (EnemyFamily family in System.Enum.GetValues(typeof(EnemyFamily)))
        {
            // Covers levels 0 to 3, limited by each family's maximum level.
            for (var level = 0; level < 4; level++)
            {
                var enemy = new EnemyID() { family = family, level = level };
                if (level <= EnemyIDExt.MaxLevel(enemy))
                {
                    SystemSaveData.SetEnemyKnown(enemy);
                }
            }
        }
        SystemSaveData.Save();
    }
}
