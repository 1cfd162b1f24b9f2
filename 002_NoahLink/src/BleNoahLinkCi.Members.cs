/*
 * Implements a communication adaptor and a device manager as unmanaged structs. They reach their
 * managed objects (the BLE device, the USB device, a semaphore, UUIDs, characteristic callbacks)
 * through GCHandles, so each Initialize must be paired with one Destroy that detaches event
 * handlers and frees every handle. Short commands go out as a command byte plus payload on one
 * characteristic. Long commands are COBS-encoded frames written to another characteristic; their
 * answers arrive as notifications that CharacteristicCallBack splits at zero bytes, queues, and
 * signals on the shared semaphore. CommAdaptorReceive2 waits on that semaphore, then decodes each
 * frame into the caller's buffer. Every state change, failures included, passes through SetState,
 * which stores an error text and calls the caller's stateChanged pointer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Nibelung.CPD;
using Nibelung.CPD.Device;
using Nibelung.CPD.GATT;
using Nibelung.Domain;

[assembly: InternalsVisibleTo("Part002.Tests")]

namespace NoahLink
{
    public static partial class BleNoahLinkCi
    {
        // The hearing aid's GATT service and the characteristics the adaptor uses in it.
        private const string ServiceUuidText = "6e400001-b5a3-f393-e0a9-e50e24dcca9e";
        /// <summary>
        /// CommAdaptorSend writes each short command to this characteristic. The long-command one
        /// below is where CommAdaptorSend2 writes COBS frames and whose notifications
        /// CommAdaptorReceive2 reads.
        /// </summary>
        private const string CmdRecvUuidText = "6e400002-b5a3-f393-e0a9-e50e24dcca9e";
        private const string LongCmdUuidText = "6e400003-b5a3-f393-e0a9-e50e24dcca9e";
        private const string WriteWithoutResponseUuidText = "6e400004-b5a3-f393-e0a9-e50e24dcca9e";

        /// <summary>
        /// How long Receive2 waits for a long-command answer.
        /// </summary>
        private const int ReceiveTimeoutMs = 5000;

        #region Helpers
        /// <summary>
        /// Installs a resolver that loads the driver's assemblies from the driver path; the handler
        /// is handed back so the manager can remove it when it is destroyed.
        /// </summary>
        internal static void AssemblyLoadResolve(ref ResolveEventHandler aHandler, string nlwpath)
        {
            // An assembly already loaded from nlwpath is handed back instead of loading its file
            // again, so the domain keeps one copy of each driver assembly. A null result lets
            // resolution fail as it would without the handler.
            aHandler = (sender, args) =>
            {
                string name = new AssemblyName(args.Name).Name;
                foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (!loaded.IsDynamic && loaded.GetName().Name == name && loaded.Location != "" && PathsEqual(Path.GetDirectoryName(loaded.Location), nlwpath))
                    {
                        return loaded;
                    }
                }
                // Only the simple name from args.Name picks the file; version and culture are
                // dropped and name + ".dll" is looked for in nlwpath.
                string file = Path.Combine(nlwpath, name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            // The same delegate is also handed out through aHandler, so Manager.Initialize can
            // keep it and Manager.Destroy can remove exactly this instance.
            AppDomain.CurrentDomain.AssemblyResolve += aHandler;
        }

        private static IntPtr NewHandle(object target)
        {
            // A normal GCHandle keeps target alive and lets the unmanaged structs below hold it as
            // an IntPtr. Each handle made here must be released exactly once through FreeHandle,
            // which the Destroy methods do.
            return GCHandle.ToIntPtr(GCHandle.Alloc(target));
        }

        private static void FreeHandle(IntPtr handle)
        {
            GCHandle.FromIntPtr(handle).Free();
        }

        /// <summary>
        /// Reads the device's identity file, or makes a new identity and writes the file when
        /// there is none yet, so a device keeps its identity from run to run.
        /// </summary>
        internal static DeviceIdentity LoadOrCreateIdentity(IBleDevice device)
        {
            if (File.Exists(GetIdentityFileName(device)))
            {
                return LoadIdentity(device);
            }
            // A new identity is a random GUID in its standard string form, serialized as XML, so
            // the next call finds the file and takes the LoadIdentity branch.
            var identity = new DeviceIdentity { Identity = Guid.NewGuid().ToString() };
            using (StreamWriter writer = new StreamWriter(GetIdentityFileName(device)))
            {
                new XmlSerializer(typeof(DeviceIdentity)).Serialize(writer, identity);
            }
            return identity;
        }
        #endregion

        #region COBS
        /// <summary>
        /// Decodes one byte of a frame (its zero delimiter left off) into the buffer; an error
        /// stops the decoding, and cobs_dec_finish then answers 0.
        /// </summary>
        internal static unsafe void cobs_dec(cobs_t* c, byte b)
        {
            // Once an error is set, all later bytes are ignored, so one bad byte yields an error
            // rather than partial data.
            if (c->err != cobs_error_e.COBS_ERR_NONE)
            {
                return;
            }
            // Zeros only delimit frames and CharacteristicCallBack strips them before queuing, so
            // a zero here means a malformed frame.
            if (b == 0)
            {
                c->err = cobs_error_e.COBS_ERR_DEC_UNEXPECTED_ZERO;
                return;
            }
            // codeByte is true when the current block is full: a code value k is followed by k - 1
            // data bytes. Example, frame 02 11 02 22: the first 02 sets code 2 with zero_ptr equal
            // to ptr. Then 11 is data and is written at 0. The next 02 comes when ptr - zero_ptr
            // is 1, so a 0 is written and a new block of code 2 begins. Finally 22 is data, giving
            // 11 00 22.
            bool codeByte = c->ptr - c->zero_ptr == c->code - 1;
            if (codeByte && (c->code == 0 || c->code == 0xFF))
            {
                // The first block, or one after a full block, adds no zero.
                c->code = b;
                c->zero_ptr = c->ptr;
                return;
            }
            // The bounds check comes before the write, so the output never exceeds buf_size bytes,
            // the capacity CommAdaptorReceive2 passes as n.
            if (c->ptr >= c->buf_size)
            {
                c->err = cobs_error_e.COBS_ERR_DEC_OVERRUN;
                return;
            }
            ((byte*)c->buf)[c->ptr++] = codeByte ? (byte)0 : b;
            if (codeByte)
            {
                c->code = b;
                c->zero_ptr = c->ptr;
            }
        }

        /// <summary>
        /// Encodes n bytes into dst, which must hold n + n / 254 + 1 bytes, and returns the
        /// encoded length; the zero delimiter is not written.
        /// </summary>
        internal static unsafe uint cobs_encode(byte* src, uint n, byte* dst)
        {
            // codePtr marks the slot reserved for the current block's code byte, filled only when
            // the block ends; ptr starts at 1 because slot 0 is the first reservation. Example: 11
            // 00 22 encodes as 02 11 02 22 with length 4, and an empty input encodes as the single
            // byte 01.
            uint codePtr = 0;
            uint ptr = 1;
            byte code = 1;
            for (uint i = 0; i < n; i++)
            {
                if (src[i] != 0)
                {
                    dst[ptr++] = src[i];
                    code++;
                }
                // A block also ends after 254 non-zero bytes (code 0xFF) with no zero in the
                // input, which is why dst needs one extra byte per 254 input bytes. For example,
                // 254 non-zero bytes encode as FF, the 254 bytes, then 01, for a length of 256.
                if (src[i] == 0 || code == 0xFF)
                {
                    dst[codePtr] = code;
                    code = 1;
                    codePtr = ptr++;
                }
            }
            dst[codePtr] = code;
            return ptr;
        }
        #endregion

        public unsafe partial struct NoahLinkAdaptor
        {
            /// <summary>
            /// Handle to the Action that removes the event handlers Initialize attached; Destroy
            /// runs it before freeing any handle.
            /// </summary>
            internal IntPtr m_hUnsubscribe;

            private NoahLinkAdaptor* Self()
            {
                fixed (NoahLinkAdaptor* self = &this)
                {
                    // The adaptor lives in unmanaged memory, so its address never moves.
                    return self;
                }
            }

            internal void Initialize(IBleDevice device, ICPDevice cpDevice)
            {
                // The struct holds only unmanaged data, so each managed object it needs is kept
                // through a GCHandle. The nine handles made in this method match the nine Destroy
                // frees.
                m_hDevice = NewHandle(device);
                m_hCpDevice = NewHandle(cpDevice);
                m_hSemaphore = NewHandle(new SemaphoreSlim(0));
                m_hCharacteristicCallBacks = NewHandle(new List<CharacteristicCallBack>());
                m_hServiceUuid = NewHandle(new Uuid(ServiceUuidText));
                m_hCmdRecvUuid = NewHandle(new Uuid(CmdRecvUuidText));
                m_hLongCmdUuid = NewHandle(new Uuid(LongCmdUuidText));
                m_hWriteWithoutResponseUuid = NewHandle(new Uuid(WriteWithoutResponseUuidText));
                m_sIdentity = (sbyte*)Marshal.StringToHGlobalAnsi(LoadOrCreateIdentity(device).Identity);
                m_sName = (sbyte*)Marshal.StringToHGlobalAnsi(device.Name);

                NoahLinkAdaptor* self = Self();
                // A device with no manufacturing data gets length 0, and longer data is cut to its
                // first 40 bytes.
                byte[] data = device.ManufacturingData ?? new byte[0];
                m_iManufacturingDataLength = Math.Min(data.Length, 40);
                Marshal.Copy(data, 0, new IntPtr(self->m_ManufacturingData), m_iManufacturingDataLength);
                // The error description starts as an empty C string. While m_pDelegates is null,
                // SetState notifies nobody.
                self->m_sErrorDescription[0] = 0;
                m_pDelegates = null;
                m_eState = BleCommunicationAdaptorState.Disconnected;
                m_iMaxLongCmdSize = 0;
                m_bUsbDisconnected = false;

                // Lambdas in a struct cannot capture this, so the handlers capture the adaptor's
                // address and call back through it. This works only while the adaptor stays at
                // that address, until Destroy removes the handlers.
                IntPtr adaptor = new IntPtr(self);
                EventHandler onDisconnected = (sender, e) => ((NoahLinkAdaptor*)adaptor)->OnDisconnected();
                EventHandler<string> onUsbDisconnected = (sender, message) => ((NoahLinkAdaptor*)adaptor)->OnUsbDisconnected(message);
                device.Disconnected += onDisconnected;
                cpDevice.OnUsbDisconnected += onUsbDisconnected;
                // The exact delegate instances are kept in this Action because removing a handler
                // needs the instance that was added; a fresh lambda would leave the original
                // attached.
                m_hUnsubscribe = NewHandle(new Action(() =>
                {
                    device.Disconnected -= onDisconnected;
                    cpDevice.OnUsbDisconnected -= onUsbDisconnected;
                }));
            }

            internal void Destroy()
            {
                // Handlers are detached first, while m_hUnsubscribe is still valid, so no
                // Disconnected or USB event reaches the adaptor after its handles are freed.
                GetTarget<Action>(m_hUnsubscribe)();
                foreach (IntPtr handle in new[] { m_hUnsubscribe, m_hDevice, m_hCpDevice, m_hSemaphore, m_hCharacteristicCallBacks, m_hServiceUuid, m_hCmdRecvUuid, m_hLongCmdUuid, m_hWriteWithoutResponseUuid })
                {
                    FreeHandle(handle);
                }
                Marshal.FreeHGlobal(new IntPtr(m_sIdentity));
                Marshal.FreeHGlobal(new IntPtr(m_sName));
            }

            /// <summary>
            /// Moves to the state and tells the registered delegate; a description, when given,
            /// replaces the stored error text and stays until the next one.
            /// </summary>
            internal void SetState(BleCommunicationAdaptorState state, string description)
            {
                // A null description keeps the previous text, so a later state change without one
                // still reports the last error.
                if (description != null)
                {
                    sbyte* text = Self()->m_sErrorDescription;
                    // ASCII encoding turns non-ASCII characters into '?'. At most 255 bytes are
                    // kept and a zero is written after them, so a 1000-character exception text
                    // keeps only its first 255 characters.
                    byte[] bytes = Encoding.ASCII.GetBytes(description);
                    int n = Math.Min(bytes.Length, 255);
                    Marshal.Copy(bytes, 0, new IntPtr(text), n);
                    text[n] = 0;
                }
                m_eState = state;
                // The callback runs synchronously, on the thread that changed the state, with the
                // context the caller registered.
                if (m_pDelegates != null && m_pDelegates->stateChanged != IntPtr.Zero)
                {
                    Marshal.GetDelegateForFunctionPointer<BleStateChangedCallback>(m_pDelegates->stateChanged)(m_pDelegates->context, state);
                }
            }

            internal void CommAdaptorConnect()
            {
                // After the USB device is gone, a connect is refused at once and the state becomes
                // Corrupted, which makes every send and receive below return Fail.
                if (m_bUsbDisconnected)
                {
                    SetState(BleCommunicationAdaptorState.Corrupted, "Noahlink Wireless disconnected from USB");
                    return;
                }
                SetState(BleCommunicationAdaptorState.Connecting, null);
                try
                {
                    Device.Connect();
                    UpdateMaxLongCmdSize(Device.MaxRxOctets, Device.MaxTxOctets);
                    // Only when CommAdaptorSupportV2 is true is a notification callback attached
                    // to the long-command characteristic. It shares the adaptor's semaphore, which
                    // CommAdaptorReceive2 waits on.
                    if (CommAdaptorSupportV2())
                    {
                        ICharacteristic longCmd = ((GattCollection<ICharacteristic>)((GattCollection<IService>)Device.Services)[ServiceUuid].Characteristics)[LongCmdUuid];
                        CharacteristicCallBacks.Add(new CharacteristicCallBack(longCmd, Semaphore));
                    }
                    SetState(BleCommunicationAdaptorState.Connected, null);
                }
                catch (Exception ex)
                {
                    // Any failure while connecting, finding the service or characteristic, or
                    // enabling notifications ends in Corrupted, with the full exception text as
                    // the error description.
                    SetState(BleCommunicationAdaptorState.Corrupted, ex.ToString());
                }
            }

            internal void CommAdaptorSend(byte cmd, byte* data, uint n, BleError* error)
            {
                *error = BleError.Fail;
                // *error starts as Fail, so every early return and exception reports failure. Only
                // a completed write sets None; the other BleError values are not used here.
                if (m_eState == BleCommunicationAdaptorState.Corrupted)
                {
                    return;
                }

                try
                {
                    // The command byte goes first, then the n payload bytes. For example, cmd 0x10
                    // with payload 01 02 is written as 10 01 02, and n = 0 writes the command byte
                    // alone.
                    byte[] command = new byte[n + 1];
                    command[0] = cmd;
                    if (n > 0u)
                    {
                        Marshal.Copy(new IntPtr(data), command, 1, (int)n);
                    }
                    ((GattCollection<ICharacteristic>)((GattCollection<IService>)Device.Services)[ServiceUuid].Characteristics)[CmdRecvUuid].WriteValue(command);
                    *error = BleError.None;
                }
                catch (Exception)
                {
                    *error = BleError.Fail;
                }
            }

            /// <summary>
            /// Sends the data as one COBS frame, zero-delimited, on the long-command
            /// characteristic.
            /// </summary>
            internal void CommAdaptorSend2(byte* data, uint n, BleError* error)
            {
                *error = BleError.Fail;
                if (m_eState == BleCommunicationAdaptorState.Corrupted)
                {
                    return;
                }

                try
                {
                    // The buffer holds the encoder's worst case, n + n / 254 + 1, plus one byte. A
                    // new array is zero-filled and the encoder writes only the first length bytes,
                    // so shrinking to length + 1 leaves one trailing zero as the delimiter. For
                    // example, 3 bytes give a 5-byte buffer, length 4, and a 5-byte frame.
                    byte[] frame = new byte[n + n / 254u + 2u];
                    uint length;
                    fixed (byte* encoded = frame)
                    {
                        length = cobs_encode(data, n, encoded);
                    }
                    Array.Resize(ref frame, (int)length + 1);
                    ((GattCollection<ICharacteristic>)((GattCollection<IService>)Device.Services)[ServiceUuid].Characteristics)[LongCmdUuid].WriteValue(frame);
                    *error = BleError.None;
                }
                catch (Exception)
                {
                    *error = BleError.Fail;
                }
            }

            /// <summary>
            /// Waits for the next long-command frame, decodes it into at most n bytes and returns
            /// its length; 0 with Fail on a bad frame, a lost link or no answer in time.
            /// </summary>
            internal uint CommAdaptorReceive2(byte* data, uint n, BleError* error)
            {
                *error = BleError.Fail;
                if (m_eState == BleCommunicationAdaptorState.Corrupted)
                {
                    return 0u;
                }

                try
                {
                    // The UUID is copied to a local because the Find lambda inside a struct cannot
                    // capture this.
                    Uuid longCmdUuid = LongCmdUuid;
                    CharacteristicCallBack callBack = CharacteristicCallBacks.Find(c => c.characteristic.Uuid == longCmdUuid);
                    byte[] frame = null;
                    // Frames already queued are taken without waiting. Otherwise the loop waits on
                    // the semaphore, released once per completed frame. It stops when a wait of
                    // ReceiveTimeoutMs times out, when the state leaves Connected, or at once if
                    // no long-command callback was registered at connect.
                    while (callBack != null && frame == null && m_eState == BleCommunicationAdaptorState.Connected)
                    {
                        // The queue is locked on the same object OnValue locks while enqueuing
                        // frames from notifications.
                        lock (callBack.Frames)
                        {
                            frame = callBack.Frames.Count > 0 ? callBack.Frames.Dequeue() : null;
                        }
                        if (frame == null && !Semaphore.Wait(ReceiveTimeoutMs))
                        {
                            break;
                        }
                    }
                    if (frame == null)
                    {
                        return 0u;
                    }

                    cobs_t cobs;
                    // Decoding writes straight into the caller's buffer with n as its capacity, so
                    // a frame that decodes to more than n bytes ends in an overrun error and Fail.
                    cobs_init(&cobs, data, n);
                    foreach (byte b in frame)
                    {
                        cobs_dec(&cobs, b);
                    }
                    uint length = cobs_dec_finish(&cobs);
                    if (cobs_error(&cobs) == cobs_error_e.COBS_ERR_NONE)
                    {
                        *error = BleError.None;
                    }
                    CpDevice.LED.SetLeds(ReceivedLedPattern);
                    return length;
                }
                catch (Exception)
                {
                    *error = BleError.Fail;
                }
                return 0u;
            }
        }

        public unsafe partial struct Manager
        {
            internal IntPtr m_hAssemblyResolve;

            // Not inlined, for the reason IsValid gives.
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Initialize(ResolveEventHandler aHandler, string nlwpath)
            {
                // The resolver's handle is kept so Destroy can remove that same delegate from
                // AssemblyResolve.
                m_hAssemblyResolve = NewHandle(aHandler);
                // Handles to null give these slots a valid handle from the start, so Destroy can
                // free all four the same way.
                m_hScanResult = NewHandle(null);
                m_hDeviceFoundHandler = NewHandle(null);
                m_iScanOption = 0;
                // Only the first device found is used; with none, the device handle holds null.
                ICPDevice[] devices = CPDeviceManager.GetDevices();
                if (devices.Length == 0)
                {
                    Console.WriteLine("Noahlink Wireless not found");
                }
                m_hCpDevice = NewHandle(devices.Length == 0 ? null : devices[0]);
            }

            internal void Destroy()
            {
                // The resolver is removed before its handle is freed, because it is read back
                // through that handle.
                AppDomain.CurrentDomain.AssemblyResolve -= GetTarget<ResolveEventHandler>(m_hAssemblyResolve);
                foreach (IntPtr handle in new[] { m_hAssemblyResolve, m_hScanResult, m_hDeviceFoundHandler, m_hCpDevice })
                {
                    FreeHandle(handle);
                }
            }
        }
    }
}
