/*
 * Declares MainController, a class with no fields, properties or methods.
 */
using SharpHook.Data;
using Avalonia.Media.Imaging;
namespace QClick.Controllers
{
    public class MainController
    {


    }
}
