/*
 * Fire stand that toggles between lit and unlit when checked or attacked. While lit it gives off
 * light and swaps between two flame sprites every 0.2 seconds. Status 1 in the block data means
 * lit, so the state stays in the stored Block. The unlit sprite is whatever the object showed at
 * Initialize, and the two flame frames arrive afterwards through SetAnimationSprites.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(DungeonLight))]
public class FireStandBlock : ReactableBlock
{
    /// <summary>
    /// -1 means no flame frame has been shown yet, so the first update switches frames at once.
    /// </summary>
    int index = -1;

    Sprite spOff;
    Sprite spOn1;
    Sprite spOn2;
    float elapsedTime = 0;
    DungeonLight lit;
    DungeonLight Lit
    {
        get
        {
            return (lit == null) ? (lit = GetComponent<DungeonLight>()) : lit;
        }
    }

    public bool IsFired
    {
        get => block.Status == 1;
        set
        {
            // The setter updates the data, light radius and sprite together and restarts the frame
            // timer.
            block.Status = (value) ? 1 : 0;
            Lit.radius = (value) ? 1.5f : 0;
            block.Body?.SetSprite((value) ? spOn1 : spOff);
            elapsedTime = 0;
        }
    }
    float Power { get => block.Param; }

    public override bool IsCheckable { get => true; }
    public override bool IsAttackable { get => false; }

    public override void Initialize(BlockObject blockObj)
    {
        base.Initialize(blockObj);
        spOff = blockObj.BlockSprite;
        // This reapplies the stored status so the light and sprite match the data. From
        // BlockFactory the flame frames arrive afterwards, and SetAnimationSprites then puts a
        // real frame on a lit stand.
        IsFired = block.Status == 1;
    }

    public override IEnumerator OnChecked(ThinkingChara actor, Direction dir)
    {
        IsFired = !IsFired;
        DungeonEngine.se.Ring(block, "burn");
        yield return null;
    }
    public override IEnumerator OnAttacked(ThinkingChara actor, Direction dir)
    {
        return OnChecked(actor, dir);
    }

    public void SetAnimationSprites(Sprite sp1, Sprite sp2)
    {
        spOn1 = sp1;
        spOn2 = sp2;

        if (IsFired)
        {
            UpdateFireSprite();
        }
    }

    private void Update()
    {
        if (IsFired)
        {
            UpdateFireSprite();
        }
    }

    private void UpdateFireSprite()
    {
        elapsedTime += Time.deltaTime;
        // Example: index 0 with 0.15 s elapsed returns early. Once elapsed reaches 0.2 s, index
        // becomes (0+1)%2 = 1 and spOn2 is shown.
        if (index >= 0 && elapsedTime < 0.2f)
        {
            return;
        }
        elapsedTime = 0;

        index = (index + 1) % 2;
        block.Body?.SetSprite((index == 0) ? spOn1 : spOn2);
    }
}
