/*
 * Lamp block toggled by checking or attacking. When lit, its light radius equals the block's param
 * and its body is fully bright; when unlit, the radius is 0 and the body is half bright. The lit
 * state is stored as status 1 and restored in Initialize.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(DungeonLight))]
public class LampBlock : ReactableBlock
{
    DungeonLight lit;
    DungeonLight Lit
    {
        get
        {
            return (lit == null) ? (lit = GetComponent<DungeonLight>()) : lit;
        }
    }

    public bool IsLighting
    {
        // Lit is read from the light radius rather than the status, so param 4 gives radius 4 and
        // reads lit, while param 0 always reads unlit.
        get => Lit.radius > 0;
        set
        {
            Lit.radius = (value) ? Power : 0;
            var body = GetComponentInChildren<BodyParts>();
            if (body != null)
            {
                body.DefaultBright = (IsLighting) ? 1 : 0.5f;
            }
            // Status is written after the radius, so it records the resulting state.
            block.Status = (IsLighting) ? 1 : 0;
        }
    }
    float Power { get => block.Param; }

    public override bool IsCheckable { get => true; }
    public override bool IsAttackable { get => false; }

    public override void Initialize(BlockObject blockObj)
    {
        base.Initialize(blockObj);
        IsLighting = block.Status == 1;
    }

    public override IEnumerator OnChecked(ThinkingChara actor, Direction dir)
    {
        IsLighting = !IsLighting;
        DungeonEngine.se.Ring(block, "switch");
        yield return null;
    }
    public override IEnumerator OnAttacked(ThinkingChara actor, Direction dir)
    {
        return OnChecked(actor, dir);
    }
}
