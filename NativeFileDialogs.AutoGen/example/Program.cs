// Example: shows each dialog of the nfd bindings in turn and prints what it returns.
using System;
using System.Runtime.InteropServices;
using NativeFileDialogs.AutoGen;

static unsafe class Program
{
    static int Main(string[] args)
    {
        // Every dialog call below needs a successful Init. If Init fails, nothing else runs and
        // the exit code is 1.
        if (nfd.Init() != Result.Okay)
        {
            Console.WriteLine("Init: Error " + nfd.GetError());
            return 1;
        }
        var folder = args.Length > 0 ? args[0] : Environment.CurrentDirectory;
        sbyte* path;
        IntPtr set;

        using (var filter = new FilterItem { Name = "Images", Spec = "png,jpg" })
        using (var noParent = new WindowHandle { Type = (ulong) WINDOW_HANDLE_TYPE.WINDOW_HANDLE_TYPE_UNSET, Handle = IntPtr.Zero })
        using (var open = new OpenDialogArgs { FilterList = filter, FilterCount = 1, DefaultPath = folder, ParentWindow = noParent })
        {
            // path and set are reused by every dialog. Each Print* call frees what it received
            // before the next call overwrites the pointer.
            PrintPath("Open", nfd.OpenDialogWith(&path, open), path);

            PrintSet("Open several", nfd.OpenDialogMultipleWith(&set, open), set);

            using (var save = new SaveDialogArgs { FilterList = filter, FilterCount = 1, DefaultPath = folder, DefaultName = "untitled.png", ParentWindow = noParent })
                PrintPath("Save", nfd.SaveDialogWith(&path, save), path);

            using (var pick = new PickFolderArgs { DefaultPath = folder, ParentWindow = noParent })
            {
                PrintPath("Pick folder", nfd.PickFolderWith(&path, pick), path);
                PrintSet("Pick folders", nfd.PickFolderMultipleWith(&set, pick), set);
            }
        }
        // Quit comes after every path and set has been freed inside PrintPath and PrintSet.
        nfd.Quit();
        return 0;
    }

    static bool PrintResult(string what, Result result)
    {
        if (result == Result.Cancel)
            Console.WriteLine($"{what}: Cancel");
        else if (result == Result.Error)
            Console.WriteLine($"{what}: Error {nfd.GetError()}");
        // Only Okay means the out pointer holds something to free. For Cancel and Error the
        // callers return without freeing.
        return result == Result.Okay;
    }

    static void PrintPath(string what, Result result, sbyte* path)
    {
        if (!PrintResult(what, result))
            return;
        // The text is copied into a managed string before the native buffer is released.
        Console.WriteLine($"{what}: {Marshal.PtrToStringUTF8((IntPtr) path)}");
        nfd.FreePath(path);
    }

    // Reads the set once by index (count through nfd.__Internal.PathSetGetCount) and once with
    // the enumerator, then frees it.
    static void PrintSet(string what, Result result, IntPtr set)
    {
        if (!PrintResult(what, result))
            return;
        uint count;
        nfd.__Internal.PathSetGetCount(set, &count);
        sbyte* path;
        for (uint i = 0; i < count; i++)
        {
            if (!PrintResult($"{what} [{i}]", nfd.PathSetGetPath(set, i, &path)))
                continue;
            var text = Marshal.PtrToStringUTF8((IntPtr) path);
            Console.WriteLine($"{what} [{i}]: {text}");
            nfd.PathSetFreePath(path);
        }
        using (var enumerator = new PathSetEnumerator())
        {
            if (PrintResult($"{what} (enumerator)", nfd.PathSetGetEnum(set, enumerator)))
            {
                // The loop ends on an error result or when the enumerator hands back a null path,
                // which marks the end of the set.
                while (PrintResult($"{what} (enumerator)", nfd.PathSetEnumeratorNext(enumerator, &path)) && path != null)
                {
                    var text = Marshal.PtrToStringUTF8((IntPtr) path);
                    Console.WriteLine($"{what} (enumerator): {text}");
                    nfd.PathSetFreePath(path);
                }
                // The enumerator is freed only when PathSetGetEnum succeeded.
                nfd.PathSetFreeEnum(enumerator);
            }
        }
        // The set is freed after both passes. Each path read from it was released on its own with
        // PathSetFreePath.
        nfd.PathSetFree(set);
    }
}
