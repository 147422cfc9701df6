/*
 * Builds trap GameObjects from Trap data and creates the data for random traps. CreateTrap picks a
 * prefab or a bare object for each trap id and attaches the matching component. It then names the
 * object and applies the data, the sprites and a character ID. MakeRandomData fills a mine-item
 * trap with a random item serialized to JSON, which TrapMineItem reads back.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 罠生成
/// </summary>
public class TrapFactory : SingletonMonoBehaviour<TrapFactory> {

    [SerializeField]
    private GameObject trapPrefab;
    [SerializeField]
    private GameObject goalPrefab;
    [SerializeField]
    private TrapSpriteBundle Bundle;

    /// <summary>
    /// 罠生成
    /// </summary>
    public TrapObject CreateTrap(Trap trap) {
        TrapObject trapObject = null;
        // Event and mine-item traps get plain objects without the trap prefab, and the goal uses
        // its own prefab with a ready GoalObject. Every other listed id adds its component to the
        // trap prefab. Components marked with RequireComponent bring in their generator or light
        // automatically.
        switch (trap.id) {
            case TrapID.Event:
                var evenGO = new GameObject("event");
                evenGO.transform.parent = gameObject.transform;
                trapObject = evenGO.AddComponent<TrapEventTile>();
                break;
            case TrapID.Goal:
                var goalGO = Instantiate(goalPrefab, gameObject.transform);
                trapObject = goalGO.GetComponent<GoalObject>();
                break;
            case TrapID.MineItem:
                var mineGO = new GameObject("mine");
                mineGO.transform.parent = gameObject.transform;
                trapObject = mineGO.AddComponent<TrapMineItem>();
                break;
            case TrapID.SandstarPond:
                var sandGO = Instantiate(trapPrefab, gameObject.transform);
                trapObject = sandGO.AddComponent<TrapSandstarPond>();
                break;
            case TrapID.LowerPond:
                var sand3GO = Instantiate(trapPrefab, gameObject.transform);
                trapObject = sand3GO.AddComponent<TrapSandstarLowerPond>();
                break;
            case TrapID.Binder:
                var bindGO = Instantiate(trapPrefab, gameObject.transform);
                trapObject = bindGO.AddComponent<TrapBind>();
                break;
            case TrapID.MineGoal:
                var goalGO2 = Instantiate(trapPrefab, gameObject.transform);
                trapObject = goalGO2.AddComponent<TrapMineGoal>();
                break;
            case TrapID.Fall:
                var fallGO = Instantiate(trapPrefab, gameObject.transform);
                trapObject = fallGO.AddComponent<TrapFall>();
                break;
            case TrapID.Warp:
                var warpGO = Instantiate(trapPrefab, gameObject.transform);
                trapObject = warpGO.AddComponent<TrapWarp>();
                break;
            case TrapID.Unequip:
                var genkotsuGO = Instantiate(trapPrefab, gameObject.transform);
                trapObject = genkotsuGO.AddComponent<TrapUnequip>();
                break;
            case TrapID.Ink:
                var tintGO = Instantiate(trapPrefab, gameObject.transform);
                trapObject = tintGO.AddComponent<TrapInk>();
                break;
            case TrapID.Downless:
                var downlessGO = Instantiate(trapPrefab, gameObject.transform);
                trapObject = downlessGO.AddComponent<TrapDownless>();
                break;
            default:
                // Ids with no case produce no object.
                return null;
        }

        trapObject.gameObject.name = trap.id.ToString();
        // The object starts at quarter position (-1,-1,-1). SetTrap then activates the body if the
        // data is already marked found.
        trapObject.SetPosQ(-1, -1, -1);
        trapObject.SetTrap(trap);

        if (Bundle.TryGetSprite(trap.id, out List<Sprite> sprite)) {
            trapObject.SetSprites(sprite);
        }
        // Both goal kinds share the fixed ID 3. Other traps lock an ID from PopIdentifierPublisher
        // and get none when TryLock fails.
        if (trap.id is TrapID.Goal or TrapID.MineGoal) {
            trapObject.SetCharaID(3);
        }
        else {
            if (SingletonBehaviour<PopIdentifierPublisher>.Instance.TryLock(out int id)) {
                trapObject.SetCharaID(id);
            }
        }
        return trapObject;
    }

    /// <summary>
    /// 種から罠を作成
    /// </summary>
    public static Trap MakeRandomData(TrapID id) {
        // Only mine-item traps carry data; any other id gets found false, param 0 and an empty
        // strInfo.
        if (id == TrapID.MineItem) {
            // アイテム取得
            var item = DungeonEngine.ctrl.MakeRandomItem();

            // 恒例の焼肉弾きよせ
            if (item.id.IsBurned()) {
                item = new Item { id = ItemID.Japariman };
            }

            // 汚れる
            if (item.id.IsDirtyAble()) {
                // The item is dirtied only when RandBool(1, 2) returns true.
                if(FriendsUtil.RandBool(1, 2)) {
                    item.dirty = true;
                }
            }

            // 文字情報にしてセーブ
            string jsonString = JsonUtility.ToJson(item);
            return new Trap { id = id, found = false, strInfo = jsonString };
        }
        // デフォルト
        return new Trap { id = id };
    }
}
