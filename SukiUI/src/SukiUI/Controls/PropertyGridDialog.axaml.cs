/*
 * A user control whose constructor only runs its component initialization.
 */
using Avalonia.Controls;

namespace SukiUI.Controls;

public partial class PropertyGridDialog : UserControl
{
    public PropertyGridDialog()
    {
        this.InitializeComponent();
    }
}
