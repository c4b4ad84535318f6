using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media;
using AvaloniaEdit.Utils;
using QClick.Globals;
using QClick.Models;
using QClick.Services.ScriptServices;

/// <summary>
/// Polls the cloud service in a loop on a worker thread until Stop is called; what runs depends on
/// GlobalUserData.UserType.
/// </summary>
public class BackgroundService
{
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    private Task? _backgroundTask;

    private readonly ScriptService _scriptService;

    public BackgroundService(ScriptService scriptService)
    {
        _scriptService = scriptService;
    }

    public void Start()
    {
        _backgroundTask = Task.Run(
            async () =>
            {
                while (!_cancellationTokenSource.Token.IsCancellationRequested)
                {
                    try
                    {
                        // Types 0 and 10 poll task status every 5 seconds; only type 10 also pulls
                        // and pushes scripts and history first.
                        if (
                            !string.IsNullOrWhiteSpace(GlobalUserData.userID)
                            && (GlobalUserData.UserType == 0 || GlobalUserData.UserType == 10)
                        )
                        {
                            if(GlobalUserData.UserType == 10)
                            {    
                                await _scriptService.SyncFromCloud();
                                await _scriptService.SyncAllScriptToCloud();
                                await _scriptService.SyncAllHistoryToCloud();
                            }

                            await _scriptService.FetchTaskStatus();
                            await Task.Delay(TimeSpan.FromSeconds(5), _cancellationTokenSource.Token);
                        }

                        // Type 1 is a worker that moves through one task step per pass, driven by
                        // the status of the task it is processing.
                        if (
                            !string.IsNullOrWhiteSpace(GlobalUserData.userID)
                            && GlobalUserData.UserType == 1
                        )
                        {
                            switch (GlobalUserData.CurrentTaskBotProcessing.Status)
                            {
                                // Only this state waits between passes; the other states loop
                                // again at once, relying on the called step to change the status.
                                case ProcessingTaskStatus.ReadyFetchingTaskData:
                                    {
                                        await _scriptService.FetchTask();

                                        await Task.Delay(
                                            TimeSpan.FromSeconds(2),
                                            _cancellationTokenSource.Token
                                        );
                                        break;
                                    }
                                case ProcessingTaskStatus.DownloadingTaskScript:
                                    {
                                        await _scriptService.DownloadScript();
                                        break;
                                    }
                                case ProcessingTaskStatus.ReadyExecutionScript:
                                    {
                                        await _scriptService.RunTaskAlreadyClone();
                                        break;
                                    }
                                case ProcessingTaskStatus.ReadyUpdateLoadHistory:
                                    {
                                        await _scriptService.SyncHistoryToCloud();
                                        break;
                                    }
                                case ProcessingTaskStatus.ReadyUpdateTaskStatus:
                                    {
                                        await _scriptService.UpdateHistoryToServer();
                                        break;
                                    }
                            }
                        }

                        // Signed out, or a type with no work here: wait as the polls above do
                        // rather than spin.
                        if (string.IsNullOrWhiteSpace(GlobalUserData.userID) || GlobalUserData.UserType is not (0 or 1 or 10))
                            await Task.Delay(TimeSpan.FromSeconds(5), _cancellationTokenSource.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        Console.WriteLine("Background task is stopping...");
                        return; // Exit the loop if cancellation is requested
                    }
                    catch (Exception ex)
                    {
                        // Any other error backs off for 30 seconds; cancellation during that wait
                        // is not caught here and ends the task as cancelled.
                        Console.WriteLine($"Error in background task: {ex.Message}");
                        await Task.Delay(TimeSpan.FromSeconds(30), _cancellationTokenSource.Token);
                    }
                }
            },
            _cancellationTokenSource.Token
        );
    }

    /// <summary>
    /// Stop can be called only once, because the token source is disposed afterwards and Start
    /// reuses it.
    /// </summary>
    public void Stop()
    {
        _cancellationTokenSource.Cancel();
        try
        {
            // Blocks the caller until the loop notices cancellation, which can take up to one
            // delay period.
            _backgroundTask?.Wait(); // Wait for the task to complete, but it will exit on cancel
        }
        catch (AggregateException ex)
        {
            // Ignore cancellation event
        }
        finally
        {
            _cancellationTokenSource.Dispose();
        }
    }
}
