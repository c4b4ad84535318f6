namespace NativeFileDialogs.AutoGen
{
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::System.Security;
    using global::System.Collections.Concurrent;
    using CS = global::System.Runtime.CompilerServices;
    
    /// <remarks>
    /// <para>The nfdsavedialogu8args_t struct maintains all the arguments used</para>
    /// <para>to create an NFD save dialog.</para>
    /// </remarks>
    public unsafe partial class SaveDialogArgs : IDisposable
    {
        /// <summary>
        /// Layout is pointer 8, uint 4 plus 4 padding, two pointers of 8, then a 16 byte
        /// WindowHandle, giving 48 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 48)]
        public struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="_ZN21nfdsavedialogu8args_tC2ERKS_")]
            internal static extern void cctor(global::System.IntPtr __instance, global::System.IntPtr _0);

            /// <remarks>
            /// <para>A series of nfdu8filteritem_t structs which define dialog filter</para>
            /// <para>types for a given dialog. Omit this or set it to NULL for no filters.</para>
            /// </remarks>
            internal global::System.IntPtr filterList;

            /// <remarks>
            /// <para>The amount of elements to be pointed to by this filterlist pointer.</para>
            /// <para>Omit this or set it to 0 for no filters</para>
            /// </remarks>
            internal uint filterCount;

            /// <remarks>
            /// <para>A UTF-8 encoded string to define the default path to open a dialog</para>
            /// <para>at. Omit this or set it to NULL for no path.</para>
            /// </remarks>
            internal global::System.IntPtr defaultPath;

            /// <remarks>
            /// <para>A UTF-8 encoded string to define the default file name/absolute</para>
            /// <para>path that the dialog will automatically have in its save field.</para>
            /// <para>Omit this or set it to NULL for no default file name.</para>
            /// </remarks>
            internal global::System.IntPtr defaultName;

            /// <remarks>
            /// <para>Native window handles for the dialog to be a child of.</para>
            /// <para>Omit this or leave it zero to not have the dialog be a child to some</para>
            /// <para>parent.</para>
            /// </remarks>
            internal global::NativeFileDialogs.AutoGen.WindowHandle.__Internal parentWindow;
        }
        
        public global::System.IntPtr __Instance { get; protected set; }
        
        /// <summary>
        /// Each flag records whether the matching string was allocated by this wrapper.
        /// </summary>
        private bool __defaultPath_OwnsNativeMemory;
        private bool __defaultName_OwnsNativeMemory;
        
        protected bool __ownsNativeInstance;
        
        /// <summary>
        /// Shared across threads; maps a native address to its registered wrapper.
        /// </summary>
        internal static readonly System.Collections.Concurrent.ConcurrentDictionary<IntPtr, SaveDialogArgs> NativeToManagedMap = new System.Collections.Concurrent.ConcurrentDictionary<IntPtr, SaveDialogArgs>();
        
        internal static void __RecordNativeToManagedMapping(IntPtr native, SaveDialogArgs managed)
        {
            NativeToManagedMap[native] = managed;
        }
        
        internal static bool __TryGetNativeToManagedMapping(IntPtr native, out SaveDialogArgs managed)
            => NativeToManagedMap.TryGetValue(native, out managed);
        
        /// <summary>
        /// Wraps an existing native pointer without taking ownership.
        /// </summary>
        internal static SaveDialogArgs __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            if (native == System.IntPtr.Zero)
                return null;
            return new SaveDialogArgs((SaveDialogArgs.__Internal*) native, skipVTables);
        }
        
        /// <summary>
        /// A new wrapper is registered only when saveInstance is true.
        /// </summary>
        internal static SaveDialogArgs __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == System.IntPtr.Zero)
                return null;
            if (__TryGetNativeToManagedMapping(native, out SaveDialogArgs managed))
                return managed;
            SaveDialogArgs result = __CreateInstance(native, skipVTables);
            if (saveInstance)
            {
                __RecordNativeToManagedMapping(native, result);
            }
            return result;
        }
        
        internal static SaveDialogArgs __CreateInstance(SaveDialogArgs.__Internal native, bool skipVTables = false)
        {
            return new SaveDialogArgs(native, skipVTables);
        }

        /// <summary>
        /// The copy lives in unmanaged memory and must be freed with FreeHGlobal.
        /// </summary>
        private static SaveDialogArgs.__Internal* __CopyValue(SaveDialogArgs.__Internal native)
        {
            var ret = Marshal.AllocHGlobal(sizeof(SaveDialogArgs.__Internal));
            *(SaveDialogArgs.__Internal*) ret = native;
            return (SaveDialogArgs.__Internal*) ret;
        }

        private SaveDialogArgs(SaveDialogArgs.__Internal native, bool skipVTables = false)
            : this(__CopyValue(native), skipVTables)
        {
            __ownsNativeInstance = true;
            __RecordNativeToManagedMapping(__Instance, this);
        }
        
        /// <param name="skipVTables">Set to true to explicitly skip virtual table initialization.</param>
        protected SaveDialogArgs(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new IntPtr(native);
        }
        
        /// <summary>
        /// AllocHGlobal does not zero memory, so every field is undefined until assigned.
        /// </summary>
        public SaveDialogArgs()
        {
            __Instance = Marshal.AllocHGlobal(sizeof(global::NativeFileDialogs.AutoGen.SaveDialogArgs.__Internal));
            __ownsNativeInstance = true;
            __RecordNativeToManagedMapping(__Instance, this);
        }
        
        /// <summary>
        /// The raw copy shares all pointers; owned path and name strings are then reassigned so
        /// this instance holds separate copies of them, while filterList stays shared.
        /// </summary>
        public SaveDialogArgs(global::NativeFileDialogs.AutoGen.SaveDialogArgs _0)
        {
            __Instance = Marshal.AllocHGlobal(sizeof(global::NativeFileDialogs.AutoGen.SaveDialogArgs.__Internal));
            __ownsNativeInstance = true;
            __RecordNativeToManagedMapping(__Instance, this);
            *((global::NativeFileDialogs.AutoGen.SaveDialogArgs.__Internal*) __Instance) = *((global::NativeFileDialogs.AutoGen.SaveDialogArgs.__Internal*) _0.__Instance);
            if (_0.__defaultPath_OwnsNativeMemory)
            {
                this.DefaultPath = _0.DefaultPath;
            }
            if (_0.__defaultName_OwnsNativeMemory)
            {
                this.DefaultName = _0.DefaultName;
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
            NativeToManagedMap.TryRemove(__Instance, out SaveDialogArgs __dummy);
            if (__defaultPath_OwnsNativeMemory)
                Marshal.FreeCoTaskMem(((__Internal*)__Instance)->defaultPath);
            if (__defaultName_OwnsNativeMemory)
                Marshal.FreeCoTaskMem(((__Internal*)__Instance)->defaultName);
            if (__ownsNativeInstance)
                Marshal.FreeHGlobal(__Instance);
            __Instance = IntPtr.Zero;
        }

        /// <summary>
        /// Points at the first filter; FilterCount says how many follow in memory. The wrapper
        /// does not own the filter.
        /// </summary>
        public global::NativeFileDialogs.AutoGen.FilterItem FilterList
        {
            get
            {
                var __result0 = global::NativeFileDialogs.AutoGen.FilterItem.__GetOrCreateInstance(((__Internal*)__Instance)->filterList, false);
                return __result0;
            }

            set
            {
                ((__Internal*)__Instance)->filterList = ReferenceEquals(value, null) ? global::System.IntPtr.Zero : value.__Instance;
            }
        }

        public uint FilterCount
        {
            get
            {
                return ((__Internal*)__Instance)->filterCount;
            }

            set
            {
                ((__Internal*)__Instance)->filterCount = value;
            }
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
        /// Assigning stores a UTF-8 copy that this wrapper owns and frees on reassignment or
        /// disposal; null stores a null pointer.
        /// </summary>
        public string DefaultName
        {
            get
            {
                return CppSharp.Runtime.MarshalUtil.GetString(global::System.Text.Encoding.UTF8, ((__Internal*)__Instance)->defaultName);
            }

            set
            {
                if (__defaultName_OwnsNativeMemory)
                    Marshal.FreeCoTaskMem(((__Internal*)__Instance)->defaultName);
                __defaultName_OwnsNativeMemory = true;
                ((__Internal*)__Instance)->defaultName = Marshal.StringToCoTaskMemUTF8(value);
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
