using QClick.Models.Projects.Items;
using QClick.Services.MouseServices;
using QClick.Core.Managers.CoreManager;
using QClick.Services.ProjectServices;

namespace QClick.Services.MainServices
{
    /// <summary>
    /// Has no members.
    /// </summary>
    public class MainService
    {
    }
}
