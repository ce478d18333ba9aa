// Stand-in for the vendor protocol's file calls (PriveRio.SafeNativeMethods, as 045 HidHandle.cs
// uses them): these machines have no Windows and no game controller. A link name is the path of a
// simulated device file (format at the top of stubs/native/hid.c).
using System;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace PriveRio
{
    public static class SafeNativeMethods
    {
        /// <summary>
        /// Opens the device file for reading, positioned at its end: what a run appends from then
        /// on is the device's input. Under Mono the handle is the file's descriptor, which the
        /// hid.dll stand-in reads the description from. A name that cannot be opened gives an
        /// invalid handle, as on Windows. Access, sharing and flags are those HidHandle asks for.
        /// </summary>
        public static SafeFileHandle CreateFile(string name, uint access, uint share, IntPtr security, uint disposition, uint flags, IntPtr template)
        {
            try
            {
                FileStream stream = new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 1);
                stream.Seek(0, SeekOrigin.End);
                // The handle outlives this stream, so the stream must not close it; the caller
                // gets a handle that owns the file, which CloseHandle closes.
                GC.SuppressFinalize(stream);
                return new SafeFileHandle(stream.SafeFileHandle.DangerousGetHandle(), true);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return new SafeFileHandle(new IntPtr(-1), true);
            }
        }

        public static bool CloseHandle(SafeFileHandle h)
        {
            if (h == null || h.IsInvalid || h.IsClosed)
            {
                return false;
            }
            h.Dispose();
            return true;
        }
    }
}
