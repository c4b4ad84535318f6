/*
 * Carries one task handed to a bot: its task, history and script reference ids, the user id, two
 * path strings, a maximum execution time and the task type.
 */
using QClick.Enums;

namespace QClick.Models
{
    public class BotFetchTaskDto
    {
        public string task_reference_id { get; set; }
        public string history_reference_id { get; set; }
        public string script_reference_id { get; set; }
        public string user_id { get; set; }
        public string path_fetch_script { get; set; }
        public string path_push_history_script_result { get; set; }
        public long max_execute_time { get; set; }
        public QClick.Enums.QEnum.QTaskType task_type { get; set; }
    }
}
