/*
 * Base for the menu items here. It reports whether it is selected, plays the cursor sound when
 * reached by direction input, and passes each selection to one weakly held listener. Every state
 * transition calls UpdateProperties, which subclasses override to recolour themselves using
 * StateColor.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectableItem : Selectable
{
    public bool IsSelected
    {
        get { return currentSelectionState == SelectionState.Selected; }
    }

    public bool IsDummy = false;

    public void Focus()
    {
        Select();
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        // Only axis navigation rings the cursor sound; selection through Focus stays silent.
        if (eventData is AxisEventData) SoundPlayer.RingSE("cursor", 1.0f, 0.0f);
        DispatchSelected();
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);
        UpdateProperties();
    }

    protected virtual void UpdateProperties()
    {
    }

    protected Color StateColor
    {
        get
        {
            if (!interactable)
            {
                return colors.disabledColor;
            }

            // Selected has no case of its own and falls through to normalColor.
            switch (currentSelectionState)
            {
                case SelectionState.Normal:
                    return colors.normalColor;
                case SelectionState.Highlighted:
                    return colors.highlightedColor;
                case SelectionState.Pressed:
                    return colors.pressedColor;
                case SelectionState.Disabled:
                    return colors.disabledColor;
                default:
                    return colors.normalColor;
            }
        }
    }

    public interface IListener
    {
        void OnSelect(SelectableItem item);
    }

    public void RegisterListener(IListener listener)
    {
        // A new registration replaces the old one, and the weak reference does not keep the
        // listener alive.
        this.listener = new System.WeakReference<IListener>(listener);
    }

    public void DispatchSelected()
    {
        if (listener != null && listener.TryGetTarget(out var target) && target != null)
        {
            target.OnSelect(this);
        }
    }

    private System.WeakReference<IListener> listener = null;
}
