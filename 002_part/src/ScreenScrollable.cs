using UnityEngine;

/// <summary>This class inherits from ScreenBase. Base for screens that show a scrollable list.</summary>
public abstract class ScreenScrollable : ScreenBase
{
    protected UIScrollableBase m_scrollable_base;

    /// <summary>
    /// Retrieves UI data for the main menu.
    /// </summary>
    protected abstract ISortable[] fetch_data();

    public bool IsScrollableDirty
    {
        // A positive DirtyCounter means the list has pending changes not yet rebuilt.
        get { return (m_scrollable_base.DirtyCounter > 0); }
    }

    /// <summary> Asks scrollable component to refresh and update any data binding.
    /// Must be called if any loaded data changes (load more, refresh).</summary>
    public override void refresh()
    {
        m_scrollable_base.refresh();
    }

    /// <summary>
    /// Toggles additional input
    /// </summary>
    protected override void toggle_additional_input(bool available)
    {
        m_scrollable_base.toggle_additional_input(available);
    }

    protected override void Awake()
    {
        base.Awake();

        m_scrollable_base = this.gameObject.GetComponent<UIScrollableBase>();
        // Needs a UIScrollableBase on the same GameObject, or Awake throws.
        m_scrollable_base.setup(this, null);
    }
}
