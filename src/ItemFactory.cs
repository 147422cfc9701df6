/*
 * Builds item scene objects and rolls random item data. CreateObject gets sprites through
 * GetSprite, instantiates the prefab under this factory, and sets the item, sprite and a locked
 * ID. It then adds light and particle components when the item gives light. MakeRandomData is
 * static and uses the ItemIDExt category predicates to set enhancement, dirt, curse and secret
 * flags.
 */
using UnityEngine;

public class ItemFactory : SingletonMonoBehaviour<ItemFactory>
{
    [SerializeField] GameObject itemPrefab;
    [SerializeField] ItemSpriteBundle Bundle;
    /// <summary>
    /// Digit sprites indexed by value; GetNumSprite reads indices 0 to 9, so this array needs at
    /// least ten entries.
    /// </summary>
    [SerializeField] Sprite[] counter;

    public ItemObject CreateObject(Item item)
    {
        var sprites = GetSprite(item.id);
        // Returning before Instantiate means an item with no sprite leaves no object in the scene.
        if (sprites == null)
        {
            return null;
        }

        var itemobj = Instantiate(itemPrefab, transform);
        ItemObject ret = itemobj.GetComponent<ItemObject>();

        ret.name = item.id.ToString();
        ret.SetItem(item);
        ret.SetSprite(sprites.image);
        // When TryLock fails, SetCharaID is skipped and the object is still returned.
        if (SingletonBehaviour<PopIdentifierPublisher>.Instance.TryLock(out var id))
        {
            ret.SetCharaID(id);
        }


        var light = item.GetLight();
        if (light.HasValue)
        {
            var l = itemobj.AddComponent<DungeonLight>();
            l.radius = light.Value;
            // Lights with radius 1.0 or more also get a sandstar generator, which is enabled and
            // started with Generate(1.0f).
            if (light.Value >= 1.0f)
            {
                var ss = itemobj.AddComponent<SandstarGenerator>();
                ss.SetParameters(0.01f, 2.0f, 0.0f, SandstarSize.Small, FriendsUtil.RandRatio());
                ss.RandomPopRate = 0.5f;
                ss.enabled = true;
                ss.Generate(1.0f);
            }
        }


        return ret;
    }

    public CountParts CreateCountParts(Transform parent)
    {
        var obj = new GameObject("CountParts");
        obj.transform.parent = parent;
        return obj.AddComponent<CountParts>();
    }

    public ItemSpriteBundle.ItemSprites GetSprite(ItemID? id)
    {
        // The null-conditional makes IsKnown null when ItemDict is null, and null == false is
        // false, so a missing dictionary treats every item as known. Unknown items fall back to
        // the normal sprite when the bundle has no unknown sprite for them.
        if (id != null && FriendsData.ItemDict?.IsKnown((ItemID)id) == false)
        {
            var sprites = Bundle.GetUnknownSprite((ItemID)id);
            if (sprites != null)
            {
                return sprites;
            }
        }
        return Bundle.GetSprite(id);
    }

    public Sprite GetNumSprite(int num)
    {
        // Only single digits map to a sprite; any other value gets null.
        if (num < 0 || num > 9)
        {
            return null;
        }
        return counter[num];
    }
    public static Item MakeRandomData(ItemID id)
    {
        var ret = new Item()
        {
            id = id,
        };
        if (id.IsCollection())
        {
            switch (id)
            {
            case ItemID.CoinBag:
                ret.enhance = 3 + FriendsUtil.Rand(0, 11);
                break;
            case ItemID.StoneBall:
            case ItemID.SnowBall:
            case ItemID.MudBall:
                ret.enhance = 1 + FriendsUtil.Rand(0, 8);
                break;
            case ItemID.IronBall:
                ret.enhance = 1;
                break;
            default:
                // Among collection items only the magic balls reach this default. Because % binds
                // before +, the result is 2 plus Rand(0, 5) mod 4.
                ret.enhance = 2 + FriendsUtil.Rand(0, 5) % 4;
                break;
            }
        }
        else if (id.IsEquipment())
        {
            if (FriendsUtil.RandBool(50)) // 50%
            {
                ret.enhance = FriendsUtil.RandBool(50) ? 1 : -1;
            }
            else if (FriendsUtil.RandBool(2)) // 2% from 50%
            {
                ret.enhance = 2;
            }
        }
        else if (id == ItemID.Japariman || id == ItemID.RepairFruits)
        {
            if (FriendsUtil.RandBool(4, 10)) // 40%
            {
                ret.enhance = 1;
            }
        }
        // Equipment is never dirty-able, so the else branch runs for every badge. Curses are
        // rolled only there, and only when enhance is negative.
        if (id.IsDirtyAble())
        {
            ret.IsDirty = FriendsUtil.RandBool(30);
        }
        else if (id.IsEquipment() && FriendsData.ItemDict != null)
        {
            ret.IsCursed = ret.enhance < 0 ? FriendsUtil.RandBool(30) : false;
        }

        if (FriendsApp.AraisanSecretEnable)
        {
            if (FriendsDefs.IsAraisan(FriendsData.Mode))
            {
                SetupSecretItem(ref ret);
            }
        }
            
        return ret;
    }

    static void SetupSecretItem(ref Item item)
    {
        if (item.id.IsBurned()) return;

        if (item.id.IsMagicBall())
        {
            item.secret = true;
        }
        else if (item.id.IsBadge())
        {
            item.secret = true;
        }
    }
}
