/*
 * Spawns an animation effect at a grid cell. The constructor parses the effect name, row and
 * column. Execute then either returns the effect coroutine to the caller, or starts it on
 * EffectFactory and returns at once when the command is marked "auto".
 */
using System.Collections;

/// <summary>
/// エフェクト出現
/// </summary>
class EffectCmd : EventCmd
{
    public EffectCmd(string[] cmdline)
    {
        // The effect name is matched without regard to case. Token 4, if present, must be exactly
        // "auto" to set the flag.
        effect = (AnimationEffect)System.Enum.Parse(typeof(AnimationEffect), cmdline[1], true);
        r = int.Parse(cmdline[2]);
        c = int.Parse(cmdline[3]);
        if (cmdline.Length >= 5 && cmdline[4] == "auto")
        {
            auto = true;
        }
    }

    public override IEnumerator Execute()
    {
        var ef = EffectFactory.Instance;
        // In auto mode, EffectFactory owns the coroutine and null is returned, so the event can go
        // on while the effect plays.
        if (auto)
        {
            ef.StartCoroutine(ef.PopEffect(effect, r, c));
            return null;
        }
        return EffectFactory.Instance.PopEffect(effect, r, c);
    }

    private AnimationEffect effect;
    private int r;
    private int c;
    private bool auto;
}
