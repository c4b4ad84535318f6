/*
 * Exposes a native file-dialog library to managed code through P/Invoke. Each native export is
 * declared as an extern inside the nested partial struct __Internal, and a public static method
 * forwards to it. Wrappers that take a generated class pass its native pointer (__Instance), or
 * IntPtr.Zero when the argument is null. Calls return a Result, and on Error the message comes
 * from GetError. Single paths come back as native UTF-8 sbyte pointers that go to a matching free
 * call, while multi-select calls write an opaque path-set handle that is read by index or
 * enumerator and then freed with PathSetFree.
 */
namespace NativeFileDialogs.AutoGen
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// Marked unsafe because the wrappers pass raw sbyte and IntPtr pointers straight through, so
    /// callers need an unsafe context to supply them.
    /// </summary>
    public unsafe class nfd
    {
        public partial struct __Internal
        {
            /// <summary>
            /// SuppressUnmanagedCodeSecurity, used on every extern here, skips the per-call
            /// security stack walk that .NET Framework performs. Cdecl matches the C exports, and a
            /// mismatched convention would corrupt the stack on 32-bit x86.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_FreePathU8")]
            internal static extern void FreePath(sbyte* filePath);
        }

        /// <summary>
        /// Releases a single path that a dialog or folder call wrote to outPath after returning
        /// Okay. Pass that exact pointer once, because the string was allocated by the native
        /// library, not by the GC.
        /// </summary>
        public static void FreePath(sbyte* filePath)
        {
            __Internal.FreePath(filePath);
        }

        public partial struct __Internal
        {
            /// <summary>
            /// Native setup entry point; under the library's contract it must succeed before any
            /// dialog is opened.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_Init")]
            internal static extern global::NativeFileDialogs.AutoGen.Result Init();
        }

        /// <summary>
        /// Returns the native Result unchanged, and on Error GetError holds the reason.
        /// </summary>
        public static global::NativeFileDialogs.AutoGen.Result Init()
        {
            var __ret = __Internal.Init();
            return __ret;
        }

        public partial struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_Quit")]
            internal static extern void Quit();
        }

        /// <summary>
        /// Forwards to the native teardown; call it only after a matching Init, once no more
        /// dialogs will be opened.
        /// </summary>
        public static void Quit()
        {
            __Internal.Quit();
        }

        public partial struct __Internal
        {
            /// <summary>
            /// Filter-list form: filterList points to filterCount contiguous native FilterItem
            /// records, and defaultPath is turned into a UTF-8 buffer by the custom marshaller for
            /// the call.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_OpenDialogU8")]
            internal static extern global::NativeFileDialogs.AutoGen.Result OpenDialog(sbyte** outPath, global::NativeFileDialogs.AutoGen.FilterItem.__Internal* filterList, uint filterCount, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CppSharp.Runtime.UTF8Marshaller))] string defaultPath);
        }

        public partial struct __Internal
        {
            /// <summary>
            /// args is a raw native address, not a managed reference, so the runtime performs no
            /// conversion on it.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_OpenDialogU8_With")]
            internal static extern global::NativeFileDialogs.AutoGen.Result OpenDialogWith(sbyte** outPath, global::System.IntPtr args);
        }

        /// <summary>
        /// Opens a single-file dialog described by args. On Okay, *outPath receives a native UTF-8
        /// string that is later passed to FreePath; on Cancel or Error no path should be read.
        /// </summary>
        public static global::NativeFileDialogs.AutoGen.Result OpenDialogWith(sbyte** outPath, global::NativeFileDialogs.AutoGen.OpenDialogArgs args)
        {
            // A null args becomes IntPtr.Zero instead of throwing, which leaves the native side to
            // handle a missing block; every argument-block wrapper below follows this same
            // pattern.
            var __arg1 = ReferenceEquals(args, null) ? global::System.IntPtr.Zero : args.__Instance;
            var __ret = __Internal.OpenDialogWith(outPath, __arg1);
            return __ret;
        }

        public partial struct __Internal
        {
            /// <summary>
            /// Multi-select counterpart of OpenDialog: it takes the same filter array and UTF-8
            /// default path, but writes an opaque path-set handle to *outPaths instead of a string.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_OpenDialogMultipleU8")]
            internal static extern global::NativeFileDialogs.AutoGen.Result OpenDialogMultiple(global::System.IntPtr* outPaths, global::NativeFileDialogs.AutoGen.FilterItem.__Internal* filterList, uint filterCount, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CppSharp.Runtime.UTF8Marshaller))] string defaultPath);
        }

        public partial struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_OpenDialogMultipleU8_With")]
            internal static extern global::NativeFileDialogs.AutoGen.Result OpenDialogMultipleWith(global::System.IntPtr* outPaths, global::System.IntPtr args);
        }

        /// <summary>
        /// On Okay, *outPaths holds a path-set handle. Read it with PathSetGetCount and
        /// PathSetGetPath, or through an enumerator from PathSetGetEnum, then release it with
        /// PathSetFree. For example, selecting three files gives a count of 3 and valid indexes 0
        /// to 2.
        /// </summary>
        public static global::NativeFileDialogs.AutoGen.Result OpenDialogMultipleWith(global::System.IntPtr* outPaths, global::NativeFileDialogs.AutoGen.OpenDialogArgs args)
        {
            var __arg1 = ReferenceEquals(args, null) ? global::System.IntPtr.Zero : args.__Instance;
            var __ret = __Internal.OpenDialogMultipleWith(outPaths, __arg1);
            return __ret;
        }

        public partial struct __Internal
        {
            /// <summary>
            /// Adds a second UTF-8 string, defaultName, which is marshalled the same way as
            /// defaultPath.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_SaveDialogU8")]
            internal static extern global::NativeFileDialogs.AutoGen.Result SaveDialog(sbyte** outPath, global::NativeFileDialogs.AutoGen.FilterItem.__Internal* filterList, uint filterCount, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CppSharp.Runtime.UTF8Marshaller))] string defaultPath, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CppSharp.Runtime.UTF8Marshaller))] string defaultName);
        }

        public partial struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_SaveDialogU8_With")]
            internal static extern global::NativeFileDialogs.AutoGen.Result SaveDialogWith(sbyte** outPath, global::System.IntPtr args);
        }

        /// <summary>
        /// As with OpenDialogWith, a result path appears in *outPath only when Okay is returned,
        /// and it is released with FreePath.
        /// </summary>
        public static global::NativeFileDialogs.AutoGen.Result SaveDialogWith(sbyte** outPath, global::NativeFileDialogs.AutoGen.SaveDialogArgs args)
        {
            var __arg1 = ReferenceEquals(args, null) ? global::System.IntPtr.Zero : args.__Instance;
            var __ret = __Internal.SaveDialogWith(outPath, __arg1);
            return __ret;
        }

        public partial struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_PickFolderU8")]
            internal static extern global::NativeFileDialogs.AutoGen.Result PickFolder(sbyte** outPath, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CppSharp.Runtime.UTF8Marshaller))] string defaultPath);
        }

        /// <summary>
        /// The marshaller does the UTF-8 encoding, so callers pass an ordinary string and get back
        /// a native path in *outPath to free with FreePath.
        /// </summary>
        public static global::NativeFileDialogs.AutoGen.Result PickFolder(sbyte** outPath, string defaultPath)
        {
            var __ret = __Internal.PickFolder(outPath, defaultPath);
            return __ret;
        }

        public partial struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_PickFolderU8_With")]
            internal static extern global::NativeFileDialogs.AutoGen.Result PickFolderWith(sbyte** outPath, global::System.IntPtr args);
        }

        /// <summary>
        /// Takes a PickFolderArgs block by native address; outPath follows the single-path
        /// ownership rule.
        /// </summary>
        public static global::NativeFileDialogs.AutoGen.Result PickFolderWith(sbyte** outPath, global::NativeFileDialogs.AutoGen.PickFolderArgs args)
        {
            var __arg1 = ReferenceEquals(args, null) ? global::System.IntPtr.Zero : args.__Instance;
            var __ret = __Internal.PickFolderWith(outPath, __arg1);
            return __ret;
        }

        public partial struct __Internal
        {
            /// <summary>
            /// Multi-folder picker that, like OpenDialogMultiple, writes a path-set handle instead
            /// of a single string.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_PickFolderMultipleU8")]
            internal static extern global::NativeFileDialogs.AutoGen.Result PickFolderMultiple(global::System.IntPtr* outPaths, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(CppSharp.Runtime.UTF8Marshaller))] string defaultPath);
        }

        /// <summary>
        /// On Okay, *outPaths must later go to PathSetFree. Each path read from it is freed through
        /// PathSetFreePath, not FreePath.
        /// </summary>
        public static global::NativeFileDialogs.AutoGen.Result PickFolderMultiple(global::System.IntPtr* outPaths, string defaultPath)
        {
            var __ret = __Internal.PickFolderMultiple(outPaths, defaultPath);
            return __ret;
        }

        public partial struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_PickFolderMultipleU8_With")]
            internal static extern global::NativeFileDialogs.AutoGen.Result PickFolderMultipleWith(global::System.IntPtr* outPaths, global::System.IntPtr args);
        }

        /// <summary>
        /// Produces a path-set result with the same ownership rule as PickFolderMultiple.
        /// </summary>
        public static global::NativeFileDialogs.AutoGen.Result PickFolderMultipleWith(global::System.IntPtr* outPaths, global::NativeFileDialogs.AutoGen.PickFolderArgs args)
        {
            var __arg1 = ReferenceEquals(args, null) ? global::System.IntPtr.Zero : args.__Instance;
            var __ret = __Internal.PickFolderMultipleWith(outPaths, __arg1);
            return __ret;
        }

        public partial struct __Internal
        {
            /// <summary>
            /// Returns a raw pointer to native UTF-8 text, not a managed string, so the wrapper
            /// below does the decoding.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_GetError")]
            internal static extern global::System.IntPtr GetError();
        }

        public static string GetError()
        {
            var __ret = __Internal.GetError();
            // Copies the native bytes into a new managed string, so the result stays usable after
            // ClearError or later calls change the native message. The pointer itself is not freed
            // here.
            var __retMarshal = CppSharp.Runtime.MarshalUtil.GetString(System.Text.Encoding.UTF8, __ret);
            return __retMarshal;
        }

        public partial struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_ClearError")]
            internal static extern void ClearError();
        }

        /// <summary>
        /// Resets the stored error so that a later GetError does not report text left over from an
        /// earlier failure.
        /// </summary>
        public static void ClearError()
        {
            __Internal.ClearError();
        }

        public partial struct __Internal
        {
            /// <summary>
            /// Writes the number of paths in pathSet to *count; valid indexes for PathSetGetPath
            /// run from 0 through count minus 1.
            /// </summary>
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_PathSet_GetCount")]
            internal static extern global::NativeFileDialogs.AutoGen.Result PathSetGetCount(global::System.IntPtr pathSet, uint* count);
        }

        public partial struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_PathSet_GetPathU8")]
            internal static extern global::NativeFileDialogs.AutoGen.Result PathSetGetPath(global::System.IntPtr pathSet, uint index, sbyte** outPath);
        }

        /// <summary>
        /// Random-access read with a zero-based index, which must be below the set's count. With a
        /// count of 2, index 1 is the last valid one and index 2 is out of range.
        /// </summary>
        public static global::NativeFileDialogs.AutoGen.Result PathSetGetPath(global::System.IntPtr pathSet, uint index, sbyte** outPath)
        {
            var __ret = __Internal.PathSetGetPath(pathSet, index, outPath);
            return __ret;
        }

        public partial struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_PathSet_FreePathU8")]
            internal static extern void PathSetFreePath(sbyte* filePath);
        }

        /// <summary>
        /// Releases a path that PathSetGetPath or PathSetEnumeratorNext wrote to outPath. Pass that
        /// pointer itself, and free each one once.
        /// </summary>
        public static void PathSetFreePath(sbyte* filePath)
        {
            __Internal.PathSetFreePath(filePath);
        }

        public partial struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_PathSet_GetEnum")]
            internal static extern global::NativeFileDialogs.AutoGen.Result PathSetGetEnum(global::System.IntPtr pathSet, global::System.IntPtr outEnumerator);
        }

        /// <summary>
        /// Writes the enumeration state into the native memory behind outEnumerator, so a
        /// PathSetEnumerator must exist first and be kept until PathSetFreeEnum.
        /// </summary>
        public static global::NativeFileDialogs.AutoGen.Result PathSetGetEnum(global::System.IntPtr pathSet, global::NativeFileDialogs.AutoGen.PathSetEnumerator outEnumerator)
        {
            var __arg1 = ReferenceEquals(outEnumerator, null) ? global::System.IntPtr.Zero : outEnumerator.__Instance;
            var __ret = __Internal.PathSetGetEnum(pathSet, __arg1);
            return __ret;
        }

        public partial struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_PathSet_FreeEnum")]
            internal static extern void PathSetFreeEnum(global::System.IntPtr enumerator);
        }

        /// <summary>
        /// Releases the state set up by PathSetGetEnum once iteration ends, before the path set
        /// itself is freed with PathSetFree.
        /// </summary>
        public static void PathSetFreeEnum(global::NativeFileDialogs.AutoGen.PathSetEnumerator enumerator)
        {
            var __arg0 = ReferenceEquals(enumerator, null) ? global::System.IntPtr.Zero : enumerator.__Instance;
            __Internal.PathSetFreeEnum(__arg0);
        }

        public partial struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_PathSet_EnumNextU8")]
            internal static extern global::NativeFileDialogs.AutoGen.Result PathSetEnumeratorNext(global::System.IntPtr enumerator, sbyte** outPath);
        }

        /// <summary>
        /// Loop while this returns Okay with a non-null *outPath. The library signals the end by
        /// writing a null pointer with Okay, while Error means iteration failed.
        /// </summary>
        public static global::NativeFileDialogs.AutoGen.Result PathSetEnumeratorNext(global::NativeFileDialogs.AutoGen.PathSetEnumerator enumerator, sbyte** outPath)
        {
            var __arg0 = ReferenceEquals(enumerator, null) ? global::System.IntPtr.Zero : enumerator.__Instance;
            var __ret = __Internal.PathSetEnumeratorNext(__arg0, outPath);
            return __ret;
        }

        public partial struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="NFD_PathSet_Free")]
            internal static extern void PathSetFree(global::System.IntPtr pathSet);
        }

        /// <summary>
        /// Frees the handle from a multi-select call. Finish reading paths and free any enumerator
        /// first, because both refer into this set.
        /// </summary>
        public static void PathSetFree(global::System.IntPtr pathSet)
        {
            __Internal.PathSetFree(pathSet);
        }
    }
}
