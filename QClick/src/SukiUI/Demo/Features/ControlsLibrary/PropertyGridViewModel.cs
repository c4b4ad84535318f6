/*
 * Holds one FormViewModel instance, which can be replaced through its setter.
 */
namespace SukiUI.Demo.Features.ControlsLibrary;

public partial class PropertyGridViewModel
{
    public FormViewModel Form { get;set; }
}
