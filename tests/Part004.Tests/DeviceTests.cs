/*
 * Drives the old service over Post and Get from the imported Service class and checks each
 * ResultEntity's code, data and message. Connect and Load wrap the service's connect and
 * product-load calls, and Fitted builds a client with an audiogram, a saved fine tuning, the
 * loaded P100 product and both sides connected. Started.Value is used to register products and to
 * write the left side with progress. Port 0 stands for the left side and port 1 for the right, as
 * the right-side messages show.
 */
using System.Collections.Generic;
using System.Linq;
using GalnoZo.Entity;
using Newtonsoft.Json.Linq;
using Xunit;
using static Part004.Tests.Service;

namespace Part004.Tests
{
    /// <summary>
    /// The old service's device operations, on the simulated hearing aids of the device library
    /// stand-in.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// The default programmer name, and the first entry the programmer list must return.
        /// </summary>
        const string Programmer = "Communication Accelerator Adaptor";

        static ResultEntity Connect(int side, string programmer = Programmer)
        {
            return Post(Old, "Connect", new ConnectEntity { CommunicationPort = side, Programmer = programmer });
        }

        static ResultEntity Load(string productID)
        {
            return Post(Old, "LoadProduct", new ReturnProductEntity { ProductID = productID });
        }

        /// <summary>
        /// A client with an audiogram and a fitting of P100, calculated, with both sides connected.
        /// </summary>
        static Personalize_Info Fitted()
        {
            string id = NewID();
            // Eight thresholds per ear; the right ear has no value at index 6.
            Post(Old, "UpdateListening_Info", new Listening_Info { CustomerID = id, HearingData = new HearingData { HearingAir_L = new int?[] { 20, 30, 30, 40, 50, 60, 60, 60 }, HearingAir_R = new int?[] { 10, 10, 20, 30, 30, 40, null, 50 } } });
            Post(Old, "InitProductData", new ConnectEntity { CustomerID = id, ProductID = "P100" });
            Personalize_Info fitting = Post(Old, "GetPersonalize_Info", new Personalize_Info { CustomerID = id, ProductID = "P100" }).Data<Personalize_Info>();
            // Four fine-tuning changes that later tests expect to find again in results, in
            // read-back records and in the devices.
            fitting.FittingGlobal.GMid_L[3] = 5;
            fitting.FittingGlobal.MPO_R[0] = -6;
            fitting.FittingMode[0].Volume_L = 2;
            fitting.FittingMode[1].NoiseSuppress_R = 3;
            Post(Old, "UpdatePersonalize_Info", fitting);
            Assert.Equal(1, Load("P100").code);
            // Connect answers "1" in its data when the side is connected.
            Assert.Equal("1", Connect(0).data);
            Assert.Equal("1", Connect(1).data);
            Assert.Equal(1, Post(Old, "ScanData", new ScanEntiey { Personalize_Info = fitting, MemoryId = 0 }).code);
            return fitting;
        }

        [Fact]
        public void ProgrammersAreListed()
        {
            Assert.Equal(new[] { Programmer, "Simulated USB Programmer" }, Get(Old, "GetCommunicationInterfaceList").Data<JArray>().Select(p => (string)p["name"]));
        }

        [Fact]
        public void AProductLoadsFromItsLibraryFile()
        {
            Started.Value.AddProduct("P400", null, "1");
            // A product added with a null second argument fails to load with this message, while
            // P100 still loads.
            Assert.Equal("Error when obtain library file of product.", Load("P400").message);
            Assert.Equal(1, Load("P100").code);
        }

        [Fact]
        public void BothSidesConnectAndCloseAndOnlyTheRightProductUnlocks()
        {
            Assert.Equal(1, Load("P200").code);
            ResultEntity wrong = Connect(0);
            // With P200 loaded, the left device answers "2" because it does not match that
            // product.
            Assert.Equal("2", wrong.data);
            Assert.Contains("The device does not match the selected product.", wrong.message);

            Started.Value.AddProduct("P300", "P100", "9");
            Assert.Equal(1, Load("P300").code);
            // With P300 loaded, the right device connects but cannot be unlocked.
            Assert.Contains("Fail to unlock the device.", Connect(1).message);

            Assert.Equal(1, Load("P100").code);
            // Connecting with the other programmer gives "3", and connecting again with the
            // default one still works.
            Assert.Equal("3", Connect(0, "Simulated USB Programmer").data);
            Assert.Equal("1", Connect(0).data);
            Assert.Equal("1", Connect(1).data);
            Assert.Equal("1", Post(Old, "Close", new CommonEntity { CommunicationPort = 1 }).data);
            // Once port 1 is closed, writing to the right side fails.
            Assert.Equal("Error when download: The right device is not connected.", Post(Old, "WriteParm", new ConnectEntity { CommunicationPort = 1 }).message);
        }

        [Fact]
        public void FittingCalculationAnswersTheGainsAndResponseOfAMemory()
        {
            Personalize_Info fitting = Fitted();
            FittingCalculationListEntity result = Post(Old, "ScanData", new ScanEntiey { Personalize_Info = fitting, MemoryId = 0 }).Data<FittingCalculationListEntity>();
            // Half of the 40 dB loss at 2 kHz, the fine tuning of 5 and the volume of 2.
            Assert.Equal(27, result.GMid_L[3]);
            // The right-ear loss at the first frequency is 10 dB, and 10 / 4 is 2 in integer
            // division, so 100 + 2 - 6 gives 96 with the fine tuning of -6.
            Assert.Equal(100 + 10 / 4 - 6, result.MPO_R[0]);
            // The left response is expected to equal the left middle gains, taken as doubles.
            Assert.Equal(result.GMid_L.Select(g => (double)g), result.Response_L);
        }

        [Fact]
        public void WritesPutTheFittingInTheDevicesWithProgress()
        {
            Personalize_Info fitting = Fitted();
            // Collects the progress values reported while writing the left side; there must be at
            // least one strictly between 0 and 100, and the last must be 100.
            int[] progress = Started.Value.WriteLeftWithProgress(false);
            Assert.Contains(progress, p => p > 0 && p < 100);
            Assert.Equal(100, progress.Last());
            Assert.Equal("1", Get(Old, "WriteParamAll").data);
            Assert.Equal(1, Post(Old, "FastDownLoad", new CommonEntity { CommunicationPort = 1, Memory = 1 }).code);
            // The left device must hold what the record holds.
            Assert.Equal("success", Post(Old, "ValidationDeviceData", new ConnectEntity { CommunicationPort = 0 }).message);
        }

        [Fact]
        public void ReadingBackRestoresTheRecordAndValidationTellsTheDifference()
        {
            Personalize_Info fitting = Fitted();
            Assert.Equal("1", Get(Old, "WriteParamAll").data);
            Personalize_Info cleared = Post(Old, "GetPersonalize_Info", new Personalize_Info { CustomerID = fitting.CustomerID, ProductID = "P100" }).Data<Personalize_Info>();
            cleared.FittingGlobal.GMid_L = new int[8];
            cleared.FittingMode[0].Volume_L = 0;
            Post(Old, "UpdatePersonalize_Info", cleared);
            ResultEntity differ = Post(Old, "ValidationDeviceData", new ConnectEntity { CommunicationPort = 0 });
            // Data "3" marks a difference between device and record. With the record cleared, the
            // record value is 20, half the 40 dB loss, while the device holds 20 + 5 + 2 = 27.
            Assert.Equal("3", differ.data);
            Assert.Contains("Memory 1 GainMid3: device 27, record 20", differ.message);

            // Reading each side back writes its values into the customer's record, so the fine
            // tuning returns in full.
            Assert.Equal(1, Post(Old, "ReadDeviceData", new ConnectEntity { CommunicationPort = 0, CustomerID = fitting.CustomerID }).code);
            Assert.Equal(1, Post(Old, "ReadDeviceData", new ConnectEntity { CommunicationPort = 1, CustomerID = fitting.CustomerID }).code);
            Personalize_Info read = Post(Old, "GetPersonalize_Info", new Personalize_Info { CustomerID = fitting.CustomerID, ProductID = "P100" }).Data<Personalize_Info>();
            Assert.Equal(fitting.FittingGlobal.GMid_L, read.FittingGlobal.GMid_L);
            Assert.Equal(-6, read.FittingGlobal.MPO_R[0]);
            Assert.Equal(2, read.FittingMode[0].Volume_L);
            Assert.Equal(3, read.FittingMode[1].NoiseSuppress_R);
            Assert.Equal("success", Post(Old, "ValidationDeviceData", new ConnectEntity { CommunicationPort = 1 }).message);
        }

        [Fact]
        public void TonesPlayOnASide()
        {
            Fitted();
            // OnPlay works only between StartTestListening and EndTestListening, and it needs a
            // Frequency.
            Assert.Equal(1, Get(Old, "StartTestListening").code);
            Assert.Equal(1, Post(Old, "OnPlay", new CommonEntity { CommunicationPort = 1, Frequency = 2000, Amplitude = 55 }).code);
            Assert.Equal("Parameter [Frequency] empty error.", Post(Old, "OnPlay", new CommonEntity { CommunicationPort = 1 }).message);
            Assert.Equal(1, Get(Old, "EndTestListening").code);
            Assert.Equal("Error in audiometry operation: Please start the audiometry first.", Post(Old, "OnPlay", new CommonEntity { CommunicationPort = 1, Frequency = 2000 }).message);
        }

        [Fact]
        public void FeedbackIsMeasuredAndKeptPerSide()
        {
            Personalize_Info fitting = Fitted();
            Assert.Equal(1, Post(Old, "InitFeedback", new CommonEntity { CommunicationPort = 1 }).code);
            // Feedback is measured on the right side and returns eight values, with the last one
            // above the first.
            double[] measured = Post(Old, "StartFeedback", new CommonEntity { CommunicationPort = 1, CustomerID = fitting.CustomerID }).Data<double[]>();
            Assert.Equal(1, Post(Old, "EndFeedback", new CommonEntity { CommunicationPort = 1 }).code);
            Assert.Equal(8, measured.Length);
            Assert.True(measured[7] > measured[0]);
            FeedBack stored = Post(Old, "GetPersonalize_Info", new Personalize_Info { CustomerID = fitting.CustomerID, ProductID = "P100" }).Data<Personalize_Info>().FeedBack;
            Assert.Equal(measured, stored.FeedBack_R);
            // Only the measured side is stored, so the left side stays null.
            Assert.Null(stored.FeedBack_L);
        }
    }
}
