namespace NativeFileDialogs.AutoGen
{
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::System.Security;
    using global::System.Collections.Concurrent;
    using CS = global::System.Runtime.CompilerServices;
    
    /// <remarks>
    /// <para>The nfdu8filteritem_t is a specification for an individual filter to be used with a
    /// file dialog.</para>
    /// </remarks>
    public unsafe partial class FilterItem : IDisposable
    {
        /// <summary>
        /// Two pointers of 8 bytes each give 16 bytes, matching the native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 16)]
        public struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="_ZN17nfdu8filteritem_tC2ERKS_")]
            internal static extern void cctor(global::System.IntPtr __instance, global::System.IntPtr _0);

            /// <remarks>
            /// <para>A pointer to a UTF-8 encoded string of the individual filter name.</para>
            /// </remarks>
            internal global::System.IntPtr name;

            /// <remarks>
            /// <para>A pointer to a UTF-8 encoded comma delimited filter extension list. For example</para>
            /// <para>"png,jpg" is valid, but "png, jpg" or "*.png" are not.</para>
            /// </remarks>
            internal global::System.IntPtr spec;
        }
        
        public global::System.IntPtr __Instance { get; protected set; }
        
        /// <summary>
        /// These flags record whether Name and Spec point to strings this wrapper allocated rather
        /// than memory owned elsewhere.
        /// </summary>
        private bool __name_OwnsNativeMemory;
        private bool __spec_OwnsNativeMemory;
        
        protected bool __ownsNativeInstance;
        
        /// <summary>
        /// Shared across threads; maps a native address to its registered wrapper.
        /// </summary>
        internal static readonly System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FilterItem> NativeToManagedMap = new System.Collections.Concurrent.ConcurrentDictionary<IntPtr, FilterItem>();
        
        internal static void __RecordNativeToManagedMapping(IntPtr native, FilterItem managed)
        {
            NativeToManagedMap[native] = managed;
        }
        
        internal static bool __TryGetNativeToManagedMapping(IntPtr native, out FilterItem managed)
            => NativeToManagedMap.TryGetValue(native, out managed);
        
        /// <summary>
        /// Wraps an existing native pointer without taking ownership.
        /// </summary>
        internal static FilterItem __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            if (native == System.IntPtr.Zero)
                return null;
            return new FilterItem((FilterItem.__Internal*) native, skipVTables);
        }
        
        /// <summary>
        /// A new wrapper is registered only when saveInstance is true.
        /// </summary>
        internal static FilterItem __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == System.IntPtr.Zero)
                return null;
            if (__TryGetNativeToManagedMapping(native, out FilterItem managed))
                return managed;
            FilterItem result = __CreateInstance(native, skipVTables);
            if (saveInstance)
            {
                __RecordNativeToManagedMapping(native, result);
            }
            return result;
        }
        
        internal static FilterItem __CreateInstance(FilterItem.__Internal native, bool skipVTables = false)
        {
            return new FilterItem(native, skipVTables);
        }

        /// <summary>
        /// The copy lives in unmanaged memory and must be freed with FreeHGlobal.
        /// </summary>
        private static FilterItem.__Internal* __CopyValue(FilterItem.__Internal native)
        {
            var ret = Marshal.AllocHGlobal(sizeof(FilterItem.__Internal));
            *(FilterItem.__Internal*) ret = native;
            return (FilterItem.__Internal*) ret;
        }

        private FilterItem(FilterItem.__Internal native, bool skipVTables = false)
            : this(__CopyValue(native), skipVTables)
        {
            __ownsNativeInstance = true;
            __RecordNativeToManagedMapping(__Instance, this);
        }
        
        /// <param name="skipVTables">Set to true to explicitly skip virtual table initialization.</param>
        protected FilterItem(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new IntPtr(native);
        }
        
        /// <summary>
        /// AllocHGlobal does not zero memory, so name and spec are undefined until assigned.
        /// </summary>
        public FilterItem()
        {
            __Instance = Marshal.AllocHGlobal(sizeof(global::NativeFileDialogs.AutoGen.FilterItem.__Internal));
            __ownsNativeInstance = true;
            __RecordNativeToManagedMapping(__Instance, this);
        }
        
        /// <summary>
        /// The raw copy shares the source's string pointers; strings the source owns are then
        /// reassigned through the properties so this instance gets its own copies instead of
        /// sharing them.
        /// </summary>
        public FilterItem(global::NativeFileDialogs.AutoGen.FilterItem _0)
        {
            __Instance = Marshal.AllocHGlobal(sizeof(global::NativeFileDialogs.AutoGen.FilterItem.__Internal));
            __ownsNativeInstance = true;
            __RecordNativeToManagedMapping(__Instance, this);
            *((global::NativeFileDialogs.AutoGen.FilterItem.__Internal*) __Instance) = *((global::NativeFileDialogs.AutoGen.FilterItem.__Internal*) _0.__Instance);
            if (_0.__name_OwnsNativeMemory)
            {
                this.Name = _0.Name;
            }
            if (_0.__spec_OwnsNativeMemory)
            {
                this.Spec = _0.Spec;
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
            NativeToManagedMap.TryRemove(__Instance, out FilterItem __dummy);
            if (__name_OwnsNativeMemory)
                Marshal.FreeCoTaskMem(((__Internal*)__Instance)->name);
            if (__spec_OwnsNativeMemory)
                Marshal.FreeCoTaskMem(((__Internal*)__Instance)->spec);
            if (__ownsNativeInstance)
                Marshal.FreeHGlobal(__Instance);
            __Instance = IntPtr.Zero;
        }

        /// <summary>
        /// Assigning stores a UTF-8 copy that this wrapper owns and frees on reassignment or
        /// disposal; null stores a null pointer.
        /// </summary>
        public string Name
        {
            get
            {
                return CppSharp.Runtime.MarshalUtil.GetString(global::System.Text.Encoding.UTF8, ((__Internal*)__Instance)->name);
            }

            set
            {
                if (__name_OwnsNativeMemory)
                    Marshal.FreeCoTaskMem(((__Internal*)__Instance)->name);
                __name_OwnsNativeMemory = true;
                ((__Internal*)__Instance)->name = Marshal.StringToCoTaskMemUTF8(value);
            }
        }

        /// <summary>
        /// Assigning stores a UTF-8 copy that this wrapper owns and frees on reassignment or
        /// disposal; null stores a null pointer.
        /// </summary>
        public string Spec
        {
            get
            {
                return CppSharp.Runtime.MarshalUtil.GetString(global::System.Text.Encoding.UTF8, ((__Internal*)__Instance)->spec);
            }

            set
            {
                if (__spec_OwnsNativeMemory)
                    Marshal.FreeCoTaskMem(((__Internal*)__Instance)->spec);
                __spec_OwnsNativeMemory = true;
                ((__Internal*)__Instance)->spec = Marshal.StringToCoTaskMemUTF8(value);
            }
        }
    }
}
