/*
 * ApiTests calls the imported BleNoahLinkCi entry points through the Api helpers and checks
 * returned values, error codes, console text and recorded states. Simulation.Plugged and
 * Simulation.Unplug control whether the programmer is present. RuleTests does not derive from Api,
 * so it fetches no manager; it calls the COBS encoder and decoder and PathsEqual directly.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nibelung.CPD;
using NoahLink;
using Xunit;
using static NoahLink.BleNoahLinkCi;

namespace Part002.Tests
{
    public unsafe class ApiTests : Api
    {
        [Fact]
        public void SharedManagerIsMadeOnceAndAnewAfterDelete()
        {
            Assert.True(manager != null);
            // While an instance exists, a call with another path returns that same instance.
            Assert.True(BleNoahLinkManager_GetSharedInstance(Text("/elsewhere")) == manager);
            BleNoahLinkManager_DeleteSharedInstance(manager);
            // After a delete, the next call makes a working new instance that can scan again.
            manager = GetManager();
            Assert.True(manager != null);
            Assert.True(Scanned(Left) != null);
        }

        [Fact]
        public void SharedManagerIsNullWhenNoProgrammerIsFound()
        {
            BleNoahLinkManager_DeleteSharedInstance(manager);
            Simulation.Plugged = false;
            // With no programmer present, the call prints a message and returns null instead of a
            // manager.
            string output = Output(() => manager = GetManager());
            Assert.True(manager == null);
            Assert.Contains("Noahlink Wireless not found", output);
        }

        [Fact]
        public void ScanFindsTheDevicesCreateConnectsTo()
        {
            BleError error;
            // Before any scan, Create finds nothing; the same address succeeds once Scanned has
            // run a scan.
            Assert.True(BleNoahLinkCommunicationAdaptor_Create(Text(Right), Text(DriverPath), &error) == null);
            string output = Output(() => Assert.True(Scanned(Right) != null));
            Assert.Contains("found D0:5F:64:00:00:02 \"HA Right\"", output);
        }

        [Fact]
        public void CreateIsNullForAnAddressNotScanned()
        {
            Assert.True(Scanned("11:22:33:44:55:66") == null);
        }

        [Fact]
        public void AdaptorTellsItsIdentityNameRssiAndManufacturingData()
        {
            void* adaptor = Scanned(Left);
            string identity = new string(BleNoahLinkCommunicationAdaptor_Identity(adaptor));
            // Two adaptors created for the same address report the same identity.
            Assert.Equal(identity, new string(BleNoahLinkCommunicationAdaptor_Identity(Scanned(Left))));
            Assert.Equal("HA Left", new string(BleNoahLinkCommunicationAdaptor_Name(adaptor)));
            Assert.Equal(-52, BleNoahLinkCommunicationAdaptor_Rssi(adaptor));
            byte* data = stackalloc byte[64];
            // The count returned is the number of bytes copied: 40 into a 64-byte buffer, but only
            // 3 when the buffer holds 3.
            Assert.Equal(40u, BleNoahLinkCommunicationAdaptor_ManufacturingData(adaptor, data, 64));
            Assert.Equal(0xC7, data[39]);
            Assert.Equal(3u, BleNoahLinkCommunicationAdaptor_ManufacturingData(adaptor, data, 3));
            Assert.True(BleNoahLinkCommunicationAdaptor_GetErrorDescription(adaptor) == null);
        }

        [Fact]
        public void ACorruptedAdaptorTellsOnlyItsError()
        {
            void* adaptor = Connected(Left);
            BleError error;
            byte* data = stackalloc byte[8];
            // Nothing was asked, so the answer is empty.
            BleNoahLinkCommunicationAdaptor_Receive(adaptor, data, 2, &error);
            Assert.Equal(BleError.Fail, error);
            // After the failed receive the adaptor is Corrupted. From then on only its error
            // description answers; the other queries give null or 0, and Send fails too.
            Assert.Equal(BleCommunicationAdaptorState.Corrupted, BleNoahLinkCommunicationAdaptor_GetState(adaptor));
            Assert.Equal("0 length cmd_recv length", new string(BleNoahLinkCommunicationAdaptor_GetErrorDescription(adaptor)));
            Assert.True(BleNoahLinkCommunicationAdaptor_Identity(adaptor) == null);
            Assert.True(BleNoahLinkCommunicationAdaptor_Name(adaptor) == null);
            Assert.Equal(0, BleNoahLinkCommunicationAdaptor_Rssi(adaptor));
            Assert.Equal(0u, BleNoahLinkCommunicationAdaptor_ManufacturingData(adaptor, data, 8));
            BleNoahLinkCommunicationAdaptor_Send(adaptor, 0x02, data, 2, &error);
            Assert.Equal(BleError.Fail, error);
        }

        [Fact]
        public void ConnectAndDisconnectMoveTheStateAndTellTheDelegate()
        {
            void* adaptor = Connected(Left);
            BleNoahLinkCommunicationAdaptor_Disconnect(adaptor);
            // Connect and Disconnect each report two states, in this order, to the registered
            // delegate.
            Assert.Equal(new[] { BleCommunicationAdaptorState.Connecting, BleCommunicationAdaptorState.Connected, BleCommunicationAdaptorState.Disconnecting, BleCommunicationAdaptorState.Disconnected }, States.ToArray());
            Assert.Equal(BleCommunicationAdaptorState.Disconnected, BleNoahLinkCommunicationAdaptor_GetState(adaptor));
        }

        [Fact]
        public void ReadAndWriteACharacteristic()
        {
            void* adaptor = Connected(Right);
            BleError error;
            byte* data = stackalloc byte[16];
            data[0] = 0x5A;
            data[1] = 0x00;
            BleNoahLinkCommunicationAdaptor_Write(adaptor, Text(Service), Text(UserData), data, 2, &error);
            Assert.Equal(BleError.None, error);
            // Zeroed first, so 0x5A after the read proves the read wrote it back; the read fills
            // all 16 bytes asked for.
            data[0] = 0;
            Assert.Equal(16u, BleNoahLinkCommunicationAdaptor_Read(adaptor, Text(Service), Text(UserData), data, 16, &error));
            Assert.Equal(BleError.None, error);
            Assert.Equal(0x5A, data[0]);

            string missing = "00000000-0000-0000-0000-000000000001";
            // An unknown service gives ServiceNotFound on Read but Fail on Write, while an unknown
            // characteristic gives CharacteristicNotFound on both.
            BleNoahLinkCommunicationAdaptor_Read(adaptor, Text(missing), Text(UserData), data, 16, &error);
            Assert.Equal(BleError.ServiceNotFound, error);
            BleNoahLinkCommunicationAdaptor_Read(adaptor, Text(Service), Text(missing), data, 16, &error);
            Assert.Equal(BleError.CharacteristicNotFound, error);
            BleNoahLinkCommunicationAdaptor_Write(adaptor, Text(missing), Text(UserData), data, 2, &error);
            Assert.Equal(BleError.Fail, error);
            BleNoahLinkCommunicationAdaptor_Write(adaptor, Text(Service), Text(missing), data, 2, &error);
            Assert.Equal(BleError.CharacteristicNotFound, error);
        }

        [Fact]
        public void SendACommandAndReceiveExactlyTheAnswer()
        {
            void* adaptor = Connected(Left);
            BleError error;
            byte* data = stackalloc byte[8];
            data[0] = 0x10;
            data[1] = 0x77;
            data[2] = 0x88;
            BleNoahLinkCommunicationAdaptor_Send(adaptor, 0x01, data, 3, &error);
            BleNoahLinkCommunicationAdaptor_Receive(adaptor, data, 2, &error);
            Assert.Equal(new byte[] { 0x01, 0x00 }, Bytes(data, 2));
            data[0] = 0x10;
            data[1] = 2;
            BleNoahLinkCommunicationAdaptor_Send(adaptor, 0x02, data, 2, &error);
            BleNoahLinkCommunicationAdaptor_Receive(adaptor, data, 3, &error);
            Assert.Equal(BleError.None, error);
            // The answer to command 0x02 is expected to carry 0x77 0x88, the bytes sent after 0x10
            // with command 0x01.
            Assert.Equal(new byte[] { 0x02, 0x77, 0x88 }, Bytes(data, 3));
        }

        [Fact]
        public void LongCommandsGoWhereSupported()
        {
            // The Right device has no long commands, while the Left one has.
            Assert.False(BleNoahLinkCommunicationAdaptor_SupportV2(Connected(Right)));
            void* adaptor = Connected(Left);
            Assert.True(BleNoahLinkCommunicationAdaptor_SupportV2(adaptor));
            // MTU 247 and data lengths 251/27: 9 blocks of 27 bytes in 251, less 7.
            Assert.Equal(236u, BleNoahLinkCommunicationAdaptor_Send2MTU(adaptor));

            BleError error;
            byte* data = stackalloc byte[256];
            data[0] = 0x01;
            data[1] = 0x00;
            // Fills the send, which has the full Send2MTU length, with i % 7, so stored bytes can
            // be recognised later.
            for (int i = 2; i < 236; i++)
            {
                data[i] = (byte)(i % 7);
            }
            BleNoahLinkCommunicationAdaptor_Send2(adaptor, data, 236, &error);
            Assert.Equal(2u, BleNoahLinkCommunicationAdaptor_Receive2(adaptor, data, 256, &error));
            Assert.Equal(new byte[] { 0x01, 0x00 }, Bytes(data, 2));
            data[0] = 0x02;
            data[1] = 0x00;
            data[2] = 200;
            BleNoahLinkCommunicationAdaptor_Send2(adaptor, data, 3, &error);
            Assert.Equal(201u, BleNoahLinkCommunicationAdaptor_Receive2(adaptor, data, 256, &error));
            Assert.Equal(BleError.None, error);
            // The answer is 0x02 followed by the 200 bytes asked for, starting with bytes 2 to 7
            // of the long send. Those bytes are 2 % 7 to 7 % 7, which gives 2, 3, 4, 5, 6 and 0.
            Assert.Equal(new byte[] { 0x02, 2, 3, 4, 5, 6, 0 }, Bytes(data, 7));
        }

        [Fact]
        public void UsbRemovalCorruptsThenDisconnectsAndReleasesWaiters()
        {
            void* adaptor = Connected(Left);
            var waiting = Task.Run(() =>
            {
                BleError error;
                byte* data = stackalloc byte[8];
                BleNoahLinkCommunicationAdaptor_Receive2(adaptor, data, 8, &error);
                return error;
            });
            // Gives the background Receive2 time to start waiting before the programmer is
            // removed.
            Thread.Sleep(200);
            // Cleared only now, so the list holds just the transitions caused by the removal.
            States.Clear();
            Simulation.Unplug();
            // The blocked receive must return with Fail within 2 s once the programmer is removed.
            Assert.True(waiting.Wait(2000));
            Assert.Equal(BleError.Fail, waiting.Result);
            Assert.Equal(new[] { BleCommunicationAdaptorState.Corrupted, BleCommunicationAdaptorState.Disconnected }, States.ToArray());
            BleNoahLinkCommunicationAdaptor_Connect(adaptor);
            // After removal, Connect leaves the adaptor Corrupted.
            Assert.Equal(BleCommunicationAdaptorState.Corrupted, BleNoahLinkCommunicationAdaptor_GetState(adaptor));
        }

        [Fact]
        public void ADeletedAdaptorHearsNoMore()
        {
            void* adaptor = Connected(Left);
            Deleted(adaptor);
            States.Clear();
            Simulation.Unplug();
            // After Delete, the removal reaches no callback for this adaptor.
            Assert.Empty(States);
        }
    }

    public unsafe class RuleTests
    {
        /// <summary>
        /// Feeds the frame to the decoder one byte at a time, then returns the length from
        /// cobs_dec_finish and the error held in the decoder state.
        /// </summary>
        static uint Decode(byte[] frame, byte[] buffer, out cobs_error_e error)
        {
            cobs_t c;
            fixed (byte* b = buffer)
            {
                cobs_init(&c, b, (uint)buffer.Length);
                foreach (byte x in frame)
                {
                    cobs_dec(&c, x);
                }
                uint length = cobs_dec_finish(&c);
                error = cobs_error(&c);
                return length;
            }
        }

        [Fact]
        public void CobsFramesRoundTripAndShortOnesUnderrun()
        {
            byte[] data = new byte[300];
            data[0] = 0;
            for (int i = 1; i < data.Length; i++)
            {
                // One zero at index 0, then 299 bytes running 2 to 255 and then from 1, none of
                // them zero, which is a run longer than one 254-byte block.
                data[i] = (byte)(1 + i % 255);
            }
            // Room for the worst case: 300 data bytes, plus 300 / 254 = 1, plus 1, gives 302.
            byte[] frame = new byte[data.Length + data.Length / 254 + 1];
            uint n;
            fixed (byte* src = data)
            fixed (byte* dst = frame)
            {
                n = cobs_encode(src, (uint)data.Length, dst);
            }
            Array.Resize(ref frame, (int)n);
            Assert.DoesNotContain((byte)0, frame);
            byte[] buffer = new byte[400];
            cobs_error_e error;
            Assert.Equal(300u, Decode(frame, buffer, out error));
            Assert.Equal(data, buffer.Take(300));

            // The code byte 0x03 announces two data bytes, but only one follows, so decoding
            // underruns and returns 0.
            Assert.Equal(0u, Decode(new byte[] { 0x03, 0x11 }, buffer, out error));
            Assert.Equal(cobs_error_e.COBS_ERR_DEC_UNDERRUN, error);
            // A 100-byte buffer cannot hold the 300 decoded bytes, so the length is 0.
            Assert.Equal(0u, Decode(frame, new byte[100], out error));
            // An empty frame decodes to length 0 and reports no error.
            Assert.Equal(0u, Decode(new byte[0], buffer, out error));
            Assert.Equal(cobs_error_e.COBS_ERR_NONE, error);
        }

        [Fact]
        public void PathsEqualIgnoresCaseAndTrailingSeparators()
        {
            // Case and a trailing separator are ignored, but a longer final name does not match.
            Assert.True(PathsEqual("C:\\a\\", "c:\\A"));
            Assert.True(PathsEqual("/tmp/driver/", "/tmp/Driver"));
            Assert.False(PathsEqual("/tmp/driver", "/tmp/drivers"));
        }
    }
}
