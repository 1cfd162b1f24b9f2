/*
 * Tests AudioPlayer over a NOAHlink I2C protocol. Each test gets its player from Connected, which
 * sets up the protocol for the left ear, hands the player the protocol's NOAHlink handle and opens
 * a generated data file of the given length as its stream. The tests then drive playback with
 * StartPlaying, KeepPlaying and StopPlaying. They check the public properties and also the private
 * state field, which is read by reflection so that it can be compared with the public State.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using com.signaklara.ctk;
using Xunit;

namespace Part001.Tests
{
    public class AudioPlayerTests
    {
        static AudioPlayer Connected(int length)
        {
            IProtocol protocol = new CCommunicationManagerClass().GetCommunicationInterface("NOAHlink").CreateProtocol("I2C");
            protocol.Init("ear=left;", "address=96;");
            var player = new AudioPlayer();
            // Byte.Parse throws if the text the protocol returns for the handle is not a number
            // from 0 to 255.
            player.NOAHlinkHandle = Byte.Parse(protocol.SpecialFunction("GetNOAHlinkHandle"));
            player.DataStream = new FileStream(FormDriver.MakeFile(length), FileMode.Open, FileAccess.Read);
            return player;
        }

        static string InternalState(AudioPlayer player)
        {
            // If the private field is renamed, GetField returns null and GetValue then throws a
            // NullReferenceException.
            return typeof(AudioPlayer).GetField("state", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(player).ToString();
        }

        [Fact]
        public void EndOfStreamDrainsThroughStoppingToStopped()
        {
            AudioPlayer player = Connected(4500);
            player.StartPlaying();
            // With only 4500 bytes, the test expects the internal state to be STOPPING right after
            // start while the public State still reports PLAYING.
            Assert.Equal("STOPPING", InternalState(player));
            Assert.Equal(AudioPlayer.STATE.PLAYING, player.State);
            // This allows at most 50 rounds of 20 ms, about one second, for the player to leave
            // PLAYING. A player that never stops fails the final assert instead of hanging the
            // test.
            for (int i = 0; i < 50 && player.State == AudioPlayer.STATE.PLAYING; i++)
            {
                Thread.Sleep(20);
                player.KeepPlaying();
            }
            Assert.Equal("STOPPED", InternalState(player));
        }

        [Fact]
        public void PlayPositionAfterStopCountsOnlyUnplayedData()
        {
            AudioPlayer player = Connected(60000);
            player.StartPlaying();
            Thread.Sleep(250);
            player.KeepPlaying();
            long read = player.DataStream.Position;
            player.StopPlaying();
            // About 16000 bytes a second are played; the rest of what was read is given back.
            Assert.InRange(player.DataStream.Position, 2000, 8000);
            Assert.True(read > 20000);
            Assert.Equal(player.DataStream.Position, player.PlayPosition);
            Assert.Equal(0, player.FIFOState);
        }

        [Fact]
        public void VolumeConvertsBetweenDecibelsAndLinearWithinItsBounds()
        {
            var output = new StringWriter();
            TextWriter saved = Console.Out;
            // The linear volumes are checked through the text the player prints, so the console is
            // captured, and the finally block restores it even when an assert fails.
            Console.SetOut(output);
            try
            {
                AudioPlayer player = Connected(3000);
                player.VolumeLeft = -20;
                player.VolumeRight = 3;
                player.StartPlaying();
                // These values fit a linear scale with 8388607 at 0 dB: -20 dB gives 8388607 × 0.1
                // = 838860.7, cut to 838860. +3 dB is held at 8388607, so VolumeRight reads back
                // as 0.
                Assert.Contains("volume L=838860 R=8388607", output.ToString());
                Assert.Equal(-20, player.VolumeLeft, 3);
                Assert.Equal(0, player.VolumeRight);
                player.VolumeLeft = -138.4;
                // At -138.4 dB, 8388607 × 10^(-138.4/20) ≈ 1.009 becomes 1, and 1 reads back as
                // 20·log10(1/8388607) ≈ -138.47. At -138.5 dB the result is about 0.997, which
                // becomes 0 and reads back as negative infinity.
                Assert.Equal(-138.47, player.VolumeLeft, 2);
                player.VolumeLeft = -138.5;
                Assert.Equal(double.NegativeInfinity, player.VolumeLeft);
            }
            finally
            {
                Console.SetOut(saved);
            }
        }

        [Fact]
        public void FifoStateStaysWithinZeroToHundred()
        {
            AudioPlayer player = Connected(60000);
            Assert.Equal(0, player.FIFOState);
            player.StartPlaying();
            // Right after StartPlaying, the FIFO is expected to be nearly full, 90 to 100 percent.
            Assert.InRange(player.FIFOState, 90, 100);
            player.StopPlaying();
        }
    }
}
