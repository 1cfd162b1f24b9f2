/*
 * Drives the new service's device operations over HTTP against the simulated dongle and earbuds
 * that run in the host's application domain. The operations covered are product loading, Bluetooth
 * scanning and connecting, fitting calculation, writing, reading and validating earbud data,
 * tones, feedback, usage statistics, the trial period and the USB notice. Fitted builds the state
 * most tests start from: a client with an audiogram and an adjusted fitting, product 900 trying
 * out 101 loaded, the earbuds connected and memory 1 calculated. All tests share one host, so the
 * loaded product, the connection and the simulation flags carry over from one test to the next.
 * xUnit disposes each test's instance, and Dispose then clears the fault flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalnoZo.Entity;
using Newtonsoft.Json.Linq;
using Xunit;
using static Part004.Tests.Service;

namespace Part004.Tests
{
    /// <summary>
    /// The new service's device operations, on the simulated dongle and earbuds and the fitting
    /// library of the stand-in.
    /// </summary>
    public class NewDeviceTests : IDisposable
    {
        /// <summary>
        /// Address that Fitted and EarbudsConnectAndClose connect to; the scan test expects it
        /// listed first of the two devices.
        /// </summary>
        const string Earbuds = "A0B1C2000001";

        public void Dispose()
        {
            // Turns off all four faults, because firstFrameOnly defaults to false. Without this, a
            // test that leaves the earbuds silent or answering wrongly would break every later
            // test in the same host.
            Started.Value.Simulate(false, false, false);
        }

        static ResultEntity Load(string productID, string tryOutUID)
        {
            // A demo ID with a TryOutUID loads as the product of that try-out ID, as the first
            // Fact checks through ProductModel.
            return Post(New, "LoadProduct", new ConnectEntity { ProductID = productID, TryOutUID = tryOutUID });
        }

        static ResultEntity Connect(string address)
        {
            // Connects over Bluetooth on port 0. Data "1" means connected, and a null address is
            // refused with the "[IP] empty" message.
            return Post(New, "Connect", new ConnectEntity { CommunicationPort = 0, Programmer = "Bluetooth", IP = address });
        }

        /// <summary>
        /// The demo product standing for 101 loaded, the earbuds connected, and a client's fitting
        /// of it calculated for memory 1.
        /// </summary>
        static Personalize_Info Fitted()
        {
            string id = NewID();
            // Left ear is 30 dB at index 2, which is 1 kHz in the calculated Frequency list;
            // FittingLibraryCalculatesAMemory expects 22 from it. The right ear keeps one untested
            // point as null.
            Post(New, "UpdateListening_Info", new Listening_Info { CustomerID = id, HearingData = new HearingData { HearingAir_L = new int?[] { 20, 30, 30, 40, 50, 60, 60, 60 }, HearingAir_R = new int?[] { 10, 10, 20, 30, 30, 40, null, 50 } } });
            // Records demo 900 trying out 101 for this client, so the next call returns that
            // product's fitting defaults.
            Post(New, "InitProductData", new ConnectEntity { CustomerID = id, ProductID = "900", TryOutUID = "101" });
            Personalize_Info fitting = Post(New, "GetPersonalize_Info", new Personalize_Info { CustomerID = id, ProductID = "900", TryOutUID = "101" }).Data<Personalize_Info>();
            // The gain at index 2 and the volume of FittingMode[1] are the two values the
            // validation test later finds differing between earbuds and record.
            fitting.FittingGlobal.GMid_L[2] = 4;
            fitting.FittingMode[1].Volume_L = 3;
            Post(New, "UpdatePersonalize_Info", fitting);
            Assert.Equal(1, Load("900", "101").code);
            // The connection outlives a test in the shared host, so the test connects only when
            // the status is not "1".
            if (Get(New, "GetConnectStatus").data != "1")
            {
                Assert.Equal("1", Connect(Earbuds).data);
            }
            // Calculates memory 1 so the earbuds hold a fitting before any test writes, reads or
            // validates them.
            Assert.Equal(1, Post(New, "ScanData", new ScanEntiey { Personalize_Info = fitting, MemoryId = 1 }).code);
            return fitting;
        }

        [Fact]
        public void ADemoProductLoadsAsTheProductItStandsFor()
        {
            Assert.Equal(1, Load("900", "102").code);
            // A demo loads as its try-out product: 900 with 102 sets the model to 102, and a plain
            // 101 sets it to 101.
            Assert.Equal(102, Started.Value.ProductModel);
            Assert.Equal(1, Load("101", null).code);
            Assert.Equal(101, Started.Value.ProductModel);
        }

        [Fact]
        public void ScanListsOnlyTheLoadedModelsEarbudsEachOnce()
        {
            Assert.Equal(1, Load("900", "101").code);
            // Clearing first keeps devices found by earlier tests out of the list.
            Assert.Equal(1, Get(New, "ClearBluetoothList").code);
            Assert.Equal(1, Get(New, "StartScan").code);
            // Gives the simulated scan time to report devices before EndScan stops it.
            System.Threading.Thread.Sleep(500);
            Assert.Equal(1, Get(New, "EndScan").code);
            List<ReturnBluetoothEntity> found = Get(New, "GetBluetoothList").Data<List<ReturnBluetoothEntity>>();
            // Exactly two addresses, in this order, each once, even though the scan ran for half a
            // second.
            Assert.Equal(new[] { "A0B1C2000001", "A0B1C2000002" }, found.Select(e => e.Address));
            Assert.Equal(1, Get(New, "ClearBluetoothList").code);
            // An emptied list comes back as the JSON text "[]".
            Assert.Equal("[]", Get(New, "GetBluetoothList").data);
            // ReScan starts a fresh search, and 300 ms is enough to find both devices again.
            Assert.Equal(1, Get(New, "ReScan").code);
            System.Threading.Thread.Sleep(300);
            Get(New, "EndScan");
            Assert.Equal(2, Get(New, "GetBluetoothList").Data<List<ReturnBluetoothEntity>>().Count);
        }

        [Fact]
        public void EarbudsConnectAndClose()
        {
            Assert.Equal(1, Load("101", null).code);
            // The null address is refused by the parameter check before any connection is tried.
            Assert.Equal("Parameter [IP] empty error.", Connect(null).message);
            Assert.Equal("1", Connect("A0B1C2000002").data);
            Assert.Equal("1", Get(New, "GetConnectStatus").data);
            // Close names the address to drop; data "1" means done, and the status then reads "0".
            Assert.Equal("1", Post(New, "Close", new ConnectEntity { IP = "A0B1C2000002" }).data);
            Assert.Equal("0", Get(New, "GetConnectStatus").data);
            Assert.Equal("1", Connect(Earbuds).data);
            // Closing while clearing the list disconnects as well.
            Assert.Equal("1", Post(New, "ColseAndClearBluetoothList", new ConnectEntity { IP = Earbuds }).data);
            Assert.Equal("0", Get(New, "GetConnectStatus").data);
            // Audiometry needs a connection, so starting it now fails with the not-connected
            // message.
            Assert.Equal("Error when start audiometry operation: The earbuds are not connected.", Get(New, "StartTestListening").message);
        }

        [Fact]
        public void FittingLibraryCalculatesAMemory()
        {
            Personalize_Info fitting = Fitted();
            // Fitted already calculated memory 1; the same request again returns the calculation
            // result as data.
            FittingCalculationListEntity result = Post(New, "ScanData", new ScanEntiey { Personalize_Info = fitting, MemoryId = 1 }).Data<FittingCalculationListEntity>();
            // Half of the 30 dB loss at 1 kHz, the fine tuning of 4 and memory 1's volume of 3.
            Assert.Equal(22, result.GMid_L[2]);
            Assert.Equal(1, result.MemoryId);
            // Frequencies in Hz; index 2 is 1000 Hz, the point checked above.
            Assert.Equal(new[] { 250, 500, 1000, 2000, 3000, 4000, 6000, 8000 }, result.Frequency);
        }

        [Fact]
        public void WritingReadingAndValidatingTheEarbuds()
        {
            Personalize_Info fitting = Fitted();
            // Runs the new delegate's WriteParm inside the host while polling GetDownloadSchedule
            // every 5 ms. It throws if the write's data is not "1".
            int[] progress = Started.Value.WriteLeftWithProgress(true);
            // At least one poll must have caught the write part way through.
            Assert.Contains(progress, p => p > 0 && p < 100);
            // The last value is read after the write finished and must be 100.
            Assert.Equal(100, progress.Last());
            Assert.Equal(1, Post(New, "FastDownLoad", new CommonEntity { CommunicationPort = 0 }).code);
            // Just after writing, the earbuds match the stored record, and validation answers
            // "success".
            Assert.Equal("success", Post(New, "ValidationDeviceData", new ConnectEntity { CommunicationPort = 0 }).message);

            // Zeroing the record's gain and volume, while the earbuds keep 4 and 3, makes
            // validation find differences.
            fitting.FittingGlobal.GMid_L = new int[8];
            fitting.FittingMode[1].Volume_L = 0;
            Post(New, "UpdatePersonalize_Info", fitting);
            ResultEntity differ = Post(New, "ValidationDeviceData", new ConnectEntity { CommunicationPort = 0 });
            // A mismatch answers data "3" and a message that lists each difference as the earbuds'
            // value, then the record's.
            Assert.Equal("3", differ.data);
            Assert.Equal("Memory 1 GMid: earbuds [0,0,4,0,0,0,0,0], record [0,0,0,0,0,0,0,0]; Memory 2 Mode.Volume: earbuds 3, record 0", differ.message);

            // A lost frame in the answer makes the earbuds send it again from the first frame.
            Started.Value.Simulate(false, true, false);
            // Reading imports the earbuds into the client's record, so the 4 and 3 values come
            // back.
            Assert.Equal(1, Post(New, "ReadDeviceData", new ConnectEntity { CommunicationPort = 0, CustomerID = fitting.CustomerID }).code);
            Personalize_Info read = Post(New, "GetPersonalize_Info", new Personalize_Info { CustomerID = fitting.CustomerID, ProductID = "900", TryOutUID = "101" }).Data<Personalize_Info>();
            Assert.Equal(4, read.FittingGlobal.GMid_L[2]);
            Assert.Equal(3, read.FittingMode[1].Volume_L);

            // An answer that breaks off times out, and the next read starts again from frame 1.
            Started.Value.Simulate(false, false, false, true);
            // The broken-off answer times out with code 2. The flag stays set, and the read after
            // it is still expected to succeed.
            Assert.Equal(2, Post(New, "ReadDeviceData", new ConnectEntity { CommunicationPort = 0, CustomerID = fitting.CustomerID }).code);
            Assert.Equal(1, Post(New, "ReadDeviceData", new ConnectEntity { CommunicationPort = 0, CustomerID = fitting.CustomerID }).code);
        }

        [Fact]
        public void TonesFeedbackAndSettingsReachTheEarbuds()
        {
            Personalize_Info fitting = Fitted();
            // Tones are played only inside a StartTestListening/EndTestListening session.
            Assert.Equal(1, Get(New, "StartTestListening").code);
            Assert.Equal(1, Post(New, "OnPlay", new CommonEntity { CommunicationPort = 1, Frequency = 1000, Amplitude = 50 }).code);
            // OnPlay without a frequency is refused by its parameter check.
            Assert.Equal("Parameter [Frequency] empty error.", Post(New, "OnPlay", new CommonEntity { CommunicationPort = 1 }).message);
            Assert.Equal(1, Get(New, "EndTestListening").code);

            // InitFeedback comes before StartFeedback, which answers the measured values for
            // memory 2.
            Assert.Equal(1, Post(New, "InitFeedback", new CommonEntity { CommunicationPort = 1 }).code);
            double[] measured = Post(New, "StartFeedback", new CommonEntity { CommunicationPort = 1, CustomerID = fitting.CustomerID, Memory = 2 }).Data<double[]>();
            Assert.Equal(1, Post(New, "EndFeedback", new CommonEntity { CommunicationPort = 1 }).code);
            // Feedback is asked for per ear by memory lists. The left ear has nothing stored, and
            // the right ear has only memory 2 of the two asked for, holding exactly what
            // StartFeedback returned.
            JObject kept = Post(New, "GetFeedbackInfo", new CommonEntity { CustomerID = fitting.CustomerID, Memory_L = new[] { 2 }, Memory_R = new[] { 2, 3 } }).Data<JObject>();
            Assert.Empty(kept["FeedBack_L"]);
            Assert.Equal(2, (int)kept["FeedBack_R"].Single()["Memory"]);
            Assert.Equal(measured, kept["FeedBack_R"].Single()["FeedBack"].ToObject<double[]>());

            // These switches are checked only for a success code.
            Assert.Equal(1, Get(New, "OpenHearingAidVolume").code);
            Assert.Equal(1, Get(New, "CloseHearingAidVolume").code);
            Assert.Equal(1, Get(New, "DeviceMute_ALL").code);
            Assert.Equal(1, Get(New, "DeviceMute_L").code);
            Assert.Equal(1, Get(New, "DeviceMute_R").code);
            Assert.Equal(1, Get(New, "DeviceUnMute_ALL").code);
        }

        [Fact]
        public void UsageStatisticsCountWhileOpen()
        {
            Fitted();
            // Clearing first makes the counted seconds start from this test.
            Assert.Equal(1, Get(New, "ClearStatisticsBoard").code);
            Assert.Equal(1, Get(New, "OpenStatisticsBoard").code);
            // One second of counting, so the total reaches at least 1.
            System.Threading.Thread.Sleep(1000);
            StatisticsBoardEntity board = Post(New, "ReadStatisticsBoard", new CommonEntity { Memory = 1 }).Data<StatisticsBoardEntity>();
            Assert.Equal(1, board.userstat_onoff);
            Assert.True(int.Parse(board.userstat_total_sec) >= 1);
            // The share of each hearing type is a percentage, and the shares add up to 100.
            Assert.Equal(100, board.userstat_hearingtype_sec.Sum(h => h.proportion));
            Assert.Equal(1, Get(New, "CloseStatisticsBoard").code);
            // After closing, the board reads off, and the total is the text "0".
            board = Post(New, "ReadStatisticsBoard", new CommonEntity { Memory = 1 }).Data<StatisticsBoardEntity>();
            Assert.Equal(0, board.userstat_onoff);
            Assert.Equal("0", board.userstat_total_sec);
        }

        [Fact]
        public void TrialPeriodIsSetReadAndCleared()
        {
            Fitted();
            // A trial switched on without a time limit is refused.
            Assert.Equal("Parameter [time_limit_sec] empty error.", Post(New, "ApplyTrialPeriod", new TrialPeriodEntity { onoff = 1 }).message);
            Assert.Equal(1, Post(New, "ApplyTrialPeriod", new TrialPeriodEntity { onoff = 1, time_limit_sec = 3600 }).code);
            TrialPeriodEntity trial = Get(New, "ReadTrialPeriod").Data<TrialPeriodEntity>();
            Assert.Equal(3600, trial.time_limit_sec);
            Assert.Equal(1, trial.onoff);
            Assert.Equal(1, Get(New, "ClearTrialPeriod").code);
            // Clearing the trial leaves a limit of 0.
            Assert.Equal(0, Get(New, "ReadTrialPeriod").Data<TrialPeriodEntity>().time_limit_sec);
        }

        [Fact]
        public void UsbRemovalIsReportedOnce()
        {
            // Sets the host's removal flag directly. The first query answers "1" and resets the
            // flag, so the second answers "0".
            Started.Value.UsbRemoved = true;
            Assert.Equal("1", Get(New, "GetUsbRemoveNotice").data);
            Assert.Equal("0", Get(New, "GetUsbRemoveNotice").data);
        }

        [Fact]
        public void EarbudsThatDoNotAnswerOrAnswerAnotherFunctionFail()
        {
            Fitted();
            // An answer for another function fails with the type-mismatch message; no answer at
            // all fails with the timeout message.
            Started.Value.Simulate(false, false, true);
            Assert.Equal("Fail to obtain trial period: Returned type does not match the invoked type.", Get(New, "ReadTrialPeriod").message);
            Started.Value.Simulate(true, false, false);
            Assert.Equal("Fail to obtain trial period: Operation timeout. The device did not respond. Please try again.", Get(New, "ReadTrialPeriod").message);
        }
    }
}
