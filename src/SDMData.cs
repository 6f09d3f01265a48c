/*
 * Keeps one shared device list, one selected device and the data folder found on it, all in static
 * state. RefreshDevices rebuilds the list, GetDevice describes entries, and SelectDevice connects
 * a device and locates its data folder. CopyData downloads that folder into a fixed temp
 * directory, ClearCurrDevice deletes a named subfolder locally and on the device, and Clean ends
 * the session. CopyData and ClearCurrDevice do nothing useful until SelectDevice has found a
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using SDMToAndroid.Model;

namespace SDMToAndroid
{
    static class SDMData
    {
        private static PortableDeviceCollection _devList;
        private static PortableDevice _currDev;
        /// <summary>
        /// Folder located by FindPathId on the selected device; it is reset whenever the selected
        /// device changes.
        /// </summary>
        private static PortableDeviceFolder _currRootPath;

        public static PortableDevice CurrDev
        {
            get { return _currDev; }
            // Assigning the same device does nothing, so it is not reconnected; a different one
            // disconnects the old device, connects the new one and looks up its data folder.
            private set
            {
                if(_currDev != value)
                {
                    if(_currDev != null)
                    {
                        _currDev.Disconnect();
                        _currDev = null;
                        _currRootPath = null;
                    }
                    _currDev = value;
                    if(value == null)
                    {
                        _currRootPath = null;
                        return;
                    }
                    _currDev.Connect();
                    // May be null when no folder is found, which makes SelectDevice and CopyData
                    // return null.
                    _currRootPath = FindPathId(_currDev);
                }
            }
        }

        private static void CheckDevList()
        {
            // Assigning through the setter also runs Refresh on the new collection.
            if(DevList == null)
                DevList = new PortableDeviceCollection();
        }

        /// <summary>
        /// Portable devices found are each connected and disconnected once; only when none are
        /// found are removable drives added as devices named by their drive name.
        /// </summary>
        private static void Refresh()
        {
            DevList.Refresh();
            if(DevList.Count > 0)
            {
                foreach(PortableDevice dev in DevList)
                {
                    dev.Connect();
                    dev.Disconnect();
                }
            }
            else
            { // Look for mountpoints
                var drives = (from d in DriveInfo.GetDrives()
                              where d.DriveType == DriveType.Removable
                              select d).ToArray();
                foreach(DriveInfo info in drives)
                    DevList.Add(new PortableDevice("") { FriendlyName = info.Name });
            }
        }

        /// <summary>
        /// Errors while deleting are swallowed. The device folder is deleted only when cleanDev is
        /// set, and the list is dropped only if a device was selected.
        /// </summary>
        public static void Clean(bool cleanDev)
        {
            try { Directory.Delete(GetTmpPath(), true); } catch { }
            if(CurrDev == null)
                return;
            try
            { if(cleanDev && _currRootPath != null)
                    CurrDev.DeletePath(_currRootPath); }
            catch { }
            DevList = null;
        }

        #region Device Objects

        public static PortableDeviceCollection DevList
        {
            get { return _devList; }
            private set
            {
                // Devices of the old list are disposed before it is replaced, including when it is
                // set to null; the selected device is one of them, so it is let go first.
                if(_devList != null)
                {
                    CurrDev = null;
                    foreach(PortableDevice dev in _devList)
                        dev.Dispose();
                }
                _devList = value;
                if(value != null)
                    Refresh();
            }
        }

        public static void RefreshDevices()
        {
            // Setting null first disposes the old devices and lets go of the selected one; the new
            // collection is filled by Refresh.
            DevList = null;
            DevList = new PortableDeviceCollection();
        }

        /// <summary>
        /// Returns six lines: id, model, visible name, friendly name, manufacturer and 1 or 0 for a
        /// disk. An index at or past the count returns null.
        /// </summary>
        public static string GetDevice(uint devIdx)
        {
            CheckDevList();
            if(devIdx >= DevList.Count)
                return null;
            PortableDevice dev = DevList[(int) devIdx];
            StringBuilder result = new StringBuilder();
            result.AppendLine(dev.DeviceId);
            result.AppendLine(dev.DevModel);
            result.AppendLine(dev.VisibleName);
            result.AppendLine(dev.FriendlyName);
            result.AppendLine(dev.Manufacturer);
            result.AppendLine((dev.IsDisk ? 1 : 0).ToString());
            return result.ToString();
        }

        #endregion

        #region DATA Transfer

        /// <summary>
        /// A disk device is searched directly for the file path. Any other device is accepted only
        /// if the Android folder found from the data path has at least one subfolder with entries.
        /// </summary>
        private static PortableDeviceFolder FindPathId(PortableDevice device)
        {
            CheckDevList();
            if(device == null)
                return null;
            device.Connect();
            if(!device.IsDisk)
            {
                PortableDeviceFolder path = device.FindPath(@"BelvedorDM\BELVEDOR.DAT");
                if(path == null)
                    return null;
                PortableDeviceFolder android = device.FindFolder(path, "Android", 5);
                if(android == null)
                    return null;
                device.Enumerate(android, true);
                if(android.Files.Count == 0)
                    return null;
                // Only folder entries are checked; the first non-empty one accepts the path.
                foreach(PortableDeviceFolder dir in android.Files.OfType<PortableDeviceFolder>())
                {
                    device.Enumerate(dir, true);
                    if(dir.Files.Count > 0)
                        return path;
                }
                return null;
            }
            return device.FindPath("Belvedor.dat");
        }

        /// <summary>
        /// Returns true only if root itself was deleted. Example: root holding only an empty folder
        /// a; the first pass deletes a, the loop repeats, root now has no folders or files and is
        /// deleted, so true. A folder with files is kept and stops its parents from being deleted.
        /// </summary>
        private static bool RemoveEmptyDir(string root)
        {
            bool delete, result;
            do
            {
                delete = result = false;
                string[] dirs = Directory.GetDirectories(root);
                if(dirs.Length > 0)
                {
                    foreach(string dir in dirs)
                    {
                        if(RemoveEmptyDir(dir))
                            result = true;
                    }
                    // Repeat only when a child was removed, since root may now be empty.
                    delete = result;
                }
                else
                {
                    if(Directory.GetFiles(root).Length > 0)
                        return false;
                    try { Directory.Delete(root); }
                    catch { return false; }
                    return true;
                }
            } while(delete);
            return false;
        }

        /// <summary>
        /// Shared by CopyData, ClearCurrDevice and Clean, so Clean deletes whatever CopyData left.
        /// </summary>
        private static string GetTmpPath()
        { return Path.Combine(Path.GetTempPath(), "Belvedor", "Android"); }

        public static string SelectDevice(string devId)
        {
            CheckDevList();
            // No match sets CurrDev to null, which disconnects the previously selected device.
            CurrDev = (from d in DevList
                       where d.DeviceId == devId
                       select d).FirstOrDefault();
            if(CurrDev == null || _currRootPath == null)
                return null;
            // Disk devices are selected, but no folder id is returned for them.
            if(CurrDev.IsDisk)
                return null;
            return _currRootPath.Id;
        }

        public static string CopyData(string pathId)
        {
            string local = GetTmpPath(), dest = Path.Combine(local, "BELVEDOR.DAT");
            // The previous copy is removed first so old files never mix with the new download.
            try { Directory.Delete(local, true); }
            catch { }
            if(CurrDev == null || _currRootPath == null)
                return null;
            try
            {
                Directory.CreateDirectory(local);
                CurrDev.DownloadPath(_currRootPath, dest);
                // Every INDEX.dat at any depth of the copy is removed before empty folders are
                // pruned.
                var toDelete = Directory.GetFiles(local, "INDEX.dat", SearchOption.AllDirectories);
                foreach(string file in toDelete)
                    File.Delete(file);
            }
            catch { return null; }
            // Null means nothing usable was copied: the copy failed, or the folder ended up empty
            // and was deleted.
            if(RemoveEmptyDir(local))
                return null;
            return local;
        }

        public static void ClearCurrDevice(string devDir)
        {
            if(_currDev == null)
                return;
            try
            {
                // Remove local path, if exist
                var todel = !Directory.Exists(GetTmpPath()) ? new string[0] :
                            Directory.GetDirectories(GetTmpPath(),
                                                     devDir, SearchOption.AllDirectories);
                if (todel.Length > 0)
                {
                    foreach (string dir in todel)
                        Directory.Delete(dir, true);
                }

                //Remove device path, if exist
                if (CurrDev == null || _currRootPath == null)               
                    return;

                // On the device, the folder is looked up by name under the located data folder;
                // any exception ends the method silently.
                var devPath = CurrDev.FindFolder(_currRootPath, devDir);
                if (devPath != null)
                    CurrDev.DeletePath(devPath);
            }
            catch { }
        }

        #endregion
    }
}
