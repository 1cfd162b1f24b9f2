/*
 * Drives the NoahLink API through one session with one device. Main gets the shared manager for
 * the driver path in the first argument. Run then opens an adaptor for the address in the second
 * argument, prints what the adaptor reports, registers a state callback and connects. It writes
 * and reads a characteristic, exchanges a short command and, when SupportV2 is true, a long one,
 * then tears everything down. Strings cross to native code as ANSI copies in unmanaged memory, and
 * byte buffers as raw pointers with explicit lengths.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using NoahLink;

/// <summary>
/// Does what a caller of the NoahLink API does, in order.
/// Usage: NoahLinkExample.exe DRIVER_PATH ADDRESS
/// </summary>
public static unsafe class Program
{
    /// <summary>
    /// The service and characteristic shared by the write and the read below; each call passes them
    /// through Text as a fresh native copy.
    /// </summary>
    const string ServiceUuid = "6e400001-b5a3-f393-e0a9-e50e24dcca9e";
    const string UserDataUuid = "6e400005-b5a3-f393-e0a9-e50e24dcca9e";

    static sbyte* Text(string s)
    {
        // Copies s into newly allocated unmanaged memory as a null-terminated ANSI string and
        // returns the raw pointer, the form every string parameter of the API takes.
        return (sbyte*)Marshal.StringToHGlobalAnsi(s);
    }

    static void OnStateChanged(void* context, BleCommunicationAdaptorState state)
    {
        // Has the shape of the native state-change callback: the context pointer is ignored and
        // the new state is printed by its enum name.
        Console.WriteLine("state: {0}", state);
    }

    static string Hex(byte* data, uint n)
    {
        // Copies n bytes from the native pointer into a managed array and formats them as
        // dash-separated hex pairs, so bytes 0x01 and 0xAB give "01-AB" and an n of zero gives an
        // empty string.
        byte[] bytes = new byte[n];
        Marshal.Copy(new IntPtr(data), bytes, 0, (int)n);
        return BitConverter.ToString(bytes);
    }

    public static int Main(string[] args)
    {
        // The driver path pointer is kept and passed on to Run, so the adaptor is created against
        // the same driver as the manager.
        sbyte* driverPath = Text(args[0]);
        void* manager = BleNoahLinkCi.BleNoahLinkManager_GetSharedInstance(driverPath);
        // A null manager ends the program with exit code 1 before Run is reached.
        if (manager == null)
        {
            Console.WriteLine("no manager");
            return 1;
        }
        return Run(manager, driverPath, args[1]);
    }

    // Compiled only once the manager has installed its resolver: Mono loads the driver's types
    // while it compiles the calls below.
    [MethodImpl(MethodImplOptions.NoInlining)]
    static int Run(void* manager, sbyte* driverPath, string address)
    {
        BleNoahLinkCi.BleNoahLinkManager_StartScan(manager);
        BleNoahLinkCi.BleNoahLinkManager_StopScan(manager);

        BleError error;
        void* adaptor = BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_Create(Text(address), driverPath, &error);
        // A null adaptor ends the run, but the shared manager is deleted first.
        if (adaptor == null)
        {
            Console.WriteLine("no adaptor for {0}", address);
            BleNoahLinkCi.BleNoahLinkManager_DeleteSharedInstance(manager);
            return 1;
        }
        // One 256-byte stack buffer is reused for the manufacturing data, the characteristic read,
        // the short command, the long command and their answers. Every length passed with it (256,
        // 4, 2, 5, 200, 256) stays within those 256 bytes.
        byte* data = stackalloc byte[256];
        // Identity and name come back as native char pointers and are copied into managed strings
        // by the sbyte* string constructor.
        Console.WriteLine("identity: {0}", new string(BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_Identity(adaptor)));
        Console.WriteLine("name: {0}", new string(BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_Name(adaptor)));
        Console.WriteLine("RSSI: {0}", BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_Rssi(adaptor));
        // The buffer size is passed as the limit, and the returned count is the number of bytes
        // that Hex prints.
        uint n = BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_ManufacturingData(adaptor, data, 256);
        Console.WriteLine("manufacturing data: {0}", Hex(data, n));

        // The delegate is held in a local so that GC.KeepAlive at the end can keep it from being
        // collected while native code holds the function pointer made from it.
        BleStateChangedCallback callback = OnStateChanged;
        // Only stateChanged is set; any other members of the struct keep their default zero
        // values.
        BleCommunicationAdaptorDelegate callbacks = new BleCommunicationAdaptorDelegate { stateChanged = Marshal.GetFunctionPointerForDelegate(callback) };
        // The callbacks are registered before Connect so that the state changes Connect causes can
        // be reported.
        BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_RegisterDelegate(adaptor, &callbacks);
        BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_Connect(adaptor);
        // Any state other than Connected right after Connect counts as failure, and the adaptor's
        // error text is printed.
        if (BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_GetState(adaptor) != BleCommunicationAdaptorState.Connected)
        {
            Console.WriteLine("error: {0}", new string(BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_GetErrorDescription(adaptor)));
            return 1;
        }

        byte[] userData = { 0x48, 0x41, 0x2D, 0x31 };
        // fixed pins the managed array so that its address stays valid for the length of the write
        // call.
        fixed (byte* p = userData)
        {
            BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_Write(adaptor, Text(ServiceUuid), Text(UserDataUuid), p, (uint)userData.Length, &error);
        }
        // Reads back from the same characteristic that was just written, with a limit of 4, the
        // length of that write. It prints as many bytes as the call reports, with the error value
        // beside them.
        n = BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_Read(adaptor, Text(ServiceUuid), Text(UserDataUuid), data, 4, &error);
        Console.WriteLine("read characteristic: {0} ({1})", Hex(data, n), error);

        // Command 0x02 reads [offset, count] of the device's memory; its answer is the code and the bytes.
        data[0] = 0;
        // Offset 0 and count 4 ask for four bytes, so the 5-byte receive below holds the answer
        // code followed by those four bytes.
        data[1] = 4;
        // The command code goes as its own argument here; only the two parameter bytes come from
        // the buffer.
        BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_Send(adaptor, 0x02, data, 2, &error);
        BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_Receive(adaptor, data, 5, &error);
        Console.WriteLine("command answer: {0} ({1})", Hex(data, 5), error);

        if (BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_SupportV2(adaptor))
        {
            uint mtu = BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_Send2MTU(adaptor);
            Console.WriteLine("long command size: {0}", mtu);
            // Command 0x01 writes [offset, bytes...]; a zero among them shows the framing at work.
            data[0] = 0x01;
            // Byte 0 is the command code 0x01 and byte 1 the offset 0x20. Bytes 2 to 199 hold 0,
            // 1, ..., 197, so the first data byte is the zero.
            data[1] = 0x20;
            for (int i = 2; i < 200; i++)
            {
                data[i] = (byte)(i - 2);
            }
            // Unlike Send, Send2 takes the command code inside the buffer, so all 200 bytes are
            // passed.
            BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_Send2(adaptor, data, 200, &error);
            // The answer may fill up to the whole 256-byte buffer; n is the count actually
            // received.
            n = BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_Receive2(adaptor, data, 256, &error);
            Console.WriteLine("long command answer: {0} ({1})", Hex(data, n), error);
        }

        // Teardown runs in reverse order of creation: disconnect, delete the adaptor, then delete
        // the shared manager.
        BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_Disconnect(adaptor);
        BleNoahLinkCi.BleNoahLinkCommunicationAdaptor_Delete(adaptor);
        BleNoahLinkCi.BleNoahLinkManager_DeleteSharedInstance(manager);
        // Keeps the callback delegate reachable until after the adaptor holding its function
        // pointer has been deleted.
        GC.KeepAlive(callback);
        return 0;
    }
}
