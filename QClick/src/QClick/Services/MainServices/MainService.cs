/*
 * Declares MainService, a class with no members and no behavior.
 */
using QClick.Services.MouseServices;

namespace QClick.Services.MainServices
{
    public class MainService
    {
    }
}
