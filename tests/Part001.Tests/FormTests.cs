/*
 * Tests the main window end to end through FormDriver: each test makes a temporary file of known
 * length, lets the timer answer the file dialog with it, then clicks and scrolls. Checks read
 * private controls and the audioPlayer field by name, and search the captured console text. That
 * text accumulates across the whole test, so later asserts see every earlier line as well.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Part001.Tests
{
    public class FormTests
    {
        [Fact]
        public void StartWithAFileConnectsAndShowsIt()
        {
            string file = FormDriver.MakeFile(30000);
            using (var ui = new FormDriver(file))
            {
                Assert.True(ui.Form.Visible);
                Assert.Equal(file, ui.Get<TextBox>("textBoxFilename").Text);
                // The seek bar's range is the file length in bytes, so its positions are byte
                // offsets into the stream.
                Assert.Equal(30000, ui.Get<TrackBar>("trackBarSeek").Maximum);
                Assert.Contains("I2C init \"ear=left;iovoltage=1.8V;batteryvoltage=1.35V;\" \"address=96;\"", ui.Output);
                Assert.Contains("connected to the device", ui.Output);
            }
        }

        [Fact]
        public void CancelInTheFileDialogClosesTheProgram()
        {
            using (var ui = new FormDriver(null))
            {
                // A null answer cancels the dialog, after which the form disposes itself.
                // WaitUntil keeps pumping messages for up to 2 s while that happens.
                Assert.True(ui.WaitUntil(() => ui.Form.IsDisposed, 2));
                Assert.DoesNotContain("connected", ui.Output);
            }
        }

        [Theory]
        [InlineData(30000)]
        [InlineData(5000)] // one FIFO fill, not a whole number of the programmer's 3-byte words
        public void PlayStreamsTheFileAndStopsByItselfAtTheEnd(int length)
        {
            using (var ui = new FormDriver(FormDriver.MakeFile(length)))
            {
                ui.Click("buttonPlay");
                // Play stays disabled while playing and is enabled again when playback ends, which
                // the later wait relies on.
                Assert.False(ui.Get<Button>("buttonPlay").Enabled);
                Assert.Contains("audio enabled", ui.Output);
                Assert.Contains("volume L=26527 R=26527", ui.Output);
                // The FIFO bar must show data within 1 s of Play.
                Assert.True(ui.WaitUntil(() => ui.Get<ProgressBar>("progressBarFIFOState").Value > 0, 1));
                Assert.True(ui.WaitUntil(() => ui.Get<Button>("buttonPlay").Enabled, 5));
                // EndsWith pins the order: disabling audio and then the reconnect message must be
                // the last two lines printed.
                Assert.EndsWith("audio disabled" + Environment.NewLine + "NOAHlink: connected to the device" + Environment.NewLine, ui.Output);
                Assert.Contains("player STOPPED (", ui.Output);
                // The stream must have been read right to the end, to exactly length bytes, for
                // both lengths.
                Assert.Equal(length, ui.Player.DataStream.Position);
                // Rewinding to 0 must let Play start again, which the disabled button confirms.
                ui.Scroll("trackBarSeek", 0);
                ui.Click("buttonPlay");
                Assert.False(ui.Get<Button>("buttonPlay").Enabled);
            }
        }

        [Fact]
        public void StopGoesBackToTheFirstUnplayedByte()
        {
            using (var ui = new FormDriver(FormDriver.MakeFile(60000)))
            {
                ui.Click("buttonPlay");
                // Waits half a second with messages pumped, so playback can read ahead of what has
                // been played.
                ui.WaitUntil(() => false, 0.5);
                long read = ui.Player.DataStream.Position;
                ui.Click("buttonStop");
                long position = ui.Player.DataStream.Position;
                Assert.True(ui.Get<Button>("buttonPlay").Enabled);
                // Stop must move back at least 10000 bytes from the read position, to the first
                // unplayed byte. For example, a read position of 40000 allows any position from 1
                // to 30000.
                Assert.InRange(position, 1, read - 10000);
                Assert.Equal(position, ui.Get<TrackBar>("trackBarSeek").Value);
            }
        }

        [Fact]
        public void SeekMovesWhereTheNextPlayStarts()
        {
            using (var ui = new FormDriver(FormDriver.MakeFile(60000)))
            {
                ui.Scroll("trackBarSeek", 50000);
                Assert.Equal(50000, ui.Player.DataStream.Position);
                ui.Click("buttonPlay");
                // By the time Click returns, with its DoEvents, the remaining 10000 bytes after
                // offset 50000 have already been read.
                Assert.Equal(60000, ui.Player.DataStream.Position);
                Assert.True(ui.WaitUntil(() => ui.Get<Button>("buttonPlay").Enabled, 3));
            }
        }

        [Fact]
        public void VolumeSlidersSetWhatThePlayerIsSent()
        {
            using (var ui = new FormDriver(FormDriver.MakeFile(30000)))
            {
                ui.Scroll("trackBarVolumeLeft", 139);
                ui.Scroll("trackBarVolumeRight", 119);
                // The sliders alone leave the player's volume at 0; the volumes are sent only when
                // Play is clicked.
                Assert.Equal(0, ui.Player.VolumeLeft);
                ui.Click("buttonPlay");
                Assert.Contains("volume L=8388607 R=838860", ui.Output);
            }
        }

        [Fact]
        public void BrowsePicksAnotherFileAndReconnects()
        {
            using (var ui = new FormDriver(FormDriver.MakeFile(30000)))
            {
                ui.Answer = FormDriver.MakeFile(45000);
                ui.Click("buttonBrowse");
                Assert.True(ui.Form.Visible);
                Assert.Equal(ui.Answer, ui.Get<TextBox>("textBoxFilename").Text);
                Assert.Equal(45000, ui.Get<TrackBar>("trackBarSeek").Maximum);
                // Splitting on the phrase gives one more piece than there are occurrences, so 2
                // means the first connect plus the one after Browse.
                Assert.Equal(2, ui.Output.Split(new[] { "connected to the device" }, StringSplitOptions.None).Length - 1);
            }
        }

        [Fact]
        public void ClosingWhilePlayingStopsAndClosesTheProtocol()
        {
            using (var ui = new FormDriver(FormDriver.MakeFile(60000)))
            {
                ui.Click("buttonPlay");
                // Closing straight after Play, with no wait, must still reset the player, disable
                // audio and close the protocol.
                ui.Form.Close();
                Assert.Contains("player RESET", ui.Output);
                Assert.Contains("audio disabled", ui.Output);
                Assert.Contains("protocol closed", ui.Output);
            }
        }
    }
}
