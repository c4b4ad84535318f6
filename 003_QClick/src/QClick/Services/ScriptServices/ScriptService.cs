using System;
using System.Threading.Tasks;

namespace QClick.Services.ScriptServices;

/// <summary>
/// Keeps the user's scripts and run records in step with the cloud service, and drives the
/// cloud bot's task states.
/// </summary>
public class ScriptService(QClickApiService apiService, FileService fileService, QBot qbot)
{
    private const string FilledBy = "Issue 8: Cloud: script and history sync, run on cloud now or scheduled, bot worker";

    public Task SyncFromCloud() => throw new NotImplementedException(FilledBy);
    public Task SyncAllScriptToCloud() => throw new NotImplementedException(FilledBy);
    public Task SyncAllHistoryToCloud() => throw new NotImplementedException(FilledBy);
    public Task FetchTaskStatus() => throw new NotImplementedException(FilledBy);
    public Task FetchTask() => throw new NotImplementedException(FilledBy);
    public Task DownloadScript() => throw new NotImplementedException(FilledBy);
    public Task RunTaskAlreadyClone() => throw new NotImplementedException(FilledBy);
    public Task SyncHistoryToCloud() => throw new NotImplementedException(FilledBy);
    public Task UpdateHistoryToServer() => throw new NotImplementedException(FilledBy);
}
