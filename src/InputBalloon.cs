/*
 * Text entry prompt run as a coroutine. ShowInput fills in the title, default text and length
 * limit, brings the balloon to the front through BalloonLayer and focuses the field. It then waits
 * until EnterText or the cancel key sets selectedChoice. The callback gets the entered text on OK,
 * or null on cancel or empty input.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InputBalloon : MonoBehaviour
{
    public static readonly int OK = 0;
    public static readonly int Cancel = 1;

    [SerializeField] private Text titleText;
    [SerializeField] private InputField input;
    [SerializeField] private Text countText;
    private int? selectedChoice;

    internal IEnumerator ShowInput(string title, string default_text, int limit, Action<string> action)
    {
        titleText.text = title;
        input.text = default_text;
        input.characterLimit = limit;
        UpdateCount();

        GetComponentInParent<BalloonLayer>().SetBalloonObjectActive(gameObject);
        var hud = GetComponent<HudPresenter>();
        if (hud != null) {
            hud.Play(true, true);
        }

        input.ActivateInputField();

        selectedChoice = null;
        yield return new WaitUntil(() => (selectedChoice != null));

        if (hud != null) {
            hud.Play(false, false);
        }

        // Non-empty text is required even for OK, so the callback never receives an empty string.
        if (selectedChoice == OK && input.text.Length > 0) {
            action?.Invoke(input.text);
        } else {
            action?.Invoke(null);
        }
    }

    public void ChangeText()
    {
        UpdateCount();
    }

    /// <summary>
    /// Submitting an empty field counts as a cancel.
    /// </summary>
    public void EnterText()
    {
        if (input.text.Length > 0) {
            SoundPlayer.RingSE("ok");
            selectedChoice = OK;
        } else {
            SoundPlayer.RingSE("cancel");
            selectedChoice = Cancel;
        }
    }

    private void Update()
    {
        if (FriendsInput.IsDown(FButton.Cancel)) {
            SoundPlayer.RingSE("cancel");
            selectedChoice = Cancel;
        }
    }

    private void LateUpdate()
    {
        if (input.isFocused) {
            input.ForceLabelUpdate();
        }
    }

    void UpdateCount()
    {
        // For example, 5 characters with a limit of 10 shows "5/10".
        countText.text = string.Format("{0}/{1}", input.text.Length, input.characterLimit);
    }
}
