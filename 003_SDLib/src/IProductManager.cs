/*
 * Declares the library entry point. It loads libraries from files, creates wired or wireless
 * communication adaptors and runs a wireless device scan in Begin/End form. It also turns error
 * codes and names into text and hands out manufacturing, event, wireless control and
 * connected-device objects.
 */
using System;

namespace SDLib
{
    public interface IProductManager : ISDObject
    {
        uint Version { get; }
        string BLEDriverPath { get; set; }

        ILibrary LoadLibraryFromFile(string path);
        ICommunicationAdaptor CreateCommunicationInterface(
            string interfaceName,
            CommunicationPort port,
            string interfaceOptions
        );

        /// <summary>
        /// The scan result is obtained by passing the returned IAsyncResult to
        /// EndScanForWirelessDevices, which yields an IScanList.
        /// </summary>
        IAsyncResult BeginScanForWirelessDevices(WirelessProgrammerType interfaceName,
            string comPort,
            CommunicationPort port,
            string interfaceOptions,
            bool clearBondTable
        );
        IScanList EndScanForWirelessDevices(IAsyncResult async);

        string GetErrorString(int errorCode);
        string GetDetailedErrorString(int errorCode);
        string GetDetailedErrorStringFromName(string errorName);
        int GetErrorCodeFromName(string errorName);

        string GetCommunicationInterfaceString(int index);
        int GetCommunicationInterfaceCount();

        IManufacturing GetManufacturing();
        ICommunicationAdaptor CreateWirelessCommunicationInterface(string uuid);

        IEventHandler GetEventHandler();
        IWirelessControl GetWirelessControl();
        IiOSConnectedDeviceList iOSGetConnectedDevices();
        IConnectedDeviceList WirelessGetConnectedDevices();
    }
}
