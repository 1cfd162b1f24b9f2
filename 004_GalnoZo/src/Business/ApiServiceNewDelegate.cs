/*
 * Implements a WCF service whose operations each return a ResultEntity. The code starts at 1 with
 * message "success", and a failed check or caught exception switches it to 2 with an explanatory
 * message. Payloads travel as strings in data, usually JSON produced by Json.NET. Client,
 * audiometric and fitting records are read and written through DALNewUtlity. Product parameters
 * come from the in-memory BasicConstant.productNewList, and hardware work goes to the
 * ProductManagerNew.Instance singleton. Instances are per call, so state that must survive between
 * calls, such as connection and USB-removal flags, lives in that singleton and other static
 * fields.
 */
using log4net;
using Newtonsoft.Json;
using GalnoZo.Com;
using GalnoZo.DAL;
using GalnoZo.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using System.ServiceModel;
using System.ServiceModel.Activation;
using GalnoZo.Properties;
using System.Text;
using System.Windows.Forms;

namespace GalnoZo.Business
{
    /// <summary>
    /// PerCall creates a new service object for every request, so this class keeps no fields;
    /// anything that must outlive one call sits in static members or singletons.
    /// ConcurrencyMode.Multiple with UseSynchronizationContext false lets requests run at the same
    /// time on worker threads instead of queuing on a UI synchronization context, so overlapping
    /// calls can touch those shared members. AddressFilterMode.Any makes WCF accept messages
    /// whatever their To address.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false, AddressFilterMode = AddressFilterMode.Any)]
    public class ApiServiceNewDelegate : IApiServiceNewDelegate
    {
        /// <summary>
        /// Get version information
        /// </summary>
        /// <returns></returns>
        public ResultEntity GetVersion()
        {
            // Every operation in this class starts from this success state and only overwrites
            // fields on failure. A path that returns early without touching result therefore
            // reports code 1, message "success" and an empty data string. Callers tell outcomes
            // apart mainly by code 1 versus 2; a few device methods further down report their
            // outcome in data instead.
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // All three values are read from the assembly that contains this service.
                // Attribute.GetCustomAttribute returns null when an attribute is absent. A build
                // without AssemblyProduct or AssemblyCopyright therefore makes the property access
                // on the following line throw, and the catch turns that into code 2.
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                AssemblyProductAttribute productAttr = (AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute));
                AssemblyCopyrightAttribute copyRightAttr = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute));
                result.data = "{\"version\":\"" + version.ToString() + "\",\"copyright\":\"" + copyRightAttr.Copyright + "\",\"IP\":\"http://vendor-site.example\",\"product\":\"" + productAttr.Product + "\"}";
            }
            catch (Exception ex)
            {
                // On failure data keeps the empty string assigned above, so callers see code 2
                // with no partial JSON.
                result.code = 2;
                result.message = "Error when add new client: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Get legal notice statement
        /// </summary>
        /// <returns></returns>
        public ResultEntity GetLegalNotice()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // The legal text is read from a file named STATEMENT in the application base
                // directory and decoded with Encoding.Default, which on the .NET Framework is the
                // system's active ANSI code page. A missing or locked file throws inside the try,
                // so the caller gets code 2 and the exception text instead of an empty notice.
                result.data = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + @"STATEMENT", Encoding.Default);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when add new client: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Add new client
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public ResultEntity AddCustomer_Info(Customer_Info info)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // A request whose body is absent arrives as null; the check returns code 2 before
                // any data-layer object is created.
                if (info == null)
                {
                    result.code = 2;
                    result.message = "Request empty error.";
                    return result;
                }
                DALNewUtlity dalNewUtlity = new DALNewUtlity();
                // InsertCustomer_Info can fail in two ways, and this method reports them
                // differently. A false return becomes the fixed message below. An exception from
                // the data layer reaches the catch, and its text is appended to the message. Both
                // cases set code 2 and leave data empty.
                bool bl = dalNewUtlity.InsertCustomer_Info(info);
                if (!bl)
                {
                    result.code = 2;
                    result.message = "Fail to add new client.";
                }
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when add new client: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Edit client
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public ResultEntity UpdateCustomer_Info(Customer_Info info)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                if (info == null)
                {
                    result.code = 2;
                    result.message = "Request empty error.";
                    return result;
                }
                DALNewUtlity dalNewUtlity = new DALNewUtlity();
                // Same shape as AddCustomer_Info: a false return from UpdateCustomer_Info gives
                // code 2 with a fixed message. No individual field of info is checked here; the
                // whole object is passed on as received.
                bool bl = dalNewUtlity.UpdateCustomer_Info(info);
                if (!bl)
                {
                    result.code = 2;
                    result.message = "Fail to edit the client.";
                }
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when edit the client: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Edit audiometric data
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public ResultEntity UpdateListening_Info(Listening_Info info)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                if (info == null)
                {
                    result.code = 2;
                    result.message = "Request empty error.";
                    return result;
                }
                DALNewUtlity dalNewUtlity = new DALNewUtlity();
                // Audiometric data is forwarded as received, with no check of any Listening_Info
                // field in this method; a false return maps to code 2.
                bool bl = dalNewUtlity.UpdateListening_Info(info);
                if (!bl)
                {
                    result.code = 2;
                    result.message = "Fail to edit audiometric data.";
                }
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when edit audiometric data: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Edit fitting data
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public ResultEntity UpdatePersonalize_Info(Personalize_Info info)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                if (info == null)
                {
                    result.code = 2;
                    result.message = "Request empty error.";
                    return result;
                }
                DALNewUtlity dalNewUtlity = new DALNewUtlity();
                // UpdatePersonalize_Info receives the entire Personalize_Info, including whatever
                // FittingGlobal and FittingMode content the caller supplies; this method only
                // checks that the object itself is not null.
                bool bl = dalNewUtlity.UpdatePersonalize_Info(info);
                if (!bl)
                {
                    result.code = 2;
                    result.message = "Fail to edit fitting data.";
                }
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when edit fitting data: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Delete clients
        /// </summary>
        /// <param name="infoList"></param>
        /// <returns></returns>
        public ResultEntity DeleteCustomer_Info(List<Customer_Info> infoList)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // IDs are collected into a quoted, comma-separated list. Each non-empty ID is
                // wrapped in single quotes with any embedded quote doubled, and entries with null
                // or empty IDs are skipped. For IDs "a", "" and "b'c" the loop yields 'a','b''c',
                // and the final comma is removed below. Duplicate IDs stay in the list. A null
                // infoList or a null element throws, and the catch reports it as code 2.
                string idList = string.Empty;
                for (int i = 0; i < infoList.Count; i++)
                {
                    if (!string.IsNullOrEmpty(infoList[i].ID))
                        idList += "'" + infoList[i].ID.Replace("'", "''") + "',";
                }
                // If no entry had an ID the list is still empty, and the call stops with a
                // selection message instead of passing an empty list to the delete.
                if (string.IsNullOrEmpty(idList))
                {
                    result.code = 2;
                    result.message = "Please select the client.";
                    return result;
                }
                // Reaching here means at least one quoted ID was appended, so idList is at least
                // four characters long and dropping the last character always removes the trailing
                // comma.
                idList = idList.Substring(0, idList.Length - 1);
                DALNewUtlity dalNewUtlity = new DALNewUtlity();
                bool bl = dalNewUtlity.DeleteCustomer_Info(idList);
                if (!bl)
                {
                    result.code = 2;
                    result.message = "Fail to delete the client.";
                }
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when delete the client: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Duplicate clients
        /// </summary>
        /// <param name="infoList"></param>
        /// <returns></returns>
        public ResultEntity CopyCustomer_Info(List<Customer_Info> infoList)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // This string is built only to confirm that at least one entry has a non-empty ID;
                // the string itself is not passed on. CopyCustomer_Info below receives the
                // original infoList, including any entries whose ID is empty.
                string idList = string.Empty;
                for (int i = 0; i < infoList.Count; i++)
                {
                    if (!string.IsNullOrEmpty(infoList[i].ID))
                        idList += "'" + infoList[i].ID + "',";
                }
                if (string.IsNullOrEmpty(idList))
                {
                    result.code = 2;
                    result.message = "Please select the client.";
                    return result;
                }
                DALNewUtlity dalNewUtlity = new DALNewUtlity();
                bool bl = dalNewUtlity.CopyCustomer_Info(infoList);
                if (!bl)
                {
                    result.code = 2;
                    result.message = "Fail to duplicate the client.";
                }
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when duplicate the client: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Obtain client list
        /// </summary>
        /// <param name="objSelectParm"></param>
        /// <returns></returns>
        public ResultEntity GetCustomer_Info(SelectParm objSelectParm)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                if (objSelectParm == null)
                {
                    result.code = 2;
                    result.message = "Request empty error.";
                    return result;
                }
                DALNewUtlity dalNewUtlity = new DALNewUtlity();
                // Rows from the data layer are mapped column by column into Customer_Info objects.
                // Each value goes through ToString, so a database null becomes an empty string,
                // and a missing column throws and ends up as code 2. When the table is null or has
                // no rows, data stays an empty string instead of an empty JSON array, so callers
                // must treat both as no clients.
                DataTable dt = dalNewUtlity.GetCustomer_Info(objSelectParm);
                if (dt != null && dt.Rows.Count > 0)
                {
                    List<Customer_Info> lsCustomer = new List<Customer_Info>();
                    foreach (DataRow row in dt.Rows)
                    {
                        Customer_Info info = new Customer_Info();
                        info.ID = row["ID"].ToString();
                        info.Name = row["Name"].ToString();
                        info.Gender = row["Gender"].ToString();
                        info.Birthday = row["Birthday"].ToString().Trim();
                        // Birthday is trimmed and cut to its first four characters when it has at
                        // least four. "1985-03-12" becomes "1985", while a shorter value such as
                        // "85" is returned unchanged.
                        if (!string.IsNullOrEmpty(info.Birthday)&&info.Birthday.Length>=4)
                        {
                            info.Birthday = info.Birthday.Substring(0, 4);
                        }
                        info.Phone = row["Phone"].ToString();
                        info.Cantact = row["Cantact"].ToString();
                        info.Address = row["Address"].ToString();
                        info.Notes = row["Notes"].ToString();
                        info.Time = row["Time"].ToString();
                        info.CreateTime = row["CreateTime"].ToString();
                        lsCustomer.Add(info);
                    }
                    result.data = JsonConvert.SerializeObject(lsCustomer);
                }

                // After a successful lookup two process-wide values are reset:
                // ComputeDockingManager.instance becomes null and
                // ProductManagerNew.Instance._ProductModel becomes 0. This happens whether or not
                // any client rows were found, but is skipped when an exception was thrown earlier
                // in the try. Calls can run concurrently, so this reset is visible to every other
                // request using those objects.
                Com.ComputeDockingManager.instance = null;
                ProductManagerNew.Instance._ProductModel = 0;
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to obtain clients: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Obtain number of clients
        /// </summary>
        /// <param name="objSelectParm"></param>
        /// <returns></returns>
        public ResultEntity GetCustomer_InfoCount(SelectParm objSelectParm)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                if (objSelectParm == null)
                {
                    result.code = 2;
                    result.message = "Request empty error.";
                    return result;
                }
                DALNewUtlity dalNewUtlity = new DALNewUtlity();
                // The count is returned as plain decimal text, so 42 becomes "42" and the caller
                // parses it back. A null request is rejected before the data layer is touched.
                int iCount = dalNewUtlity.GetCustomer_InfoCount(objSelectParm);
                result.data = iCount.ToString();
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when obtain number of clients: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Obtain audiometric data
        /// </summary>
        /// <param name="objSelectParm"></param>
        /// <returns></returns>
        public ResultEntity GetListening_Info(SelectParm objSelectParm)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // CustomerID is compared after Com.Tool.ToTrimString, so an ID made only of spaces
                // counts as missing. GetListening receives the trimmed value, not the raw one.
                if (objSelectParm == null || Com.Tool.ToTrimString(objSelectParm.CustomerID) == string.Empty)
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "CustomerID");
                    return result;
                }
                Com.ComMethod comMethod = new Com.ComMethod();
                Listening_Info info = comMethod.GetListening(Com.Tool.ToTrimString(objSelectParm.CustomerID));
                // The object from GetListening is serialized as is. Json.NET turns a null
                // reference into the text "null", so a success code can come with data "null".
                result.data = JsonConvert.SerializeObject(info);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when obtain audiometric data: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Obtain fitting data
        /// </summary>
        /// <param name="objPersonalize_Info"></param>
        /// <returns></returns>
        public ResultEntity GetPersonalize_Info(Personalize_Info objPersonalize_Info)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // CustomerID and ProductID are both required, each checked after trimming.
                // TryOutUID is optional here and only takes part in the comparison with the stored
                // row below.
                if (objPersonalize_Info == null || Com.Tool.ToTrimString(objPersonalize_Info.CustomerID) == string.Empty)
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "CustomerID");
                    return result;
                }
                if (Com.Tool.ToTrimString(objPersonalize_Info.ProductID) == string.Empty)
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "ProductID");
                    return result;
                }
                DALNewUtlity dalNewUtlity = new DALNewUtlity();
                // Only the customer's first saved row is used, and without any row the method
                // answers code 2 "Fitting data does not exist.". GetProduct inserts that row when
                // it is missing, so calling GetProduct first for a new customer gives this lookup
                // a row to find.
                DataTable dt = dalNewUtlity.GetPersonalize_Info(objPersonalize_Info.CustomerID, string.Empty);
                if (dt != null && dt.Rows.Count > 0)
                {
                    Personalize_Info info = new Personalize_Info();
                    DataRow dataRow = dt.Rows[0];
                    // The stored settings are reused only when both ProductID and TryOutUID in the
                    // row equal the request's values after trimming. Take a row holding product
                    // "5" with an empty TryOutUID and a request for product "5" with TryOutUID
                    // "7". They do not match, so the else branch builds default settings for the
                    // requested product instead of returning the saved ones.
                    if (GalnoZo.Com.Tool.ToTrimString(dataRow["ProductID"]) == GalnoZo.Com.Tool.ToTrimString(objPersonalize_Info.ProductID) &&
                        GalnoZo.Com.Tool.ToTrimString(dataRow["TryOutUID"]) == GalnoZo.Com.Tool.ToTrimString(objPersonalize_Info.TryOutUID))
                    {
                        info.CustomerID = GalnoZo.Com.Tool.ToTrimString(dataRow["CustomerID"]);
                        info.ProductID = GalnoZo.Com.Tool.ToTrimString(dataRow["ProductID"]);
                        info.TryOutUID = GalnoZo.Com.Tool.ToTrimString(dataRow["TryOutUID"]);
                        FittingGlobal fittingGlobal = new FittingGlobal();
                        // Scalar settings are read with Com.Tool.ToInt, passing 0 as the second
                        // argument for every column except Experience_Level, which passes 1.
                        fittingGlobal.SpecialFlag_L = GalnoZo.Com.Tool.ToInt(dataRow["SpecialFlag_L"], 0);
                        fittingGlobal.SpecialFlag_R = GalnoZo.Com.Tool.ToInt(dataRow["SpecialFlag_R"], 0);
                        fittingGlobal.SceneAI_L = GalnoZo.Com.Tool.ToInt(dataRow["SceneAI_L"], 0);
                        fittingGlobal.SceneAI_R = GalnoZo.Com.Tool.ToInt(dataRow["SceneAI_R"], 0);
                        fittingGlobal.Experienced = GalnoZo.Com.Tool.ToInt(dataRow["Experience_Level"], 1);
                        fittingGlobal.Formula = GalnoZo.Com.Tool.ToInt(dataRow["Prescription_Formula"], 0);
                        fittingGlobal.Volume_Control = GalnoZo.Com.Tool.ToInt(dataRow["Volume_Control"], 0);
                        fittingGlobal.Sound_Volume = GalnoZo.Com.Tool.ToInt(dataRow["Sound_Volume"], 0);
                        fittingGlobal.Usage_Statistics = GalnoZo.Com.Tool.ToInt(dataRow["Usage_Statistics"], 0);
                        // Each row of the array table has a columnType naming one of eight
                        // FittingGlobal arrays, plus eight numeric columns. A row whose columnType
                        // matches none of the eight names is ignored. If two rows share a name,
                        // the later one overwrites the earlier, and a name with no row leaves that
                        // array unassigned by this loop.
                        DataTable dataArrayTable = dalNewUtlity.GetPersonalizeArray_Info(objPersonalize_Info.CustomerID, string.Empty);
                        foreach (DataRow rowTemp in dataArrayTable.Rows)
                        {
                            string columnType = rowTemp["columnType"].ToString();
                            // The eight columns fill indexes 0 to 7 in the order written, with the
                            // column named ArrayFix at index 5. Every array built here therefore
                            // has exactly eight elements, the same length used when defaults are
                            // created.
                            int[] infoArray = new int[8] { GalnoZo.Com.Tool.ToInt(rowTemp["ArrayOne"], 0), GalnoZo.Com.Tool.ToInt(rowTemp["ArrayTwo"], 0),
                                    GalnoZo.Com.Tool.ToInt(rowTemp["ArrayThree"], 0), GalnoZo.Com.Tool.ToInt(rowTemp["ArrayFour"], 0),
                                     GalnoZo.Com.Tool.ToInt(rowTemp["ArrayFive"], 0), GalnoZo.Com.Tool.ToInt(rowTemp["ArrayFix"], 0),
                                     GalnoZo.Com.Tool.ToInt(rowTemp["ArraySeven"], 0), GalnoZo.Com.Tool.ToInt(rowTemp["ArrayEight"], 0)};
                            if (columnType == "GLow_L")
                            {
                                fittingGlobal.GLow_L = infoArray;
                            }
                            else if (columnType == "GLow_R")
                            {
                                fittingGlobal.GLow_R = infoArray;
                            }
                            else if (columnType == "GMid_L")
                            {
                                fittingGlobal.GMid_L = infoArray;
                            }
                            else if (columnType == "GMid_R")
                            {
                                fittingGlobal.GMid_R = infoArray;
                            }
                            else if (columnType == "GHigh_L")
                            {
                                fittingGlobal.GHigh_L = infoArray;
                            }
                            else if (columnType == "GHigh_R")
                            {
                                fittingGlobal.GHigh_R = infoArray;
                            }
                            else if (columnType == "MPO_L")
                            {
                                fittingGlobal.MPO_L = infoArray;
                            }
                            else if (columnType == "MPO_R")
                            {
                                fittingGlobal.MPO_R = infoArray;
                            }
                        }
                        info.FittingGlobal = fittingGlobal;
                        List<FittingMode> fittingModeList = new List<FittingMode>();
                        // One FittingMode is created per row, in the order the table returns them,
                        // so the number of modes equals the row count; the default branch below
                        // always produces eight. All thirty-four per-ear settings are read with 0
                        // as the second ToInt argument.
                        DataTable dataModeTable = dalNewUtlity.GetPersonalizeMode_Info(objPersonalize_Info.CustomerID, string.Empty);
                        foreach (DataRow row in dataModeTable.Rows)
                        {
                            FittingMode fittingMode = new FittingMode();
                            fittingMode.Volume_L = GalnoZo.Com.Tool.ToInt(row["Volume_L"], 0);
                            fittingMode.Volume_R = GalnoZo.Com.Tool.ToInt(row["Volume_R"], 0);
                            fittingMode.Sharpness_L = GalnoZo.Com.Tool.ToInt(row["Sharpness_L"], 0);
                            fittingMode.Sharpness_R = GalnoZo.Com.Tool.ToInt(row["Sharpness_R"], 0);
                            fittingMode.OwnVoice_L = GalnoZo.Com.Tool.ToInt(row["OwnVoice_L"], 0);
                            fittingMode.OwnVoice_R = GalnoZo.Com.Tool.ToInt(row["OwnVoice_R"], 0);
                            fittingMode.LoudOptimize_L = GalnoZo.Com.Tool.ToInt(row["LoudOptimize_L"], 0);
                            fittingMode.LoudOptimize_R = GalnoZo.Com.Tool.ToInt(row["LoudOptimize_R"], 0);
                            fittingMode.SoftOptimize_L = GalnoZo.Com.Tool.ToInt(row["SoftOptimize_L"], 0);
                            fittingMode.SoftOptimize_R = GalnoZo.Com.Tool.ToInt(row["SoftOptimize_R"], 0);
                            fittingMode.VibrateOcclude_L = GalnoZo.Com.Tool.ToInt(row["VibrateOcclude_L"], 0);
                            fittingMode.VibrateOcclude_R = GalnoZo.Com.Tool.ToInt(row["VibrateOcclude_R"], 0);
                            fittingMode.Loudness_L = GalnoZo.Com.Tool.ToInt(row["Loudness_L"], 0);
                            fittingMode.Loudness_R = GalnoZo.Com.Tool.ToInt(row["Loudness_R"], 0);
                            fittingMode.Clarity_L = GalnoZo.Com.Tool.ToInt(row["Clarity_L"], 0);
                            fittingMode.Clarity_R = GalnoZo.Com.Tool.ToInt(row["Clarity_R"], 0);
                            fittingMode.Echo_L = GalnoZo.Com.Tool.ToInt(row["Echo_L"], 0);
                            fittingMode.Echo_R = GalnoZo.Com.Tool.ToInt(row["Echo_R"], 0);
                            fittingMode.RustlingNoise_L = GalnoZo.Com.Tool.ToInt(row["RustlingNoise_L"], 0);
                            fittingMode.RustlingNoise_R = GalnoZo.Com.Tool.ToInt(row["RustlingNoise_R"], 0);
                            fittingMode.Nasality_L = GalnoZo.Com.Tool.ToInt(row["Nasality_L"], 0);
                            fittingMode.Nasality_R = GalnoZo.Com.Tool.ToInt(row["Nasality_R"], 0);
                            fittingMode.BuzzingNoise_L = GalnoZo.Com.Tool.ToInt(row["BuzzingNoise_L"], 0);
                            fittingMode.BuzzingNoise_R = GalnoZo.Com.Tool.ToInt(row["BuzzingNoise_R"], 0);
                            fittingMode.FeedbackSuppress_L = GalnoZo.Com.Tool.ToInt(row["FeedbackSuppress_L"], 0);
                            fittingMode.FeedbackSuppress_R = GalnoZo.Com.Tool.ToInt(row["FeedbackSuppress_R"], 0);
                            fittingMode.NoiseSuppress_L = GalnoZo.Com.Tool.ToInt(row["NoiseSuppress_L"], 0);
                            fittingMode.NoiseSuppress_R = GalnoZo.Com.Tool.ToInt(row["NoiseSuppress_R"], 0);
                            fittingMode.ImpulseSuppress_L = GalnoZo.Com.Tool.ToInt(row["ImpulseSuppress_L"], 0);
                            fittingMode.ImpulseSuppress_R = GalnoZo.Com.Tool.ToInt(row["ImpulseSuppress_R"], 0);
                            fittingMode.WindSuppress_L = GalnoZo.Com.Tool.ToInt(row["WindSuppress_L"], 0);
                            fittingMode.WindSuppress_R = GalnoZo.Com.Tool.ToInt(row["WindSuppress_R"], 0);
                            fittingMode.MicDirection_L = GalnoZo.Com.Tool.ToInt(row["MicDirection_L"], 0);
                            fittingMode.MicDirection_R = GalnoZo.Com.Tool.ToInt(row["MicDirection_R"], 0);
                            fittingModeList.Add(fittingMode);
                        }
                        info.FittingMode = fittingModeList;
                    }
                    else
                    {
                        // In the default branch the customer ID comes from the stored row, but
                        // ProductID and TryOutUID come from the request, so the returned object
                        // already describes the newly chosen product. Nothing in this branch
                        // writes to the database; InitProductData is the method that stores such
                        // defaults.
                        info.CustomerID = GalnoZo.Com.Tool.ToTrimString(dataRow["CustomerID"]);
                        info.ProductID = GalnoZo.Com.Tool.ToTrimString(objPersonalize_Info.ProductID);
                        info.TryOutUID = GalnoZo.Com.Tool.ToTrimString(objPersonalize_Info.TryOutUID);
                        ProductParmNewEntity productParmNew = null;
                        // Product parameters are resolved in two passes over the catalog. The
                        // first pass finds the requested product and, when its IsDemoType is 1,
                        // switches the lookup to TryOutUID. The second pass loads the product
                        // whose UID matches the result, so demo product 12 with TryOutUID "30"
                        // uses product 30's parameters. If nothing matches, productParmNew stays
                        // null and fixed fallbacks apply. Matching compares UID.ToString() with
                        // the text, so "012" would not match UID 12.
                        if (BasicConstant.productNewList != null && BasicConstant.productNewList.Count > 0)
                        {
                            string outUid = info.ProductID;
                            foreach (ProductNewInfoEntity item in BasicConstant.productNewList)
                            {
                                if (item.UID.ToString() == info.ProductID)
                                {
                                    if (item.IsDemoType == 1)
                                    {
                                        outUid = info.TryOutUID;
                                    }
                                    break;
                                }
                            }
                            foreach (ProductNewInfoEntity item in BasicConstant.productNewList)
                            {
                                if (item.UID.ToString() == outUid)
                                {
                                    // Here ProductID is set from the matched item's UID, which is
                                    // the emulated product when a demo was resolved;
                                    // GetProductInfo fills ProductID from the request instead.
                                    productParmNew = new ProductParmNewEntity();
                                    productParmNew.ProductID = item.UID.ToString();
                                    productParmNew.FreqNum = item.FreqNum;
                                    productParmNew.FreqPts = item.FreqPts;
                                    productParmNew.DevType = item.DevType;
                                    productParmNew.AudiometerMin = item.AudiometerMin;
                                    productParmNew.AudiometerMax = item.AudiometerMax;
                                    productParmNew.ModeName = item.ModeName;
                                    productParmNew.Allow_MicDirection = item.MicDirection_Allow;
                                    productParmNew.Allow_SceneAI = item.SceneAI_Allow;
                                    productParmNew.Allow_SpecialFlag = item.SpecialFlag_Allow;
                                    productParmNew.ImpulseSuppress_Allow = item.ImpulseSuppress_Allow;
                                    productParmNew.MicDirection_List = item.MicDirection_List;
                                    productParmNew.Formula_List = item.Formula_List;
                                    productParmNew.Formula_Default = item.Formula_Default;
                                    productParmNew.SceneAI_Default = item.SceneAI_Default;
                                    productParmNew.SpecialFlag_Default = item.SpecialFlag_Default;
                                    productParmNew.ImpulseSuppress_Default = item.ImpulseSuppress_Default;
                                    productParmNew.MicDirection_Default = item.MicDirection_Default;
                                    break;
                                }
                            }
                        }
                        // Some defaults do not depend on the product: Experienced -1,
                        // Volume_Control 1, Sound_Volume 0 and Usage_Statistics 0. SpecialFlag,
                        // SceneAI and Formula come from the product's defaults when it was found,
                        // with the same value applied to both ears. Without a product they fall
                        // back to 0, and Formula to -1.
                        FittingGlobal fittingGlobal = new FittingGlobal();
                        fittingGlobal.Experienced = -1;
                        fittingGlobal.Volume_Control = 1;
                        fittingGlobal.Sound_Volume = 0;
                        fittingGlobal.Usage_Statistics = 0;
                        if (productParmNew != null)
                        {
                            fittingGlobal.SpecialFlag_L = productParmNew.SpecialFlag_Default;
                            fittingGlobal.SpecialFlag_R = productParmNew.SpecialFlag_Default;
                            fittingGlobal.SceneAI_L = productParmNew.SceneAI_Default;
                            fittingGlobal.SceneAI_R = productParmNew.SceneAI_Default;
                            fittingGlobal.Formula = productParmNew.Formula_Default;
                        }
                        else
                        {
                            fittingGlobal.SpecialFlag_L = 0;
                            fittingGlobal.SpecialFlag_R = 0;
                            fittingGlobal.SceneAI_L = 0;
                            fittingGlobal.SceneAI_R = 0;
                            fittingGlobal.Formula = -1;
                        }
                        // All eight gain and output arrays start as eight zeros, matching the
                        // eight-column layout read from the array table in the other branch.
                        fittingGlobal.GLow_L = new int[8];
                        fittingGlobal.GLow_R = new int[8];
                        fittingGlobal.GMid_L = new int[8];
                        fittingGlobal.GMid_R = new int[8];
                        fittingGlobal.GHigh_L = new int[8];
                        fittingGlobal.GHigh_R = new int[8];
                        fittingGlobal.MPO_L = new int[8];
                        fittingGlobal.MPO_R = new int[8];
                        info.FittingGlobal = fittingGlobal;
                        List<FittingMode> fittingModeList = new List<FittingMode>();
                        // Exactly eight modes are produced, with every adjustable value at 0
                        // except the microphone direction and impulse suppression set just below.
                        for (int i = 0; i < 8; i++)
                        {
                            FittingMode fittingMode = new FittingMode();
                            fittingMode.Volume_L = 0;
                            fittingMode.Volume_R = 0;
                            fittingMode.Sharpness_L = 0;
                            fittingMode.Sharpness_R = 0;
                            fittingMode.OwnVoice_L = 0;
                            fittingMode.OwnVoice_R = 0;
                            fittingMode.LoudOptimize_L = 0;
                            fittingMode.LoudOptimize_R = 0;
                            fittingMode.SoftOptimize_L = 0;
                            fittingMode.SoftOptimize_R = 0;
                            fittingMode.VibrateOcclude_L = 0;
                            fittingMode.VibrateOcclude_R = 0;
                            fittingMode.Loudness_L = 0;
                            fittingMode.Loudness_R = 0;
                            fittingMode.Clarity_L = 0;
                            fittingMode.Clarity_R = 0;
                            fittingMode.Echo_L = 0;
                            fittingMode.Echo_R = 0;
                            fittingMode.RustlingNoise_L = 0;
                            fittingMode.RustlingNoise_R = 0;
                            fittingMode.Nasality_L = 0;
                            fittingMode.Nasality_R = 0;
                            fittingMode.BuzzingNoise_L = 0;
                            fittingMode.BuzzingNoise_R = 0;
                            fittingMode.FeedbackSuppress_L = 0;
                            fittingMode.FeedbackSuppress_R = 0;
                            fittingMode.NoiseSuppress_L = 0;
                            fittingMode.NoiseSuppress_R = 0;
                            fittingMode.WindSuppress_L = 0;
                            fittingMode.WindSuppress_R = 0;
                            // Mode i takes its microphone direction from MicDirection_Default[i]
                            // when that array is long enough, and only then also gets the
                            // product's ImpulseSuppress_Default. With a three-element
                            // MicDirection_Default, modes 0 to 2 get those values on both ears and
                            // modes 3 to 7 get 0 for both settings.
                            if (productParmNew != null && productParmNew.MicDirection_Default != null && productParmNew.MicDirection_Default.Length > i)
                            {
                                fittingMode.MicDirection_L = productParmNew.MicDirection_Default[i];
                                fittingMode.MicDirection_R = productParmNew.MicDirection_Default[i];
                                fittingMode.ImpulseSuppress_L = productParmNew.ImpulseSuppress_Default;
                                fittingMode.ImpulseSuppress_R = productParmNew.ImpulseSuppress_Default;
                            }
                            else
                            {
                                fittingMode.MicDirection_L = 0;
                                fittingMode.MicDirection_R = 0;
                                fittingMode.ImpulseSuppress_L = 0;
                                fittingMode.ImpulseSuppress_R = 0;
                            }
                            fittingModeList.Add(fittingMode);
                        }
                        info.FittingMode = fittingModeList;
                        // The pairing list in ProductManagerNew is cleared only on this path, when
                        // the requested product or trial unit differs from the stored one. Reading
                        // matching stored data leaves it untouched.
                        ProductManagerNew.Instance.ClearBluetoothList(1);
                    }
                    // Both branches end here with the assembled Personalize_Info serialized as the
                    // payload.
                    result.data = JsonConvert.SerializeObject(info);
                }
                else
                {
                    result.code = 2;
                    result.message = "Fitting data does not exist.";
                }
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when obtain fitting data: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Obtain selected product
        /// </summary>
        /// <param name="objSelectParm"></param>
        /// <returns></returns>
        public ResultEntity GetProduct(SelectParm objSelectParm)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                if (objSelectParm == null || Com.Tool.ToTrimString(objSelectParm.CustomerID) == string.Empty)
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "CustomerID");
                    return result;
                }
                DALNewUtlity dalNewUtlity = new DALNewUtlity();
                // GetProduct reads the same first row as GetPersonalize_Info. A row with a
                // non-empty ProductID yields a small JSON object built by concatenation, for
                // example {"ProductID":"12","TryOutUID":"30"}. A row with an empty ProductID
                // yields an empty string.
                DataTable dt = dalNewUtlity.GetPersonalize_Info(objSelectParm.CustomerID, string.Empty);
                if (dt != null && dt.Rows.Count > 0)
                {
                    if (!string.IsNullOrEmpty(dt.Rows[0]["ProductID"].ToString()))
                    {
                        result.data = "{\"ProductID\":\"" + dt.Rows[0]["ProductID"].ToString() + "\"," +
                            "\"TryOutUID\":\"" + dt.Rows[0]["TryOutUID"].ToString() + "\"}";
                    }
                    else
                    {
                        result.data = string.Empty;
                    }

                }
                else
                {
                    // When the customer has no row yet, one is inserted and the reply is still
                    // code 1 with an empty string, so the caller sees no product and later lookups
                    // for this customer find a row. Only an exception from the insert changes the
                    // code.
                    dalNewUtlity.InsertPersonalize_Info(objSelectParm.CustomerID, string.Empty);
                    result.data = string.Empty;
                }
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when obtain selected product: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Import data
        /// </summary>
        /// <param name="objFileEntity"></param>
        /// <returns></returns>
        public ResultEntity Import(FileEntity objFileEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                if (objFileEntity == null || string.IsNullOrEmpty(objFileEntity.FilePath))
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "FilePath");
                    return result;
                }
                // The path is checked for existence before the data layer opens it, so a wrong
                // path gives a message naming the file instead of a lower-level exception.
                if (!File.Exists(objFileEntity.FilePath))
                {
                    result.code = 2;
                    result.message = string.Format("File [{0}] does not exist.", objFileEntity.FilePath);
                    return result;
                }
                DALNewUtlity dalNewUtlity = new DALNewUtlity();
                // GetImportData reads the file into a table; when the table is null or empty
                // nothing is imported and the call still reports success. Otherwise Import gets
                // the table, true as its second argument and the same path. Export below calls the
                // same routine with false and its target file.
                DataTable dt = dalNewUtlity.GetImportData(objFileEntity.FilePath);
                if (dt != null && dt.Rows.Count > 0)
                {
                    bool bl = dalNewUtlity.Import(dt, true, objFileEntity.FilePath);
                    if (!bl)
                    {
                        result.code = 2;
                        result.message = "Fail to import data.";
                    }
                }
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when import data: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Import old data
        /// </summary>
        /// <param name="objFileEntity"></param>
        /// <returns></returns>
        public ResultEntity ImportOld(FileEntity objFileEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                if (objFileEntity == null || string.IsNullOrEmpty(objFileEntity.FilePath))
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "FilePath");
                    return result;
                }
                if (!File.Exists(objFileEntity.FilePath))
                {
                    result.code = 2;
                    result.message = string.Format("File [{0}] does not exist.", objFileEntity.FilePath);
                    return result;
                }
                DALNewUtlity dalNewUtlity = new DALNewUtlity();
                // ImportOld runs the same checks as Import but hands only the table to
                // dalNewUtlity.ImportOld, without the file path or the flag.
                DataTable dt = dalNewUtlity.GetImportData(objFileEntity.FilePath);
                if (dt != null && dt.Rows.Count > 0)
                {
                    bool bl = dalNewUtlity.ImportOld(dt);
                    if (!bl)
                    {
                        result.code = 2;
                        result.message = "Fail to import data.";
                    }
                }
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when import data: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Export data
        /// </summary>
        /// <param name="objFileEntity"></param>
        /// <returns></returns>
        public ResultEntity Export(FileEntity objFileEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // A request must carry a Customer_Info list. Its entries are filtered for
                // non-empty IDs further down, after the target file has been prepared.
                if (objFileEntity == null || objFileEntity.Customer_Info == null)
                {
                    result.code = 2;
                    result.message = "Please select the client.";
                    return result;
                }

                // strTempFile names a file under Localization in the application base directory.
                // That file is copied to the target before any customer data is written into it.
                string strTempFile = AppDomain.CurrentDomain.BaseDirectory + "Localization/Temp_IxreViaSQL.DB";
                string strExportPath = string.Empty;
                // Only the directory part of the trimmed target path must exist; the file itself
                // may or may not exist yet.
                if (Directory.Exists(Path.GetDirectoryName(Com.Tool.ToTrimString(objFileEntity.FilePath))))
                {
                    strExportPath = Com.Tool.ToTrimString(objFileEntity.FilePath);
                }
                else
                {
                    result.code = 2;
                    result.message = "Fail to export: directory does not exist.";
                    return result;
                }

                // File.Copy with overwrite set to true replaces any existing file at
                // strExportPath. A missing source file throws and is reported as code 2.
                File.Copy(strTempFile, strExportPath, true);

                string strCustomerIDList = string.Empty;
                // The selected IDs are quoted, with embedded quotes doubled, and joined by commas
                // the same way DeleteCustomer_Info builds its list. The result looks like
                // 'a','b''c' once the trailing comma is cut below.
                for (int i = 0; i < objFileEntity.Customer_Info.Count; i++)
                {
                    if (!string.IsNullOrEmpty(objFileEntity.Customer_Info[i].ID))
                        strCustomerIDList += "'" + objFileEntity.Customer_Info[i].ID.Replace("'", "''") + "',";
                }
                if (string.IsNullOrEmpty(strCustomerIDList))
                {
                    result.code = 2;
                    result.message = "Please select the client.";
                    return result;
                }
                strCustomerIDList = strCustomerIDList.Substring(0, strCustomerIDList.Length - 1);
                DALNewUtlity dalNewUtlity = new DALNewUtlity();
                // GetExportData collects rows for the listed customers. When it returns none, the
                // copied file stays as copied and the call reports success.
                DataTable dt = dalNewUtlity.GetExportData(strCustomerIDList);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Import with false as its second argument writes the rows into the file at
                    // strExportPath; a false return gives code 2.
                    bool bl = dalNewUtlity.Import(dt, false, strExportPath);
                    if (!bl)
                    {
                        result.code = 2;
                        result.message = "Fail to export data.";
                    }
                }
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when export data: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Export all data
        /// </summary>
        /// <param name="objFileEntity"></param>
        /// <returns></returns>
        public ResultEntity ExportAll(FileEntity objFileEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // ExportAll copies the file named by SQLHelp.m_strConnectionString, used here as a
                // file path, to the requested location and overwrites any existing file. A null
                // request throws inside the try and is reported as code 2.
                if (Directory.Exists(Path.GetDirectoryName(objFileEntity.FilePath)))
                {
                    File.Copy(SQLHelp.m_strConnectionString, objFileEntity.FilePath, true);
                }
                else
                {
                    result.code = 2;
                    result.message = "Fail to export: directory does not exist.";
                }
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when export data: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Obtain product list
        /// </summary>
        /// <returns></returns>
        public ResultEntity GetProductList()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;
            // The list is created outside the try and is serialized only when it holds at least
            // one product.
            List<ReturnProductEntity> productList = new List<ReturnProductEntity>();

            try
            {
                // Each catalog product becomes a ReturnProductEntity with its UID as a string, its
                // name, its picture key and its BinauralOnly and IsDemoType flags. An empty or
                // missing catalog leaves data as an empty string, not an empty JSON array.
                if (BasicConstant.productNewList != null && BasicConstant.productNewList.Count > 0)
                {
                    foreach (ProductNewInfoEntity product in BasicConstant.productNewList)
                    {
                        ReturnProductEntity productNew = new ReturnProductEntity();
                        productNew.ProductID = product.UID.ToString();
                        productNew.ProductName = product.ProductName;
                        productNew.ProductIcon = product.ProductPicture;
                        productNew.BinauralOnly = product.BinauralOnly;
                        productNew.IsDemoType = product.IsDemoType;
                        // DemoEmulation_List holds product UIDs, and each is turned into an ID and
                        // name by scanning the whole catalog in the list's order. A UID with no
                        // matching product is dropped, so [30, 99] with no product 99 yields one
                        // entry for 30. The nested scan costs catalog size times list length.
                        // Products without emulation entries leave DemoEmulation_List unassigned.
                        if (product.DemoEmulation_List != null && product.DemoEmulation_List.Length > 0)
                        {
                            List<DemoEmulation> demoEmulationList = new List<DemoEmulation>();
                            for (int i = 0; i < product.DemoEmulation_List.Length; i++)
                            {
                                foreach (ProductNewInfoEntity item in BasicConstant.productNewList)
                                {
                                    if (item.UID == product.DemoEmulation_List[i])
                                    {
                                        DemoEmulation demoEmulation = new DemoEmulation();
                                        demoEmulation.ID = item.UID;
                                        demoEmulation.Name = item.ProductName;
                                        demoEmulationList.Add(demoEmulation);
                                        break;
                                    }
                                }
                            }
                            productNew.DemoEmulation_List = demoEmulationList;
                        }
                        productList.Add(productNew);
                    }
                }
                if (productList.Count > 0)
                {
                    result.data = JsonConvert.SerializeObject(productList);
                }
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when obtain product list: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Obtain product image
        /// </summary>
        /// <param name="objReturnProductEntity"></param>
        /// <returns></returns>
        public ResultEntity GetPicture(ReturnProductEntity objReturnProductEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                if (objReturnProductEntity == null || Com.Tool.ToTrimString(objReturnProductEntity.ProductIcon) == string.Empty)
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "ProductIcon");
                    return result;
                }

                // The picture is looked up as BasicConstant.SourcePath plus "_" plus the trimmed
                // key, with .jpg tried first and .png second. For key "A1" the path ends in
                // "_A1.jpg", or "_A1.png" when no JPEG exists. The reply carries the path, not the
                // image bytes, and code 2 is returned when neither file exists.
                string picturePath = BasicConstant.SourcePath + "_" + Com.Tool.ToTrimString(objReturnProductEntity.ProductIcon) + ".jpg";
                if (!File.Exists(picturePath))
                {
                    picturePath = BasicConstant.SourcePath + "_" + Com.Tool.ToTrimString(objReturnProductEntity.ProductIcon) + ".png";
                    if (!File.Exists(picturePath))
                    {
                        result.code = 2;
                        result.message = "Picture does not exist.";
                        return result;
                    }
                }
                result.data = picturePath;
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when obtain the picture: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Obtain product information
        /// </summary>
        /// <param name="objConnectEntity"></param>
        /// <returns></returns>
        public ResultEntity GetProductInfo(ConnectEntity objConnectEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                if (objConnectEntity == null || Com.Tool.ToTrimString(objConnectEntity.ProductID) == string.Empty)
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "ProductID");
                    return result;
                }
                ProductParmNewEntity productParmNew = null;
                if (BasicConstant.productNewList != null && BasicConstant.productNewList.Count > 0)
                {
                    // This uses the same two-pass demo resolution as GetPersonalize_Info: a
                    // requested product with IsDemoType 1 is replaced by the product named in
                    // TryOutUID. Unlike that method, the returned ProductID is the requested ID,
                    // while every other field comes from the resolved product. For demo 12
                    // emulating 30, the reply says ProductID "12" with product 30's frequencies
                    // and defaults.
                    string outUid = Com.Tool.ToTrimString(objConnectEntity.ProductID);
                    foreach (ProductNewInfoEntity item in BasicConstant.productNewList)
                    {
                        if (item.UID.ToString() == Com.Tool.ToTrimString(objConnectEntity.ProductID))
                        {
                            if (item.IsDemoType == 1)
                            {
                                outUid = Com.Tool.ToTrimString(objConnectEntity.TryOutUID);
                            }
                            break;
                        }
                    }
                    foreach (ProductNewInfoEntity item in BasicConstant.productNewList)
                    {
                        if (item.UID.ToString() == outUid)
                        {
                            productParmNew = new ProductParmNewEntity();
                            productParmNew.ProductID = Com.Tool.ToTrimString(objConnectEntity.ProductID);
                            productParmNew.FreqNum = item.FreqNum;
                            productParmNew.FreqPts = item.FreqPts;
                            productParmNew.DevType = item.DevType;
                            productParmNew.AudiometerMin = item.AudiometerMin;
                            productParmNew.AudiometerMax = item.AudiometerMax;
                            productParmNew.ModeName = item.ModeName;
                            productParmNew.Allow_MicDirection = item.MicDirection_Allow;
                            productParmNew.Allow_SceneAI = item.SceneAI_Allow;
                            productParmNew.Allow_SpecialFlag = item.SpecialFlag_Allow;
                            productParmNew.ImpulseSuppress_Allow = item.ImpulseSuppress_Allow;
                            productParmNew.MicDirection_List = item.MicDirection_List;
                            productParmNew.Formula_List = item.Formula_List;
                            productParmNew.Formula_Default = item.Formula_Default;
                            productParmNew.SceneAI_Default = item.SceneAI_Default;
                            productParmNew.SpecialFlag_Default = item.SpecialFlag_Default;
                            productParmNew.ImpulseSuppress_Default = item.ImpulseSuppress_Default;
                            productParmNew.MicDirection_Default = item.MicDirection_Default;
                            break;
                        }
                    }
                }

                // Null means the catalog is empty, the requested ID is unknown, or a demo
                // product's TryOutUID names no product; all three cases give the same reply.
                if (productParmNew == null)
                {
                    result.code = 2;
                    result.message = "Product does not exist.";
                    return result;
                }

                result.data = JsonConvert.SerializeObject(productParmNew);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when obtain product: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Fitting
        /// </summary>
        /// <param name="objScanEntiey"></param>
        /// <returns></returns>
        public ResultEntity ScanData(ScanEntiey objScanEntiey)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // Only the nested Personalize_Info and its CustomerID are checked. A null
                // objScanEntiey throws on this line and is reported through the catch as a fitting
                // error.
                if (objScanEntiey.Personalize_Info == null || Com.Tool.ToTrimString(objScanEntiey.Personalize_Info.CustomerID) == string.Empty)
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "CustomerID");
                    return result;
                }
                // ProductManagerNew does the calculation with the given memory ID, and its result
                // list is serialized unchanged into data.
                FittingCalculationListEntity fittingList = ProductManagerNew.Instance.FittingCalculation(objScanEntiey.Personalize_Info, objScanEntiey.MemoryId);
                result.data = JsonConvert.SerializeObject(fittingList);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fitting error: " + ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Obtain list of communication interfaces
        /// </summary>
        /// <returns></returns>
        public ResultEntity GetCommunicationInterfaceList()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                string strInterfaceList = string.Empty;

                // The interface list is fixed, with nothing queried from the system. It is
                // returned as a JSON array holding a single object with a name key.
                strInterfaceList = "LordarioHearlink Wireless";
                result.data = "[{\"name\":\"" + strInterfaceList + "\"}]";

            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when obtain the connection: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Download
        /// </summary>
        /// <param name="objConnectEntity"></param>
        /// <returns></returns>
        public ResultEntity WriteParm(ConnectEntity objConnectEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            // WriteParm reports its outcome in data, not in code: "1" means success and "2"
            // failure, and code stays 1 on every path. A caller that checks only code will treat a
            // null request or a failed write as success.
            result.data = "1";

            try
            {
                if (objConnectEntity == null)
                {
                    result.message = string.Format("Parameter [{0}] empty error.", "CommunicationPort");
                    result.data = "2";
                    return result;
                }
                // WriteParam returns nothing that is checked here, so only an exception from it
                // turns data into "2".
                ProductManagerNew.Instance.WriteParam(objConnectEntity.CommunicationPort);
            }
            catch (Exception ex)
            {
                result.message = "Error when download: " + ex.Message;
                result.data = "2";
            }

            return result;
        }

        /// <summary>
        /// Verify fitting data
        /// </summary>
        /// <param name="objConnectEntity"></param>
        /// <returns></returns>
        public ResultEntity ValidationDeviceData(ConnectEntity objConnectEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                if (objConnectEntity == null)
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "CommunicationPort");
                    return result;
                }
                string message = string.Empty;
                // Any non-empty text returned through message ends the call with code 1, that text
                // as message and data "3". An empty message leaves the default success reply with
                // empty data.
                bool bl = ProductManagerNew.Instance.ValidationDeviceData(objConnectEntity.CommunicationPort, ref message);
                if (!string.IsNullOrEmpty(message))
                {
                    result.code = 1;
                    result.message = message;
                    result.data = "3";
                    return result;
                }
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when verify fitting data: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Read fitting data from device
        /// </summary>
        /// <param name="objConnectEntity"></param>
        /// <returns></returns>
        public ResultEntity ReadDeviceData(ConnectEntity objConnectEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                if (objConnectEntity == null)
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "CommunicationPort");
                    return result;
                }

                // CustomerID is trimmed before the emptiness test, so blanks count as missing. A
                // null CustomerID throws on Trim and reaches the catch as code 2.
                if (string.IsNullOrEmpty(objConnectEntity.CustomerID.Trim()))
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "CustomerID");
                    return result;
                }

                ProductManagerNew.Instance.ReadDeviceData(objConnectEntity.CommunicationPort, objConnectEntity.CustomerID.Trim());
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when read fitting data from device: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Initialize product
        /// </summary>
        /// <param name="objConnectEntity"></param>
        /// <returns></returns>
        public ResultEntity LoadProduct(ConnectEntity objConnectEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                if (objConnectEntity == null || string.IsNullOrEmpty(objConnectEntity.ProductID))
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "ProductID");
                    return result;
                }
                // info starts as an empty ProductNewInfoEntity. When no catalog product matches
                // the trimmed ProductID, PluginProduct receives that empty object, not null.
                ProductNewInfoEntity info = new ProductNewInfoEntity();
                if (BasicConstant.productNewList != null && BasicConstant.productNewList.Count > 0)
                {
                    foreach (ProductNewInfoEntity product in BasicConstant.productNewList)
                    {
                        if (product.UID.ToString() == Com.Tool.ToTrimString(objConnectEntity.ProductID))
                        {
                            info = product;
                            break;
                        }
                    }
                }
                // Both IDs go through Convert.ToInt32, which returns 0 for a null string but
                // throws for an empty or non-numeric one. ProductID "12" with a null TryOutUID
                // loads with 0 as the second ID. TryOutUID "" throws a FormatException and the
                // call reports code 2. The last argument is the literal false.
                ProductManagerNew.Instance.PluginProduct(info, Convert.ToInt32(objConnectEntity.ProductID), Convert.ToInt32(objConnectEntity.TryOutUID), false);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when initialize the product: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Audiometry operation
        /// </summary>
        /// <returns></returns>
        public ResultEntity StartTestListening()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            try
            {
                // StartTestListening takes no input and, unlike most operations here, never
                // assigns data; only an exception changes the reply.
                ProductManagerNew.Instance.StartTestListening();
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when start audiometry operation: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Audiometric test
        /// </summary>
        /// <param name="objCommonEntity"></param>
        /// <returns></returns>
        public ResultEntity OnPlay(CommonEntity objCommonEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;
            try
            {
                // A Frequency of 0 counts as missing. Amplitude and CommunicationPort are passed
                // on without any check, so zero or negative amplitudes reach OnPlay unchanged.
                if (objCommonEntity == null || objCommonEntity.Frequency == 0)
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "Frequency");
                    return result;
                }
                ProductManagerNew.Instance.OnPlay(objCommonEntity.CommunicationPort, objCommonEntity.Frequency, objCommonEntity.Amplitude);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error in audiometry operation: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Finish audiometry operation
        /// </summary>
        /// <returns></returns>
        public ResultEntity EndTestListening()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            try
            {
                // Like StartTestListening, this takes no port and never assigns data; it acts only
                // on state held by ProductManagerNew.Instance.
                ProductManagerNew.Instance.EndTestListening();
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when finish audiometry operation: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Initialize feedback assessment
        /// </summary>
        /// <param name="objCommonEntity"></param>
        /// <returns></returns>
        public ResultEntity InitFeedback(CommonEntity objCommonEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            try
            {
                if (objCommonEntity == null)
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "CommunicationPort");
                    return result;
                }
                // InitFeedback only needs the request object; CommunicationPort is forwarded
                // whatever its value.
                ProductManagerNew.Instance.InitFeedback(objCommonEntity.CommunicationPort);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when initialize the test: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Start feedback assessment
        /// </summary>
        /// <param name="objCommonEntity"></param>
        /// <returns></returns>
        public ResultEntity StartFeedback(CommonEntity objCommonEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                if (objCommonEntity == null)
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "CommunicationPort");
                    return result;
                }
                if (string.IsNullOrWhiteSpace(objCommonEntity.CustomerID))
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "CustomerID");
                    return result;
                }
                // StartFeedback also requires a non-blank CustomerID. The string returned by
                // ProductManagerNew.StartFeedback, which also receives the Memory value, becomes
                // data directly.
                result.data = ProductManagerNew.Instance.StartFeedback(objCommonEntity.CommunicationPort, objCommonEntity.CustomerID,objCommonEntity.Memory);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when start the test: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// End feedback evaluation
        /// </summary>
        /// <param name="objCommonEntity"></param>
        /// <returns></returns>
        public ResultEntity EndFeedback(CommonEntity objCommonEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            try
            {
                if (objCommonEntity == null)
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "CommunicationPort");
                    return result;
                }

                // EndFeedback only checks that the request exists before forwarding its port.
                ProductManagerNew.Instance.EndFeedback(objCommonEntity.CommunicationPort);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when finish the test: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Try
        /// </summary>
        /// <param name="objCommonEntity"></param>
        /// <returns></returns>
        public ResultEntity FastDownLoad(CommonEntity objCommonEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                if (objCommonEntity == null)
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "CommunicationPort");
                    return result;
                }
                // Only a null request is rejected here; as far as this method is concerned,
                // FastDownLoad can only fail by throwing.
                ProductManagerNew.Instance.FastDownLoad(objCommonEntity.CommunicationPort);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when try it on device: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Obtain download progress
        /// </summary>
        /// <returns></returns>
        public ResultEntity GetDownloadSchedule()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // The progress value is turned into text with ToString, so its format follows the
                // type GetDownloadSchedule returns. On failure the message is the bare exception
                // text with no prefix.
                result.data = ProductManagerNew.Instance.GetDownloadSchedule().ToString();
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Close service
        /// </summary>
        public void CloseService()
        {
            // Shutdown runs three cleanup steps, each in its own try with an empty catch, so a
            // failure in one never stops the next. The steps stop and dispose the USB removal
            // watcher, free the docking library, then call InitDongle. Environment.Exit(0) then
            // ends the whole process with exit code 0, whether or not any step failed.
            try
            {
                // Stop is called before Dispose so the watcher is halted before its resources are
                // released; a null watcher skips both.
                if (ProductManagerNew.Instance._usbRemoveWatcher != null)
                {
                    ProductManagerNew.Instance._usbRemoveWatcher.Stop();
                    ProductManagerNew.Instance._usbRemoveWatcher.Dispose();
                }
            }
            catch { }


            try
            {
                Com.ComputeDockingManager.Instance.FreeLibrary();
            }
            catch { }
            try
            {
                ProductManagerNew.Instance.InitDongle();
            }
            catch { }
            Environment.Exit(0);
        }

        /// <summary>
        /// Validate update package
        /// </summary>
        /// <param name="objFileEntity"></param>
        /// <returns></returns>
        public ResultEntity ValidationIntegrity(FileEntity objFileEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // FilePath and ValidateCode must both be non-empty after trimming, and the file
                // must exist, before any hashing starts.
                if (objFileEntity == null || string.IsNullOrEmpty(Com.Tool.ToTrimString(objFileEntity.FilePath)))
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "FilePath");
                    return result;
                }
                if (string.IsNullOrEmpty(Com.Tool.ToTrimString(objFileEntity.ValidateCode)))
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "ValidateCode");
                    return result;
                }
                if (!File.Exists(objFileEntity.FilePath))
                {
                    result.code = 2;
                    result.message = string.Format("File [{0}] does not exist.", objFileEntity.FilePath);
                    return result;
                }
                Com.ComMethod comMethod = new Com.ComMethod();
                // The MD5 text from GetMD5HashFromFile is compared with the trimmed ValidateCode
                // using string.Equals, which is ordinal and case-sensitive. The supplied code must
                // therefore match the hash text exactly, including letter case. A mismatch gives
                // code 2 with a retry message; a match leaves the success reply with empty data.
                string md5Str = comMethod.GetMD5HashFromFile(objFileEntity.FilePath);
                if (!md5Str.Equals(Com.Tool.ToTrimString(objFileEntity.ValidateCode)))
                {
                    result.code = 2;
                    result.message = "The update package is incomplete or corrupted, please try again.";
                    return result;
                }
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Initialize user data
        /// </summary>
        /// <param name="objConnectEntity"></param>
        /// <returns></returns>
        public ResultEntity InitProductData(ConnectEntity objConnectEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // CustomerID and ProductID must not be null, empty or whitespace; TryOutUID may be
                // empty and is stored trimmed.
                if (objConnectEntity == null || string.IsNullOrWhiteSpace(objConnectEntity.CustomerID))
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "CustomerID");
                    return result;
                }
                if (string.IsNullOrWhiteSpace(objConnectEntity.ProductID))
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "ProductID");
                    return result;
                }

                Personalize_Info info = new Personalize_Info();
                info.CustomerID = Com.Tool.ToTrimString(objConnectEntity.CustomerID);
                info.ProductID = Com.Tool.ToTrimString(objConnectEntity.ProductID);
                info.TryOutUID = Com.Tool.ToTrimString(objConnectEntity.TryOutUID);
                DALNewUtlity dalNewUtlity = new DALNewUtlity();
                DataTable dt = dalNewUtlity.GetPersonalize_Info(info.CustomerID, string.Empty);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // If the stored row's TryOutUID is non-empty and equals the requested
                    // ProductID, the settings are not rebuilt. Only UpdateProduct is called with
                    // info, which at this point holds just the three IDs, and the call returns
                    // success. A stored TryOutUID "30" with a request for product "30" takes this
                    // path; any other combination falls through to the defaults below.
                    string outUid = Com.Tool.ToTrimString(dt.Rows[0]["TryOutUID"]);
                    if (!string.IsNullOrEmpty(outUid) && outUid == info.ProductID)
                    {
                        dalNewUtlity.UpdateProduct(info);
                        return result;
                    }
                }

                // From here the code builds the same defaults as the else branch of
                // GetPersonalize_Info, including the two-pass demo resolution. A change to one set
                // of defaults needs the same change in the other so the shown and stored defaults
                // stay equal.
                ProductParmNewEntity productParmNew = null;
                if (BasicConstant.productNewList != null && BasicConstant.productNewList.Count > 0)
                {
                    string outUid = info.ProductID;
                    foreach (ProductNewInfoEntity item in BasicConstant.productNewList)
                    {
                        if (item.UID.ToString() == info.ProductID)
                        {
                            if (item.IsDemoType == 1)
                            {
                                outUid = info.TryOutUID;
                            }
                            break;
                        }
                    }
                    foreach (ProductNewInfoEntity item in BasicConstant.productNewList)
                    {
                        if (item.UID.ToString() == outUid)
                        {
                            productParmNew = new ProductParmNewEntity();
                            productParmNew.ProductID = item.UID.ToString();
                            productParmNew.FreqNum = item.FreqNum;
                            productParmNew.FreqPts = item.FreqPts;
                            productParmNew.DevType = item.DevType;
                            productParmNew.AudiometerMin = item.AudiometerMin;
                            productParmNew.AudiometerMax = item.AudiometerMax;
                            productParmNew.ModeName = item.ModeName;
                            productParmNew.Allow_MicDirection = item.MicDirection_Allow;
                            productParmNew.Allow_SceneAI = item.SceneAI_Allow;
                            productParmNew.Allow_SpecialFlag = item.SpecialFlag_Allow;
                            productParmNew.ImpulseSuppress_Allow = item.ImpulseSuppress_Allow;
                            productParmNew.MicDirection_List = item.MicDirection_List;
                            productParmNew.Formula_List = item.Formula_List;
                            productParmNew.Formula_Default = item.Formula_Default;
                            productParmNew.SceneAI_Default = item.SceneAI_Default;
                            productParmNew.SpecialFlag_Default = item.SpecialFlag_Default;
                            productParmNew.ImpulseSuppress_Default = item.ImpulseSuppress_Default;
                            productParmNew.MicDirection_Default = item.MicDirection_Default;
                            break;
                        }
                    }
                }
                // As in GetPersonalize_Info, a missing product gives Formula -1 and zero flags,
                // while Experienced -1 and Volume_Control 1 are set for every product.
                FittingGlobal fittingGlobal = new FittingGlobal();
                fittingGlobal.Experienced = -1;
                fittingGlobal.Volume_Control = 1;
                fittingGlobal.Sound_Volume = 0;
                fittingGlobal.Usage_Statistics = 0;
                if (productParmNew != null)
                {
                    fittingGlobal.SpecialFlag_L = productParmNew.SpecialFlag_Default;
                    fittingGlobal.SpecialFlag_R = productParmNew.SpecialFlag_Default;
                    fittingGlobal.SceneAI_L = productParmNew.SceneAI_Default;
                    fittingGlobal.SceneAI_R = productParmNew.SceneAI_Default;
                    fittingGlobal.Formula = productParmNew.Formula_Default;
                }
                else
                {
                    fittingGlobal.SpecialFlag_L = 0;
                    fittingGlobal.SpecialFlag_R = 0;
                    fittingGlobal.SceneAI_L = 0;
                    fittingGlobal.SceneAI_R = 0;
                    fittingGlobal.Formula = -1;
                }
                fittingGlobal.GLow_L = new int[8];
                fittingGlobal.GLow_R = new int[8];
                fittingGlobal.GMid_L = new int[8];
                fittingGlobal.GMid_R = new int[8];
                fittingGlobal.GHigh_L = new int[8];
                fittingGlobal.GHigh_R = new int[8];
                fittingGlobal.MPO_L = new int[8];
                fittingGlobal.MPO_R = new int[8];
                info.FittingGlobal = fittingGlobal;
                List<FittingMode> fittingModeList = new List<FittingMode>();
                // Eight modes are always stored. MicDirection_Default[i] and the impulse default
                // apply only to modes that have a matching array element.
                for (int i = 0; i < 8; i++)
                {
                    FittingMode fittingMode = new FittingMode();
                    fittingMode.Volume_L = 0;
                    fittingMode.Volume_R = 0;
                    fittingMode.Sharpness_L = 0;
                    fittingMode.Sharpness_R = 0;
                    fittingMode.OwnVoice_L = 0;
                    fittingMode.OwnVoice_R = 0;
                    fittingMode.LoudOptimize_L = 0;
                    fittingMode.LoudOptimize_R = 0;
                    fittingMode.SoftOptimize_L = 0;
                    fittingMode.SoftOptimize_R = 0;
                    fittingMode.VibrateOcclude_L = 0;
                    fittingMode.VibrateOcclude_R = 0;
                    fittingMode.Loudness_L = 0;
                    fittingMode.Loudness_R = 0;
                    fittingMode.Clarity_L = 0;
                    fittingMode.Clarity_R = 0;
                    fittingMode.Echo_L = 0;
                    fittingMode.Echo_R = 0;
                    fittingMode.RustlingNoise_L = 0;
                    fittingMode.RustlingNoise_R = 0;
                    fittingMode.Nasality_L = 0;
                    fittingMode.Nasality_R = 0;
                    fittingMode.BuzzingNoise_L = 0;
                    fittingMode.BuzzingNoise_R = 0;
                    fittingMode.FeedbackSuppress_L = 0;
                    fittingMode.FeedbackSuppress_R = 0;
                    fittingMode.NoiseSuppress_L = 0;
                    fittingMode.NoiseSuppress_R = 0;
                    fittingMode.WindSuppress_L = 0;
                    fittingMode.WindSuppress_R = 0;
                    if (productParmNew != null && productParmNew.MicDirection_Default != null && productParmNew.MicDirection_Default.Length > i)
                    {
                        fittingMode.MicDirection_L = productParmNew.MicDirection_Default[i];
                        fittingMode.MicDirection_R = productParmNew.MicDirection_Default[i];
                        fittingMode.ImpulseSuppress_L = productParmNew.ImpulseSuppress_Default;
                        fittingMode.ImpulseSuppress_R = productParmNew.ImpulseSuppress_Default;
                    }
                    else
                    {
                        fittingMode.MicDirection_L = 0;
                        fittingMode.MicDirection_R = 0;
                        fittingMode.ImpulseSuppress_L = 0;
                        fittingMode.ImpulseSuppress_R = 0;
                    }
                    fittingModeList.Add(fittingMode);
                }
                info.FittingMode = fittingModeList;
                // InitProductData stores the whole default object, and a false return gives the
                // same message text as UpdatePersonalize_Info. Unlike the default branch of
                // GetPersonalize_Info, no pairing list is cleared here.
                bool bl = dalNewUtlity.InitProductData(info);
                if (!bl)
                {
                    result.code = 2;
                    result.message = "Fail to edit fitting data.";
                }
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Start scanning
        /// </summary>
        /// <returns></returns>
        public ResultEntity StartScan()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // StartScan, GetBluetoothList, EndScan and ReScan take no input and return only
                // what ProductManagerNew supplies; the scan state lives entirely in that
                // singleton.
                ProductManagerNew.Instance.StartScan();
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to start scanning: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Obtain scanning result
        /// </summary>
        /// <returns></returns>
        public ResultEntity GetBluetoothList()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // The scan result string from ProductManagerNew is passed through unchanged. On an
                // exception data is reset to an empty string so no partial result is returned.
                result.data = ProductManagerNew.Instance.GetBluetoothList();
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to obtain the scanning result: " + ex.Message;
                result.data = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Connect
        /// </summary>
        /// <param name="objConnectEntity"></param>
        /// <returns></returns>
        public ResultEntity Connect(ConnectEntity objConnectEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            // Like WriteParm, Connect reports its outcome in data: "1" for success and "2" for
            // failure. Missing Programmer or IP, or a false return from Connect, keeps code 1 with
            // data "2". An exception sets code 2 while data stays "1", so callers need to check
            // both fields.
            result.data = "1";

            try
            {
                if (objConnectEntity == null || string.IsNullOrEmpty(objConnectEntity.Programmer))
                {
                    result.message = string.Format("Parameter [{0}] empty error.", "Programmer");
                    result.data = "2";
                    return result;
                }
                if (string.IsNullOrEmpty(objConnectEntity.IP))
                {
                    result.message = string.Format("Parameter [{0}] empty error.", "IP");
                    result.data = "2";
                    return result;
                }
                bool bl = ProductManagerNew.Instance.Connect(objConnectEntity.CommunicationPort, objConnectEntity.Programmer, objConnectEntity.IP);
                if (!bl)
                {
                    result.message = "Exception in device connection.";
                    result.data = "2";
                    return result;
                }
                // After a successful connection the USB removal flag is cleared, so a removal
                // recorded before this connection is not reported by a later GetUsbRemoveNotice.
                ProductManagerNew.Instance._usbRemove = false;
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Exception in device connection." + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// End scanning
        /// </summary>
        /// <returns></returns>
        public ResultEntity EndScan()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                ProductManagerNew.Instance.EndScan();
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to stop scanning: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Rescan
        /// </summary>
        /// <returns></returns>
        public ResultEntity ReScan()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                ProductManagerNew.Instance.ReScan();
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to rescan: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Disconnect
        /// </summary>
        /// <param name="objConnectEntity"></param>
        /// <returns></returns>
        public ResultEntity Close(ConnectEntity objConnectEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = "1";

            try
            {
                // Close mixes the two conventions: missing input sets code 2 while data stays "1",
                // whereas an exception sets both code 2 and data "2".
                if (objConnectEntity == null)
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "CommunicationPort");
                    return result;
                }
                if (string.IsNullOrEmpty(objConnectEntity.IP))
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "IP");
                    return result;
                }
                // The removal flag is cleared only after Close returns without an exception.
                ProductManagerNew.Instance.Close(objConnectEntity.CommunicationPort, objConnectEntity.IP);
                ProductManagerNew.Instance._usbRemove = false;
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when disconnect: " + ex.Message;
                result.data = "2";
            }

            return result;
        }

        /// <summary>
        /// Obtain connection status
        /// </summary>
        /// <returns></returns>
        public ResultEntity GetConnectStatus()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // _IsConnected is reported as "1" when true and "0" otherwise.
                result.data = ProductManagerNew.Instance._IsConnected ? "1" : "0";
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to obtain connection status: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Obtain USB removal notice
        /// </summary>
        /// <returns></returns>
        public ResultEntity GetUsbRemoveNotice()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // The removal flag is read and then cleared, so the notice fires once. After a
                // removal the first call returns "1", and later calls return "0" until
                // ProductManagerNew sets the flag again.
                result.data = ProductManagerNew.Instance._usbRemove ? "1" : "0";
                ProductManagerNew.Instance._usbRemove = false;
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to obtain USB removal notification: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Enable usage statistics
        /// </summary>
        /// <returns></returns>
        public ResultEntity OpenStatisticsBoard()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // Statistics go through a single ProductManagerNew.StatisticsBoard entry point
                // with an option value. START, STOP and CLEAR pass 0 as the second argument, while
                // READ passes the requested memory.
                ProductManagerNew.Instance.StatisticsBoard(Com.V_StatisticsBoard_OPTION_T.V_StatisticsBoard_OPTION_START, 0);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to enable usage statistics: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Obtain usage statistics
        /// </summary>
        /// <param name="objCommonEntity"></param>
        /// <returns></returns>
        public ResultEntity ReadStatisticsBoard(CommonEntity objCommonEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // A null request throws when Memory is read and returns code 2. The returned
                // StatisticsBoardEntity is serialized as it comes.
                StatisticsBoardEntity statisticsBoardEntity = ProductManagerNew.Instance.StatisticsBoard(
                            Com.V_StatisticsBoard_OPTION_T.V_StatisticsBoard_OPTION_READ, objCommonEntity.Memory);
                result.data = JsonConvert.SerializeObject(statisticsBoardEntity);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to obtain usage statistics: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Disable usage statistics
        /// </summary>
        /// <returns></returns>
        public ResultEntity CloseStatisticsBoard()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // STOP is sent before CLEAR; if STOP throws, CLEAR is skipped and the reply
                // reports the failure.
                ProductManagerNew.Instance.StatisticsBoard(Com.V_StatisticsBoard_OPTION_T.V_StatisticsBoard_OPTION_STOP, 0);
                ProductManagerNew.Instance.StatisticsBoard(Com.V_StatisticsBoard_OPTION_T.V_StatisticsBoard_OPTION_CLEAR, 0);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to disable usage statistics: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Clear usage statistics
        /// </summary>
        /// <returns></returns>
        public ResultEntity ClearStatisticsBoard()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // ClearStatisticsBoard sends only CLEAR, without the STOP that
                // CloseStatisticsBoard sends first.
                ProductManagerNew.Instance.StatisticsBoard(Com.V_StatisticsBoard_OPTION_T.V_StatisticsBoard_OPTION_CLEAR, 0);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to clear usage statistics: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Apply for a trial
        /// </summary>
        /// <returns></returns>
        public ResultEntity ApplyTrialPeriod(TrialPeriodEntity objTrialPeriodEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                if (objTrialPeriodEntity == null)
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "onoff");
                    return result;
                }
                // A time_limit_sec of 0 counts as missing. Negative limits and any onoff value
                // pass through to TrialPeriod unchanged. The null-request message names onoff.
                if (objTrialPeriodEntity.time_limit_sec==0)
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "time_limit_sec");
                    return result;
                }
                ProductManagerNew.Instance.TrialPeriod(Com.V_TrialPeriod_OPTION_T.V_TrialPeriod_OPTION_APPLY,
                    objTrialPeriodEntity.onoff, objTrialPeriodEntity.time_limit_sec);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to set trial period: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Read trial duration
        /// </summary>
        /// <returns></returns>
        public ResultEntity ReadTrialPeriod()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // READ passes 0 for both onoff and the limit. The returned TrialPeriodEntity is
                // serialized as data, and Json.NET writes "null" if none is returned.
                TrialPeriodEntity trialPeriodEntity = ProductManagerNew.Instance.TrialPeriod(Com.V_TrialPeriod_OPTION_T.V_TrialPeriod_OPTION_READ,0,0);
                result.data = JsonConvert.SerializeObject(trialPeriodEntity);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to obtain trial period: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Clear trial duration
        /// </summary>
        /// <returns></returns>
        public ResultEntity ClearTrialPeriod()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // CLEAR also passes zeros for onoff and the limit.
                ProductManagerNew.Instance.TrialPeriod(Com.V_TrialPeriod_OPTION_T.V_TrialPeriod_OPTION_CLEAR,0,0);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to clear trial period: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Obtain feedback test data
        /// </summary>
        /// <param name="objCommonEntity"></param>
        /// <returns></returns>
        public ResultEntity GetFeedbackInfo(CommonEntity objCommonEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                if (objCommonEntity == null || string.IsNullOrWhiteSpace(objCommonEntity.CustomerID))
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "CustomerID");
                    return result;
                }
                // Separate left and right memory numbers are forwarded with the customer ID, and
                // the string result becomes data directly.
                result.data = ProductManagerNew.Instance.GetFeedbackInfo(objCommonEntity.CustomerID, objCommonEntity.Memory_L, objCommonEntity.Memory_R);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to obtain feedback test data: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Enable hearing-aid volume control
        /// </summary>
        /// <returns></returns>
        public ResultEntity OpenHearingAidVolume()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // Both volume-control operations call SetHearingAidVolume, with true here and
                // false in CloseHearingAidVolume.
                ProductManagerNew.Instance.SetHearingAidVolume(true);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to enable hearing-aid volume control: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Disable hearing-aid volume control
        /// </summary>
        /// <returns></returns>
        public ResultEntity CloseHearingAidVolume()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                ProductManagerNew.Instance.SetHearingAidVolume(false);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to disable hearing-aid volume control: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Mute
        /// </summary>
        /// <returns></returns>
        public ResultEntity DeviceMute_ALL()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // The mute operations differ only in the V_DeviceMute_OPTION_T value. MUTE_ALL is
                // used here, MUTE_R and MUTE_L handle single sides, and UNMUTE_ALL undoes muting;
                // this class has no per-side unmute operation.
                ProductManagerNew.Instance.DeviceMute(Com.V_DeviceMute_OPTION_T.V_DeviceMute_OPTION_MUTE_ALL);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to mute the device: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Mute R
        /// </summary>
        /// <returns></returns>
        public ResultEntity DeviceMute_R()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                ProductManagerNew.Instance.DeviceMute(Com.V_DeviceMute_OPTION_T.V_DeviceMute_OPTION_MUTE_R);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to mute the device: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Mute L
        /// </summary>
        /// <returns></returns>
        public ResultEntity DeviceMute_L()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                ProductManagerNew.Instance.DeviceMute(Com.V_DeviceMute_OPTION_T.V_DeviceMute_OPTION_MUTE_L);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to mute the device: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Unmute
        /// </summary>
        /// <returns></returns>
        public ResultEntity DeviceUnMute_ALL()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                ProductManagerNew.Instance.DeviceMute(Com.V_DeviceMute_OPTION_T.V_DeviceMute_OPTION_UNMUTE_ALL);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to mute the device: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Clear pairing history
        /// </summary>
        /// <returns></returns>
        public ResultEntity ClearBluetoothList()
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = string.Empty;

            try
            {
                // The pairing history is cleared with argument 1, the same value
                // GetPersonalize_Info and ColseAndClearBluetoothList pass.
                ProductManagerNew.Instance.ClearBluetoothList(1);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Fail to clear pairing history." + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Disconnect and clear pairing information
        /// </summary>
        /// <param name="objConnectEntity"></param>
        /// <returns></returns>
        public ResultEntity ColseAndClearBluetoothList(ConnectEntity objConnectEntity)
        {
            ResultEntity result = new ResultEntity();
            result.code = 1;
            result.message = "success";
            result.data = "1";

            try
            {
                // Validation mirrors Close: a missing request or IP gives code 2 with data still
                // "1".
                if (objConnectEntity == null)
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "CommunicationPort");
                    return result;
                }
                if (string.IsNullOrEmpty(objConnectEntity.IP))
                {
                    result.code = 2;
                    result.message = string.Format("Parameter [{0}] empty error.", "IP");
                    return result;
                }
                // The steps run in order: disconnect, clear the USB removal flag, then clear the
                // pairing list. An exception in Close skips the later steps and sets data to "2".
                ProductManagerNew.Instance.Close(objConnectEntity.CommunicationPort, objConnectEntity.IP);
                ProductManagerNew.Instance._usbRemove = false;
                ProductManagerNew.Instance.ClearBluetoothList(1);
            }
            catch (Exception ex)
            {
                result.code = 2;
                result.message = "Error when disconnect and clear pairing info: " + ex.Message;
                result.data = "2";
            }

            return result;
        }
    }
}
