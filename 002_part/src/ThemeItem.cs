/*
 * Bindable entry showing one theme's name, which is copied from the theme at construction.
 * Selecting it passes this item to the automation setup, and does nothing if no setup instance
 * exists.
 */
using UnityEngine;
using EZData;

public class ThemeItem : EZData.Context
{
    private readonly EZData.Property<string> _privateThemeNameProperty = new EZData.Property<string>();
    public EZData.Property<string> ThemeNameProperty
    {
        get { return _privateThemeNameProperty; }
    }
    public string ThemeName
    {
        get { return ThemeNameProperty.GetValue(); }
        set { ThemeNameProperty.SetValue(value); }
    }

    public ThemeItem( Theme theme )
    {
        this.ThemeName = theme.Name;
    }

    public void select_theme()
    {
        AutomationSetup auto_setup = AutomationSetup.Instance;
        if (auto_setup != null)
        {
            auto_setup.select_theme(this);
        }
    }
}
