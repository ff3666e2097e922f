/*
 * Converts between blittable structs and raw byte arrays through a temporary unmanaged buffer
 * sized by Marshal.SizeOf, which the finally blocks free.
 */
using System;
using System.Runtime.InteropServices;

namespace ValriRen.Utilities
{
    public static class BinaryStructConverter
    {
        public static T FromByteArray<T>(byte[] bytes) where T : struct
        {
            IntPtr ptr = IntPtr.Zero;
            try
            {
                int size = Marshal.SizeOf(typeof(T));
                ptr = Marshal.AllocHGlobal(size);
                // Copies exactly size bytes from the start of the array, so bytes must hold at
                // least that many; any extra bytes are ignored.
                Marshal.Copy(bytes, 0, ptr, size);
                object obj = Marshal.PtrToStructure(ptr, typeof(T));
                return (T)obj;
            }
            finally
            {
                // Runs on both return and exception, so the unmanaged buffer is freed either way.
                if ( ptr != IntPtr.Zero ) Marshal.FreeHGlobal(ptr);
            }
        }

        public static int GetSize<T>() where T : struct
        {
            return Marshal.SizeOf(typeof(T));
        }

        public static byte[] ToByteArray<T>(T obj) where T : struct
        {
            IntPtr ptr = IntPtr.Zero;
            try
            {
                int size = Marshal.SizeOf(typeof(T));
                ptr = Marshal.AllocHGlobal(size);
                // The buffer is freshly allocated, so passing false skips freeing old contents
                // that do not exist.
                Marshal.StructureToPtr(obj, ptr, false);
                byte[] bytes = new byte[size];
                Marshal.Copy(ptr, bytes, 0, size);
                return bytes;
            }
            finally
            {
                if ( ptr != IntPtr.Zero ) Marshal.FreeHGlobal(ptr);
            }
        }
    }
}
