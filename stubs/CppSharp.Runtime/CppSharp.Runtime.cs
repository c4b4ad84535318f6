// Stand-in for the CppSharp.Runtime package, which is not served here. It holds only the members
// that the generated bindings in NativeFileDialogs.AutoGen/src call: the UTF-8 string
// marshaller of their [MarshalAs] parameters and MarshalUtil.GetString for returned strings.
namespace CppSharp.Runtime
{
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::System.Text;

    /// <summary>
    /// Passes a managed string to native code as a zero-terminated UTF-8 copy that lives for the
    /// duration of the call; null is passed as a null pointer.
    /// </summary>
    public class UTF8Marshaller : ICustomMarshaler
    {
        private static readonly UTF8Marshaller instance = new UTF8Marshaller();

        public static ICustomMarshaler GetInstance(string cookie) => instance;

        public IntPtr MarshalManagedToNative(object managedObj)
            => managedObj == null ? IntPtr.Zero : Marshal.StringToCoTaskMemUTF8((string) managedObj);

        public object MarshalNativeToManaged(IntPtr pNativeData)
            => MarshalUtil.GetString(Encoding.UTF8, pNativeData);

        public void CleanUpNativeData(IntPtr pNativeData) => Marshal.FreeCoTaskMem(pNativeData);

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize() => -1;
    }

    public static unsafe class MarshalUtil
    {
        /// <summary>
        /// Reads a zero-terminated native string in the given encoding; the terminator is as wide
        /// as one code unit of that encoding. A null pointer gives null.
        /// </summary>
        public static string GetString(Encoding encoding, IntPtr str)
        {
            if (str == IntPtr.Zero)
                return null;
            var width = encoding.GetByteCount("\0");
            var bytes = (byte*) str;
            var length = 0;
            while (new ReadOnlySpan<byte>(bytes + length, width).IndexOfAnyExcept((byte) 0) >= 0)
                length += width;
            return encoding.GetString(bytes, length);
        }
    }
}
