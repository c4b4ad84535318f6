using CommunityToolkit.Mvvm.ComponentModel;

namespace SukiUI.Demo;

/// <summary>
/// Base of the page view models: change notification through CommunityToolkit.Mvvm.
/// </summary>
public abstract class ViewModelBase : ObservableObject
{
}
