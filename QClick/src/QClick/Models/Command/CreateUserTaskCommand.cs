/*
 * Carries history and script reference ids, two long timestamps and a QTaskType, whose default 0
 * matches no member.
 */
using QClick.Enums;
using static QClick.Enums.QEnum;

namespace QClick.Models.Command
{
    public class CreateUserTaskCommand
    {
        public string history_reference_id { get; set; }
        public string script_reference_id { get; set; }
        public long scheduler_at { get; set; }
        public long client_request_at { get; set; }
        public QTaskType task_type { get; set; }
    }
}
