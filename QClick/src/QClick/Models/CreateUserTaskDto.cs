/*
 * Holds a history reference id, a message text and a script execution result status.
 */
using QClick.Enums;

namespace QClick.Models
{
    public class CreateUserTaskDto
    {
        public string history_reference_id { get; set; }
        public string Message { get; set; }
        public ScriptExecuteResultStatus status { get; set; }
    }
}
