using CommunityToolkit.Mvvm.ComponentModel;

namespace SukiUI.Models;

/// <summary>
/// A step image: the crop (Path) and the crop with its surroundings (PathBG), both files in
/// resources/Folders. Steps keep it as JSON in ConfigData; the image windows bind to it.
/// </summary>
public partial class ImageData : ObservableObject
{
    [ObservableProperty] private string path;
    [ObservableProperty] private string pathBG;
    [ObservableProperty] private string folders;
}

/// <summary>
/// The offset picked inside the image by ImageClickManagerWindow.
/// </summary>
public partial class ImageClickData : ImageData
{
    [ObservableProperty] private int paddingLeft;
    [ObservableProperty] private int paddingTop;
}

/// <summary>
/// The box picked on the image by ImageDragManagerWindow, relative to the image's top-left corner.
/// </summary>
public partial class ImageDragData : ImageData
{
    [ObservableProperty] private int dragTop;
    [ObservableProperty] private int dragLeft;
    [ObservableProperty] private int dragBot;
    [ObservableProperty] private int dragRight;
}
