/*
 * Spring trap that, unless avoided, knocks a random equipped item off the player. The item is
 * erased from the pocket, turned into a world object and thrown to a free cell ahead, or dropped
 * when no free cell exists. The spring animation runs alongside through ActionCoroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrapUnequip : TrapObject, IStepOnEventable, IHidableTrap, IMineTrap {

    [SerializeField]
    private Sprite normal;
    [SerializeField]
    private Sprite spring;

    public bool IsTrapFound => Trap.found;

    public override bool IsBreakable { get => true; }

    public override void SetSprites(List<Sprite> sprites) {
        // The first sprite is the resting trap and the second is the sprung one.
        if ((sprites?.Count ?? 0) >= 1) {
            normal = sprites[0];
            if ((sprites?.Count ?? 0) >= 2) {
                spring = sprites[1];
            }
            Body.SetSprite(normal);
        }
    }

    public IEnumerator FireEvent(PlayerChara target, bool isFirst, bool force = false) {
        if (!force && DungeonCalculator.EvalTrapAvoid(target, isFirst)) {
            DungeonEngine.ui.NotifyAsync(NoticeType.TrapAvoid, target);
            yield break;
        }
        ActionCoroutine(SpringAction());
        target.Action(CharaAction.damage);

        var equips = target.Pocket.FindAll(i => i?.IsEquiped ?? false);

        // With nothing equipped, the trap only plays its hit and waits 0.2 s.
        if (equips.Count == 0) {
            yield return new WaitForSeconds(0.2f);
            yield break;
        }

        int equipIndex = FriendsUtil.Rand(0, equips.Count);
        var next = equips[equipIndex];

        // ゲームオブジェクト化
        var getObj = SingletonMonoBehaviour<ItemFactory>.Instance.CreateObject(next);

        target.Pocket.Erase(next);

        // Searches two height units above the target, in the direction it is facing.
        Vector2Int? puttablePos = DungeonEngine.throwing.FindPuttablePos(target.R, target.C, target.H + 2, target.Dir);
        if(puttablePos == null) {
            DungeonEngine.throwing.DropItemObject(getObj, target.Dir, target);
            yield break;
        }

        DungeonEngine.ui.NotifyAsync(NoticeType.UnequipBadge, target, next.DisplayName());

        int getPosR = puttablePos.Value.x;
        int getPosC = puttablePos.Value.y;

        // The item starts just past the midpoint: from (5,5) toward (5,7) it appears at (5, 6.02),
        // at height H + 2.
        getObj.SetPosQ(Mathf.Lerp(target.R, getPosR, 0.51f), Mathf.Lerp(target.C, getPosC, 0.51f), target.H + 2);

        yield return DungeonEngine.throwing.FallItem(getObj, 0f, DirectionExt.FromRC(getPosR - target.R, getPosC - target.C), target, true);
        yield return new WaitForSeconds(0.2f);
    }

    IEnumerator SpringAction() {
        DungeonEngine.se.Ring(this, "attack");
        Body.SetSprite(spring);
        yield return new WaitForSeconds(0.2f);
        Body.SetSprite(normal);
    }
}
