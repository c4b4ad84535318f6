/*
 * Carries a task update: a reference id, long start and completion times, two status enums and a
 * nested HistoryDataDto, null unless set. task_status defaults to 0, which no member uses.
 */
using QClick.Enums;
using QClickServer.Models;
using System.Text.Json.Serialization;
using static QClick.Enums.QEnum;

namespace QClick.Models.Command
{
    public class UpdateUserTaskCommand
    {
        public string task_reference_id { get; set; }
        public long actualy_start_at { get; set; }
        public long completed_at { get; set; }
        public QTaskStatus task_status { get; set; }
        public ScriptExecuteResultStatus task_execute_status { get; set; }
        public HistoryDataDto history { get; set; }
    }
}
