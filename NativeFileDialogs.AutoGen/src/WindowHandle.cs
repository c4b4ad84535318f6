/*
 * Describes a parent window to the dialog arguments as a sixteen-byte struct of a type tag and a
 * handle, wrapped with the same ownership and address-map scheme as the other argument types. The
 * argument classes embed this struct by value: their ParentWindow getter passes the embedded
 * struct to the by-value __CreateInstance, which copies it into a new owned, registered block, and
 * their setter copies the struct out of a wrapper's __Instance. Each read therefore returns a
 * separate WindowHandle whose memory stays allocated until it is disposed, and edits to it reach
 * the arguments only when assigned back.
 */
namespace NativeFileDialogs.AutoGen
{
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::System.Security;
    using global::System.Collections.Concurrent;
    using CS = global::System.Runtime.CompilerServices;
    
    /// <remarks>
    /// <para>The nfdwindowhandle_t is a struct that allows a native window handle to
    /// be platform neutral.</para>
    /// </remarks>
    public unsafe class WindowHandle : IDisposable
    {
        /// <summary>
        /// type sits at offset 0 and handle at offset 8, giving the fixed 16 bytes that each
        /// AllocHGlobal here reserves.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 16)]
        public struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="_ZN17nfdwindowhandle_tC2ERKS_")]
            internal static extern void cctor(global::System.IntPtr __instance, global::System.IntPtr _0);

            /// <remarks>
            /// <para>An enum definining which member of the union handle member is</para>
            /// <para>used.</para>
            /// </remarks>
            internal ulong type;

            /// <remarks>
            /// <para>The native window handle which the appropriate SetWindow function</para>
            /// <para>must understand.</para>
            /// </remarks>
            internal global::System.IntPtr handle;
        }
        
        public global::System.IntPtr __Instance { get; protected set; }
        
        /// <summary>
        /// True only when this wrapper allocated __Instance itself; borrowed addresses are never
        /// freed by it.
        /// </summary>
        protected bool __ownsNativeInstance;
        
        /// <summary>
        /// Every owned wrapper, including each one produced by a ParentWindow read, adds an entry
        /// here that stays until Dispose.
        /// </summary>
        internal static readonly System.Collections.Concurrent.ConcurrentDictionary<IntPtr, WindowHandle> NativeToManagedMap = new System.Collections.Concurrent.ConcurrentDictionary<IntPtr, WindowHandle>();
        
        internal static void __RecordNativeToManagedMapping(IntPtr native, WindowHandle managed)
        {
            NativeToManagedMap[native] = managed;
        }
        
        internal static bool __TryGetNativeToManagedMapping(IntPtr native, out WindowHandle managed)
            => NativeToManagedMap.TryGetValue(native, out managed);
        
        internal static WindowHandle __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            if (native == System.IntPtr.Zero)
                return null;
            return new WindowHandle((WindowHandle.__Internal*) native, skipVTables);
        }
        
        /// <summary>
        /// Returns a mapped wrapper when present; otherwise builds a borrowing one, recorded only
        /// when saveInstance is true.
        /// </summary>
        internal static WindowHandle __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == System.IntPtr.Zero)
                return null;
            if (__TryGetNativeToManagedMapping(native, out WindowHandle managed))
                return managed;
            WindowHandle result = __CreateInstance(native, skipVTables);
            if (saveInstance)
            {
                __RecordNativeToManagedMapping(native, result);
            }
            return result;
        }
        
        /// <summary>
        /// The path ParentWindow getters use: the struct arrives by value and is copied, so the
        /// result is owned and independent of the arguments it came from.
        /// </summary>
        internal static WindowHandle __CreateInstance(WindowHandle.__Internal native, bool skipVTables = false)
        {
            return new WindowHandle(native, skipVTables);
        }

        private static WindowHandle.__Internal* __CopyValue(WindowHandle.__Internal native)
        {
            var ret = Marshal.AllocHGlobal(sizeof(WindowHandle.__Internal));
            *(WindowHandle.__Internal*) ret = native;
            return (WindowHandle.__Internal*) ret;
        }

        private WindowHandle(WindowHandle.__Internal native, bool skipVTables = false)
            : this(__CopyValue(native), skipVTables)
        {
            __ownsNativeInstance = true;
            __RecordNativeToManagedMapping(__Instance, this);
        }
        
        /// <param name="skipVTables">Set to true to explicitly skip virtual table initialization.</param>
        protected WindowHandle(void* native, bool skipVTables = false)
        {
            // A null pointer leaves __Instance zero and the wrapper unregistered.
            if (native == null)
                return;
            __Instance = new IntPtr(native);
        }
        
        public WindowHandle()
        {
            // AllocHGlobal does not zero memory, so Type and Handle hold arbitrary bytes until
            // both are assigned.
            __Instance = Marshal.AllocHGlobal(sizeof(global::NativeFileDialogs.AutoGen.WindowHandle.__Internal));
            __ownsNativeInstance = true;
            __RecordNativeToManagedMapping(__Instance, this);
        }
        
        /// <summary>
        /// Copies type and handle from _0 into a new owned block; _0 must be non-null and not yet
        /// disposed.
        /// </summary>
        public WindowHandle(global::NativeFileDialogs.AutoGen.WindowHandle _0)
        {
            __Instance = Marshal.AllocHGlobal(sizeof(global::NativeFileDialogs.AutoGen.WindowHandle.__Internal));
            __ownsNativeInstance = true;
            __RecordNativeToManagedMapping(__Instance, this);
            *((global::NativeFileDialogs.AutoGen.WindowHandle.__Internal*) __Instance) = *((global::NativeFileDialogs.AutoGen.WindowHandle.__Internal*) _0.__Instance);
        }
        
        public void Dispose()
        {
            Dispose(disposing: true, callNativeDtor: __ownsNativeInstance);
        }
        
        protected internal virtual void Dispose(bool disposing, bool callNativeDtor)
        {
            // Makes repeated Dispose calls return early.
            if (__Instance == IntPtr.Zero)
                return;
            // Unregistered before freeing, since the freed address may be handed out again to
            // another wrapper.
            NativeToManagedMap.TryRemove(__Instance, out WindowHandle __dummy);
            if (__ownsNativeInstance)
                Marshal.FreeHGlobal(__Instance);
            __Instance = IntPtr.Zero;
        }

        /// <summary>
        /// One of the WINDOW_HANDLE_TYPE values; zero leaves the dialog without a parent.
        /// </summary>
        public ulong Type
        {
            get
            {
                return ((__Internal*)__Instance)->type;
            }

            set
            {
                ((__Internal*)__Instance)->type = value;
            }
        }

        public global::System.IntPtr Handle
        {
            get
            {
                // Meaning depends on Type; this wrapper stores and returns the pointer unchanged.
                return ((__Internal*)__Instance)->handle;
            }

            set
            {
                ((__Internal*)__Instance)->handle = value;
            }
        }
    }
}
