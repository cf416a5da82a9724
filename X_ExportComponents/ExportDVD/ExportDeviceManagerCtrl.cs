/*
 * Watches CD-ROM and removable drives and reports changes to the device manager control obtained
 * from the module manager. Initialize registers the window for shell media notifications, takes a
 * baseline of drives and hooks the window's messages; Shutdown unhooks and disposes the control.
 * Shell media messages and device arrival or removal messages queue one dispatcher callback. That
 * callback first diffs the set of drives to report devices added or removed, then compares the
 * readiness of known drives to report media mounted or removed.
 */
using System;
using System.IO;
using System.Windows.Interop;
using System.Windows.Threading;
using Braveren.AppFramework.InterOp;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Export.Tools;
using Braveren.TaltaNia;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF.Shell;
using System.Collections.Generic;
using System.Linq;

namespace Braveren.NGStudio.EditorComponents.Export.ExportDVD
{
    public class ExportDeviceManagerCtrl : IExportDeviceManagerCtrl, IPublicInterface
    {
        #region fields

        /// <summary>
        /// Window whose hook receives the shell and device-change messages; it is null after
        /// Shutdown.
        /// </summary>
        private HwndSource _hwndSource;
        /// <summary>
        /// The same delegate instance goes to AddHook and RemoveHook.
        /// </summary>
        private HwndSourceHook _sourceHook;
        /// <summary>
        /// Dispatcher of the thread that created this object; all change handling is queued onto
        /// it.
        /// </summary>
        private Dispatcher _dispatcher;
        private IDeviceManagerControl _deviceManagerControl;
        /// <summary>
        /// Maps each drive root to its readiness at the last check; UpdateDrives adds and removes
        /// keys, and UpdateDrivesState records readiness flips.
        /// </summary>
        private Dictionary<string, bool> _detectedDrives = new Dictionary<string,bool>();

        #endregion

        #region constructor

        public ExportDeviceManagerCtrl()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            _sourceHook = SourceHook;
        }

        #endregion

        #region IExportDeviceManagerCtrl 成员

        public void Initialize(System.Windows.Interop.HwndSource hwndSource)
        {
            if (hwndSource == null)
            {
                // A null window is rejected before any state is stored.
                throw new InvalidOperationException("hwnd source");
            }
            _hwndSource = hwndSource;
            IExportModuleManager iExportModuleManager = PublicInterface.Get<IExportModuleManager>();
            if (iExportModuleManager == null)
            {
                ResDebug.wPrintf(0x1CA, 0, "ExportDeviceManagerCtrl::Initialize:Cannot get implementation of IExportModuleManager\n", new object[0]);
                // Without the module manager, no shell registration, control or hook is set up, so
                // no changes are ever reported.
                return;
            }

            IntPtr ptr;
            // The shell Drives folder is the root of the change registration.
            ShellAPI.SHGetSpecialFolderLocation(hwndSource.Handle, ShellAPI.CSIDL.DRIVES, out ptr);

            var m = new ShellAPI.SHChangeNotifyEntry { pIdl = ptr, Recursively = true };

            // Asks the shell to post ShellNotifyMsg to this window when media is inserted or
            // removed anywhere under Drives.
            ShellAPI.SHChangeNotifyRegister(hwndSource.Handle,
                    ShellAPI.SHCNRF.ShellLevel |
                    ShellAPI.SHCNRF.InterruptLevel,
                    ShellAPI.SHCNE.MEDIAINSERTED | ShellAPI.SHCNE.MEDIAREMOVED,
                    ShellAPI.WM.ShellNotifyMsg,
                    1,
                    new[] { m });
           
            _deviceManagerControl = iExportModuleManager.GetManagerControl();

            // The baseline is taken before the hook is added, so the first message is compared
            // against the drives present now.
            _detectedDrives = GetCurrentDrives();
            _hwndSource.AddHook(_sourceHook);
        }

        public void Shutdown()
        {
            if (_hwndSource != null)
            {
                _hwndSource.RemoveHook(_sourceHook);
            }
            _hwndSource = null;
            if (_deviceManagerControl != null)
            {
                // The control is disposed here, so Initialize must run again before any further
                // notifications.
                _deviceManagerControl.Dispose();
            }
            _deviceManagerControl = null;
        }

        #endregion

        /// <summary>
        /// Filter cdrom and removable drives.
        /// </summary>
        /// <param name="driveLetter"></param>
        /// <returns></returns>
        private bool FilterDrive(String driveLetter)
        {
            DriveType driveType = (DriveType)Win32Import.GetDriveType(driveLetter);
            // Fixed, network and other drive types are left out of tracking.
            return driveType == DriveType.CDRom || driveType == DriveType.Removable;
        }

        /// <summary>
        /// Get drive state.
        /// </summary>
        /// <param name="driveName"></param>
        /// <returns></returns>
        private bool IsDriveReady(String driveName)
        {
            try
            {
                System.IO.DriveInfo info = new System.IO.DriveInfo(driveName);
                return info.IsReady;
            }
            catch (Exception)
            {
                System.Diagnostics.Debug.Print("未装盘会抛异常");
            }
            // Any exception from DriveInfo, such as when no disc is loaded, counts as not ready.
            return false;
        }

        /// <summary>
        /// Get current drives info.
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, bool> GetCurrentDrives()
        {
            Dictionary<string, bool> drives = new Dictionary<string, bool>();
            foreach(var drive in Environment.GetLogicalDrives())
            {
                //筛选drive
                if (!FilterDrive(drive))
                {
                    continue;
                }

                // Keys are roots from GetLogicalDrives, such as D:\, each probed for readiness.
                drives.Add(drive, IsDriveReady(drive));
            }
            return drives;
        }

        /// <summary>
        /// Update drive.
        /// </summary>
        private void UpdateDrives()
        {
            lock (this)
            {
                // Only key sets are compared here; readiness changes are left to
                // UpdateDrivesState.
                var currentDrives = GetCurrentDrives().Keys.ToArray();
                var oldDrives = _detectedDrives.Keys.ToArray();
                //添加记录
                foreach (var drive in currentDrives)
                {
                    // Example: recorded {D:\, E:\} and current {D:\, F:\} reports F:\ as Mounted
                    // here and E:\ as Removed below.
                    if (!oldDrives.Contains(drive))
                    {
                        // A new drive's readiness is stored now, so UpdateDrivesState reports no
                        // media change for it in the same pass.
                        _detectedDrives.Add(drive, IsDriveReady(drive));
                        _deviceManagerControl.NotifyDeviceChanged(NotifyReason.Mounted, drive);
                        ExportDebug.Write(ExportDebugUser.ExportDeviceManagerCtrl, ExportDebugLevel.Trace, String.Format("Add device:{0}", drive));
                    }
                }

                //移除记录
                foreach (var oldDrive in oldDrives)
                {
                    if (!currentDrives.Contains(oldDrive))
                    {
                        _detectedDrives.Remove(oldDrive);
                        _deviceManagerControl.NotifyDeviceChanged(NotifyReason.Removed, oldDrive);
                        ExportDebug.Write(ExportDebugUser.ExportDeviceManagerCtrl, ExportDebugLevel.Trace, String.Format("Remove device:{0}", oldDrive));
                    }
                }
            }
        }

        /// <summary>
        /// Update drives state.
        /// </summary>
        private void UpdateDrivesState()
        {
            lock (this)
            {
                Dictionary<string, bool> currentDrives = GetCurrentDrives();
                foreach (var drive in currentDrives.Keys)
                {
                    // Unrecorded drives are skipped; for example, D:\ recorded as false and now
                    // ready reports Mounted media and stores true.
                    if (_detectedDrives.Keys.Contains(drive) && currentDrives[drive] != _detectedDrives[drive])
                    {
                        //更新row状态
                        _detectedDrives[drive] = currentDrives[drive];
                        if (currentDrives[drive])
                        {
                            _deviceManagerControl.NotifyMediaChanged(NotifyReason.Mounted, drive);
                            ExportDebug.Write(ExportDebugUser.ExportDeviceManagerCtrl, ExportDebugLevel.Trace,
                                              String.Format("Mount media:{0}", drive));
                        }
                        else
                        {
                            _deviceManagerControl.NotifyMediaChanged(NotifyReason.Removed, drive);
                            ExportDebug.Write(ExportDebugUser.ExportDeviceManagerCtrl, ExportDebugLevel.Trace,
                                              String.Format("Unmount media:{0}", drive));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Message Listner.
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr SourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            //处理update drives
            Action updateDriveCallback = () =>
                                             {
                                                 // Monitor locks are re-entrant, so the nested
                                                 // lock(this) in both methods does not block;
                                                 // UpdateDrives runs first so new drives are recorded
                                                 // before readiness is compared.
                                                 lock(this)
                                                 {
                                                     UpdateDrives();
                                                     UpdateDrivesState();    
                                                 }
                                             };

            //shell driver msg 
            if (msg == (int) ShellAPI.WM.ShellNotifyMsg)
            {
                // For this registration, lParam carries the shell event code.
                ShellAPI.SHCNE notifyEvent = (ShellAPI.SHCNE) lParam.ToInt32();
                if (notifyEvent == ShellAPI.SHCNE.MEDIAINSERTED || notifyEvent == ShellAPI.SHCNE.MEDIAREMOVED)
                {
                    // The update is queued rather than run inside the hook, so it runs later on
                    // the creating thread.
                    _dispatcher.BeginInvoke(updateDriveCallback);
                }
            }
            //driver change msg
            if (msg == (int) ShellAPI.WM.DevicechangeMsg)
            {
                // wParam carries the device-change event type; other device events are ignored.
                DbtHookAction action = (DbtHookAction) wParam.ToInt32();
                if (action == DbtHookAction.DeviceArrival || action == DbtHookAction.DeviceRemoveComplete)
                {
                    _dispatcher.BeginInvoke(updateDriveCallback);
                }
            }
            // handled is never set, so other hooks and the window still see these messages.
            return IntPtr.Zero;
        }

        public string Description
        {
            get { return "Export device manager ctrl"; }
        }
    }
}
