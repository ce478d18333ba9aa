/*
 * Owns a read-only Win32 handle to a HID device path and wraps control-panel mode and profile
 * calls made through PriveRio.TorontoDevice. Open tries the given path, then a fixed legacy device
 * path, and keeps the requested link name on success. That name, not the handle, is what the
 * control-panel, alias and profile calls pass to PriveRio.Device. Close and Dispose leave
 * control-panel mode before releasing the handle. The static helpers work from a link name without
 * needing an open instance.
 */
using System;


using Microsoft.Win32.SafeHandles;

using System.Runtime.InteropServices;

using Zalvazo.OutputWindow;

namespace Zalvazo.Hid
{
    public class HidHandle : IDisposable
    {
        /// <summary>
        /// Win32 CreateFile arguments: GENERIC_READ access, FILE_SHARE_READ | FILE_SHARE_WRITE,
        /// OPEN_EXISTING, and FILE_FLAG_OVERLAPPED for async handles.
        /// </summary>
        private const uint GenericRead = 0x80000000;
        private const uint FileShareReadWrite = 3;
        private const uint OpenExisting = 3;
        private const uint FileFlagOverlapped = 0x40000000;

        SafeFileHandle ipHandle = null;//internal handle to the device
        bool disposed;

        /// <summary>
        /// True while the device is in control-panel mode; Close and Dispose use it to leave that
        /// mode before the handle goes away.
        /// </summary>
        private bool bCplModeOn;

        private string sLinkName;

        public bool IsOpen
        {
            get { return ipHandle != null && !ipHandle.IsClosed; }
        }

        #region DebugStuff
        //=================================
        // debug stuff
        private DebugOutput zalvazoDebug = new Zalvazo.OutputWindow.DebugOutput();
        #endregion

        public HidHandle(string linkName, bool async)
        {
            Open(linkName, async);
        }

        public HidHandle()
        {

        }

        /// <summary>
        /// Runs the same cleanup as Dispose, including leaving control-panel mode, when Dispose was
        /// never called.
        /// </summary>
        ~HidHandle()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing; disposing is not consulted, so both the
        /// explicit and finalizer paths stop control-panel mode and close the handle.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (bCplModeOn)
                {
                    StopCplMode();
                }
                Close();
                this.disposed = true;
            }
        }

        /// <summary>
        /// Returns false with the handle marked invalid when both paths fail. The fallback always
        /// opens synchronously whatever async says. sLinkName changes only on success, and then to
        /// the requested name even when the legacy path was opened.
        /// </summary>
        public bool Open(string linkName, bool async)
        {
            Close();//to make sure there are no open handles

            PR("Opening a " + (async ? "async" : "sync") + " handle for: " + linkName);

            ipHandle = PriveRio.SafeNativeMethods.CreateFile(
                    linkName,
                    GenericRead,
                    FileShareReadWrite,
                    IntPtr.Zero,
                    OpenExisting,
                    async ? FileFlagOverlapped : 0,
                    IntPtr.Zero);

            if (ipHandle.IsClosed || ipHandle.IsInvalid)
            {
                PR("Failed to open handle. Trying for ZalvazoLegacyDevice");
                ipHandle = PriveRio.SafeNativeMethods.CreateFile(
                    @"\\.\ZalvazoLegacyDevice",
                    GenericRead,
                    FileShareReadWrite,
                    IntPtr.Zero,
                    OpenExisting,
                    0,
                    IntPtr.Zero);
                if (ipHandle.IsClosed || ipHandle.IsInvalid)
                {
                    PR("Failed to open a handle for: " + linkName);
                    ipHandle.SetHandleAsInvalid();
                    return false;
                }
            }
            PR("Handle " + ipHandle + " opened");
            this.sLinkName = linkName;
            return true;
        }

        /// <summary>
        /// Does nothing when no handle was ever opened or it is already invalid or closed.
        /// </summary>
        public void Close()
        {
            if (ipHandle == null) { 
                return; 
            }
            if (!ipHandle.IsInvalid && !ipHandle.IsClosed)
            {
                PR("Closing handle: " + ipHandle + " - " + LinkName);
                //since this only makes sure the handles get closed properly on dispose
                //make sure that we made it out of com device mode back to the ontrol panel
                //we are about to close the handle out. 
                this.StopCplMode();
                // StopCplMode runs first because it builds its device from sLinkName, which is
                // cleared below; the handle is closed explicitly and then marked invalid so the
                // SafeFileHandle does not release it again.
                PriveRio.SafeNativeMethods.CloseHandle(ipHandle);
                this.sLinkName = "";
                ipHandle.SetHandleAsInvalid();
            }
        }

        public SafeFileHandle Handle
        {
            get { return ipHandle; }
        }

        public string LinkName
        {
            get { return this.sLinkName; }
        }

        private void PR(string msg)
        {
            this.zalvazoDebug.WriteLine("HidHandle: " + msg);
        }

        /// <summary>
        /// Any active mode is stopped first; the flag then records whether the device reports
        /// entering the mode, and that result is returned.
        /// </summary>
        public bool StartCplMode()
        {
            if (this.bCplModeOn == true)
            {
                StopCplMode();
            }
            PriveRio.Device d = new PriveRio.Device(this.sLinkName);
            PriveRio.TorontoDevice td = new PriveRio.TorontoDevice(d);
            this.bCplModeOn = td.StartCplMode();
            PR("StartCplMode: Control Panel Status = " + this.bCplModeOn); 
            return this.bCplModeOn;
        }

        /// <summary>
        /// Returns true without touching the device when the mode is off; otherwise the flag stays
        /// set if the device refuses, and the result is whether stopping succeeded.
        /// </summary>
        public bool StopCplMode()
        {
            if (this.bCplModeOn == false)
            {
                return true;
            }
            PriveRio.Device d = new PriveRio.Device(this.sLinkName);
            PriveRio.TorontoDevice td = new PriveRio.TorontoDevice(d);
            this.bCplModeOn = !td.StopCplMode();
            PR("StopCplMode: Control Panel Status = " + this.bCplModeOn); 
            return !this.bCplModeOn;
        }

        public Guid Alias
        {
            get { return HidHandle.GetAlias(this.sLinkName); }
        }

        /// <summary>
        /// A PriveRio.DeviceException gives Guid.Empty; other exceptions propagate.
        /// </summary>
        public static Guid GetAlias(string linkName)
        {
            try
            {
                PriveRio.Device d = new PriveRio.Device(linkName);
                PriveRio.TorontoDevice td = new PriveRio.TorontoDevice(d);
                return td.Alias;
            }
            catch (PriveRio.DeviceException)
            {
                return Guid.Empty;
            }
        }


        public Guid Balias
        {
            get { return HidHandle.GetBalias(this.sLinkName); }
        }

        /// <summary>
        /// Same pattern as GetAlias but reads Balias, with Guid.Empty on PriveRio.DeviceException.
        /// </summary>
        public static Guid GetBalias(string linkName)
        {
            try
            {
                PriveRio.Device d = new PriveRio.Device(linkName);
                PriveRio.TorontoDevice td = new PriveRio.TorontoDevice(d);
                return td.Balias;
            }
            catch (PriveRio.DeviceException)
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Device objects are built outside the try, so their exceptions propagate; an inactive
        /// profile or a PriveRio.DeviceException while reading gives String.Empty.
        /// </summary>
        public static string GetActiveProfile(string linkName)
        {
            PriveRio.Device d = new PriveRio.Device(linkName);
            PriveRio.TorontoDevice td = new PriveRio.TorontoDevice(d);
            try
            {
                if (td.IsProfileActive)
                {
                    return td.Profile;
                }
            }
            catch (PriveRio.DeviceException)
            {

            }
            return String.Empty;
        }

        /// <summary>
        /// A null or empty file leaves the profile unchanged, and a PriveRio.DeviceException while
        /// setting it is swallowed, so callers get no failure signal.
        /// </summary>
        public static void SetActiveProfile(string linkName, string file)
        {
            PriveRio.Device d = new PriveRio.Device(linkName);
            PriveRio.TorontoDevice td = new PriveRio.TorontoDevice(d);
            try
            {
                if (!String.IsNullOrEmpty(file))
                {
                    td.Profile = file;
                }
            }
            catch (PriveRio.DeviceException)
            {
            }
        }

        /// <summary>
        /// Unlike the other helpers, nothing here catches exceptions from PriveRio.
        /// </summary>
        public static bool ClearProfile(string linkName)
        {
            PriveRio.Device d = new PriveRio.Device(linkName);
            PriveRio.TorontoDevice td = new PriveRio.TorontoDevice(d);
            return td.ClearProfile();
        }


    }
}
