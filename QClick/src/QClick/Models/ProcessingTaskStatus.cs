namespace QClick.Models
{
    /// <summary>
    /// The bot's task states, in the order BackgroundService moves through them.
    /// </summary>
    public enum ProcessingTaskStatus
    {
        ReadyFetchingTaskData,
        DownloadingTaskScript,
        ReadyExecutionScript,
        ReadyUpdateLoadHistory,
        ReadyUpdateTaskStatus,
    }
}
