/*
 * Tests the old and new services through the Service helpers over HTTP: their start and close,
 * clients, audiograms, fittings, products, and file import, export and integrity checks. Both
 * services work on the same data, so many tests write through one and read through the other. Each
 * test builds its client IDs from NewID, which keeps them apart in the shared database, and some
 * IDs carry an apostrophe to check quoting. The one exception to the shared host is the close
 * test, which starts the built program as a separate process. RuleTests call Tool and the packet
 * header struct directly, with no service involved.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using GalnoZo.Com;
using GalnoZo.Entity;
using Newtonsoft.Json.Linq;
using Xunit;
using static Part004.Tests.Service;

namespace Part004.Tests
{
    public class StartTests
    {
        [Fact]
        public void BothServicesTellTheirVersionAndLegalNotice()
        {
            // Both services answer the same version JSON and a legal notice.
            foreach (string service in new[] { Old, New })
            {
                JObject version = JObject.Parse(Get(service, "GetVersion").data);
                Assert.Equal("GalnoZo", (string)version["product"]);
                Assert.Equal("1.0.0.0", (string)version["version"]);
                Assert.StartsWith("Legal notice", Get(service, "GetLegalNotice").data);
            }
        }

        [Fact]
        public void CloseServiceDeletesTheTempFolderAndExits()
        {
            foreach (string service in new[] { Old, New })
            {
                // The Temp folder under the built program's Data folder shows afterwards whether
                // shutdown deleted it.
                Directory.CreateDirectory(Folder + "Data/Temp");
                // Runs the built program under mono as a separate process, with its standard
                // output redirected to be read here.
                using (Process process = Process.Start(new ProcessStartInfo("mono", "\"" + Folder + "GalnoZo.exe\"") { UseShellExecute = false, RedirectStandardOutput = true }))
                {
                    // Waits for the first output line, so the request is not sent before the
                    // program listens.
                    Assert.Contains("Listening on", process.StandardOutput.ReadLine());
                    try
                    {
                        // Uses the program's own port 8733, not the test host's port 18733.
                        // CloseService ends the process.
                        new WebClient().DownloadString("http://127.0.0.1:8733/" + service + "/CloseService");
                    }
                    catch (WebException)
                    {
                        // The service exits before it answers.
                    }
                    // The process must exit within 10 seconds.
                    Assert.True(process.WaitForExit(10000));
                    // The new service frees the fitting library and resets the dongle first.
                    Assert.Equal(service == New, process.StandardOutput.ReadToEnd().Contains("Dongle: reset"));
                }
                // Only the old service deletes the Temp folder; the new one leaves it.
                Assert.Equal(service == Old, !Directory.Exists(Folder + "Data/Temp"));
            }
        }
    }

    public class ClientTests
    {
        [Fact]
        public void ClientsAreAddedListedPagedCopiedAndDeleted()
        {
            // Every name carries the key, so a KeyWord filter matches only this test's clients.
            string key = NewID();
            // The apostrophe checks that IDs with quotes are stored and matched.
            string quoted = "o'" + key;
            Assert.Equal(1, Post(Old, "AddCustomer_Info", new Customer_Info { ID = quoted, Name = "Pat " + key, Birthday = "1975-01-31" }).code);
            Assert.Equal(1, Post(New, "AddCustomer_Info", new Customer_Info { Name = "Ann " + key, Phone = "555" }).code);
            var filter = new SelectParm { KeyWord = key, PageIndex = 2, PageSize = 1 };
            // The count ignores paging: both clients match, added through different services.
            Assert.Equal("2", Post(Old, "GetCustomer_InfoCount", filter).data);
            List<Customer_Info> page = Post(New, "GetCustomer_Info", filter).Data<List<Customer_Info>>();
            // The second page of size 1 holds the quoted client's record.
            Assert.Equal(quoted, page.Single().ID);
            // A full birthday comes back as its year alone: "1975-01-31" gives "1975".
            Assert.Equal("1975", page.Single().Birthday);

            Assert.Equal(1, Post(Old, "UpdateCustomer_Info", new Customer_Info { ID = quoted, Name = "Pat Two " + key }).code);
            Assert.Equal("Pat Two " + key, Post(Old, "GetCustomer_Info", new SelectParm { CustomerID = quoted }).Data<List<Customer_Info>>().Single().Name);
            // Copying adds a third matching client; deleting the original through the old service
            // leaves 2.
            Assert.Equal(1, Post(New, "CopyCustomer_Info", new[] { new Customer_Info { ID = quoted } }).code);
            Assert.Equal("3", Post(New, "GetCustomer_InfoCount", new SelectParm { KeyWord = key }).data);
            Assert.Equal(1, Post(Old, "DeleteCustomer_Info", new[] { new Customer_Info { ID = quoted } }).code);
            Assert.Equal("2", Post(Old, "GetCustomer_InfoCount", new SelectParm { KeyWord = key }).data);
        }

        [Fact]
        public void EmptyRequestsAreRefused()
        {
            // Post sends a string body as it is, so the JSON literal null reaches the service and
            // is refused.
            Assert.Equal("Request empty error.", Post(Old, "AddCustomer_Info", "null").message);
            Assert.Equal("Request empty error.", Post(New, "GetCustomer_Info", "null").message);
            // A client with no ID is refused by both deletion and copying.
            Assert.Equal("Please select the client.", Post(Old, "DeleteCustomer_Info", new[] { new Customer_Info() }).message);
            Assert.Equal("Please select the client.", Post(New, "CopyCustomer_Info", new[] { new Customer_Info() }).message);
        }
    }

    public class AudiogramTests
    {
        [Fact]
        public void AudiogramComesBackWithItsUntestedPoints()
        {
            string id = NewID();
            // Nulls mark untested points. Only the left air curve, the right masking row and a
            // single right audiometry point are set.
            var info = new Listening_Info
            {
                CustomerID = id,
                HearingData = new HearingData { FittingEar = "L", HearingAir_L = new int?[] { 10, null, 30, 40, 50, null, 70, 80 }, MaskBone_R = new[] { 1, 2, 3, 4, 5, 6, 7, 8 } },
                Audiometry = new Audiometry { Audiometry_R = new int?[] { null, null, null, null, null, null, null, 65 } }
            };
            // Saved through the old service and read back through the new one.
            Assert.Equal(1, Post(Old, "UpdateListening_Info", info).code);
            Listening_Info back = Post(New, "GetListening_Info", new SelectParm { CustomerID = id }).Data<Listening_Info>();
            Assert.Equal(info.HearingData.HearingAir_L, back.HearingData.HearingAir_L);
            Assert.Equal(info.HearingData.MaskBone_R, back.HearingData.MaskBone_R);
            Assert.Equal(info.Audiometry.Audiometry_R, back.Audiometry.Audiometry_R);
            // A curve never set comes back as null, not as an empty array.
            Assert.Null(back.HearingData.HearingBone_L);
            Assert.Equal("L", back.HearingData.FittingEar);
        }
    }

    public class FittingTests
    {
        [Fact]
        public void OldServiceKeepsTheFittingOfItsProductAndGivesDefaultsForAnother()
        {
            string id = NewID();
            // A client with no product answers an empty string.
            Assert.Equal("", Post(Old, "GetProduct", new SelectParm { CustomerID = id }).data);
            Assert.Equal(1, Post(Old, "InitProductData", new ConnectEntity { CustomerID = id, ProductID = "P100" }).code);
            Assert.Equal("P100", Post(Old, "GetProduct", new SelectParm { CustomerID = id }).data);
            Personalize_Info fitting = Post(Old, "GetPersonalize_Info", new Personalize_Info { CustomerID = id, ProductID = "P100" }).Data<Personalize_Info>();
            // Defaults of a fresh fitting: mic direction 1 on the second and fourth modes, and
            // eight zero feedback values.
            Assert.Equal(new[] { 0, 1, 0, 1, 0, 0, 0, 0 }, fitting.FittingMode.Select(m => m.MicDirection_L));
            Assert.Equal(new double[8], fitting.FeedBack.FeedBack_L);

            fitting.FittingGlobal.GMid_R = new[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            fitting.FittingGlobal.Experienced = 2;
            fitting.FittingMode[3].Volume_R = -4;
            Assert.Equal(1, Post(Old, "UpdatePersonalize_Info", fitting).code);
            // The changed gains, experience level and mode volume are all stored.
            Personalize_Info stored = Post(Old, "GetPersonalize_Info", new Personalize_Info { CustomerID = id, ProductID = "P100" }).Data<Personalize_Info>();
            Assert.Equal(fitting.FittingGlobal.GMid_R, stored.FittingGlobal.GMid_R);
            Assert.Equal(2, stored.FittingGlobal.Experienced);
            Assert.Equal(-4, stored.FittingMode[3].Volume_R);
            // The same product again keeps the fitting.
            Post(Old, "InitProductData", new ConnectEntity { CustomerID = id, ProductID = "P100" });
            Assert.Equal(-4, Post(Old, "GetPersonalize_Info", new Personalize_Info { CustomerID = id, ProductID = "P100" }).Data<Personalize_Info>().FittingMode[3].Volume_R);

            // A product never set up for this client gives defaults: Experienced -1 and zero
            // gains.
            Personalize_Info other = Post(Old, "GetPersonalize_Info", new Personalize_Info { CustomerID = id, ProductID = "P200" }).Data<Personalize_Info>();
            Assert.Equal(-1, other.FittingGlobal.Experienced);
            Assert.Equal(new int[8], other.FittingGlobal.GMid_R);
        }

        [Fact]
        public void NewServiceTakesADemoProductsDefaultsFromItsTryOutProduct()
        {
            string id = NewID();
            Assert.Equal("", Post(New, "GetProduct", new SelectParm { CustomerID = id }).data);
            // A demo's defaults come from its try-out product (102 here), even before
            // InitProductData.
            Personalize_Info demo = Post(New, "GetPersonalize_Info", new Personalize_Info { CustomerID = id, ProductID = "900", TryOutUID = "102" }).Data<Personalize_Info>();
            Assert.Equal(1, demo.FittingGlobal.SpecialFlag_L);
            Assert.Equal(2, demo.FittingGlobal.Formula);

            Assert.Equal(1, Post(New, "InitProductData", new ConnectEntity { CustomerID = id, ProductID = "900", TryOutUID = "101" }).code);
            // The new service answers the product as JSON with both IDs; the old one answers the
            // bare ID.
            JObject product = JObject.Parse(Post(New, "GetProduct", new SelectParm { CustomerID = id }).data);
            Assert.Equal("900", (string)product["ProductID"]);
            Assert.Equal("101", (string)product["TryOutUID"]);
            Personalize_Info fitting = Post(New, "GetPersonalize_Info", new Personalize_Info { CustomerID = id, ProductID = "900", TryOutUID = "101" }).Data<Personalize_Info>();
            Assert.Equal(new[] { 2, 2, 2, 0, 0, 0, 0, 0 }, fitting.FittingMode.Select(m => m.ImpulseSuppress_R));
            fitting.FittingGlobal.Sound_Volume = 6;
            fitting.FittingGlobal.Volume_Control = 0;
            Assert.Equal(1, Post(New, "UpdatePersonalize_Info", fitting).code);

            // Buying the product the demo stood for keeps the fitting.
            Post(New, "InitProductData", new ConnectEntity { CustomerID = id, ProductID = "101" });
            Personalize_Info bought = Post(New, "GetPersonalize_Info", new Personalize_Info { CustomerID = id, ProductID = "101" }).Data<Personalize_Info>();
            // The values set while trying the demo are kept after switching to product 101.
            Assert.Equal(6, bought.FittingGlobal.Sound_Volume);
            Assert.Equal(0, bought.FittingGlobal.Volume_Control);
        }

        [Fact]
        public void NewClientListForgetsTheLoadedProduct()
        {
            // Sets the model directly in the host. A client query through the new service resets
            // it to 0 and leaves no docking manager instance.
            Started.Value.ProductModel = 2;
            Assert.Equal(1, Post(New, "GetCustomer_Info", new SelectParm { CustomerID = NewID() }).code);
            Assert.Equal(0, Started.Value.ProductModel);
            Assert.False(Started.Value.DockingManagerLoaded);
        }
    }

    public class ProductTests
    {
        [Fact]
        public void ProductsAreListedWithTheirPicturesAndParameters()
        {
            List<ReturnProductEntity> old = Get(Old, "GetProductList").Data<List<ReturnProductEntity>>();
            // The old list starts with P100 and P200, and each icon is a path to an existing file.
            Assert.Equal(new[] { "P100", "P200" }, old.Select(p => p.ProductID).Take(2));
            Assert.True(File.Exists(old[0].ProductIcon));
            // The new list has exactly one demo product.
            ReturnProductEntity demo = Get(New, "GetProductList").Data<List<ReturnProductEntity>>().Single(p => p.IsDemoType == 1);
            Assert.Equal(new[] { "Sample Earbuds One", "Sample Earbuds Two" }, demo.DemoEmulation_List.Select(d => d.Name));

            ProductParmEntity plain = Post(Old, "GetProductInfo", new ProductEntity { ProductID = "P200" }).Data<ProductParmEntity>();
            Assert.Equal("Default formula", plain.Formula_List.Single().Name);
            Assert.Equal("Product does not exist.", Post(Old, "GetProductInfo", new ProductEntity { ProductID = "P999" }).message);
            // The demo with try-out 102 reports an audiometer maximum of 80.
            Assert.Equal(80, Post(New, "GetProductInfo", new ConnectEntity { ProductID = "900", TryOutUID = "102" }).Data<ProductParmNewEntity>().AudiometerMax);

            // GetPicture turns an icon name into a file path ending in "_P100.png"; an unknown
            // name is refused.
            Assert.EndsWith("_P100.png", Post(Old, "GetPicture", new ReturnProductEntity { ProductIcon = "P100" }).data);
            Assert.Equal("Picture does not exist.", Post(New, "GetPicture", new ReturnProductEntity { ProductIcon = "nothing" }).message);
            // The raw GetImage answer marks its value nil.
            Assert.Contains("i:nil=\"true\"", GetText(Old, "GetImage?ProductIcon=P100"));
        }
    }

    public class FileTests
    {
        /// <summary>
        /// Gives the file's MD5 as lower-case hex, the form ValidationIntegrity compares with
        /// ValidateCode.
        /// </summary>
        static string Md5(string file)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                return string.Concat(MD5.Create().ComputeHash(stream).Select(b => b.ToString("x2")));
            }
        }

        [Fact]
        public void ExportedClientsComeBackByImport()
        {
            string id = "q'" + NewID();
            Post(Old, "AddCustomer_Info", new Customer_Info { ID = id, Name = "Export Me" });
            // A null last point checks that untested points survive export and import.
            Post(Old, "UpdateListening_Info", new Listening_Info { CustomerID = id, HearingData = new HearingData { HearingAir_R = new int?[] { 5, 5, 5, 5, 5, 5, 5, null } } });
            Post(Old, "InitProductData", new ConnectEntity { CustomerID = id, ProductID = "P100" });
            string file = Path.Combine(DataFolder, NewID() + ".db");
            // The file is exported through the new service and imported through the old one, so
            // both read the same format.
            Assert.Equal(1, Post(New, "Export", new FileEntity { FilePath = file, Customer_Info = new List<Customer_Info> { new Customer_Info { ID = id } } }).code);
            // A target in a missing directory is refused before writing.
            Assert.Equal("Fail to export: directory does not exist.", Post(Old, "Export", new FileEntity { FilePath = "/no/such/dir/x.db", Customer_Info = new List<Customer_Info> { new Customer_Info { ID = id } } }).message);

            // The client is deleted first, so only the import can bring back its name, audiogram
            // and product.
            Post(Old, "DeleteCustomer_Info", new[] { new Customer_Info { ID = id } });
            Assert.Equal(1, Post(Old, "Import", new FileEntity { FilePath = file }).code);
            Assert.Equal("Export Me", Post(Old, "GetCustomer_Info", new SelectParm { CustomerID = id }).Data<List<Customer_Info>>().Single().Name);
            Assert.Null(Post(Old, "GetListening_Info", new SelectParm { CustomerID = id }).Data<Listening_Info>().HearingData.HearingAir_R[7]);
            Assert.Equal("P100", Post(Old, "GetProduct", new SelectParm { CustomerID = id }).data);
        }

        [Fact]
        public void OldFilesAndTheWholeDatabaseCanBeCarried()
        {
            string id = NewID();
            string old = Path.Combine(DataFolder, id + "-old.db");
            using (var conn = new System.Data.SQLite.SQLiteConnection("data source=" + old))
            {
                conn.Open();
                // Builds an old-format database by hand, with an extra Legacy column. The ID is
                // put straight into the SQL text, which works because NewID gives hex digits only.
                new System.Data.SQLite.SQLiteCommand("CREATE TABLE Customer_Info (ID TEXT, Name TEXT, Legacy TEXT); INSERT INTO Customer_Info VALUES ('" + id + "', 'Olga Old', 'x');", conn).ExecuteNonQuery();
            }
            // ImportOld takes the name across and ignores the extra column.
            Assert.Equal(1, Post(New, "ImportOld", new FileEntity { FilePath = old }).code);
            Assert.Equal("Olga Old", Post(New, "GetCustomer_Info", new SelectParm { CustomerID = id }).Data<List<Customer_Info>>().Single().Name);

            string all = Path.Combine(DataFolder, id + "-all.db");
            Assert.Equal(1, Post(Old, "ExportAll", new FileEntity { FilePath = all }).code);
            // The export checks out against its own MD5.
            Assert.Equal(1, Post(Old, "ValidationIntegrity", new FileEntity { FilePath = all, ValidateCode = Md5(all) }).code);
            // A wrong code gives the corrupted-package message, and a missing file gives a message
            // starting "File [".
            Assert.Equal("The update package is incomplete or corrupted, please try again.", Post(New, "ValidationIntegrity", new FileEntity { FilePath = all, ValidateCode = "0" }).message);
            Assert.StartsWith("File [", Post(New, "ValidationIntegrity", new FileEntity { FilePath = all + ".gone", ValidateCode = "0" }).message);
        }
    }

    public class RuleTests
    {
        [Fact]
        public void ToolConvertsDatabaseValuesWithDefaults()
        {
            // Surrounding spaces are trimmed before parsing.
            Assert.Equal(7, Tool.ToInt(" 7 "));
            // DBNull gives the default passed in, or null for the nullable form.
            Assert.Equal(1, Tool.ToInt(DBNull.Value, 1));
            Assert.Null(Tool.ToIntNullAble(DBNull.Value));
            Assert.Equal(-3, Tool.ToIntNullAble("-3"));
            Assert.Equal(2.5, Tool.ToDouble("2.5"));
            Assert.Equal("", Tool.ToTrimString(null));
            Assert.Equal(new byte[] { 0x0A, 0xFF, 0x10 }, Tool.HexStringToByteArray("0AFF10"));
            // Bytes are read up to the first zero byte, so "abc" comes back without the "d" after
            // it.
            Assert.Equal("abc", Tool.BytesToString(new byte[] { 0x61, 0x62, 0x63, 0, 0x64 }));
        }

        [Fact]
        public void BigDataHeaderIsEightBytesBothWays()
        {
            // The header packs into 8 bytes and reads back as equal.
            var header = new fit_para_header_t { magic_data = 0x5A5A, data_type = 0, sum_pack = 3, index_pack = 2, len = 448 };
            byte[] bytes = Tool.StructToBytes(header);
            Assert.Equal(8, bytes.Length);
            Assert.Equal(header, (fit_para_header_t)Tool.BytesToStruct(bytes, typeof(fit_para_header_t)));
            // Seven bytes are too short for the header, so the result is null.
            Assert.Null(Tool.BytesToStruct(new byte[7], typeof(fit_para_header_t)));
        }
    }
}
