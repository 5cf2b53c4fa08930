/*
 * Binding root that exposes the automated scene's view model to EZData-bound views.
 */
using UnityEngine;
using EZData;

public class RootContextAutomatedScene : Context
{
    public RootContextAutomatedScene( MonoBehaviour viewModel )
    {
        this.ViewModelAutomatedScene = viewModel;
    }

    public MonoBehaviour ViewModelAutomatedScene { get; private set; }
}
