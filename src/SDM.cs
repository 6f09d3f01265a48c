/*
 * Exposes device listing, selection, copying and cleanup as a COM-visible interface, forwarding
 * every call to the static SDMData class, so all instances share one device list and one selected
 * device.
 */
using System;
using System.Runtime.InteropServices;

namespace SDMToAndroid
{
    [Guid("3C10B46D-DEF3-4070-9151-5477BD285ACD"), ComVisible(true)]
    public class SDM : ISDMAndrInterface
    {
        public int RefreshDevices()
        {
            SDMData.RefreshDevices();
            return SDMData.DevList.Count;
        }

        public string GetDevice(uint devIdx)
        { return SDMData.GetDevice(devIdx); }

        public string SelectDevice(string devId)
        { return SDMData.SelectDevice(devId); }

        public void Close(bool cleanDev)
        { SDMData.Clean(cleanDev); }

        public string CopyData(string pathId)
        { return SDMData.CopyData(pathId); }

        public void ClearDevice(string devDir)
        { SDMData.ClearCurrDevice(devDir); }
    }
}
