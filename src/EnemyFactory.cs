/*
 * Builds an enemy from saved or generated EnemyData: it makes the prefab copy, picks its animator
 * by family name and fills in any missing parameter or move pattern from the id's defaults. It
 * then places and turns the enemy, and gives it a chara ID only when one can be locked.
 */
using UnityEngine;

public class EnemyFactory : SingletonMonoBehaviour<EnemyFactory>
{
    [SerializeField]
    EnemyChara EnemyPrefab;
    [SerializeField]
    EnemySpriteBundle Bundle;

    public EnemyChara CreateObject(EnemyData data)
    {
        var name = data.id.family.ToString();
        // A Copy enemy with a negative level uses the Copy2 animator, but its object name stays
        // the family name.
        if (data.id.family == EnemyFamily.Copy && data.id.level < 0) {
            name = "Copy2";
        }
        var obj = Instantiate(EnemyPrefab, transform);
        obj.name = data.id.family.ToString();
        obj.id = data.id;
        if(Bundle.TryGetAnimatorController(name, out var sprite))
        {
            obj.SetSprites(sprite);
        }
        obj.InitParameter(data.parameter ?? data.id.DefaultParameter());
        obj.MovePattern   = data.pattern ?? data.id.DefaultMovePattern();
        obj.SetSightRange(data.id.DefaultSightRange());
        // Setting HandItem through the property registers the enemy for turn updates when the item
        // is a HanabiBomb.
        obj.HandItem      = data.item;
        obj.SetPosQ(data.posQ);
        obj.Rotate(data.direction);
        if(SingletonBehaviour<PopIdentifierPublisher>.Instance.TryLock(out var charaID))
        {
            obj.SetCharaID(charaID);
        }
        AdjustBrain(obj);
        return obj;
    }

    public RuntimeAnimatorController EnemyAnimatorController(string enemyName)
    {
        // Returns null when the bundle has no controller under that name.
        if(Bundle.TryGetAnimatorController(enemyName, out var sprite))
        {
            return sprite;
        }
        return null;
    }

    private void AdjustBrain(EnemyChara enemy)
    {
    }
}
