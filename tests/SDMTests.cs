using System;
using System.IO;

using Xunit;

namespace SDMToAndroid.Tests
{
    /// <summary>
    /// The jobs of SDM on device folders made under WPD_DEVICES. SDMData keeps one state for the
    /// whole process, so every test stays in this one class and starts, as a caller does, with
    /// RefreshDevices.
    /// </summary>
    public class SDMTests : IDisposable
    {
        private readonly string _devices = Path.Combine(Path.GetTempPath(), "wpd-" + Guid.NewGuid());
        private readonly SDM _sdm = new SDM();

        public SDMTests()
        { Environment.SetEnvironmentVariable("WPD_DEVICES", _devices); }

        public void Dispose()
        { Directory.Delete(_devices, true); }

        /// <summary>
        /// Makes a device folder with its device.txt and the given entries below the data root,
        /// which is there only when an entry is given; an entry ending in / is a folder.
        /// </summary>
        private string MakeDevice(string name, params string[] entries)
        {
            string dev = Path.Combine(_devices, name), root = DataRoot(dev);
            Directory.CreateDirectory(dev);
            File.WriteAllLines(Path.Combine(dev, "device.txt"),
                               new[] { "Model " + name, "Visible " + name, "Friendly " + name, "Maker" });
            foreach(string entry in entries)
            {
                string path = Path.Combine(root, entry);
                // For a folder entry, the trailing / makes GetDirectoryName the folder itself.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if(!entry.EndsWith("/"))
                    File.WriteAllText(path, entry);
            }
            return dev;
        }

        private static string DataRoot(string dev)
        { return Path.Combine(dev, "BelvedorDM", "BELVEDOR.DAT"); }

        [Fact]
        public void ListsDevicesWithTheirProperties()
        {
            string dev = MakeDevice("phone");
            Assert.Equal(1, _sdm.RefreshDevices());
            Assert.Equal(new[] { dev, "Model phone", "Visible phone", "Friendly phone", "Maker", "0", "" },
                         _sdm.GetDevice(0).Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            Assert.Null(_sdm.GetDevice(1));
        }

        [Fact]
        public void SelectsOnlyADeviceThatHoldsData()
        {
            string full = MakeDevice("full", "Android/Visits/visits.txt");
            string none = MakeDevice("none");
            string empty = MakeDevice("empty", "Android/Visits/", "Android/Photos/");
            _sdm.RefreshDevices();
            Assert.Equal(DataRoot(full), _sdm.SelectDevice(full));
            Assert.Null(_sdm.SelectDevice("unknown"));
            Assert.Null(_sdm.SelectDevice(none));
            Assert.Null(_sdm.SelectDevice(empty));
        }

        [Fact]
        public void CopiesDataWithoutIndexFiles()
        {
            string dev = MakeDevice("phone", "Android/Visits/visits.txt", "Android/Visits/INDEX.dat",
                                    "Android/Visits/Old/old.txt", "Android/Photos/INDEX.dat");
            _sdm.RefreshDevices();
            _sdm.SelectDevice(dev);
            string local = _sdm.CopyData(null);
            string android = Path.Combine(local, "BELVEDOR.DAT", "Android");
            Assert.True(File.Exists(Path.Combine(android, "Visits", "visits.txt")));
            Assert.True(File.Exists(Path.Combine(android, "Visits", "Old", "old.txt")));
            Assert.Empty(Directory.GetFiles(local, "INDEX.dat", SearchOption.AllDirectories));
            Assert.False(Directory.Exists(Path.Combine(android, "Photos")));

            _sdm.SelectDevice("unknown");
            Assert.Null(_sdm.CopyData(null));
        }

        [Fact]
        public void ClearsAFolderLocallyAndOnTheDevice()
        {
            string dev = MakeDevice("phone", "Android/Visits/visits.txt", "Android/Photos/photo.txt");
            _sdm.RefreshDevices();
            _sdm.SelectDevice(dev);
            string local = _sdm.CopyData(null), android = Path.Combine(local, "BELVEDOR.DAT", "Android");
            _sdm.ClearDevice("Visits");
            Assert.False(Directory.Exists(Path.Combine(android, "Visits")));
            Assert.False(Directory.Exists(Path.Combine(DataRoot(dev), "Android", "Visits")));
            Assert.True(Directory.Exists(Path.Combine(android, "Photos")));
            Assert.True(Directory.Exists(Path.Combine(DataRoot(dev), "Android", "Photos")));

            // With no local copy, the folder on the device is still deleted.
            Directory.Delete(local, true);
            _sdm.ClearDevice("Photos");
            Assert.False(Directory.Exists(Path.Combine(DataRoot(dev), "Android", "Photos")));
        }

        [Fact]
        public void CloseRemovesTheCopyAndOnRequestTheDeviceData()
        {
            string dev = MakeDevice("phone", "Android/Visits/visits.txt");
            _sdm.RefreshDevices();
            _sdm.SelectDevice(dev);
            string local = _sdm.CopyData(null);
            _sdm.Close(false);
            Assert.False(Directory.Exists(local));
            Assert.True(Directory.Exists(DataRoot(dev)));
            // Close lets the device go, so nothing is left to copy from.
            Assert.Null(_sdm.CopyData(null));

            _sdm.RefreshDevices();
            _sdm.SelectDevice(dev);
            _sdm.Close(true);
            Assert.False(Directory.Exists(DataRoot(dev)));
        }
    }
}
