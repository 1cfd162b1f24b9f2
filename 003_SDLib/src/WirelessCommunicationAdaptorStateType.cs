/*
 * Lists wireless adaptor connection states with fixed values from zero to four, the error state
 * being last.
 */
namespace SDLib
{
    public enum WirelessCommunicationAdaptorStateType
    {
        kDisconnecting = 0,
        kDisconnected = 1,
        kConnecting = 2,
        kConnected = 3,
        kErrorState = 4
    }
}
