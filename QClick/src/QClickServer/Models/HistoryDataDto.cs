using QClick.Enums;

namespace QClickServer.Models
{
    /// <summary>
    /// A run record as the cloud service keeps it; the fields follow QScriptExecuteResult in the
    /// service's snake_case JSON names.
    /// </summary>
    public class HistoryDataDto
    {
        public string reference_id { get; set; }
        public string script_code { get; set; }
        public string user_id { get; set; }
        public string user_id_execute { get; set; }
        public string script_reference_id { get; set; }
        public string script_title { get; set; }
        public string message { get; set; }
        public ScriptExecuteResultStatus status { get; set; }
        public long start_at { get; set; }
        public long final_at { get; set; }
        public long size_in_bytes { get; set; }
        public long total_time_execute { get; set; }
        public int total_step_execute { get; set; }
        public int total_step { get; set; }
        public bool is_run_on_cloud { get; set; }
        public bool is_scheduler { get; set; }
        public long scheduler_at { get; set; }
        public long token { get; set; }
    }
}
