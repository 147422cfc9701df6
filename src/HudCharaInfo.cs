/*
 * Fills a HUD panel with a PlayerChara's HP, SP, stats with their bonuses, movement type and
 * status names. When the character is far away, every value is masked and the portrait is dimmed
 * instead. Status names rotate in Update every 1.4 s whenever more than one exists. All text goes
 * through one Set helper, which skips missing Text references and picks a colour for normal,
 * positive-bonus or negative-bonus values.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HudCharaInfo : MonoBehaviour
{
    [SerializeField] private Image image;

    [SerializeField] private Text status;

    [SerializeField] private Text hpValueText;
    [SerializeField] private Text hpMaxText;
    [SerializeField] private Text spValueText;
    [SerializeField] private Text spMaxText;

    [SerializeField] private Text moveTypeText;
    [SerializeField] private Text stepBonusText;

    [SerializeField] private Text strText;
    [SerializeField] private Text strBonusText;
    [SerializeField] private Text dexText;
    [SerializeField] private Text dexBonusText;
    [SerializeField] private Text intText;
    [SerializeField] private Text intBonusText;

    [SerializeField] private Text attackText;
    [SerializeField] private Text throwText;

    [SerializeField] private Text statusText;

    [HeaderAttribute("color")]
    [SerializeField] private Color normalColor;
    [SerializeField] private Color plusBonusColor;
    [SerializeField] private Color minusBonusColor;
    private static string upMark = "^";
    private static string minusMark = "_";
    /// <summary>
    /// Holds the names being rotated; it is reused between Apply calls, and null means no rotation.
    /// </summary>
    private List<string> statusList;
    private int statusIndex;
    private float statusElapsis;

    void Update()
    {
        if (statusList != null && statusList.Count > 1)
        {
            IterateStatusText();
		}
    }

    public void Apply(PlayerChara chara)
    {
        // Called before the stat totals chara.STR, DEX and INT are read below.
        chara.InvalidateBattleBonus();
        if (image != null)
        {
            image.color = Color.white;
		}
        // The status label and the status list text are cleared first, so text from a previous
        // far-away state does not remain.
        Set(status, "");
        Set(statusText, "");

        Set(hpValueText, chara.Parameter.HP.Value.ToString());
        Set(hpMaxText, chara.Parameter.HP.Max.ToString());
        Set(spValueText, chara.Parameter.SP.Value.ToString());
        Set(spMaxText, chara.Parameter.SP.Max.ToString());
        Set(strText, strBonusText, chara.Parameter.STR.Value, chara.STR);
        Set(dexText, dexBonusText, chara.Parameter.DEX.Value, chara.DEX);
        Set(intText, intBonusText, chara.Parameter.INT.Value, chara.INT);
        Set(attackText, chara.Parameter.AttackLv.Value.ToString());
        Set(throwText, chara.Parameter.ThrowLv.Value.ToString());

        var moveType = chara.MoveType;
        Set(moveTypeText, moveType.ToLabel());
        SetStepBonus(stepBonusText, chara, moveType);
        if (chara.IsFarAway)
        {
            HideStatus();
        }
        else
        {
            StartStatusRoll(chara);
        }
    }

    void HideStatus()
    {
        if (image != null)
        {
            // The portrait is kept at 1/8 opacity while the values are hidden.
            image.color = new Color(1f, 1f, 1f, 0.125f);
		}
        // Label shown while the character is far away; HideStatus also stops any earlier status
        // list from rotating.
        statusList = null;
        Set(status, "まいご");
        Set(hpValueText, "??");
        Set(hpMaxText, "??");
        Set(spValueText, "??");
        Set(spMaxText, "??");
        Set(strText, "??");
        Set(strBonusText, "");
        Set(dexText, "??");
        Set(dexBonusText, "");
        Set(intText, "??");
        Set(intBonusText, "");
        Set(attackText, "??");
        Set(throwText, "??");
        Set(moveTypeText, "??");
        Set(stepBonusText, "");
        Set(statusText, "??");
    }

    void StartStatusRoll(PlayerChara chara)
    {
        if (statusList == null)
        {
            statusList = new List<string>();
        }

        // The list is passed by ref, so GetStatusNames may fill or replace the reused list.
        chara.GetStatusNames(ref statusList);

        statusIndex = 0;
        statusElapsis = 0f;
        Set(statusText, statusList[0]);
    }

    void IterateStatusText()
    {
        statusElapsis += Time.deltaTime;
        // Each name stays on screen for at least 1.4 s; the elapsed time is reset to 0 rather than
        // carried over, so a long frame does not shorten the next interval.
        if (statusElapsis >= 1.4f)
        {
            statusIndex = (statusIndex + 1) % statusList.Count;
            Set(statusText, statusList[statusIndex]);
            statusElapsis = 0f;
        }
	}

    void SetStepBonus(Text target, PlayerChara chara, MoveType moveType)
    {
        if (stepBonusText == null)
        {
            return;
        }

        if (moveType.HasFlag(MoveType.Fly))
        {
			// A flying character always shows a double up mark in the plus colour, whatever its
			// step values are.
			Set(stepBonusText, upMark + upMark, true);
            return;
        }

        // The step mark compares the effective UpStep with the base Step value: a positive offset
        // shows the up mark, a negative offset shows the minus mark, and zero shows nothing.
        var stepOffset = chara.UpStep - chara.Parameter.Step.Value;
        if(stepOffset > 0)
        {
            Set(stepBonusText, upMark, true);
        }
        else if(stepOffset < 0)
        {
            Set(stepBonusText, minusMark, false);
        }
        else
        {
            Set(stepBonusText, "");
        }
    }

    void Set(Text mainText, Text bonusText, int baseNum, int totalNum)
    {
        if (bonusText == null)
        {
            // Without a bonus label the main label shows the total; with one, it shows the base
            // value and the difference goes to the bonus label.
            Set(mainText, totalNum.ToString());
            return;
        }

        var bonus = totalNum - baseNum;
        if (bonus == 0)
        {
            Set(bonusText, "");
        }
        else
        {
            // The format shows positive values with a leading "+" and negative ones with "-", so
            // base 10 and total 13 give "10" and "+3" in the plus colour.
            var bonusString = bonus.ToString("+#;-#;");
            Set(bonusText, bonusString, bonus > 0);
        }
        Set(mainText, baseNum.ToString());
    }

    void Set(Text target, string text, bool? plus = null)
    {
        if (target == null)
        {
            return;
        }
        target.text = text;

        if (plus != null)
        {
            // A given plus flag overrides the normal colour; passing null restores normalColor, so
            // reused labels lose earlier bonus tinting.
            target.color = plus.Value? plusBonusColor: minusBonusColor;
            return;
        }
        target.color = normalColor;
    }
}
