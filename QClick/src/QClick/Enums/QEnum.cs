/*
 * Groups three nested enums. Each is numbered from 1, so the default value 0 matches none of their
 * members.
 */
using System.Text.Json.Serialization;

namespace QClick.Enums
{
    public class QEnum
    {

        public enum QTaskType
        {
            RunOnWindowsChrome = 1,
            RunOnWindowsFireFox,
            RunOnWindowsEdge,
            RunOnWindowsCocCoc,
        }
        public enum QTaskStatus
        {
            InQueue = 1,
            Processing,
            Completed,
        }
        public enum BrowserType
        {
            Chrome = 1,
            Edge,
            Firefox,
            CocCoc,
            Brave,
            Safari,
        }

    }
}
