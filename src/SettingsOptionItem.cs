/*
 * A settings row whose choices are the SettingsOptionText children, found in Awake in hierarchy
 * order. The chosen one is currentIndex, which stays -1 until something is picked. Values become
 * option keys by formatting and come back by parsing the chosen key. While the row is selected,
 * left and right step one option along without wrapping, then fire onValueChanged and the cursor
 * sound; UpdateProperties recolours the texts.
 */
using System.Globalization;
using TMPro;
using UnityEngine;

public class SettingsOptionItem : SelectableItem
{
    [Header("Setting")]
    [SerializeField]
    public SettingsID id;
    [SerializeField]
    private UnityEngine.Events.UnityEvent onValueChanged;

    private SettingsOptionText[] options;
    private int currentIndex = -1;
    private ChangeDetector<int> inputedX = new ChangeDetector<int>(0);

    protected override void Awake()
    {
        base.Awake();

        options = GetComponentsInChildren<SettingsOptionText>();
    }

    public void SelectOption(int index)
    {
        currentIndex = index;
        UpdateProperties();
    }

    public int GetSelectOption()
    {
        return currentIndex;
    }

    public void SelectOptionByValue(bool value)
    {
        SelectOptionByValue(value ? "1" : "0");
    }

    public void SelectOptionByValue(int value)
    {
        SelectOptionByValue(value.ToString());
    }

    public void SelectOptionByValue(float value)
    {
        // 313とかで発生する誤差対策でFormat化
        SelectOptionByValue(value.ToString("F1", CultureInfo.InvariantCulture));
    }

    public void SelectOptionByValue(string value)
    {
        for (var i = 0; i < options.Length; i++)
        {
            // When no key matches, the current choice is left unchanged.
            if (options[i].key == value)
            {
                SelectOption(i);
                break;
            }
        }
    }

    public string GetSelectedString()
    {
        // With no valid choice this gives an empty string, which GetSelectedInt and
        // GetSelectedFloat cannot parse and GetSelectedBool reads as false.
        if (currentIndex < 0 || currentIndex >= options.Length)
        {
            return "";
        }
        return options[currentIndex].key;
    }

    public int GetSelectedInt()
    {
        return int.Parse(GetSelectedString());
    }

    public float GetSelectedFloat()
    {
        return float.Parse(GetSelectedString(), CultureInfo.InvariantCulture);
    }

    public bool GetSelectedBool()
    {
        return GetSelectedString() == "1";
    }

    protected override void UpdateProperties()
    {
        base.UpdateProperties();
        // The chosen text uses the highlighted colour while the row is selected and the normal
        // colour otherwise; the other texts use the disabled colour.
        var activeColor = IsSelected ? colors.highlightedColor : colors.normalColor;
        for (var i = 0; i < options.Length; i++)
        {
            var config = options[i].GetComponent<UnityEngine.UI.Text>();
            config.color = (i == currentIndex ? activeColor : colors.disabledColor);
        }
    }

    void Update()
    {
        if (!IsSelected)
        {
            return;
        }

        var x = FriendsInput.GetAxisX();
        // Goes on only when inputedX.Update returns true, and a zero axis is then ignored.
        if (!inputedX.Update(x))
        {
            return;
        }

        if (x == 0)
        {
            return;
        }

        var next = currentIndex;
        if (x < 0)
        {
            next--;
        }
        else
        {
            next++;
        }

        // At the ends nothing happens: with three options at index 2, right gives 3, so there is
        // no event and no sound.
        if (next >= 0 && next < options.Length)
        {
            SelectOption(next);
            onValueChanged.Invoke();
            SoundPlayer.RingSE("cursor", 1.0f, 0.0f);
        }
    }
}
