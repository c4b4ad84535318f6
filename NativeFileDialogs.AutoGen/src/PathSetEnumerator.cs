/*
 * Wraps an eight-byte native struct holding one opaque pointer, either in unmanaged memory the
 * wrapper allocates itself or at an address owned elsewhere. The public constructors and the
 * by-value factory allocate with AllocHGlobal, set __ownsNativeInstance and register the address
 * in NativeToManagedMap, while the raw-pointer factory only borrows the address.
 * __GetOrCreateInstance checks the map first, so a registered address yields its existing wrapper.
 * Dispose unregisters the address, frees owned memory and zeroes __Instance.
 */
namespace NativeFileDialogs.AutoGen
{
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::System.Security;
    using global::System.Collections.Concurrent;
    
    public unsafe class PathSetEnumerator : IDisposable
    {
        /// <summary>
        /// Size = 8 pins the layout to the one pointer field, and every AllocHGlobal below reserves
        /// sizeof this struct, so each owned block is eight bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 8)]
        public struct __Internal
        {
            [SuppressUnmanagedCodeSecurity]
            [DllImport("nfd", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl,
                EntryPoint="_ZN16nfdpathsetenum_tC2ERKS_")]
            internal static extern void cctor(global::System.IntPtr __instance, global::System.IntPtr _0);

            internal global::System.IntPtr ptr;
        }
        
        /// <summary>
        /// Zero after Dispose or when built from a null pointer; the wrapper must not be used once
        /// it is zero.
        /// </summary>
        public global::System.IntPtr __Instance { get; protected set; }
        
        /// <summary>
        /// Set only on paths that allocated __Instance here; Dispose frees the block only when it
        /// is true.
        /// </summary>
        protected bool __ownsNativeInstance;
        
        /// <summary>
        /// Static and shared across threads, keyed by native address; an entry keeps its wrapper
        /// reachable until Dispose removes it.
        /// </summary>
        internal static readonly System.Collections.Concurrent.ConcurrentDictionary<IntPtr, PathSetEnumerator> NativeToManagedMap = new System.Collections.Concurrent.ConcurrentDictionary<IntPtr, PathSetEnumerator>();
        
        internal static void __RecordNativeToManagedMapping(IntPtr native, PathSetEnumerator managed)
        {
            // The indexer overwrites, so registering a second wrapper for the same address
            // replaces the first.
            NativeToManagedMap[native] = managed;
        }
        
        internal static bool __TryGetNativeToManagedMapping(IntPtr native, out PathSetEnumerator managed)
            => NativeToManagedMap.TryGetValue(native, out managed);
        
        internal static PathSetEnumerator __CreateInstance(global::System.IntPtr native, bool skipVTables = false)
        {
            if (native == System.IntPtr.Zero)
                return null;
            return new PathSetEnumerator((PathSetEnumerator.__Internal*) native, skipVTables);
        }
        
        /// <summary>
        /// Example: an unregistered address with saveInstance false gets a new borrowing wrapper on
        /// each call, so two calls give two distinct objects; with saveInstance true the second
        /// call returns the first.
        /// </summary>
        internal static PathSetEnumerator __GetOrCreateInstance(global::System.IntPtr native, bool saveInstance = false, bool skipVTables = false)
        {
            if (native == System.IntPtr.Zero)
                return null;
            if (__TryGetNativeToManagedMapping(native, out PathSetEnumerator managed))
                return managed;
            PathSetEnumerator result = __CreateInstance(native, skipVTables);
            if (saveInstance)
            {
                __RecordNativeToManagedMapping(native, result);
            }
            return result;
        }
        
        internal static PathSetEnumerator __CreateInstance(PathSetEnumerator.__Internal native, bool skipVTables = false)
        {
            return new PathSetEnumerator(native, skipVTables);
        }

        private static PathSetEnumerator.__Internal* __CopyValue(PathSetEnumerator.__Internal native)
        {
            var ret = Marshal.AllocHGlobal(sizeof(PathSetEnumerator.__Internal));
            *(PathSetEnumerator.__Internal*) ret = native;
            return (PathSetEnumerator.__Internal*) ret;
        }

        /// <summary>
        /// Chains to the pointer constructor with a fresh copy, then claims and registers it, so
        /// the caller's struct value is not aliased.
        /// </summary>
        private PathSetEnumerator(PathSetEnumerator.__Internal native, bool skipVTables = false)
            : this(__CopyValue(native), skipVTables)
        {
            __ownsNativeInstance = true;
            __RecordNativeToManagedMapping(__Instance, this);
        }
        
        protected PathSetEnumerator(void* native, bool skipVTables = false)
        {
            if (native == null)
                return;
            __Instance = new IntPtr(native);
        }
        
        public PathSetEnumerator()
        {
            __Instance = Marshal.AllocHGlobal(sizeof(global::NativeFileDialogs.AutoGen.PathSetEnumerator.__Internal));
            __ownsNativeInstance = true;
            __RecordNativeToManagedMapping(__Instance, this);
        }
        
        /// <summary>
        /// Copies the eight bytes, so both wrappers carry the same ptr value; _0 must be non-null
        /// and not yet disposed.
        /// </summary>
        public PathSetEnumerator(global::NativeFileDialogs.AutoGen.PathSetEnumerator _0)
        {
            __Instance = Marshal.AllocHGlobal(sizeof(global::NativeFileDialogs.AutoGen.PathSetEnumerator.__Internal));
            __ownsNativeInstance = true;
            __RecordNativeToManagedMapping(__Instance, this);
            *((global::NativeFileDialogs.AutoGen.PathSetEnumerator.__Internal*) __Instance) = *((global::NativeFileDialogs.AutoGen.PathSetEnumerator.__Internal*) _0.__Instance);
        }
        
        public void Dispose()
        {
            Dispose(disposing: true, callNativeDtor: __ownsNativeInstance);
        }
        
        protected internal virtual void Dispose(bool disposing, bool callNativeDtor)
        {
            if (__Instance == IntPtr.Zero)
                return;
            // Unregistered before freeing, since AllocHGlobal may later hand the same address to
            // another wrapper.
            NativeToManagedMap.TryRemove(__Instance, out PathSetEnumerator __dummy);
            if (__ownsNativeInstance)
                Marshal.FreeHGlobal(__Instance);
            __Instance = IntPtr.Zero;
        }
    }
}
