/*
 * Two-button confirm prompt shown after a message balloon. ShowChoice waits for the message to
 * finish, sizes itself to the widest label and plays its intro. It then waits until a button or
 * the cancel key sets selectedChoice, and passes OK or Cancel to the callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(HudPresenter))]
public class ChoiceBalloon : MonoBehaviour
{
    /// <summary>
    /// OK and Cancel also serve as indexes into Choices.
    /// </summary>
    public static readonly int OK = 0;
    public static readonly int Cancel = 1;

    [SerializeField] private SelectableButton HomePosition;
    [SerializeField] private Text[] Choices;

    private int? selectedChoice;

    internal void SetChoice(string ok_label, string cancel_label)
    {
        Choices[OK].text = ok_label;
        Choices[Cancel].text = cancel_label;
    }

    internal IEnumerator ShowChoice(Balloon balloon, Action<int> p)
    {
        balloon.Show();
        yield return balloon.WaitMessageComplete();
        yield return new WaitForSeconds(0.4f);

        AdjustWidth();

        var hud = GetComponent<HudPresenter>();
        if (hud != null) {
            // Buttons stay non-interactable while the intro plays, so a press cannot land before
            // the animation finishes.
            var items = GetComponentsInChildren<Selectable>(true);
            Array.ForEach(items, item => item.interactable = false);
            hud.Play(true, true);
            HomePosition.Focus();
            yield return new WaitUntil(() => !hud.IsPlaying);
            Array.ForEach(items, item => item.interactable = true);
        } else {
            HomePosition.Focus();
        }

        // Cleared here so a cancel press made before the prompt is not taken as the answer.
        selectedChoice = null;
        yield return new WaitUntil(() => (selectedChoice != null));

        balloon.Close();
        if (hud != null) {
            hud.Play(false, false);
        }

        p?.Invoke(selectedChoice ?? Cancel);
    }

    private void AdjustWidth()
    {
        float maxWidth = 0;
        Array.ForEach(Choices, t => maxWidth = Mathf.Max(maxWidth, t.preferredWidth));

        RectTransform rect = GetComponent<RectTransform>();
        Vector2 size = rect.sizeDelta;
        // Width fits the widest label plus 22; labels 80 and 120 wide give 142.
        size.x = maxWidth + 22;
        rect.sizeDelta = size;
    }

    /// <summary>
    /// Only the first choice's object counts as OK; any other button yields Cancel.
    /// </summary>
    public void OnChoiceSelected(SelectableButton choice)
    {
        selectedChoice = Cancel;
        if (choice.gameObject == Choices[0].gameObject) {
            selectedChoice = OK;
        }
    }

    private void Update()
    {
        if (FriendsInput.IsDown(FButton.Cancel)) {
            SoundPlayer.RingSE("cancel");
            selectedChoice = Cancel;
        }
    }
}
