/*
 * Snow daruma block that reacts only to attacks. From the second hit on, each hit has an even
 * chance to break it into a snowball item, a random recipe item, or a sleeping random enemy placed
 * in its cell. It then fades, plays a snow effect, and removes itself once the effect finishes.
 */
using System.Collections;
using UnityEngine;

public class SnowDarumaBlock : ReactableBlock
{
    public override bool IsCheckable { get => false; }
    public override bool IsAttackable { get => true; }

    public override IEnumerator OnAttacked(ThinkingChara actor, Direction dir)
    {
        return Attack(actor, dir);
    }
    public override IEnumerator OnChecked(ThinkingChara actor, Direction dir)
    {
        return null;
    }

    int life = 2;
    IEnumerator Attack(ThinkingChara actor, Direction dir)
    {
        yield return this.AttackReaction(actor, dir);
        if (life > 0) life--;
        if (life <= 0)
        {
            if (FriendsUtil.RandBool(50))
            {
                QuarterObject obj = null;

                // A roll below 0.5 gives a snowball, above 0.75 a recipe item, and anything in
                // between an enemy. For example, a roll of 0.6 gives an enemy.
                var s = FriendsUtil.RandRatio();
                if (s < 0.5f)
                {
                    var data = ItemFactory.MakeRandomData(ItemID.SnowBall);
                    obj = SingletonMonoBehaviour<ItemFactory>.Instance.CreateObject(data);
                }
                else if (s > 0.75f)
                {
                    var itemData = FriendsData.PopRecipe.RandomItem();
                    obj = SingletonMonoBehaviour<ItemFactory>.Instance.CreateObject(itemData.data);
                }
                else
                {
                    var enemyData = FriendsData.PopRecipe.RandomEnemy();
                    // Sleep is OR-ed in, so the enemy keeps its other status flags.
                    enemyData.parameter.status |= CharaStatus.Sleep;

                    // A direction that is not front-facing is flipped vertically.
                    if (!enemyData.direction.IsFront())
                    {
                        enemyData.direction = enemyData.direction.InvV();
                    }
                    var enemy = SingletonMonoBehaviour<EnemyFactory>.Instance.CreateObject(enemyData);
                    enemy.ResetPose();
                    obj = enemy;
                }

                // Occupancy is cleared first so the new object can be put where the block stands;
                // if putting it fails, the object is removed.
                DungeonEngine.ctrl.ClearOccupy(block);
                if (obj != null && !DungeonEngine.ctrl.TryPut(obj, block.R, block.C))
                {
                    DungeonEngine.ctrl.RemoveObject(obj);
                }

                // The block fades before the effect plays and is removed only after the effect
                // coroutine ends.
                block.Fade(false);

                yield return SingletonMonoBehaviour<EffectFactory>.Instance.PopEffect(AnimationEffect.Snow, block.R, block.C);
                DungeonEngine.ctrl.RemoveObject(block);
            }
        }
    }
}
