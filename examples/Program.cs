using System;
using System.IO;

using SDMToAndroid;

namespace Example
{
    /// <summary>
    /// A calling program's part: lists the devices, selects the first that holds data, copies that
    /// data and closes without touching the device.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            ISDMAndrInterface sdm = new SDM();
            int count = sdm.RefreshDevices();
            Console.WriteLine("Devices: " + count);
            string root = null;
            for(uint i = 0; i < count; i++)
            {
                string dev = sdm.GetDevice(i);
                Console.Write(dev);
                if(root == null)
                {
                    root = sdm.SelectDevice(dev.Split('\r', '\n')[0]);
                    Console.WriteLine("Data root: " + (root ?? "null"));
                }
            }
            string local = sdm.CopyData(root);
            Console.WriteLine("Local copy: " + (local ?? "null"));
            if(local != null)
            {
                foreach(string file in Directory.GetFiles(local, "*", SearchOption.AllDirectories))
                    Console.WriteLine("  " + file);
            }
            sdm.Close(false);
        }
    }
}
