/*
 * Fills the enemy help panel for one enemy family. Each level gets a row of description text and a
 * picture, and a boss uses the single boss image instead of its row picture. Start gives every
 * picture its own material copy with a "_Level" value. After that, ShowEnemyInfo is called by the
 * list entries when they are selected and rewrites all rows from the family and its per-level
 * known flags. The picture comes from the public Sprite field whose name matches the family.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelpEnemyInfo : MonoBehaviour
{
    [SerializeField]
    private Color unknownColor = default;
    [SerializeField]
    private Text[] descText = default;
    [SerializeField]
    private Image[] image = default;
    [SerializeField]
    private Image bossImage = default;

    // enemy
    [Header("enemy")]
    public Sprite Bomb;
    public Sprite Copy;
    public Sprite Dirty;
    public Sprite Dragon;
    public Sprite Drop;
    public Sprite Feather;
    public Sprite Fish;
    public Sprite Ghost;
    public Sprite Heavy;
    public Sprite Lamp;
    public Sprite Pitcher;
    public Sprite Push;
    public Sprite Status;
    public Sprite Tackle;
    public Sprite Zako;

    // boss
    [Header("boss")]
    public Sprite CopyKing;

    void Start()
    {
        for (var i = 0; i < image.Length; i++)
        {
            // Copying the material keeps the "_Level" set here from changing the material shared
            // by the other rows; row i gets level i.
            image[i].material = new Material(image[i].material);
            image[i].material.SetInt("_Level", i);
        }
        bossImage.material = new Material(bossImage.material);
        bossImage.material.SetInt("_Level", 0);
    }

    public void ShowEnemyInfo(EnemyFamily family, bool familyKnown, params bool[] knowns)
    {
        var enemy = new EnemyID() { family = family };
        var sprite = GetSprite(family);
        bossImage.enabled = false;


        for (var i = 0; i < descText.Length; i++)
        {
            image[i].enabled = false;

            // Rows past the given flags or past the family's highest level are hidden; for example
            // four flags and a max level of 2 show rows 0 to 2 only.
            if (i >= knowns.Length || i > EnemyIDExt.MaxLevel(enemy))
            {
                descText[i].enabled = false;
                continue;
            }
            enemy.level = i;

            // 回数にしてもそこだけ出現という可能性もあるので、 familyKnown == false は空白とした

            if (familyKnown && knowns[i])
            {
                descText[i].text = $"{enemy.Name()}\n{string.Join("\n", enemy.Description())}";
            }
            else
            {
                descText[i].text = "???";
            }
            descText[i].enabled = true;

            if (familyKnown)
            {
                if (!enemy.IsBoss())
                {
                    image[i].sprite = sprite;
                    image[i].enabled = true;
                }
                else
                {
                    bossImage.sprite = sprite;
                    bossImage.enabled = true;
                }
                // The tint is set on the row picture even for a boss, whose row picture stays
                // disabled, so the boss image keeps its own colour.
                image[i].color = knowns[i] ? Color.white : unknownColor;
            }
        }
    }

    public Sprite GetSprite(EnemyFamily family)
    {
        // Looks up a public instance field named like the enum value, e.g. Ghost, and gives null
        // when no such field exists or it holds no Sprite.
        return typeof(HelpEnemyInfo).GetField(family.ToString())?.GetValue(this) as Sprite;
    }
}
