/*
 * A tree node whose child list starts empty, and which carries a directory flag.
 */
using System.Collections.ObjectModel;

namespace SukiUI.Demo.Features.ControlsLibrary.DockControls;

public partial class FolderItem
{
    public ObservableCollection<FolderItem> Children { get; set; } = new();
    public bool IsDirectory { get; set; }
    public string Name { get; set; }
    
}
