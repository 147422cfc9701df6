/*
 * Shows one item in the item help panel: its picture and icon, tinted by whether it is known, and
 * a text built from its name, description and a bullet list of its traits. Unknown items, friends
 * items and Empty show "???" instead of the text. The text is assembled in one static
 * StringBuilder shared by every instance and cleared at the start of each call.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class HelpItemInfo : MonoBehaviour
{
    [SerializeField]
    private Image image = default;
    [SerializeField]
    private Image icon = default;
    [SerializeField]
    private Text descText = default;

    [SerializeField]
    private ItemSpriteBundle bundle = default;

    [SerializeField]
    private Color unknownColor = default;

    /// <summary>
    /// For Empty the previous sprites are kept and only the text is blanked.
    /// </summary>
    public void ShowItemHelp(ItemID itemId, bool known)
    {
        if(itemId != ItemID.Empty)
        {
            var sprite = bundle.GetSprite(itemId);
            image.sprite = sprite.image;
            icon.sprite = sprite.icon;
            image.color = known ? Color.white : unknownColor;
            icon.color = known ? Color.white : unknownColor;
        }

        // Friends items keep their picture but never get a description, even when known.
        if (!known || itemId == ItemID.Empty || itemId.IsFriends())
        {
            descText.text = "???";
            return;
        }

        builder.Clear();
        builder.Append($"{itemId.Name()}");
        builder.AppendLine();
        builder.AppendLine();
        builder.Append($"{string.Join("\n\n", itemId.Description())}");

        builder.AppendLine();
        if (itemId.IsEquipment())
        {
            builder.Append($"\n・そうび品");
            CheckEquipBonus(itemId.EquipStrBonus()    , "ちから"    , ref builder     );
            CheckEquipBonus(itemId.EquipDexBonus()    , "きようさ"   , ref builder     );
            CheckEquipBonus(itemId.EquipIntBonus()    , "かしこさ"   , ref builder     );
            CheckEquipBonus(itemId.EquipDefBonus()    , "ぼうぎょ"   , ref builder, 2  );
            CheckEquipBonus(itemId.EquipAgiBonus()    , "かいひ"    , ref builder     );
            CheckEquipBonus(itemId.EquipHitBonus()    , "めいちゅう"  , ref builder     );
        }
        if (itemId.IsSwimBadge()) builder.Append($"\n・水に入れるようになる");
        if (itemId.IsFlyBadge()) builder.Append($"\n・空を飛べるようになる");
        if (itemId.IsEatable()) builder.Append($"\n・食べ物");
        if (itemId.IsThrowItem()) builder.Append($"\n・投げぶき");
        if (itemId.IsMagicBall()) builder.Append($"\n・投げ玉");
        if (itemId.IsSeparateThrow()) builder.Append($"\n・一つずつ投げる");
        if (itemId.IsBottle()) builder.Append($"\n・一度使うと無くなる");
        if (itemId.IsDirtyAble()) builder.Append($"\n・よごれる");

        descText.text = $"{builder}";
    }

    /// <summary>
    /// Skips null and zero bonuses and any whose size is below publicLimit. For defence, with a
    /// limit of 2, a bonus of 1 is hidden and -2 shows as "-2". The format puts a plus sign on
    /// positive values, e.g. "+3".
    /// </summary>
    private void CheckEquipBonus(int? bonus, string name, ref StringBuilder builder, int publicLimit = 0)
    {
        if (bonus == null || bonus == 0 || Mathf.Abs(bonus.Value) < publicLimit) return;
        builder.Append($"\n・{name}ボーナス {bonus.Value:+#;-#;}");
    }

    private static StringBuilder builder = new StringBuilder();
}
