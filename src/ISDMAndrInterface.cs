using System;
using System.Runtime.InteropServices;

namespace SDMToAndroid
{
    /// <summary>
    /// COM interface of SDM, through which a calling program lists, selects, copies and clears
    /// portable devices.
    /// </summary>
    [Guid("8854B68C-596D-4690-BD48-C75EB3F46ED8"), ComVisible(true)]
    public interface ISDMAndrInterface
    {
        int RefreshDevices();

        string GetDevice(uint devIdx);

        string SelectDevice(string devId);

        void Close(bool cleanDev);

        string CopyData(string pathId);

        void ClearDevice(string devDir);
    }
}
