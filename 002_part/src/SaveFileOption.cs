/*
 * Bindable entry holding a file name; clicking it hands the name to the automation setup as its
 * alternate file name, and does nothing if no setup instance exists.
 */
using UnityEngine;
using EZData;

public class SaveFileOption : EZData.Context
{
    private readonly EZData.Property<string> _privateFileNameProperty = new EZData.Property<string>();
    public EZData.Property<string> FileNameProperty
    {
        get { return _privateFileNameProperty; }
    }
    public string FileName
    {
        get { return FileNameProperty.GetValue(); }
        set { FileNameProperty.SetValue(value); }
    }

    public void on_click()
    {
        AutomationSetup auto_setup = AutomationSetup.Instance;
        if (auto_setup != null)
        {
            auto_setup.AlternateFileName = this.FileName;
        }
    }
}
