using QClick.Services.ScriptServices;
using SukiUI.Toasts;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using QClick.Enums;
using QClick.Globals;
using QClick.Models;
using QClick.Services.LanguageServices;
using SkiaSharp;
using SukiUI.Controls;
using SukiUI.Demo.Features.ControlsLibrary;
using SukiUI.Dialogs;
using SukiUI.Models;
using Xunit;

namespace QClick.Tests;

/// <summary>
/// The Scenarios page: scenarios and steps kept through GlobalUserData, export/import and the
/// free plan's limit.
/// </summary>
public class ScenariosTests
{
    public ScenariosTests()
    {
        // Each test starts from a reset app as the free user user1.
        TestApp.Reset();
        GlobalUserData.userID = "user1";
        GlobalUserData.UserType = 0;
    }

    private static (CollectionsViewModel Page, CollectionsView View, Window Window) OpenPage()
    {
        // The bot is null, as nothing here runs a scenario.
        var page = new CollectionsViewModel(null, new LanguageService(), new SukiDialogManager(),
            new ScriptService(new QClickApiService("http://127.0.0.1:9/"), new FileService(), null, new LanguageService(), new SukiToastManager()));
        var view = new CollectionsView { DataContext = page };
        var window = TestApp.Show(view);
        // This lets bindings and layout run before the test reads the view.
        Dispatcher.UIThread.RunJobs();
        return (page, view, window);
    }

    /// <summary>
    /// Lets the view's edits reach the model and their saves finish (a test ends with it too, so
    /// that no save holds the file lock when its dispatcher goes).
    /// </summary>
    private static async Task Settle()
    {
        for (var i = 0; i < 10; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
    }

    private static bool ShowsText(Window window, string text)
    {
        Dispatcher.UIThread.RunJobs();
        return window.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == text);
    }

    private static void PutImage(QScript script, string name, int width, int height)
    {
        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(SKColors.SteelBlue);
        Directory.CreateDirectory(Path.GetDirectoryName(script.SavePath)!);
        File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(script.SavePath)!, name), bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
    }

    /// <summary>
    /// Runs an entry of a card's menu in the list, as a right click on the card would.
    /// </summary>
    private static async Task UseMenu(CollectionsView view, string list, object item, string entry)
    {
        Dispatcher.UIThread.RunJobs();
        // The card inside the list item carries the context menu.
        var card = view.FindControl<ListBox>(list)!.ContainerFromItem(item)!.GetVisualDescendants().OfType<GlassCard>().First();
        card.ContextMenu!.Open(card);
        Dispatcher.UIThread.RunJobs();
        // Entries are found by their header text, so renaming an entry breaks this lookup.
        var menuItem = card.ContextMenu.Items.OfType<MenuItem>().Single(m => (string)m.Header! == entry);
        await ((IAsyncRelayCommand)menuItem.Command!).ExecuteAsync(menuItem.CommandParameter);
        card.ContextMenu.Close();
    }

    /// <summary>
    /// Pointer input on the window needs canvas points translated into window coordinates.
    /// </summary>
    private static Point OnCanvas(Window window, double x, double y) =>
        window.FindControl<Canvas>("DrawingCanvas")!.TranslatePoint(new Point(x, y), window)!.Value;

    [AvaloniaFact]
    public async Task A_user_builds_a_scenario_and_finds_all_of_it_after_a_restart()
    {
        var (page, view, window) = OpenPage();

        await page.AddNewScriptCommand.ExecuteAsync(null);
        var script = page.SelectedScripts!;
        // New ids are s followed by four digits, and the reference id is a GUID.
        Assert.Matches("^s[0-9]{4}$", script.Id);
        Assert.True(Guid.TryParse(script.ReferenceId, out _));
        Assert.Equal("New Scenario", script.Title);
        Assert.True(script.IsSynced);
        page.StartEditTitleCommand.Execute(null);
        // A slash in the title becomes an underscore in the file name, while the title itself
        // keeps the slash.
        view.FindControl<TextBox>("TitleBox")!.Text = "Login/flow";
        await page.EndEditTitleCommand.ExecuteAsync(null);
        Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(script.SavePath)!, "Login_flow.qs")));
        Assert.True(File.Exists(script.SavePath));
        // Ending the edit again with the same title still leaves a single file.
        await page.EndEditTitleCommand.ExecuteAsync(null);
        Assert.Equal(["Login_flow.qs"], Directory.GetFiles(Path.GetDirectoryName(script.SavePath)!, "*.qs").Select(Path.GetFileName));
        // A save that fails (a folder stands where the file goes) is told and tried again at the next save.
        File.Delete(script.SavePath);
        // A folder standing where the file goes makes the next save fail.
        Directory.CreateDirectory(script.SavePath);
        view.FindControl<TextBox>("DescriptionBox")!.Text = "signs in";
        await Settle();
        // The failure is shown together with the path.
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text?.Contains(script.SavePath) == true);
        Directory.Delete(script.SavePath);
        // The next save writes the file, description included.
        await GlobalUserData.UpdateUserData();
        Assert.Contains("signs in", File.ReadAllText(script.SavePath));

        // Steps: two added, the first typed in, duplicated, the copy multiplied, moved and one deleted.
        await page.AddNewStepCommand.ExecuteAsync(null);
        await page.AddNewStepCommand.ExecuteAsync(null);
        var typing = script.Steps[0];
        Assert.Matches("^step[0-9]{5}$", typing.Code);
        page.SelectedStep = typing;
        Dispatcher.UIThread.RunJobs();
        // The index equals the enum value, as the action list follows the enum's order.
        view.FindControl<ComboBox>("ActionBox")!.SelectedIndex = (int)StepActions.FillText;
        view.FindControl<TextBox>("ConfigDataBox")!.Text = "hello";
        view.FindControl<NumericUpDown>("DelayBeforeBox")!.Value = 250;
        await Settle();
        await UseMenu(view, "StepList", typing, "Duplicate This Step");
        var copy = script.Steps[1];
        await UseMenu(view, "StepList", copy, "Multiply This Step x5");
        // 2 steps + 1 duplicate + 4 more from multiplying the copy = 7. Six of them carry "hello",
        // and all their codes differ.
        Assert.Equal(7, script.Steps.Count);
        Assert.Equal(6, script.Steps.Count(s => s.ConfigData == "hello"));
        Assert.Equal(7, script.Steps.Select(s => s.Code).Distinct().Count());
        await UseMenu(view, "StepList", typing, "Move Step Down");
        await UseMenu(view, "StepList", script.Steps[6], "Move Step Up");
        await UseMenu(view, "StepList", script.Steps[2], "Delete This Step");
        // The moves and the delete renumber StepIndex to 1-6.
        Assert.Equal(Enumerable.Range(1, 6), script.Steps.Select(s => s.StepIndex));
        var order = script.Steps.Select(s => s.Code).ToList();
        // Moving typing down put the copy first.
        Assert.Equal(copy.Code, order[0]);
        Assert.Equal(typing.Code, order[1]);

        // An image step: its image put in the resources folder, then its click offset and box.
        var find = script.Steps[^1];
        // The images go into the script's own folder, the one ConfigData names by ReferenceId.
        PutImage(script, "btn.png", 200, 100);
        PutImage(script, "btn_bg.png", 400, 300);
        page.SelectedStep = find;
        Dispatcher.UIThread.RunJobs();
        view.FindControl<ComboBox>("ActionBox")!.SelectedIndex = (int)StepActions.FindImage;
        find.ConfigData = JsonConvert.SerializeObject(new ImageData { Folders = script.ReferenceId, Path = "btn.png", PathBG = "btn_bg.png" });
        view.FindControl<NumericUpDown>("SimilarityBox")!.Value = 85;
        await Settle();
        Assert.NotNull(find.ConfigDataIMG);
        var picking = page.ChooseClickOffsetCommand.ExecuteAsync(window);
        Dispatcher.UIThread.RunJobs();
        var clickWindow = window.OwnedWindows.OfType<ImageClickManagerWindow>().Single();
        // The image's origin is at canvas (300, 350), so a click at 337,371 becomes offset 37,21.
        clickWindow.MouseDown(OnCanvas(clickWindow, 300 + 37, 350 + 21), MouseButton.Left);
        await picking;
        picking = page.ChooseDragBoxCommand.ExecuteAsync(window);
        Dispatcher.UIThread.RunJobs();
        var dragWindow = window.OwnedWindows.OfType<ImageDragManagerWindow>().Single();
        // Down at 10,20 and up at 90,60 give the box 10,20,90,60. The move in between changes
        // nothing that is saved.
        dragWindow.MouseDown(OnCanvas(dragWindow, 300 + 10, 350 + 20), MouseButton.Left);
        dragWindow.MouseMove(OnCanvas(dragWindow, 300 + 50, 350 + 40));
        dragWindow.MouseUp(OnCanvas(dragWindow, 300 + 90, 350 + 60), MouseButton.Left);
        await picking;

        // A click step reads the image step's result.
        var click = script.Steps[0];
        page.SelectedStep = click;
        Dispatcher.UIThread.RunJobs();
        view.FindControl<ComboBox>("ActionBox")!.SelectedIndex = (int)StepActions.LeftClickToPosition;
        view.FindControl<ComboBox>("DataTypeBox")!.SelectedIndex = (int)StepInputDataType.FromPreviousStep;
        await Settle();
        picking = page.ChooseInputStepCommand.ExecuteAsync(window);
        // The step chooser is already open here, and choosing a step completes the command.
        var chooser = window.OwnedWindows.OfType<DialogChooseStep>().Single();
        chooser.FindControl<ListBox>("StepListBox")!.SelectedItem = find;
        await picking;
        Assert.Same(find, click.StepInputData);
        Assert.NotNull(click.CacheStepCodeInputData);

        // A restart: the page made at the start shows what sign-in loads.
        await Settle();
        // Clearing and loading again acts as a restart, and the page shows what GlobalUserData
        // loads.
        GlobalUserData.ClearScripts();
        await GlobalUserData.LoadUserData();
        var loaded = Assert.Single(page.Scripts);
        Assert.Equal(("Login/flow", "signs in"), (loaded.Title, loaded.Description));
        Assert.Equal(order, loaded.Steps.Select(s => s.Code));
        var loadedFind = loaded.Steps[^1];
        Assert.Equal((StepActions.FindImage, 85, 37, 21), (loadedFind.StepAction, loadedFind.ConfidentCompareImage, loadedFind.PaddingLeft, loadedFind.PaddingTop));
        Assert.Equal((10, 20, 90, 60), (loadedFind.DragLeft, loadedFind.DragTop, loadedFind.DragRight, loadedFind.DragBot));
        Assert.NotNull(loadedFind.ConfigDataIMG);
        var loadedTyping = loaded.Steps[1];
        Assert.Equal((StepActions.FillText, "hello", 250, true), (loadedTyping.StepAction, loadedTyping.ConfigData, loadedTyping.DelayBeforeExecute, loadedTyping.StepIsEnable));
        // The click's input is saved as the step code and relinked to the loaded step object.
        Assert.Equal((StepInputDataType.FromPreviousStep, loadedFind.Code), (loaded.Steps[0].InputDataType, loaded.Steps[0].StepCodeInputData));
        Assert.Same(loadedFind, loaded.Steps[0].StepInputData);

        // Renaming a loaded scenario, duplicating and deleting it keep to the saved files too.
        page.SelectedScripts = loaded;
        // With the old file gone, renaming writes a file under the new name and leaves no other
        // .qs.
        File.Delete(loaded.SavePath);
        loaded.Title = "Second name";
        await page.EndEditTitleCommand.ExecuteAsync(null);
        Assert.True(File.Exists(loaded.SavePath));
        Assert.Equal(["Second name.qs"], Directory.GetFiles(Path.GetDirectoryName(loaded.SavePath)!, "*.qs").Select(Path.GetFileName));
        await UseMenu(view, "ScenarioList", loaded, "Duplicate Scenario");
        var duplicate = page.SelectedScripts!;
        // A duplicate gets new ids, and its image step points at its own folder with the images
        // present.
        Assert.NotEqual((loaded.Id, loaded.ReferenceId), (duplicate.Id, duplicate.ReferenceId));
        Assert.NotNull(duplicate.Steps[^1].ConfigDataIMG);
        Assert.Contains(duplicate.ReferenceId, duplicate.Steps[^1].ConfigData);
        await UseMenu(view, "ScenarioList", loaded, "Delete This Scenario");
        // Deleting a scenario removes its folder.
        Assert.False(Directory.Exists(Path.GetDirectoryName(loaded.SavePath)));
        await Settle();
        GlobalUserData.ClearScripts();
        await GlobalUserData.LoadUserData();
        // After a reload only the duplicate remains, carrying the renamed title.
        Assert.Equal(("Second name", duplicate.Id), (Assert.Single(page.Scripts).Title, page.Scripts[0].Id));
        await Settle();
    }

    [AvaloniaFact]
    public async Task An_exported_scenario_comes_back_as_a_new_one_with_its_images()
    {
        var (page, _, _) = OpenPage();
        await page.AddNewScriptCommand.ExecuteAsync(null);
        var script = page.SelectedScripts!;
        await page.AddNewStepCommand.ExecuteAsync(null);
        PutImage(script, "btn.png", 20, 10);
        PutImage(script, "btn_bg.png", 40, 30);
        script.Title = "Exported";
        script.Steps[0].StepAction = StepActions.FindImage;
        script.Steps[0].ConfigData = JsonConvert.SerializeObject(new ImageData { Folders = script.ReferenceId, Path = "btn.png", PathBG = "btn_bg.png" });
        await GlobalUserData.UpdateUserData();
        var file = Path.Combine(TestApp.ConfigHome, "exported.qclick");

        // Export and Import report success as a bool.
        Assert.True(CollectionsViewModel.Export(script, file));
        Assert.True(await page.Import(file));

        var imported = page.SelectedScripts!;
        Assert.Equal(2, page.Scripts.Count);
        Assert.Equal(("Exported", StepActions.FindImage), (imported.Title, imported.Steps[0].StepAction));
        // An import is always a new scenario: it gets new ids, and its images sit under the new
        // reference id.
        Assert.NotEqual((script.Id, script.ReferenceId), (imported.Id, imported.ReferenceId));
        Assert.Equal(imported.ReferenceId, JsonConvert.DeserializeObject<ImageData>(imported.Steps[0].ConfigData!)!.Folders);
        Assert.NotNull(imported.Steps[0].ConfigDataIMG);
        Assert.True(File.Exists(imported.SavePath));

        // A file that is no export, or none at all, is refused and adds nothing.
        var notExported = Path.Combine(TestApp.ConfigHome, "plain.qclick");
        File.WriteAllText(notExported, "not an export");
        Assert.False(await page.Import(notExported));
        Assert.False(await page.Import(Path.Combine(TestApp.ConfigHome, "missing.qclick")));
        Assert.Equal(2, page.Scripts.Count);
        await Settle();
    }

    [AvaloniaTheory]
    [InlineData(0, false)]
    [InlineData(10, true)]
    public async Task The_free_plan_keeps_ten_scenarios(int userType, bool eleventhAdded)
    {
        GlobalUserData.UserType = userType;
        var (page, _, window) = OpenPage();
        for (var i = 0; i < 10; i++)
            await page.AddNewScriptCommand.ExecuteAsync(null);
        var file = Path.Combine(TestApp.ConfigHome, "one.qclick");
        Assert.True(CollectionsViewModel.Export(page.Scripts[0], file));

        await page.AddNewScriptCommand.ExecuteAsync(null);
        // DoubleScript takes the id of the scenario to duplicate.
        await page.DoubleScript.ExecuteAsync(page.Scripts[0].Id);
        Assert.Equal(eleventhAdded, await page.Import(file));

        // On the free plan, the 11th add, the duplicate and the import are all refused at 10,
        // while a paid plan reaches 13.
        Assert.Equal(eleventhAdded ? 13 : 10, page.Scripts.Count);
        Assert.Equal(!eleventhAdded, ShowsText(window, "Free plan is limited to 10 scripts"));
        await Settle();
        GlobalUserData.ClearScripts();
        await GlobalUserData.LoadUserData();
        // The reload gives the same count, so the refusals left no saved scenario behind.
        Assert.Equal(eleventhAdded ? 13 : 10, page.Scripts.Count);
        await Settle();
    }
}
