using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using Newtonsoft.Json;
using QClick.Common;
using QClick.Enums;
using QClick.Globals;
using QClick.Models;
using QClick.Models.ActionDatas;
using QClick.Models.Command;
using QClick.Services.ImageProcessServices;
using QClick.Services.LanguageServices;
using QClick.Services.MouseServices;
using QClick.Services.ScreenCaptureServices;
using SkiaSharp;
using SukiUI.Models;
using static QClick.Enums.QEnum;

namespace QClick.Services;

/// <summary>
/// Runs a scenario's steps on the desktop through the OS services the start hands in.
/// </summary>
public class QBot(IMouseService mouseService, IKeyboardService keyboardService, IScreenCaptureService screenCaptureService, IImageProcessService imageProcessService, ILanguageService languageService, QClickApiService apiService)
{
    /// <summary>
    /// The run's log, in the run's folder (QScriptExecuteResult.FolderPath).
    /// </summary>
    public const string LogFileName = "log.txt";

    /// <summary>
    /// Steps a run may execute unless the user is premium (UserType 10).
    /// </summary>
    public const int FreePlanStepLimit = 50;

    private CancellationTokenSource? _cancel;

    /// <summary>
    /// True from the start of a run to its end; IsRunningChanged tells each change.
    /// </summary>
    public bool IsRunning { get; private set; }

    public event EventHandler? IsRunningChanged;

    /// <summary>
    /// Runs the script's steps on a worker thread and keeps the run's record in
    /// GlobalUserData.scripts_result (newest first), under recordId when given (a cloud task's
    /// record). Does nothing while another run goes on; else hands back the record.
    /// </summary>
    public async Task<QScriptExecuteResult?> ExecuteScript(QScript script, string? recordId = null)
    {
        if (IsRunning) return null;
        var cancel = new CancellationTokenSource();
        var result = new QScriptExecuteResult(script) { Status = ScriptExecuteResultStatus.Processing };
        result.ID = recordId ?? result.ID;
        var run = new Run(result, cancel.Token);
        _cancel = cancel;
        SetRunning(true);
        Directory.CreateDirectory(run.Result.FolderPath);
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            GlobalUserData.scripts_result.Insert(0, run.Result);
            GlobalUserData.UpdateExecuteScriptResult();
        });
        try
        {
            await Task.Run(async () =>
            {
                // IsRepeatSteps starts over after the last step until the run is stopped or fails.
                do
                    await RunSteps(script.Steps, run);
                while (script.IsRepeatSteps);
            });
            run.Result.Status = ScriptExecuteResultStatus.Success;
            run.Result.Message = run.LastLine;
        }
        catch (OperationCanceledException)
        {
            run.Result.Status = ScriptExecuteResultStatus.Cancel;
            run.Result.Message = languageService.GetString("ScriptProcess_StopByUser");
        }
        catch (Exception ex)
        {
            run.Result.Status = ScriptExecuteResultStatus.Fail;
            run.Result.Message = ex.Message;
        }
        await Log(run, $"{run.Result.StatusName}: {run.Result.Message}");
        run.Result.FinalAt = DateTime.UtcNow.Ticks;
        run.Result.TotalTimeExecute = run.Result.FinalAt - run.Result.StartAt;
        run.Result.SizeInBytes = await QHelper.GetDirectorySizeAsync(run.Result.FolderPath);
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            GlobalUserData.UpdateExecuteScriptResult();
            script.LastExecuteTime = run.Result.FinalAt;
            GlobalUserData.SortScriptsByLastExecuteTime();
            GlobalUserData.UpdateUserData();
        });
        _cancel = null;
        SetRunning(false);
        if (!string.IsNullOrEmpty(GlobalUserData.BearerToken))
            await apiService.UpdateScriptExecuteTimeAsync(script.ReferenceId);
        return run.Result;
    }

    /// <summary>
    /// Ends the current run as Cancel.
    /// </summary>
    public void Stop() => _cancel?.Cancel();

    private void SetRunning(bool running)
    {
        IsRunning = running;
        IsRunningChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The steps in list order, disabled ones skipped. After a step, NextStepCodeTrue/False (when
    /// set) pick the next one by its outcome; a failed outcome is retried when IsRepeatable, and
    /// with no false-branch it fails the run (VerifyStepByFindImage only picks the branch).
    /// </summary>
    private async Task RunSteps(List<Step> steps, Run run)
    {
        for (var index = 0; index < steps.Count;)
        {
            run.Token.ThrowIfCancellationRequested();
            var step = steps[index];
            if (!step.StepIsEnable)
            {
                index++;
                continue;
            }
            if (GlobalUserData.UserType != 10 && run.Result.TotalStepExecute >= FreePlanStepLimit)
                throw new RunFailedException(languageService.GetString("Common_LimitExecStep"));
            run.Result.TotalStepExecute++;
            var action = $"{index + 1} ({step.Code}) {languageService.GetString($"Action_{step.StepAction}")}";
            var label = $"{languageService.GetString("ScriptProcess_Step")} {action}";
            await Log(run, $"{languageService.GetString("ScriptProcess_StepProcessing2")} {action}");
            var watch = Stopwatch.StartNew();
            await Delay(step.DelayBeforeExecute, run);
            run.Jump = null;
            var outcome = await Attempt(step, steps, run);
            for (var retry = 0; !outcome && step.IsRepeatable && retry < step.MaxRepeatTime; retry++)
            {
                await Delay(step.ClickLoopDelayMs, run);
                outcome = await Attempt(step, steps, run);
            }
            await Delay(step.DelayAfterExecute, run);
            await Log(run, $"{languageService.GetString("Log_ExecuteEnd")} {watch.ElapsedMilliseconds} ms");

            var branch = outcome ? step.NextStepCodeTrue : step.NextStepCodeFalse;
            if (!string.IsNullOrEmpty(branch))
                index = IndexOfStep(steps, branch) ?? throw new RunFailedException($"{label}: {languageService.GetString("Log_GoToStep")} {branch}");
            else if (!outcome && step.StepAction != StepActions.VerifyStepByFindImage)
                throw new RunFailedException($"{label}: {run.Reason}");
            else
                index = run.Jump ?? index + 1;
        }
    }

    /// <summary>
    /// One try of the step's action: a step that cannot run (e.g. an OS service that throws) has
    /// a failed outcome with the exception's message as its reason.
    /// </summary>
    private async Task<bool> Attempt(Step step, List<Step> steps, Run run)
    {
        run.Reason = string.Empty;
        try
        {
            return await ExecuteAction(step, steps, run);
        }
        catch (Exception ex) when (ex is not OperationCanceledException and not RunFailedException)
        {
            run.Reason = ex.Message;
            await Log(run, ex.Message);
            return false;
        }
    }

    private async Task<bool> ExecuteAction(Step step, List<Step> steps, Run run)
    {
        switch (step.StepAction)
        {
            case StepActions.FindImage:
            case StepActions.FindImageScope:
            case StepActions.VerifyStepByFindImage:
                return await FindImage(step, steps, run);
            case StepActions.LeftClickToPosition:
            case StepActions.DoubleClick:
            case StepActions.RightClickToPosition:
            case StepActions.MiddleClickToPosition:
            case StepActions.HoverToPosition:
            case StepActions.DragFromXtoY:
                {
                    if (PointOf(step, steps, run) is not { } point)
                        return false;
                    var (x, y) = (point.x + GlobalData.ScreenOriginOffset.origin_x, point.y + GlobalData.ScreenOriginOffset.origin_y);
                    var key = step.StepAction switch
                    {
                        StepActions.LeftClickToPosition or StepActions.DoubleClick => "Log_LeftClick",
                        StepActions.RightClickToPosition => "Log_RightClick",
                        _ => $"Action_{step.StepAction}",
                    };
                    await Log(run, $"{languageService.GetString(key)} {x},{y}");
                    switch (step.StepAction)
                    {
                        case StepActions.LeftClickToPosition:
                            mouseService.LeftClick(x, y);
                            break;
                        case StepActions.DoubleClick:
                            mouseService.LeftClick(x, y);
                            mouseService.LeftClick(x, y);
                            break;
                        case StepActions.RightClickToPosition:
                            mouseService.RightClick(x, y);
                            break;
                        case StepActions.MiddleClickToPosition:
                            mouseService.MiddleClick(x, y);
                            break;
                        case StepActions.HoverToPosition:
                            mouseService.HoverTo(x, y);
                            break;
                        default:
                            mouseService.Drag(x + step.DragLeft, y + step.DragTop, x + step.DragRight, y + step.DragBot);
                            break;
                    }
                    return true;
                }
            case StepActions.MouseScrollUp:
                return await Act(run, "Action_MouseScrollUp", step.StepScrollValue, () => mouseService.ScrollUp(step.StepScrollValue));
            case StepActions.MouseScrollDown:
                return await Act(run, "Action_MouseScrollDown", step.StepScrollValue, () => mouseService.ScrollDown(step.StepScrollValue));
            case StepActions.FillText:
                {
                    var text = step.InputDataType == StepInputDataType.FromPreviousStep ? InputStep(step, steps)?.ResultData : step.ConfigData;
                    return await Act(run, "Log_FillText", text, () => keyboardService.FillText(text));
                }
            case StepActions.PressAKey:
                return await Act(run, "Log_PressKey", step.ConfigData, () => keyboardService.PressKeys(step.ConfigData.Split('+').ToList()));
            case StepActions.HoldKeyCode:
                return await Act(run, "Action_HoldKeyCode", step.ConfigData, () => keyboardService.HoldKey(step.ConfigData));
            case StepActions.ReleaseKeyCode:
                return await Act(run, "Action_ReleaseKeyCode", step.ConfigData, () => keyboardService.ReleaseKey(step.ConfigData));
            case StepActions.OpenPath:
                return await Act(run, "Action_OpenPath", step.ConfigData, () => Process.Start(new ProcessStartInfo(step.ConfigData) { UseShellExecute = true }));
            case StepActions.OpenBrowser:
                return await Act(run, "Action_OpenBrowser", $"{step.BrowserType} {step.BrowserFilePath} {step.UrlGoto}", () => OpenBrowser(step));
            case StepActions.StopInTime:
                {
                    var milliseconds = int.Parse(step.ConfigData, CultureInfo.InvariantCulture);
                    await Log(run, $"{languageService.GetString("Log_Wait")} {milliseconds}");
                    await Delay(milliseconds, run);
                    return true;
                }
            case StepActions.GoToStepCode:
                run.Reason = $"{languageService.GetString("Log_GoToStep")} {step.ConfigData}";
                await Log(run, run.Reason);
                run.Jump = IndexOfStep(steps, step.ConfigData);
                return run.Jump != null;
            case StepActions.GoToFirstStep:
                await Log(run, $"{languageService.GetString("Log_GoToStep")} {steps[0].Code}");
                run.Jump = 0;
                return true;
            case StepActions.RecognizeTextFromImage:
                {
                    var (png, _, _) = Crop(await Capture(step, run), Box(step, steps, run));
                    var text = await imageProcessService.RecognizeTextFromImage(png, step.ExpectedResult is ExpectedResult.GreaterThan or ExpectedResult.LessThan);
                    step.ResultData = text;
                    await Log(run, $"{languageService.GetString("Log_RecognizeText")} {text}");
                    run.Reason = $"{languageService.GetString($"Common_{step.ExpectedResult}")} {step.ValueForCompare}";
                    return Compare(text, step);
                }
            case StepActions.FindPositionOfTheText:
                {
                    var (png, left, top) = Crop(await Capture(step, run), Box(step, steps, run));
                    var words = await imageProcessService.RecognizeWordsFromImage(png);
                    var word = words.FirstOrDefault(w => w.Text.Contains(step.ValueForCompare ?? string.Empty, StringComparison.OrdinalIgnoreCase));
                    var position = word.Text == null ? null : new Position { x = word.Position.x + left, y = word.Position.y + top };
                    step.ResultData = position == null ? null : JsonConvert.SerializeObject(position);
                    await Log(run, $"{languageService.GetString("Log_RecognizeText")} {step.ValueForCompare}: {position?.x},{position?.y}");
                    run.Reason = $"{languageService.GetString("Log_RecognizeText")} {step.ValueForCompare}";
                    return (position != null) != (step.ExpectedResult == ExpectedResult.PositionNotFound);
                }
            case StepActions.ExecScript:
                {
                    var script = GlobalUserData.scripts.FirstOrDefault(s => s.Id == step.ExtendScriptID);
                    if (script?.Steps == null)
                        return await Missing(step, run);
                    await Log(run, $"{languageService.GetString("Action_ExecScript")} {script.Id} {script.Title}");
                    await RunSteps(script.Steps, run);
                    run.Jump = null;
                    return true;
                }
            case StepActions.MissingScript:
                return await Missing(step, run);
            case StepActions.EmailToSelf:
                {
                    var answer = await apiService.SendEmailAsync(new SendEmailCommand { title = step.EmailSubject, body = step.EmailBody, user_id = GlobalUserData.userID });
                    run.Reason = answer?.message ?? string.Empty;
                    await Log(run, $"{languageService.GetString("Action_EmailToSelf")} {step.EmailSubject}: {answer?.message}");
                    return answer?.is_success == true;
                }
            case StepActions.RequestAPI:
                {
                    var answer = step.RequestAPIType == RequestAPIType.POST
                        ? await apiService.ClientPostJson<string>(step.RequestAPIJsonBody ?? string.Empty, step.RequestAPIEndPoint, step.RequestAPIBearerToken)
                        : await apiService.ClientGetAsync<string>(step.RequestAPIBearerToken, step.RequestAPIEndPoint);
                    step.ResultData = answer;
                    run.Reason = $"{step.RequestAPIType} {step.RequestAPIEndPoint}";
                    await Log(run, $"{languageService.GetString("Action_RequestAPI")} {run.Reason}: {answer}");
                    return answer != null;
                }
            default:
                return true;
        }
    }

    /// <summary>
    /// Matches the step's image (ConfigData = ImageData JSON, file in resources/Folders/Path) on a
    /// screen capture at ConfidentCompareImage %, only inside the Drag box for FindImageScope.
    /// ResultData = the found Position (top-left of the match, capture coordinates).
    /// </summary>
    private async Task<bool> FindImage(Step step, List<Step> steps, Run run)
    {
        var image = JsonConvert.DeserializeObject<ImageData>(step.ConfigData);
        var template = await File.ReadAllBytesAsync(Path.Combine(AppPaths.GetAppConfigDirectory("resources"), image.Folders, image.Path), run.Token);
        var capture = await Capture(step, run);
        var (screen, left, top) = step.StepAction == StepActions.FindImageScope ? Crop(capture, Box(step, steps, run)) : (capture, 0, 0);
        var (found, score) = imageProcessService.FindImagePosition(template, screen, step.ConfidentCompareImage / 100.0, run.Token);
        var position = found == null ? null : new Position { x = found.x + left, y = found.y + top };
        step.ResultData = position == null ? null : JsonConvert.SerializeObject(position);
        var similarity = $"({languageService.GetString("ScriptProcess_StepFindingImageConfiden")} {score:0.###})";
        run.Reason = position == null
            ? $"{languageService.GetString("Log_NotFoundImage")} {image.Path} {similarity}"
            : $"{languageService.GetString("Log_FoundImage")} {position.x},{position.y} {similarity}";
        await Log(run, run.Reason);
        return (position != null) != (step.ExpectedResult == ExpectedResult.PositionNotFound);
    }

    /// <summary>
    /// Logs the string named key with the detail, then does the action.
    /// </summary>
    private async Task<bool> Act(Run run, string key, object detail, Action action)
    {
        await Log(run, $"{languageService.GetString(key)} {detail}");
        action();
        return true;
    }

    private async Task<bool> Missing(Step step, Run run)
    {
        run.Reason = $"{languageService.GetString("Action_MissingScript")} {step.ExtendScriptID}";
        await Log(run, run.Reason);
        return false;
    }

    /// <summary>
    /// The screen as PNG; kept in the run's folder when history is saved.
    /// </summary>
    private async Task<byte[]> Capture(Step step, Run run)
    {
        var png = screenCaptureService.Capture(GlobalData.ScreenResolution.width, GlobalData.ScreenResolution.height);
        if (GlobalUserData.SaveHistory && png.Length > 0)
            await File.WriteAllBytesAsync(Path.Combine(run.Result.FolderPath, $"{DateTime.UtcNow.Ticks}_{step.Code}.png"), png, run.Token);
        return png;
    }

    private static Step? InputStep(Step step, List<Step> steps) => steps.FirstOrDefault(s => s.Code == step.StepCodeInputData);

    private static int? IndexOfStep(List<Step> steps, string code)
    {
        var index = steps.FindIndex(s => s.Code == code);
        return index < 0 ? null : index;
    }

    /// <summary>
    /// The point a step acts at (capture coordinates): the input step's found position plus
    /// (PaddingLeft, PaddingTop), or (PaddingLeft, PaddingTop) itself when SelfAssign. Null, with
    /// the reason, when the input step found nothing.
    /// </summary>
    private Position? PointOf(Step step, List<Step> steps, Run run)
    {
        if (step.InputDataType != StepInputDataType.FromPreviousStep)
            return new Position { x = step.PaddingLeft, y = step.PaddingTop };
        var found = JsonConvert.DeserializeObject<Position>(InputStep(step, steps)?.ResultData ?? "null");
        if (found == null)
        {
            run.Reason = $"{languageService.GetString("Log_NotFoundImage")} {step.StepCodeInputData}";
            return null;
        }
        return new Position { x = found.x + step.PaddingLeft, y = found.y + step.PaddingTop };
    }

    /// <summary>
    /// The Drag box around the step's point: (DragLeft, DragTop) to (DragRight, DragBot).
    /// </summary>
    private Rectangle Box(Step step, List<Step> steps, Run run)
    {
        var point = PointOf(step, steps, run) ?? throw new InvalidOperationException(run.Reason);
        return Rectangle.FromLTRB(point.x + step.DragLeft, point.y + step.DragTop, point.x + step.DragRight, point.y + step.DragBot);
    }

    /// <summary>
    /// The part of the PNG inside the box (clipped to the image) and where that part starts; an
    /// empty capture stays empty.
    /// </summary>
    private static (byte[] Png, int Left, int Top) Crop(byte[] png, Rectangle box)
    {
        using var image = png.Length == 0 ? null : SKImage.FromEncodedData(png);
        if (image == null)
            return (png, box.Left, box.Top);
        var area = Rectangle.Intersect(box, new Rectangle(0, 0, image.Width, image.Height));
        using var part = area.IsEmpty ? null : image.Subset(new SKRectI(area.Left, area.Top, area.Right, area.Bottom));
        using var data = part?.Encode(SKEncodedImageFormat.Png, 100);
        return (data?.ToArray() ?? [], area.Left, area.Top);
    }

    /// <summary>
    /// The recognized text against ValueForCompare by ExpectedResult (numbers for GreaterThan and
    /// LessThan); any other ExpectedResult accepts the text.
    /// </summary>
    private static bool Compare(string text, Step step)
    {
        var isNumber = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number);
        var compare = double.TryParse(step.ValueForCompare, NumberStyles.Float, CultureInfo.InvariantCulture, out var value);
        return step.ExpectedResult switch
        {
            ExpectedResult.GreaterThan => isNumber && compare && number > value,
            ExpectedResult.LessThan => isNumber && compare && number < value,
            ExpectedResult.Equals => text.Trim() == step.ValueForCompare?.Trim(),
            ExpectedResult.Contains => text.Contains(step.ValueForCompare ?? string.Empty),
            _ => true,
        };
    }

    /// <summary>
    /// BrowserFilePath when set, else the BrowserType's browser (Windows resolves its program
    /// name, macOS opens the application by name).
    /// </summary>
    private static void OpenBrowser(Step step)
    {
        if (!string.IsNullOrWhiteSpace(step.BrowserFilePath))
        {
            Process.Start(step.BrowserFilePath, step.UrlGoto);
            return;
        }
        var (program, application) = step.BrowserType switch
        {
            BrowserType.Edge => ("msedge", "Microsoft Edge"),
            BrowserType.Firefox => ("firefox", "Firefox"),
            BrowserType.CocCoc => ("browser", "CocCoc"),
            BrowserType.Brave => ("brave", "Brave Browser"),
            BrowserType.Safari => ("safari", "Safari"),
            _ => ("chrome", "Google Chrome"),
        };
        if (OperatingSystem.IsMacOS())
            Process.Start("open", ["-a", application, step.UrlGoto]);
        else
            Process.Start(new ProcessStartInfo(program, step.UrlGoto) { UseShellExecute = true });
    }

    private static async Task Delay(int milliseconds, Run run)
    {
        if (milliseconds > 0)
            await Task.Delay(milliseconds, run.Token);
    }

    private static async Task Log(Run run, string line)
    {
        run.LastLine = line;
        await File.AppendAllTextAsync(Path.Combine(run.Result.FolderPath, LogFileName), $"{DateTime.Now:HH:mm:ss.fff} {line}{Environment.NewLine}");
    }

    /// <summary>
    /// One run: its record, its stop signal, the last log line, the reason of the last failed
    /// outcome and the step a GoTo action continues at.
    /// </summary>
    private sealed class Run(QScriptExecuteResult result, CancellationToken token)
    {
        public QScriptExecuteResult Result { get; } = result;
        public CancellationToken Token { get; } = token;
        public string LastLine { get; set; } = string.Empty;
        public string Reason { get; set; } = string.Empty;
        public int? Jump { get; set; }
    }

    /// <summary>
    /// Ends the run as Fail with its message.
    /// </summary>
    private sealed class RunFailedException(string message) : Exception(message);
}
