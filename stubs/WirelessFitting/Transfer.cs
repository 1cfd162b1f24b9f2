// Stand-in for the Bluetooth dongle's driver (Transfer). It is not the vendor's code. Issue 6
// gives it simulated earbuds; until then only what the service needs to build is declared.
using System;

public static class Transfer
{
    public static int Init()
    {
        throw new NotImplementedException("The dongle stand-in comes with the new device path (issue 6).");
    }

    public static int SendData(int tag1, int tag2, ref byte data, int size, int type)
    {
        throw new NotImplementedException("The dongle stand-in comes with the new device path (issue 6).");
    }

    public static int RecvData(int timeout1, int timeout2, ref int tag1, ref int tag2, ref byte data, ref int numBytes)
    {
        throw new NotImplementedException("The dongle stand-in comes with the new device path (issue 6).");
    }
}
