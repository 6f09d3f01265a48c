// Stand-in for the Windows Portable Devices (WPD) layer, which is not on this machine: a device is a
// folder. The devices are the folders in the folder that the environment variable WPD_DEVICES
// names, and each device folder holds a device.txt with its model, visible name, friendly name and
// manufacturer, one a line.
using System;
using System.Collections.Generic;
using System.IO;

namespace SDMToAndroid.Model
{
    /// <summary>
    /// The portable devices found by Refresh.
    /// </summary>
    public class PortableDeviceCollection : List<PortableDevice>
    {
        public void Refresh()
        {
            Clear();
            string root = Environment.GetEnvironmentVariable("WPD_DEVICES");
            if(string.IsNullOrEmpty(root) || !Directory.Exists(root))
                return;
            foreach(string dir in Directory.GetDirectories(root))
                Add(new PortableDevice(dir));
        }
    }

    /// <summary>
    /// A file entry on a device; Id is its full path.
    /// </summary>
    public class PortableDeviceFile
    {
        public PortableDeviceFile(string id)
        { Id = id; }

        public string Id { get; private set; }
    }

    /// <summary>
    /// A folder on a device; Files holds what the last Enumerate found in it.
    /// </summary>
    public class PortableDeviceFolder : PortableDeviceFile
    {
        public PortableDeviceFolder(string id) : base(id)
        { Files = new List<PortableDeviceFile>(); }

        public List<PortableDeviceFile> Files { get; private set; }
    }

    /// <summary>
    /// A device folder, or with an empty device id a removable drive whose root is FriendlyName.
    /// </summary>
    public class PortableDevice : IDisposable
    {
        public PortableDevice(string deviceId)
        { DeviceId = deviceId; }

        public string DeviceId { get; private set; }
        public string DevModel { get; private set; }
        public string VisibleName { get; private set; }
        public string FriendlyName { get; set; }
        public string Manufacturer { get; private set; }

        public bool IsDisk
        { get { return DeviceId == ""; } }

        public void Connect()
        {
            // A disk has no device.txt; its only property is the drive name set by its maker.
            if(IsDisk)
                return;
            string[] lines = File.ReadAllLines(Path.Combine(DeviceId, "device.txt"));
            DevModel = lines[0];
            VisibleName = lines[1];
            FriendlyName = lines[2];
            Manufacturer = lines[3];
        }

        // A folder holds nothing open, so there is nothing to release.
        public void Disconnect()
        { }

        public void Dispose()
        { }

        /// <summary>
        /// Returns the folder at path, its names separated by backslashes, from the device's root,
        /// or null when it is not there.
        /// </summary>
        public PortableDeviceFolder FindPath(string path)
        {
            string full = Path.Combine(IsDisk ? FriendlyName : DeviceId,
                                       path.Replace('\\', Path.DirectorySeparatorChar));
            return Directory.Exists(full) ? new PortableDeviceFolder(full) : null;
        }

        /// <summary>
        /// Returns the first folder named name at most depth levels below parent, or null.
        /// </summary>
        public PortableDeviceFolder FindFolder(PortableDeviceFolder parent, string name,
                                               int depth = int.MaxValue)
        {
            foreach(string dir in Directory.GetDirectories(parent.Id))
            {
                PortableDeviceFolder folder = new PortableDeviceFolder(dir);
                if(Path.GetFileName(dir) == name)
                    return folder;
                folder = depth > 1 ? FindFolder(folder, name, depth - 1) : null;
                if(folder != null)
                    return folder;
            }
            return null;
        }

        /// <summary>
        /// Fills folder.Files anew with its folders and files; unless oneLevel, each subfolder's
        /// too, all the way down.
        /// </summary>
        public void Enumerate(PortableDeviceFolder folder, bool oneLevel)
        {
            folder.Files.Clear();
            foreach(string dir in Directory.GetDirectories(folder.Id))
            {
                PortableDeviceFolder sub = new PortableDeviceFolder(dir);
                if(!oneLevel)
                    Enumerate(sub, false);
                folder.Files.Add(sub);
            }
            foreach(string file in Directory.GetFiles(folder.Id))
                folder.Files.Add(new PortableDeviceFile(file));
        }

        /// <summary>
        /// Copies folder, with all below it, to the local folder dest.
        /// </summary>
        public void DownloadPath(PortableDeviceFolder folder, string dest)
        {
            Directory.CreateDirectory(dest);
            foreach(string file in Directory.GetFiles(folder.Id))
                File.Copy(file, Path.Combine(dest, Path.GetFileName(file)));
            foreach(string dir in Directory.GetDirectories(folder.Id))
                DownloadPath(new PortableDeviceFolder(dir), Path.Combine(dest, Path.GetFileName(dir)));
        }

        public void DeletePath(PortableDeviceFolder folder)
        { Directory.Delete(folder.Id, true); }
    }
}
