using System.Net.Http.Json;
using Avalonia.Headless.XUnit;
using Newtonsoft.Json;
using QClick.Common;
using QClick.Enums;
using QClick.Globals;
using QClick.Models;
using QClick.Models.ActionDatas;
using QClick.Services;
using QClick.Services.ImageProcessServices;
using QClick.Services.LanguageServices;
using QClick.Services.MouseServices;
using QClick.Services.ScreenCaptureServices;
using SkiaSharp;
using SukiUI.Demo.Features.ControlsLibrary;
using SukiUI.Models;
using Xunit;

namespace QClick.Tests;

/// <summary>
/// QBot runs scenarios through fakes of the mouse, keyboard and screen capture (the screen is a
/// PNG drawn here) with the real image matching, language strings and the stand-in service.
/// </summary>
[Collection("server")]
public class QBotTests
{
    private readonly ServerFixture _server;
    private readonly FakeMouse _mouse = new();
    private readonly FakeKeyboard _keyboard = new();
    private readonly FakeScreen _screen = new();

    public QBotTests(ServerFixture server)
    {
        _server = server;
        TestApp.Reset();
        // Every PNG the fake screen returns here is 400x300, the size set as the screen.
        GlobalData.ScreenResolution = (400, 300);
        // xUnit builds the class anew for each test, so this undoes the offset that one test sets.
        GlobalData.ScreenOriginOffset = (0, 0);
        // The mark alone is 32x32 at (0, 0). Image steps look it up as mark.png in the images
        // folder written next.
        var mark = Png(32, 32, (0, 0));
        File.WriteAllBytes(Path.Combine(AppPaths.GetAppConfigDirectory(Path.Combine("resources", "images")), "mark.png"), mark);
    }

    /// <summary>
    /// Each bot gets a new language service and a new API service, and the API service talks to the
    /// shared server fixture.
    /// </summary>
    private QBot Bot(IMouseService mouse = null, IImageProcessService images = null) =>
        new(mouse ?? _mouse, _keyboard, _screen, images ?? new ImageProcessService(), new LanguageService(), new QClickApiService(_server.BaseUrl));

    /// <summary>
    /// A white screen with the 32x32 red/blue checker mark at each given top-left corner.
    /// </summary>
    private static byte[] Png(int width, int height, params (int X, int Y)[] marks)
    {
        using var bitmap = new SKBitmap(width, height);
        using (var canvas = new SKCanvas(bitmap))
        using (var paint = new SKPaint())
        {
            canvas.Clear(SKColors.White);
            foreach (var (x, y) in marks)
                for (var i = 0; i < 16; i++)
                {
                    // Cell i sits in column i % 4 and row i / 4. It is red when row plus column is
                    // even, so cell 5 (row 1, column 1) is red.
                    paint.Color = (i / 4 + i % 4) % 2 == 0 ? SKColors.Red : SKColors.Blue;
                    // Four 8-pixel cells a side make the 32-pixel mark, and cell 5 is drawn at (x
                    // + 8, y + 8).
                    canvas.DrawRect(x + i % 4 * 8, y + i / 4 * 8, 8, 8, paint);
                }
        }
        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }

    private static Step Step(string code, StepActions action, Action<Step> set = null)
    {
        // These are the defaults every step starts from: enabled, with 90 similarity. The set
        // callback can override any of them afterwards.
        var step = new Step { Code = code, StepAction = action, StepIsEnable = true, ConfidentCompareImage = 90, ClickLoopDelayMs = 1 };
        // Only the image actions get the mark as their config here.
        if (action is StepActions.FindImage or StepActions.FindImageScope or StepActions.VerifyStepByFindImage)
            step.ConfigData = JsonConvert.SerializeObject(new ImageData { Path = "mark.png", Folders = "images" });
        set?.Invoke(step);
        return step;
    }

    private static QScript Script(string id, params Step[] steps)
    {
        var script = new QScript { Id = id, ReferenceId = Guid.NewGuid().ToString("N"), Title = id, Steps = [.. steps] };
        // The script is registered globally so ExecScript can find it by its id.
        GlobalUserData.AddScript(script);
        return script;
    }

    /// <summary>
    /// This is the newest run. A rerun in the same test is read from here, so the latest result
    /// sits at index 0.
    /// </summary>
    private static QScriptExecuteResult Record => GlobalUserData.scripts_result[0];

    private static async Task Run(QBot bot, QScript script)
    {
        await bot.ExecuteScript(script);
        // This waits for the background save, so the results file is free when the test goes on or
        // ends.
        await SavesDone();
    }

    /// <summary>
    /// UpdateExecuteScriptResult saves in the background, and a test ending first would leave the
    /// file lock taken; a read takes the same lock after that save.
    /// </summary>
    private static Task SavesDone() => ResourceFileHelper.ReadJsonFromFile<object>(GlobalUserData.userID + "_results.json");

    private async Task SignIn()
    {
        using var client = new HttpClient();
        var answer = await (await client.PostAsJsonAsync(_server.BaseUrl + "api/auth/login",
            new { email = ServerFixture.Email, password = ServerFixture.Password })).Content.ReadFromJsonAsync<LoginDto>();
        // The results file name follows the user id, and the plan limits follow the user type.
        GlobalUserData.userID = answer!.user_id;
        GlobalUserData.BearerToken = answer.token;
        GlobalUserData.UserType = answer.user_type;
    }

    [AvaloniaFact]
    public async Task Execute_finds_the_image_and_clicks_at_the_found_point_plus_the_offset()
    {
        _screen.Png = Png(400, 300, (120, 80));
        // The offset is added to every click: 120 + 5 + 10 = 135 and 80 + 7 + 20 = 107.
        GlobalData.ScreenOriginOffset = (10, 20);
        var script = Script("s1000", Step("find", StepActions.FindImage),
            Step("click", StepActions.LeftClickToPosition, s =>
            {
                s.InputDataType = StepInputDataType.FromPreviousStep;
                s.StepCodeInputData = "find";
                s.PaddingLeft = 5;
                s.PaddingTop = 7;
            }));
        // This runs through the page's Execute command, not the bot directly, with no script
        // service.
        var scenarios = new CollectionsViewModel(Bot(), new LanguageService(), new SukiUI.Dialogs.SukiDialogManager(), null) { SelectedScripts = script };

        await scenarios.ExecuteCommand.ExecuteAsync(null);
        await SavesDone();

        Assert.Equal(["left 135,107"], _mouse.Calls);
        Assert.Equal(ScriptExecuteResultStatus.Success, Record.Status);
        // The stored result is the raw match point, without padding or screen offset.
        Assert.Equal(JsonConvert.SerializeObject(new Position { x = 120, y = 80 }), script.Steps[0].ResultData);
    }

    [AvaloniaTheory]
    [InlineData(200, 0, 400, 300, true)]
    [InlineData(0, 100, 200, 300, false)]
    public async Task FindImageScope_matches_only_inside_the_drag_box(int left, int top, int right, int bottom, bool found)
    {
        // The marks are at (20, 30) and (250, 200). The box 200,0-400,300 holds only the second,
        // and the box 0,100-200,300 holds neither whole.
        _screen.Png = Png(400, 300, (20, 30), (250, 200));
        Script("s1000", Step("scope", StepActions.FindImageScope, s => (s.DragLeft, s.DragTop, s.DragRight, s.DragBot) = (left, top, right, bottom)),
            Step("click", StepActions.LeftClickToPosition, s => (s.InputDataType, s.StepCodeInputData) = (StepInputDataType.FromPreviousStep, "scope")));

        await Run(Bot(), GlobalUserData.scripts[0]);

        // With no padding or offset set, the click lands on the found point as it is.
        Assert.Equal(found ? ["left 250,200"] : [], _mouse.Calls);
        Assert.Equal(found ? ScriptExecuteResultStatus.Success : ScriptExecuteResultStatus.Fail, Record.Status);
    }

    [AvaloniaTheory]
    [InlineData(false, StepActions.FindImage, ExpectedResult.None, null, "c", "Success", "right", 3)]
    [InlineData(false, StepActions.FindImage, ExpectedResult.None, null, null, "Fail", "", 3)]
    [InlineData(true, StepActions.FindImage, ExpectedResult.None, "c", null, "Success", "right", 1)]
    [InlineData(false, StepActions.FindImage, ExpectedResult.PositionNotFound, "c", null, "Success", "right", 1)]
    [InlineData(false, StepActions.VerifyStepByFindImage, ExpectedResult.None, null, null, "Success", "left right", 3)]
    public async Task The_outcome_picks_the_branch_after_the_retries(bool onScreen, StepActions action, ExpectedResult expected,
        string nextTrue, string nextFalse, string status, string clicks, int captures)
    {
        // With MaxRepeatTime 2, a miss is captured 3 times (one try and two repeats) and a hit
        // once.
        _screen.Png = onScreen ? Png(400, 300, (50, 50)) : Png(400, 300);
        // A miss goes to NextStepCodeFalse, or fails when that is null. A hit goes to
        // NextStepCodeTrue and skips b. PositionNotFound makes a miss succeed on the first
        // capture. A missing image lets the verify step succeed and fall through to b and c.
        var script = Script("s1000", Step("a", action, s =>
            {
                (s.ExpectedResult, s.NextStepCodeTrue, s.NextStepCodeFalse) = (expected, nextTrue, nextFalse);
                (s.IsRepeatable, s.MaxRepeatTime) = (true, 2);
            }),
            Step("b", StepActions.LeftClickToPosition), Step("c", StepActions.RightClickToPosition));

        await Run(Bot(), script);

        Assert.Equal(status, Record.Status.ToString());
        // Only the verb of each mouse call is compared, as the found point differs from row to
        // row.
        Assert.Equal(clicks, string.Join(" ", _mouse.Calls.Select(c => c.Split(' ')[0])));
        Assert.Equal(captures, _screen.Captures);
        if (status == "Fail")
            Assert.Equal("Step 1 (a) Find Image: Not found IMAGE mark.png (similarity 0)", Record.Message);
    }

    [AvaloniaTheory]
    [InlineData(true, "Success")]
    [InlineData(false, "Fail")]
    public async Task RequestAPI_and_EmailToSelf_reach_the_service_and_a_later_step_types_the_answer(bool signedIn, string status)
    {
        // Both rows type the API answer, and the sign-in decides only the final status.
        if (signedIn)
            await SignIn();
        var script = Script("s1000", Step("api", StepActions.RequestAPI, s => s.RequestAPIEndPoint = _server.UpdateUrl),
            Step("type", StepActions.FillText, s => (s.InputDataType, s.StepCodeInputData) = (StepInputDataType.FromPreviousStep, "api")),
            Step("mail", StepActions.EmailToSelf, s => (s.EmailSubject, s.EmailBody) = ("Done", "Scenario done")));

        await Run(Bot(), script);

        Assert.Contains(ServerFixture.LatestVersion, Assert.Single(_keyboard.Calls));
        Assert.Equal(status, Record.Status.ToString());
    }

    [AvaloniaTheory]
    [InlineData("s2000", "Success", "")]
    [InlineData("s9999", "Fail", "Step 1 (exec) Execute Script: Script not found s9999")]
    public async Task ExecScript_runs_the_other_script_within_the_run(string extendScriptId, string status, string message)
    {
        // The step is kept so the jump can be retargeted after the first run.
        var goTo = Step("again", StepActions.GoToStepCode, s => s.ConfigData = "end");
        // The jump to end skips the right click, so the only key call is Ctrl+C, recorded as its
        // parts.
        Script("s2000", Step("keys", StepActions.PressAKey, s => s.ConfigData = "Ctrl+C"), goTo, Step("skipped", StepActions.RightClickToPosition), Step("end", StepActions.None));
        var script = Script("s1000", Step("exec", StepActions.ExecScript, s => s.ExtendScriptID = extendScriptId), Step("click", StepActions.LeftClickToPosition));

        await Run(Bot(), script);

        Assert.Equal(status, Record.Status.ToString());
        Assert.Equal(status == "Success" ? ["press Ctrl,C"] : [], _keyboard.Calls);
        // Once the other script ends, the rest of s1000 runs: its left click lands at 0,0, as it
        // has no input.
        Assert.Equal(status == "Success" ? ["left 0,0"] : [], _mouse.Calls);
        if (message != "")
            Assert.Equal(message, Record.Message);
        else
        {
            // An unknown step code fails the run, and the message numbers the step within s2000,
            // not s1000.
            goTo.ConfigData = "nope";
            await Run(Bot(), script);
            Assert.Equal("Step 2 (again) Go to Step (Code): Go to step nope", Record.Message);
        }
    }

    [AvaloniaFact]
    public async Task Stop_ends_a_repeating_run_as_cancel()
    {
        // User type 10 lifts the free plan's 50-step cap, which a repeating run could otherwise
        // reach.
        GlobalUserData.UserType = 10;
        var script = Script("s1000", Step("wait", StepActions.StopInTime, s => s.ConfigData = "20"));
        // The steps start over after the last one, so the run goes on until Stop.
        script.IsRepeatSteps = true;
        var bot = Bot();
        var changes = new List<bool>();
        bot.IsRunningChanged += (_, _) => changes.Add(bot.IsRunning);

        var run = bot.ExecuteScript(script);
        // This leaves time for several rounds of the wait step before stopping.
        await Task.Delay(300);
        bot.Stop();
        await run;
        await SavesDone();

        // IsRunningChanged fires once on start and once on stop.
        Assert.Equal([true, false], changes);
        Assert.Equal(ScriptExecuteResultStatus.Cancel, Record.Status);
        Assert.Equal("Process stopped by user.", Record.Message);
        // More than three executed steps shows that the single step was repeated.
        Assert.True(Record.TotalStepExecute > 3);
    }

    [AvaloniaTheory]
    [InlineData(0, "Fail", 50)]
    [InlineData(10, "Success", 60)]
    public async Task The_free_plan_executes_at_most_50_steps(int userType, string status, int executed)
    {
        GlobalUserData.UserType = userType;
        // These are 60 steps that do nothing, ten over the free cap.
        var script = Script("s1000", [.. Enumerable.Range(0, 60).Select(i => Step($"step{i}", StepActions.None))]);

        await Run(Bot(), script);

        Assert.Equal(status, Record.Status.ToString());
        // A free user stops after step 50 and fails, while a paid one runs all 60.
        Assert.Equal(executed, Record.TotalStepExecute);
        if (status == "Fail")
            Assert.Equal("Free plan limits script execution to 50 steps", Record.Message);
    }

    [AvaloniaFact]
    public async Task The_run_record_keeps_the_outcome_the_log_and_the_screenshots()
    {
        await SignIn();
        // With history on, the run gets a folder holding a log and the step screenshots.
        GlobalUserData.SaveHistory = true;
        _screen.Png = Png(400, 300, (120, 80));
        var earlier = Script("s0001", Step("none", StepActions.None));
        // This scenario ran a day earlier. After the run, the scenario just run must come first in
        // the list.
        earlier.LastExecuteTime = DateTime.UtcNow.AddDays(-1).Ticks;
        var script = Script("s1000", Step("find", StepActions.FindImage),
            Step("click", StepActions.LeftClickToPosition, s => (s.InputDataType, s.StepCodeInputData) = (StepInputDataType.FromPreviousStep, "find")));

        // The real Linux mouse fails here, so step 2 ends the run after step 1 has matched.
        await Run(Bot(new LinuxMouseService()), script);

        var record = Record;
        Assert.Equal(ScriptExecuteResultStatus.Fail, record.Status);
        Assert.Equal("Step 2 (click) Left Click: Operation is not supported on this platform.", record.Message);
        Assert.Equal((2, 2), (record.TotalStepExecute, record.TotalStep));
        // The totals are derived: the time from the two stamps and the size from the folder's
        // files.
        Assert.Equal(record.FinalAt - record.StartAt, record.TotalTimeExecute);
        Assert.Equal(new DirectoryInfo(record.FolderPath).GetFiles().Sum(f => f.Length), record.SizeInBytes);
        // The screenshot's name ends with the step code.
        Assert.Single(Directory.GetFiles(record.FolderPath, "*_find.png"));
        var log = File.ReadAllText(Path.Combine(record.FolderPath, QBot.LogFileName));
        Assert.Contains("Found IMAGE at 120,80", log);
        Assert.Contains("Left Click At 120,80", log);
        Assert.Contains("Fail: Step 2 (click) Left Click: Operation is not supported on this platform.", log);
        Assert.Equal(record.FinalAt, script.LastExecuteTime);
        // The script object itself moves to the front, and no copy takes its place.
        Assert.Same(script, GlobalUserData.scripts[0]);
        // The saved list matches the in-memory record on id, status and message.
        var saved = await ResourceFileHelper.ReadJsonFromFile<List<QScriptExecuteResult>>(GlobalUserData.userID + "_results.json");
        Assert.Equal((record.ID, ScriptExecuteResultStatus.Fail, record.Message), (saved[0].ID, saved[0].Status, saved[0].Message));
    }

    [AvaloniaTheory]
    [InlineData(StepActions.RecognizeTextFromImage, "42", ExpectedResult.GreaterThan, "40", "Success")]
    [InlineData(StepActions.RecognizeTextFromImage, "42", ExpectedResult.LessThan, "40", "Fail")]
    [InlineData(StepActions.RecognizeTextFromImage, "total", ExpectedResult.GreaterThan, "1", "Fail")]
    [InlineData(StepActions.RecognizeTextFromImage, " ok ", ExpectedResult.Equals, "ok", "Success")]
    [InlineData(StepActions.RecognizeTextFromImage, "hello world", ExpectedResult.Contains, "lo w", "Success")]
    [InlineData(StepActions.FindPositionOfTheText, "QClick", ExpectedResult.None, "click", "Success")]
    [InlineData(StepActions.FindPositionOfTheText, "QClick", ExpectedResult.None, "other", "Fail")]
    public async Task Text_steps_read_the_drag_box_and_compare(StepActions action, string text, ExpectedResult expected, string value, string status)
    {
        _screen.Png = Png(400, 300);
        // The fake OCR returns the given text and records the size of the image it receives.
        var images = new FakeOcr(text);
        // The box 100,50-300,150 gives a 200x100 crop, so a word at (10, 5) in it is at (110, 55)
        // on screen.
        var script = Script("s1000", Step("ocr", action, s =>
            (s.ExpectedResult, s.ValueForCompare, s.DragLeft, s.DragTop, s.DragRight, s.DragBot) = (expected, value, 100, 50, 300, 150)));

        await Run(Bot(images: images), script);

        // Numbers compare as numbers, and text that is no number fails the comparison. Equals
        // ignores surrounding spaces. Word search finds "click" in "QClick" regardless of case.
        Assert.Equal(status, Record.Status.ToString());
        Assert.Equal((200, 100), images.Size);
        if (action == StepActions.FindPositionOfTheText && status == "Success")
            Assert.Equal(JsonConvert.SerializeObject(new Position { x = 110, y = 55 }), script.Steps[0].ResultData);
    }

    private sealed class FakeMouse : IMouseService
    {
        public List<string> Calls { get; } = [];
        public void LeftClick(int x, int y) => Calls.Add($"left {x},{y}");
        public void RightClick(int x, int y) => Calls.Add($"right {x},{y}");
        public void MiddleClick(int x, int y) => Calls.Add($"middle {x},{y}");
        public void HoverTo(int x, int y) => Calls.Add($"hover {x},{y}");
        public void ScrollUp(int x) => Calls.Add($"up {x}");
        public void ScrollDown(int x) => Calls.Add($"down {x}");
        public void Drag(int x1, int y1, int x2, int y2) => Calls.Add($"drag {x1},{y1} {x2},{y2}");
        /// <summary>
        /// The cursor is always reported at the origin.
        /// </summary>
        public (int X, int Y) GetCurrentCursor() => (0, 0);
    }

    private sealed class FakeKeyboard : IKeyboardService
    {
        public List<string> Calls { get; } = [];
        public void PressKeys(List<string> keys) => Calls.Add($"press {string.Join(",", keys)}");
        public void PutKey(List<string> keys) => Calls.Add($"put {string.Join(",", keys)}");
        public void FillText(string text) => Calls.Add($"fill {text}");
        public void HoldKey(string key) => Calls.Add($"hold {key}");
        public void ReleaseKey(string key) => Calls.Add($"release {key}");
    }

    private sealed class FakeScreen : IScreenCaptureService
    {
        public byte[] Png { get; set; } = [];
        public int Captures { get; private set; }

        /// <summary>
        /// This ignores the requested size and returns the PNG set by the test, counting each call.
        /// </summary>
        public byte[] Capture(int width, int height)
        {
            Captures++;
            return Png;
        }
    }

    /// <summary>
    /// OCR that cannot run here: the text given, the word at (10, 5) of the image it gets.
    /// </summary>
    private sealed class FakeOcr(string text) : ImageProcessService, IImageProcessService
    {
        public (int Width, int Height) Size { get; private set; }

        /// <summary>
        /// Listing IImageProcessService again on this class maps the interface to these new
        /// methods, so calls through it skip the base OCR.
        /// </summary>
        public new Task<string> RecognizeTextFromImage(byte[] imageBytes, bool preferNumber)
        {
            Size = SizeOf(imageBytes);
            return Task.FromResult(text);
        }

        public new Task<List<(string Text, Position Position)>> RecognizeWordsFromImage(byte[] imageBytes)
        {
            Size = SizeOf(imageBytes);
            return Task.FromResult(new List<(string Text, Position Position)> { (text, new Position { x = 10, y = 5 }) });
        }

        private static (int, int) SizeOf(byte[] png)
        {
            using var bitmap = SKBitmap.Decode(png);
            return (bitmap.Width, bitmap.Height);
        }
    }
}
