/*
 * Facade the dungeon scene uses to drive its HUD. It forwards target, cursor, depth and help
 * updates to the status, pocket, help and info panels. It also shows or hides every
 * HudPresenterFade under the canvas. The fader array is collected once in Awake, so faders added
 * later are not toggled.
 */
using UnityEngine;

public class DungeonHudController : MonoBehaviour
{
    [SerializeField] private Canvas hudCanvas = default;

    [SerializeField] private HudStatus statusHUD = default;
    [SerializeField] private HudPocketCompact pocketHUD = default;
    [SerializeField] private HudHelp helpHUD = default;
    [SerializeField] private HudInfo infoHUD = default;

    private HudPresenterFade[] faders;

    private void Awake()
    {
        faders = hudCanvas.GetComponentsInChildren<HudPresenterFade>();
    }

    public void Show(bool visible, bool animation = false)
    {
        foreach (var fader in faders)
        {
            // Play is called only on faders whose presented state differs from the request.
            if (fader.IsPresented == visible)
                continue;

            fader.Play(visible, animation);
        }
    }

    public void SetTargetChara(PlayerChara target)
    {
        statusHUD.Initialize(target);
        pocketHUD.Initialize(target);
    }

    public void ExpandItemMenu(bool show)
    {
        pocketHUD.Expand(show);
    }

    public bool IsItemMenuExpanded()
    {
        return pocketHUD.IsExpanded;
    }

    public void MoveItemCursor(int dx, int dy)
    {
        // Horizontal input wins, so a diagonal input moves only along x.
        if (dx != 0) pocketHUD.MoveCursorX(dx);
        else if (dy != 0) pocketHUD.MoveCursorY(dy);
    }

    public void UpdateMainSlot()
    {
        pocketHUD.NeedsUpdateSlot();
    }

    public void RefreshCommandHelps(PlayerChara target)
    {
        // The two refresh methods differ only in the last flag: true here, false in
        // TryRefreshCommandHelps.
        helpHUD.RefreshCommandHelps(target, InputMapping.IsShifted(), IsItemMenuExpanded(), true);
    }

    public void TryRefreshCommandHelps(PlayerChara target)
    {
        helpHUD.RefreshCommandHelps(target, InputMapping.IsShifted(), IsItemMenuExpanded(), false);
    }

    public void SetActiveCommand(IActionCommand fired)
    {
        helpHUD.SetActiveCommand(fired);
    }

    public void SetDepth(int depth)
    {
        infoHUD.SetDepth(depth);
    }
}
