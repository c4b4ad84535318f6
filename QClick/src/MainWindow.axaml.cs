using SukiUI.Controls;

namespace QClick;

/// <summary>
/// The app's window: the Account, Scenarios, History and Settings pages. The start gives each
/// page its view model.
/// </summary>
public partial class MainWindow : SukiWindow
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
