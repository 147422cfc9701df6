/*
 * Implements script commands for the curtain overlay: show or hide it, change its colour, and
 * restore its colour. Showing and resetting act immediately and return null. The colour change
 * returns the UI's coroutine so that the caller can run it.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// カーテンの表示・非表示
/// </summary>
class SystemCurtainSetCmd : EventCmd, ISyncableEvent
{
    /// <summary>
    /// Token 1 is parsed with bool.Parse, so it must read "true" or "false" (case is ignored); any
    /// other text throws here.
    /// </summary>
    public SystemCurtainSetCmd(string[] cmdline)
    {
        show = bool.Parse(cmdline[1]);
    }

    public override IEnumerator Execute()
    {
        DungeonEngine.ui.ShowCurtain(show);
        return null;
    }

    bool show = true;
}

/// <summary>
/// カーテンの色変更
/// </summary>
class SystemCurtainColorCmd : EventCmd
{
    public SystemCurtainColorCmd(Color color)
    {
        this.color = color;
    }

    public override IEnumerator Execute()
    {
        // Returns the UI coroutine as it is, so how long the colour change takes is decided by the
        // UI.
        return DungeonEngine.ui.SetCurtainColor(color);
    }

    Color color = Color.black;
}

/// <summary>
/// カーテンの色をもとに戻す
/// </summary>
class SystemCurtainResetCmd : EventCmd, ISyncableEvent
{
    public override IEnumerator Execute()
    {
        DungeonEngine.ui.ResetCurtainColor();
        return null;
    }
}
