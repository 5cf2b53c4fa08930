using UnityEngine;

/// <summary>
/// All screens will derive from this class. This class declares that it will call
/// Show/Dismiss Started/Complete for all screenss to monitor.
/// </summary>
public abstract class ScreenBase : UIBase
{
    /// <summary>Action run directly before any screen is shown.</summary>
    private static System.Action<ScreenBase> on_show_start_callback = null;

	/// <summary>Callback for when a screen is finished showing.</summary>
    public static event System.Action<ScreenBase> on_screen_show_event;

	/// <summary>Callback for when a screen is finished dismissing.</summary>
    public static event System.Action<ScreenBase> on_screen_dismiss_event;

    /// <summary>Function called to refresh the current screen. Used when the user goes to a screen while
    /// it is already showing.</summary>
    public virtual void refresh()
    {
    }

    /// <summary>Call to register on Show callback.</summary>
    public static void register_on_show(System.Action<ScreenBase> callback)
    {
        // Overwrites any earlier callback; only one listener is kept.
        on_show_start_callback = callback;
    }

    /// <summary>Function called directly before the screen is shown. Some functionality may need to occur that
    /// is not contained within the on_show_complete function. Handled the same way as on_show_complete.</summary>
    protected override void on_show_start()
    {
        base.on_show_start();

        // Run action registered with this window
        on_show_start_callback(this);
    }

    /// <summary>Function called when the screen is finished showing.</summary>
    protected sealed override void on_show_complete()
    {
		// Does not call the base version, so base show-complete behaviour is skipped for every
		// screen.
		if(null != on_screen_show_event)
		{
			on_screen_show_event(this);
		}
    }

    /// <summary>Function called when the screen is finished dismissing.</summary>
    protected sealed override void on_dismiss_complete()
    {
        // Called when the screen is finished dismissing
        base.on_dismiss_complete();

		if(null != on_screen_dismiss_event)
		{
			on_screen_dismiss_event(this);
		}
    }

    /// <summary>
    /// Called on instantiation.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // Cache the particle systems of this screen
        m_particle_systems = this.GetComponentsInChildren<ParticleSystem>(true);
    }
}
