/*
 * Gives a getter-only list of icon items. Each item pairs a name with a vector geometry and has
 * its own click command.
 */
using System.Collections.Generic;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;

namespace SukiUI.Demo.Features.ControlsLibrary;

public partial class IconsViewModel
{
    public IEnumerable<IconItemViewModel> Icons { get; }
}

public partial class IconItemViewModel
{
    public IRelayCommand ClickCommand { get; }
    public string Name { get; set; }
    public Geometry Geometry { get; set; }
}
