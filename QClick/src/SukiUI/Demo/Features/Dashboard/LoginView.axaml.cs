/*
 * Code-behind for a user control whose content comes from markup.
 */
using Avalonia.Controls;
using SukiUI.Controls;

namespace SukiUI.Demo.Features.Dashboard;

public partial class LoginView : UserControl
{
    public LoginView()
    {
        // Loads the paired markup into this control.
        this.InitializeComponent();
    }
}
