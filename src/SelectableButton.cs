/*
 * A menu button that plays the "ok" sound and runs its onClick event on submit, unless it is
 * marked as a dummy.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SelectableButton : SelectableItem, ISubmitHandler
{
    [SerializeField]
    private UnityEngine.Events.UnityEvent onClick;

    public void OnSubmit(BaseEventData eventData)
    {
        if (!IsDummy)
        {
            SoundPlayer.RingSE("ok", 1.0f, 0.0f);
            onClick.Invoke();
        }
    }
}
