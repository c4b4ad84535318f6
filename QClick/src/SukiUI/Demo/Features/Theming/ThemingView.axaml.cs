/*
 * Avalonia user control whose code-behind only loads its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace SukiUI.Demo.Features.Theming;

public partial class ThemingView : UserControl
{
    public ThemingView()
    {
        // Named controls from the markup exist only after this call.
        InitializeComponent();
    }
}
