/*
 * Ties a fetched task to its processing status, which starts at ReadyFetchingTaskData, and to its
 * execution result record.
 */
using QClick.Enums;

namespace QClick.Models
{
    public class BotProcessing
    {
        public BotFetchTaskDto Data { get; set; }

        public ProcessingTaskStatus Status { get; set; } = ProcessingTaskStatus.ReadyFetchingTaskData;
        public QScriptExecuteResult History { get; set; }
    }
}
