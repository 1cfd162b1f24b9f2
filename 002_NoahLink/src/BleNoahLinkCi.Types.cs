using System;
using System.Collections.Generic;
using System.Threading;
using Nibelung.CPD;
using Nibelung.CPD.Device;
using Nibelung.CPD.GATT;

namespace NoahLink
{
    public enum BleError
    {
        None,
        Fail,
        ServiceNotFound,
        CharacteristicNotFound
    }

    public enum BleCommunicationAdaptorState
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,
        Corrupted
    }

    /// <summary>
    /// Called with the caller's context each time the adaptor's state changes.
    /// </summary>
    public unsafe delegate void BleStateChangedCallback(void* context, BleCommunicationAdaptorState state);

    /// <summary>
    /// The caller's callbacks: context is handed back unchanged, stateChanged is a function
    /// pointer of the BleStateChangedCallback shape (or zero for none).
    /// </summary>
    public unsafe struct BleCommunicationAdaptorDelegate
    {
        public void* context;

        public IntPtr stateChanged;
    }

    /// <summary>
    /// The identity kept for a device in its identity file (see GetIdentityFileName).
    /// </summary>
    public class DeviceIdentity
    {
        public string Identity { get; set; }
    }

    public static partial class BleNoahLinkCi
    {
        /// <summary>
        /// Collects the devices one scan finds.
        /// </summary>
        internal class ScanResult
        {
            internal readonly int Option;

            internal readonly List<IBleDevice> Devices = new List<IBleDevice>();

            internal ScanResult(int option)
            {
                Option = option;
            }

            internal void DeviceFoundEvent(object sender, ScannedDeviceUpdateEventArgs e)
            {
                Devices.Add(e.Device);
                Console.WriteLine("Noahlink: found {0} \"{1}\" RSSI {2}", e.Device.Address, e.Device.Name, e.Device.RSSI);
            }
        }

        /// <summary>
        /// A notifying characteristic and the COBS frames it has delivered: each zero byte ends a
        /// frame and releases the adaptor's semaphore once.
        /// </summary>
        internal class CharacteristicCallBack
        {
            internal readonly ICharacteristic characteristic;

            internal readonly Queue<byte[]> Frames = new Queue<byte[]>();

            private readonly List<byte> pending = new List<byte>();

            private readonly SemaphoreSlim semaphore;

            internal CharacteristicCallBack(ICharacteristic characteristic, SemaphoreSlim semaphore)
            {
                this.characteristic = characteristic;
                this.semaphore = semaphore;
                characteristic.EnableNotification(OnValue);
            }

            private void OnValue(byte[] value)
            {
                foreach (byte b in value)
                {
                    if (b != 0)
                    {
                        pending.Add(b);
                        continue;
                    }
                    lock (Frames)
                    {
                        Frames.Enqueue(pending.ToArray());
                    }
                    pending.Clear();
                    semaphore.Release();
                }
            }
        }
    }
}
