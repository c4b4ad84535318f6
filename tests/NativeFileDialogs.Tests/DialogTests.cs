// Drives the real zenity dialogs through libnfd (stubs/nfd) and the generated bindings: each test
// shows a dialog on a worker thread, answers it with xdotool and checks what the binding returns.
// Needs a display (run under xvfb-run), zenity and xdotool.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using NativeFileDialogs.AutoGen;
using Xunit;

public unsafe class DialogTests : IDisposable
{
    delegate Result PathDialog(sbyte** outPath);
    delegate Result SetDialog(IntPtr* outPaths);

    /// <summary>
    /// An unset handle type with a zero handle opens the dialogs with no parent window.
    /// </summary>
    static readonly WindowHandle NoParent = new WindowHandle { Type = (ulong) WINDOW_HANDLE_TYPE.WINDOW_HANDLE_TYPE_UNSET, Handle = IntPtr.Zero };
    /// <summary>
    /// Each test gets its own temporary folder, which Dispose deletes with its contents.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("nfd-").FullName;
    string zenityCommandLine;

    /// <summary>
    /// xUnit makes a new instance for each test, so Init and Quit pair around every test.
    /// </summary>
    public DialogTests() => Assert.Equal(Result.Okay, nfd.Init());

    public void Dispose()
    {
        nfd.Quit();
        Directory.Delete(dir, true);
    }

    static string Xdotool(params string[] args)
    {
        using var process = Process.Start(new ProcessStartInfo("xdotool", args) { RedirectStandardOutput = true });
        // Reading output asynchronously before waiting keeps a full pipe from stalling xdotool.
        var output = process.StandardOutput.ReadToEndAsync();
        // A hung xdotool is killed after 30 seconds, so the test fails instead of hanging.
        if (!process.WaitForExit(30_000))
            process.Kill();
        Assert.True(process.ExitCode == 0, "xdotool " + string.Join(' ', args) + " failed");
        return output.Result.Trim();
    }

    // Shows the dialog, waits for its zenity window, then sends each xdotool command to it.
    Result Answer(Func<Result> dialog, params string[] commands)
    {
        // The dialog call blocks until it closes, so it runs on a worker thread while this thread
        // answers it.
        var shown = Task.Run(dialog);
        // --sync waits until a visible zenity window exists; only the first match is used.
        var window = Xdotool("search", "--sync", "--onlyvisible", "--class", "zenity").Split('\n')[0];
        // cmdline separates arguments with NUL. Replacing each NUL with a space makes every
        // argument end in a space, which the filter and filename checks rely on.
        zenityCommandLine = File.ReadAllText($"/proc/{Xdotool("getwindowpid", window)}/cmdline").Replace('\0', ' ');
        Thread.Sleep(1500);
        foreach (var command in commands)
            Xdotool(new[] { "windowfocus", "--sync", window }.Concat(command.Split(' ')).ToArray());
        Assert.True(shown.Wait(TimeSpan.FromSeconds(30)), "the dialog did not close");
        return shown.Result;
    }

    (Result, string) ShowPath(PathDialog dialog, params string[] commands)
    {
        string path = null;
        var result = Answer(() =>
        {
            sbyte* outPath;
            var result = dialog(&outPath);
            // Only Okay gives a path to read and free; Cancel leaves path null.
            if (result == Result.Okay)
            {
                path = Marshal.PtrToStringUTF8((IntPtr) outPath);
                nfd.FreePath(outPath);
            }
            return result;
        }, commands);
        return (result, path);
    }

    IntPtr ShowSet(SetDialog dialog, params string[] commands)
    {
        var set = IntPtr.Zero;
        // set is written on the worker thread. Answer waits for that task, so set is filled before
        // it is returned.
        Assert.Equal(Result.Okay, Answer(() => { IntPtr outPaths; var result = dialog(&outPaths); set = outPaths; return result; }, commands));
        return set;
    }

    static string[] Enumerate(IntPtr set)
    {
        using var enumerator = new PathSetEnumerator();
        Assert.Equal(Result.Okay, nfd.PathSetGetEnum(set, enumerator));
        var paths = new System.Collections.Generic.List<string>();
        sbyte* path;
        // Anything other than Okay, or a null path, ends the enumeration.
        while (nfd.PathSetEnumeratorNext(enumerator, &path) == Result.Okay && path != null)
        {
            paths.Add(Marshal.PtrToStringUTF8((IntPtr) path));
            nfd.PathSetFreePath(path);
        }
        nfd.PathSetFreeEnum(enumerator);
        return paths.ToArray();
    }

    string Make(string name, bool folder = false)
    {
        var path = Path.Combine(dir, name);
        if (folder)
            Directory.CreateDirectory(path);
        else
            File.WriteAllText(path, "");
        return path;
    }

    [Fact]
    public void OpenReturnsTheTypedPathAndHandsFilterAndFolderToTheDialog()
    {
        var chosen = Make("b.jpg");
        using var filter = new FilterItem { Name = "Images", Spec = "png,jpg" };
        // Spec "png,jpg" is expected to reach zenity as "Images | *.png *.jpg".
        using var args = new OpenDialogArgs { FilterList = filter, FilterCount = 1, DefaultPath = dir, ParentWindow = NoParent };

        var (result, path) = ShowPath(outPath => nfd.OpenDialogWith(outPath, args), "type --delay 20 " + chosen, "key Return");

        Assert.Equal((Result.Okay, chosen), (result, path));
        Assert.Contains("--file-filter=Images | *.png *.jpg ", zenityCommandLine);
        // The default folder reaches zenity with a trailing slash.
        Assert.Contains($"--filename={dir}/ ", zenityCommandLine);
    }

    [Fact]
    public void OpenSeveralReadsTheSameSetByIndexAndByEnumerator()
    {
        string[] expected = { Make("a.png"), Make("b.png") };
        using var args = new OpenDialogArgs { FilterList = null, FilterCount = 0, DefaultPath = dir, ParentWindow = NoParent };

        // ctrl+a selects both files in the folder.
        var set = ShowSet(outPaths => nfd.OpenDialogMultipleWith(outPaths, args), "key ctrl+a", "key Return");
        uint count;
        Assert.Equal(Result.Okay, nfd.__Internal.PathSetGetCount(set, &count));
        var byIndex = new string[count];
        for (uint i = 0; i < count; i++)
        {
            sbyte* path;
            Assert.Equal(Result.Okay, nfd.PathSetGetPath(set, i, &path));
            byIndex[i] = Marshal.PtrToStringUTF8((IntPtr) path);
            nfd.PathSetFreePath(path);
        }
        sbyte* beyond;
        // An index equal to count is one past the end and must give Error.
        var outOfRange = nfd.PathSetGetPath(set, count, &beyond);
        // The error text is read straight after the failing call, before any other nfd call.
        var error = nfd.GetError();
        var enumerated = Enumerate(set);
        nfd.PathSetFree(set);

        Assert.Equal(expected, byIndex);
        Assert.Equal(expected, enumerated);
        Assert.Equal(Result.Error, outOfRange);
        Assert.Contains("out of range", error);
    }

    [Fact]
    public void SaveReturnsTheDefaultFolderAndName()
    {
        using var args = new SaveDialogArgs { FilterList = null, FilterCount = 0, DefaultPath = dir, DefaultName = "out.png", ParentWindow = NoParent };

        // Return accepts the prefilled name, so the result is the default folder joined with the
        // default name.
        var (result, path) = ShowPath(outPath => nfd.SaveDialogWith(outPath, args), "key Return");

        Assert.Equal((Result.Okay, Path.Combine(dir, "out.png")), (result, path));
    }

    [Fact]
    public void PickFolderReturnsTheTypedFolder()
    {
        var chosen = Make("sub", folder: true);
        using var args = new PickFolderArgs { DefaultPath = dir, ParentWindow = NoParent };

        var (result, path) = ShowPath(outPath => nfd.PickFolderWith(outPath, args), "type --delay 20 " + chosen, "key Return");

        Assert.Equal((Result.Okay, chosen), (result, path));
    }

    [Fact]
    public void PickSeveralFoldersReturnsEachSelectedFolder()
    {
        string[] expected = { Make("one", folder: true), Make("two", folder: true) };

        var set = ShowSet(outPaths => nfd.PickFolderMultiple(outPaths, dir), "key ctrl+a", "key Return");
        var enumerated = Enumerate(set);
        nfd.PathSetFree(set);

        Assert.Equal(expected, enumerated);
    }

    [Fact]
    public void EscapeCancelsTheDialog()
    {
        var (result, path) = ShowPath(outPath => nfd.OpenDialogWith(outPath, null), "key Escape");

        Assert.Equal((Result.Cancel, null), (result, path));
    }

    [DllImport("libc", EntryPoint = "setenv")]
    static extern int SetNativeEnvironmentVariable(string name, string value, int overwrite);

    [Fact]
    public void ADialogThatCannotStartIsAnErrorWithItsReason()
    {
        var path = Environment.GetEnvironmentVariable("PATH");
        // setenv changes the process environment that native code reads, which
        // Environment.SetEnvironmentVariable does not do on Unix. PATH then holds only the
        // temporary folder, which has no zenity.
        SetNativeEnvironmentVariable("PATH", dir, 1);
        sbyte* outPath;
        var result = nfd.OpenDialogWith(&outPath, null);
        var error = nfd.GetError();
        // PATH is restored before any assert can throw.
        SetNativeEnvironmentVariable("PATH", path, 1);
        nfd.ClearError();

        Assert.Equal(Result.Error, result);
        Assert.Contains("zenity could not be run", error);
        // ClearError must leave no error behind.
        Assert.Null(nfd.GetError());
    }
}
