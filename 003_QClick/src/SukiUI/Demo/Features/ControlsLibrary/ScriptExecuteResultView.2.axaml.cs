using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Collections;
using Avalonia.Controls;
using QClick.Enums;
using SukiUI.Controls;
using System.Runtime.CompilerServices;

namespace SukiUI.Demo.Features.ControlsLibrary;

/// <summary>
/// Interaction logic for ScriptExecuteResultView.xaml
/// </summary>
public partial class ScriptExecuteResultView : UserControl
{
    private static object CreatePropertyGridTemplateSelector()
    {
        // Each call builds a new selector with UseSukiHost enabled for its editors.
        return new PropertyGridTemplateSelector { UseSukiHost = true };
    }

    private static object CreateInvertValueConverter()
    {
        // Returns a fresh converter on every call; none is cached.
        return new InvertValueConverter();
    }
}
