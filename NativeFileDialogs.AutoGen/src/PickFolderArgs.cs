namespace NativeFileDialogs.AutoGen
{
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::System.Security;
    using global::System.Collections.Concurrent;
    using CS = global::System.Runtime.CompilerServices;
    
    /// <remarks>
    /// <para>The nfdpickfolderu8args_t struct maintains all the arguments used</para>
    /// <para>to create an NFD folder dialog.</para>
    /// </remarks>
    public unsafe partial class PickFolderArgs : IDisposable
    {
        /// <summary>
        /// A pointer of 8 bytes plus a 16 byte WindowHandle gives 24 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 24)]
        public struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="_ZN21nfdpickfolderu8args_tC2ERKS_")]
            internal static extern void cctor(global::System.IntPtr __instance, global::System.IntPtr _0);

            /// <remarks>
            /// <para>A UTF-8 encoded string to define the default path to open a dialog</para>
            /// <para>at. Omit this or set it to NULL for no path.</para>
            /// </remarks>
            internal global::System.IntPtr defaultPath;

            /// <remarks>
            /// <para>Native window handles for the dialog to be a child of.</para>
            /// <para>Omit this or leave it zero to not have the dialog be a child to some</para>
            /// <para>parent.</para>
            /// </remarks>
            internal global::NativeFileDialogs.AutoGen.WindowHandle.__Internal parentWindow;
        }
        
        public global::System.IntPtr __Instance { get; protected set; }
        
        /// <summary>
        /// Set when DefaultPath points to a string this wrapper allocated.
        /// </summary>
        private bool __defaultPath_OwnsNativeMemory;
        
        protected bool __ownsNativeInstance;
        
        /// <summary>
        /// Shared across threads; maps a native address to its registered wrapper.
        /// </summary>
        internal static readonly System.Collections.Concurrent.ConcurrentDictionary<IntPtr, PickFolderArgs> NativeToManagedMap = new System.Collections.Concurrent.ConcurrentDictionary<IntPtr, PickFolderArgs>();
        
        internal static void __RecordNativeToManagedMapping(IntPtr native, PickFolderArgs managed)
        {
            NativeToManagedMap[native] = managed;
        }
        
        internal static bool __TryGetNativeToManagedMapping(IntPtr native, out PickFolderArgs managed)
            => NativeToManagedMap.TryGetValue(native, out managed);
        
        /// <summary>
        /// Wraps an existing native pointer without taking ownership.
        /// </summary>
        internal static PickFolderArgs __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            if (native == System.IntPtr.Zero)
                return null;
            return new PickFolderArgs((PickFolderArgs.__Internal*) native, skipVTables);
        }
        
        /// <summary>
        /// A new wrapper is registered only when saveInstance is true.
        /// </summary>
        internal static PickFolderArgs __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == System.IntPtr.Zero)
                return null;
            if (__TryGetNativeToManagedMapping(native, out PickFolderArgs managed))
                return managed;
            PickFolderArgs result = __CreateInstance(native, skipVTables);
            if (saveInstance)
            {
                __RecordNativeToManagedMapping(native, result);
            }
            return result;
        }
        
        internal static PickFolderArgs __CreateInstance(PickFolderArgs.__Internal native, bool skipVTables = false)
        {
            return new PickFolderArgs(native, skipVTables);
        }

        /// <summary>
        /// The copy lives in unmanaged memory and must be freed with FreeHGlobal.
        /// </summary>
        private static PickFolderArgs.__Internal* __CopyValue(PickFolderArgs.__Internal native)
        {
            var ret = Marshal.AllocHGlobal(sizeof(PickFolderArgs.__Internal));
            *(PickFolderArgs.__Internal*) ret = native;
            return (PickFolderArgs.__Internal*) ret;
        }

        private PickFolderArgs(PickFolderArgs.__Internal native, bool skipVTables = false)
            : this(__CopyValue(native), skipVTables)
        {
            __ownsNativeInstance = true;
            __RecordNativeToManagedMapping(__Instance, this);
        }
        
        /// <param name="skipVTables">Set to true to explicitly skip virtual table initialization.</param>
        protected PickFolderArgs(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new IntPtr(native);
        }
        
        /// <summary>
        /// AllocHGlobal does not zero memory, so defaultPath and parentWindow are undefined until
        /// set.
        /// </summary>
        public PickFolderArgs()
        {
            __Instance = Marshal.AllocHGlobal(sizeof(global::NativeFileDialogs.AutoGen.PickFolderArgs.__Internal));
            __ownsNativeInstance = true;
            __RecordNativeToManagedMapping(__Instance, this);
        }
        
        /// <summary>
        /// After the raw copy, an owned default path is reassigned so this instance holds its own
        /// string rather than the source's.
        /// </summary>
        public PickFolderArgs(global::NativeFileDialogs.AutoGen.PickFolderArgs _0)
        {
            __Instance = Marshal.AllocHGlobal(sizeof(global::NativeFileDialogs.AutoGen.PickFolderArgs.__Internal));
            __ownsNativeInstance = true;
            __RecordNativeToManagedMapping(__Instance, this);
            *((global::NativeFileDialogs.AutoGen.PickFolderArgs.__Internal*) __Instance) = *((global::NativeFileDialogs.AutoGen.PickFolderArgs.__Internal*) _0.__Instance);
            if (_0.__defaultPath_OwnsNativeMemory)
            {
                this.DefaultPath = _0.DefaultPath;
            }
        }
        
        public void Dispose()
        {
            Dispose(disposing: true, callNativeDtor: __ownsNativeInstance);
        }

        /// <summary>
        /// Frees the strings this wrapper allocated, removes the mapping, frees the instance when
        /// owned, and zeroes __Instance so repeated calls return early.
        /// </summary>
        protected internal virtual void Dispose(bool disposing, bool callNativeDtor)
        {
            if (__Instance == IntPtr.Zero)
                return;
            NativeToManagedMap.TryRemove(__Instance, out PickFolderArgs __dummy);
            if (__defaultPath_OwnsNativeMemory)
                Marshal.FreeCoTaskMem(((__Internal*)__Instance)->defaultPath);
            if (__ownsNativeInstance)
                Marshal.FreeHGlobal(__Instance);
            __Instance = IntPtr.Zero;
        }

        /// <summary>
        /// Assigning stores a UTF-8 copy that this wrapper owns and frees on reassignment or
        /// disposal; null stores a null pointer.
        /// </summary>
        public string DefaultPath
        {
            get
            {
                return CppSharp.Runtime.MarshalUtil.GetString(global::System.Text.Encoding.UTF8, ((__Internal*)__Instance)->defaultPath);
            }

            set
            {
                if (__defaultPath_OwnsNativeMemory)
                    Marshal.FreeCoTaskMem(((__Internal*)__Instance)->defaultPath);
                __defaultPath_OwnsNativeMemory = true;
                ((__Internal*)__Instance)->defaultPath = Marshal.StringToCoTaskMemUTF8(value);
            }
        }

        /// <summary>
        /// Stored by value: the getter returns a copy and the setter copies the handle in.
        /// </summary>
        public global::NativeFileDialogs.AutoGen.WindowHandle ParentWindow
        {
            get
            {
                return global::NativeFileDialogs.AutoGen.WindowHandle.__CreateInstance(((__Internal*)__Instance)->parentWindow);
            }

            set
            {
                ((__Internal*)__Instance)->parentWindow = *(global::NativeFileDialogs.AutoGen.WindowHandle.__Internal*) value.__Instance;
            }
        }
    }
}
