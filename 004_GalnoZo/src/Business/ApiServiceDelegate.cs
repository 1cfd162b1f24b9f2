/*
 * Exposes the WCF service operations the client calls for client records, fitting data, the
 * product catalogue, import and export, and device control. Each operation returns a ResultEntity
 * whose code is 1 for success and 2 for failure, with a message and a data string that is usually
 * JSON. Database work goes to a new DALUtlity created inside each call. Product metadata comes
 * from the static BasicConstant.productList and its paths, and every device operation is forwarded
 * to the shared ProductManager.Instance. The service is created per call, so nothing is kept here
 * between requests; state that must persist, such as the loaded product or an open connection,
 * lives in those shared objects. Exceptions are caught in every method and reported in the result;
 * GetImage returns null instead, and CloseService swallows them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Text;
using System.Management;
using SDLib;
using Newtonsoft.Json;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using System.ServiceModel;
using GalnoZo.DAL;
using GalnoZo.Entity;
using GalnoZo.Com;

namespace GalnoZo.Business
{
    /// <summary>
    /// Brief introduction: implementation of interface
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall,
        ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false, AddressFilterMode = AddressFilterMode.Any)]
    public class ApiServiceDelegate : IApiServiceDelegate
    {
        /// <summary>
        /// Get version
        /// </summary>
        public ResultEntity GetVersion()
        {
            // Every method starts from the same result: code 1, "success" and empty data. Fields
            // are overwritten only on a failure path, so any return that leaves code alone reports
            // success to the caller.
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // GetExecutingAssembly is the assembly that contains this class, not the host
                // executable. The reported version therefore follows this assembly's version
                // attribute.
                Version objVersion = Assembly.GetExecutingAssembly().GetName().Version;
                // GetCustomAttribute returns null when the attribute is absent. Dereferencing it
                // when the string is built then throws, and the catch turns that into a code 2
                // result.
                AssemblyProductAttribute objAssemblyProductAttribute = (AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute));
                AssemblyCopyrightAttribute objAssemblyCopyrightAttribute = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute));
                objResultEntity.data = "{\"version\":\"" + objVersion.ToString() + "\",\"copyright\":\"" + objAssemblyCopyrightAttribute.Copyright + "\",\"IP\":\"http://vendor.example\",\"product\":\"" + objAssemblyProductAttribute.Product + "\"}";
            }
            catch (Exception oExce)
            {
                // Only code and message change here, and the message carries the exception text
                // after a fixed prefix.
                objResultEntity.code = 2;
                objResultEntity.message = "Error when add new client: " + oExce.Message;
            }
            return objResultEntity;
        }

        /// <summary>
        /// The statement of Copyright
        /// </summary>
        public ResultEntity GetLegalNotice()
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // The notice is the whole text of a file named STATEMENT in the application base
                // directory. It is decoded with Encoding.Default, which on .NET Framework is the
                // system ANSI code page, so the file has to be saved in that encoding to read
                // correctly. A missing or unreadable file throws and becomes code 2.
                objResultEntity.data = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "STATEMENT", System.Text.Encoding.Default);
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = "Error when add new client: " + oExce.Message;
            }
            return objResultEntity;
        }

        /// <summary>
        /// Add the client information
        /// </summary>
        public ResultEntity AddCustomer_Info(Customer_Info info)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // A null request body is rejected before any database object is created, with a
                // generic empty-request message rather than a parameter name.
                if (info == null)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Request empty error.");
                    return objResultEntity;
                }

                // The boolean result of DALUtlity decides the outcome. false gives code 2 with a
                // fixed message and no detail. An exception thrown inside the DAL reaches the
                // catch below instead, and its text is appended there.
                DALUtlity objDALUtlity = new DALUtlity();
                if (!objDALUtlity.InsertCustomer_Info(info))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Fail to add new client.");
                }

            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when add new client: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// Update the client information
        /// </summary>
        public ResultEntity UpdateCustomer_Info(Customer_Info info)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // Validation and error handling follow AddCustomer_Info step for step; only the
                // DAL method and the message wording differ.
                if (info == null)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Request empty error.");
                    return objResultEntity;
                }

                // UpdateCustomer_Info receives the whole entity, so matching it to a stored row is
                // left to the DAL.
                DALUtlity objDALUtlity = new DALUtlity();
                if (!objDALUtlity.UpdateCustomer_Info(info))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Fail to edit the client.");
                }
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when edit the client: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// Update audiometric data information
        /// </summary>
        public ResultEntity UpdateListening_Info(Listening_Info info)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // Same null guard as the other update operations. A Listening_Info with empty
                // fields is still passed to the DAL unchecked.
                if (info == null)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Request empty error.");
                    return objResultEntity;
                }

                DALUtlity objDALUtlity = new DALUtlity();
                if (!objDALUtlity.UpdateListening_Info(info))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Fail to edit audiometric data.");
                }
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when edit audiometric data: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// Update fitting data information
        /// </summary>
        public ResultEntity UpdatePersonalize_Info(Personalize_Info info)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // Fitting data is stored through UpdatePersonalize_Info. GetPersonalize_Info is
                // the matching read path and rebuilds the same structure from three further
                // tables.
                if (info == null)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Request empty error.");
                    return objResultEntity;
                }

                DALUtlity objDALUtlity = new DALUtlity();
                if (!objDALUtlity.UpdatePersonalize_Info(info))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Fail to edit fitting data.");
                }
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when edit fitting data: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// Delete the client information
        /// </summary>
        public ResultEntity DeleteCustomer_Info(List<Customer_Info> infoList)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // The IDs are joined into one SQL-style literal list: each ID is wrapped in single
                // quotes and any embedded quote is doubled. Entries with a null or empty ID are
                // skipped silently. For example, IDs "7", "" and "a'b" give "'7','a''b'," before
                // the trailing comma is removed.
                string IDList = string.Empty;
                // A null infoList, or a null element in it, throws here and is reported by the
                // catch as a delete error.
                for (int iInx = 0; iInx < infoList.Count; iInx++)
                {
                    if (!string.IsNullOrEmpty(infoList[iInx].ID))
                    {
                        IDList += "'" + infoList[iInx].ID.Replace("'", "''") + "',";
                    }

                }

                // An empty string at this point means no usable ID was supplied, which also covers
                // an empty list, so nothing is sent to the database.
                if (string.IsNullOrEmpty(IDList))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Please select the client.");
                    return objResultEntity;
                }

                // Removes the one trailing comma the loop leaves behind. Each kept ID adds at
                // least four characters, so the string is never shorter than that here.
                IDList = IDList.Substring(0, IDList.Length - 1);
                DALUtlity objDALUtlity = new DALUtlity();
                // The DAL receives the preformatted list, such as "'7','a''b'", not the entity
                // objects.
                if (!objDALUtlity.DeleteCustomer_Info(IDList))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Fail to delete the client.");
                }
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when delete the client: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// Copy customer information
        /// </summary>
        public ResultEntity CopyCustomer_Info(List<Customer_Info> infoList)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // Here the joined string only checks that at least one entry has a non-empty ID;
                // it is not passed on.
                string IDList = string.Empty;
                for (int iInx = 0; iInx < infoList.Count; iInx++)
                {
                    if (!string.IsNullOrEmpty(infoList[iInx].ID))
                    {
                        IDList += "'" + infoList[iInx].ID + "',";
                    }

                }

                if (string.IsNullOrEmpty(IDList))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Please select the client.");
                    return objResultEntity;
                }

                DALUtlity objDALUtlity = new DALUtlity();
                // The full infoList is passed, including any entries whose ID was empty. How those
                // are handled is decided inside DALUtlity.CopyCustomer_Info.
                if (!objDALUtlity.CopyCustomer_Info(infoList))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Fail to duplicate the client.");
                }
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when duplicate the client: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// Get the client information
        /// </summary>
        public ResultEntity GetCustomer_Info(SelectParm objSelectParm)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // objSelectParm is only checked for null here. Its contents are interpreted by the
                // DAL query.
                if (objSelectParm == null)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Request empty error.");
                    return objResultEntity;
                }

                DALUtlity objDALUtlity = new DALUtlity();
                DataTable objDataTable = objDALUtlity.GetCustomer_Info(objSelectParm);
                // A null or empty table leaves data as the empty string with code 1. Callers
                // therefore see "" rather than an empty JSON array when no client matches.
                if (objDataTable != null && objDataTable.Rows.Count > 0)
                {
                    List<Customer_Info> infoList = new List<Customer_Info>();
                    // Each row is copied field by field by column name. A missing column makes the
                    // DataRow indexer throw, which fails the whole request. DBNull.ToString gives
                    // an empty string, so null columns appear as "".
                    foreach (DataRow objDataRow in objDataTable.Rows)
                    {
                        Customer_Info info = new Customer_Info();
                        info.ID = objDataRow["ID"].ToString();
                        info.Name = objDataRow["Name"].ToString();
                        info.Gender = objDataRow["Gender"].ToString();
                        // Birthday is trimmed and cut to its first four characters, so
                        // "1985-03-12" becomes "1985". Values shorter than four characters, such
                        // as "85", are passed through unchanged, and an empty value stays empty.
                        info.Birthday = objDataRow["Birthday"].ToString().Trim();
                        if (!string.IsNullOrEmpty(info.Birthday) && info.Birthday.Length >= 4)
                        {
                            info.Birthday = info.Birthday.Substring(0, 4);
                        }                        
                        info.Phone = objDataRow["Phone"].ToString();
                        // The column and the property are both spelled Cantact, so the mapping
                        // only holds while both keep that spelling.
                        info.Cantact = objDataRow["Cantact"].ToString();
                        info.Address = objDataRow["Address"].ToString();
                        info.Notes = objDataRow["Notes"].ToString();
                        info.Time = objDataRow["Time"].ToString();
                        info.CreateTime = objDataRow["CreateTime"].ToString();
                        infoList.Add(info);
                    }

                    // Newtonsoft serializes the list with its default settings, so the JSON
                    // property names are the Customer_Info property names.
                    objResultEntity.data = JsonConvert.SerializeObject(infoList);
                }
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Fail to obtain clients: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// Number of clients
        /// </summary>
        public ResultEntity GetCustomer_InfoCount(SelectParm objSelectParm)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                if (objSelectParm == null)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Request empty error.");
                    return objResultEntity;
                }

                DALUtlity objDALUtlity = new DALUtlity();
                // The count is returned as a decimal string in data; a count of 42 becomes "42".
                // Whatever number the DAL returns is passed through without a range check.
                int iNum = objDALUtlity.GetCustomer_InfoCount(objSelectParm);
                objResultEntity.data = iNum.ToString();

            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when obtain number of clients: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// GetListening
        /// </summary>
        public ResultEntity GetListening_Info(SelectParm objSelectParm)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // The check and the later lookup both go through Tool.ToTrimString, so the same
                // trimmed CustomerID is validated and used.
                if (objSelectParm == null || Tool.ToTrimString(objSelectParm.CustomerID) == string.Empty)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "CustomerID");
                    return objResultEntity;
                }

                ComMethod objCom = new ComMethod();
                // Audiometric data comes from ComMethod.GetListening, not from DALUtlity. The
                // returned object is serialized as it is; a null result gives the JSON literal
                // null.
                Listening_Info objListening_Info = objCom.GetListening(Tool.ToTrimString(objSelectParm.CustomerID));
                objResultEntity.data = JsonConvert.SerializeObject(objListening_Info);

            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when obtain audiometric data: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// GetPersonalize_Info
        /// </summary>
        public ResultEntity GetPersonalize_Info(Personalize_Info objPersonalize_Info)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // Both CustomerID and ProductID are required. ProductID names the product the
                // caller is working with, and below it decides whether stored values or generated
                // defaults are returned.
                if (objPersonalize_Info == null || Tool.ToTrimString(objPersonalize_Info.CustomerID) == string.Empty)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "CustomerID");
                    return objResultEntity;
                }
                if (Tool.ToTrimString(objPersonalize_Info.ProductID) == string.Empty)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "ProductID");
                    return objResultEntity;
                }

                DALUtlity objDALUtlity = new DALUtlity();
                // Only CustomerID selects the stored record; the requested ProductID is compared
                // with it afterwards.
                DataTable objDataTable = objDALUtlity.GetPersonalize_Info(objPersonalize_Info.CustomerID);
                if (objDataTable != null && objDataTable.Rows.Count > 0)
                {
                    Personalize_Info outInfo = new Personalize_Info();
                    // Only the first row is consulted. Any further rows for the same customer are
                    // ignored.
                    DataRow objDataRow = objDataTable.Rows[0];
                    // Both sides are trimmed before comparing, so " A1" matches "A1". On a match
                    // the stored fitting is rebuilt from the database. Otherwise defaults for the
                    // requested product are generated, and the stored arrays, modes and feedback
                    // are not read at all.
                    if (Tool.ToTrimString(objDataRow["ProductID"]) == Tool.ToTrimString(objPersonalize_Info.ProductID))
                    {
                        outInfo.CustomerID = Tool.ToTrimString(objDataRow["CustomerID"]);
                        outInfo.ProductID = Tool.ToTrimString(objDataRow["ProductID"]);

                        FittingGlobal objFittingGlobal = new FittingGlobal();
                        // Each stored global value goes through ToInt with 0 as its second
                        // argument, except Experience_Level, which uses 1. The database columns
                        // Experience_Level and Prescription_Formula feed the properties
                        // Experienced and Formula.
                        objFittingGlobal.SpecialFlag_L = Tool.ToInt(objDataRow["SpecialFlag_L"], 0);
                        objFittingGlobal.SpecialFlag_R = Tool.ToInt(objDataRow["SpecialFlag_R"], 0);
                        objFittingGlobal.SceneAI_L = Tool.ToInt(objDataRow["SceneAI_L"], 0);
                        objFittingGlobal.SceneAI_R = Tool.ToInt(objDataRow["SceneAI_R"], 0);
                        objFittingGlobal.Experienced = Tool.ToInt(objDataRow["Experience_Level"], 1);
                        objFittingGlobal.Formula= Tool.ToInt(objDataRow["Prescription_Formula"], 0);
                        // Each row of this table holds one named curve: a columnType label plus
                        // eight integer columns.
                        DataTable objArrayDataTable = objDALUtlity.GetPersonalizeArray_Info(objPersonalize_Info.CustomerID, "");
                        foreach (DataRow objArrayData in objArrayDataTable.Rows)
                        {
                            string sColumnType = objArrayData["columnType"].ToString();
                            // The eight columns are read in order into one int array. The sixth
                            // column is named ArrayFix, and that exact spelling must exist in the
                            // table.
                            int[] iArrayList = new int[] {
                                Tool.ToInt(objArrayData["ArrayOne"],0),
                                Tool.ToInt(objArrayData["ArrayTwo"],0),
                                Tool.ToInt(objArrayData["ArrayThree"],0),
                                Tool.ToInt(objArrayData["ArrayFour"],0),
                                Tool.ToInt(objArrayData["ArrayFive"],0),
                                Tool.ToInt(objArrayData["ArrayFix"],0),
                                Tool.ToInt(objArrayData["ArraySeven"],0),
                                Tool.ToInt(objArrayData["ArrayEight"],0),
                            };
                            // columnType picks which of the eight FittingGlobal arrays gets the
                            // row; a row labelled "GMid_R" fills GMid_R. Unknown labels are
                            // dropped, a repeated label overwrites the earlier row, and a label
                            // with no row leaves that array as FittingGlobal initialises it.
                            if (sColumnType == "GLow_L") { objFittingGlobal.GLow_L = iArrayList; }
                            else if (sColumnType == "GLow_R") { objFittingGlobal.GLow_R = iArrayList; }
                            else if (sColumnType == "GMid_L") { objFittingGlobal.GMid_L = iArrayList; }
                            else if (sColumnType == "GMid_R") { objFittingGlobal.GMid_R = iArrayList; }
                            else if (sColumnType == "GHigh_L") { objFittingGlobal.GHigh_L = iArrayList; }
                            else if (sColumnType == "GHigh_R") { objFittingGlobal.GHigh_R = iArrayList; }
                            else if (sColumnType == "MPO_L") { objFittingGlobal.MPO_L = iArrayList; }
                            else if (sColumnType == "MPO_R") { objFittingGlobal.MPO_R = iArrayList; }
                        }
                        // The rebuilt global block is attached before the per-mode data is read,
                        // so an exception in a later query still fails the whole request through
                        // the catch.
                        outInfo.FittingGlobal = objFittingGlobal;

                        List<FittingMode> FittingModeList = new List<FittingMode>();
                        // Each mode row becomes one FittingMode in table order. The number and
                        // order of modes therefore follow what GetPersonalizeMode_Info returns,
                        // not a fixed eight.
                        DataTable objPersonalizeModeDataTable = objDALUtlity.GetPersonalizeMode_Info(objPersonalize_Info.CustomerID, "");
                        foreach (DataRow objPersonalizeModeData in objPersonalizeModeDataTable.Rows)
                        {
                            FittingMode objFittingMode = new FittingMode();
                            // Every per-mode value goes through ToInt with 0 as its second
                            // argument. Left and right ears are separate columns.
                            objFittingMode.Volume_L = Tool.ToInt(objPersonalizeModeData["Volume_L"], 0);
                            objFittingMode.Volume_R = Tool.ToInt(objPersonalizeModeData["Volume_R"], 0);
                            objFittingMode.Sharpness_L = Tool.ToInt(objPersonalizeModeData["Sharpness_L"], 0);
                            objFittingMode.Sharpness_R = Tool.ToInt(objPersonalizeModeData["Sharpness_R"], 0);
                            objFittingMode.OwnVoice_L = Tool.ToInt(objPersonalizeModeData["OwnVoice_L"], 0);
                            objFittingMode.OwnVoice_R = Tool.ToInt(objPersonalizeModeData["OwnVoice_R"], 0);
                            objFittingMode.LoudOptimize_L = Tool.ToInt(objPersonalizeModeData["LoudOptimize_L"], 0);
                            objFittingMode.LoudOptimize_R = Tool.ToInt(objPersonalizeModeData["LoudOptimize_R"], 0);
                            objFittingMode.SoftOptimize_L = Tool.ToInt(objPersonalizeModeData["SoftOptimize_L"], 0);
                            objFittingMode.SoftOptimize_R = Tool.ToInt(objPersonalizeModeData["SoftOptimize_R"], 0);
                            objFittingMode.VibrateOcclude_L = Tool.ToInt(objPersonalizeModeData["VibrateOcclude_L"], 0);
                            objFittingMode.VibrateOcclude_R = Tool.ToInt(objPersonalizeModeData["VibrateOcclude_R"], 0);
                            objFittingMode.Loudness_L = Tool.ToInt(objPersonalizeModeData["Loudness_L"], 0);
                            objFittingMode.Loudness_R = Tool.ToInt(objPersonalizeModeData["Loudness_R"], 0);
                            objFittingMode.Clarity_L = Tool.ToInt(objPersonalizeModeData["Clarity_L"], 0);
                            objFittingMode.Clarity_R = Tool.ToInt(objPersonalizeModeData["Clarity_R"], 0);
                            objFittingMode.Echo_L = Tool.ToInt(objPersonalizeModeData["Echo_L"], 0);
                            objFittingMode.Echo_R = Tool.ToInt(objPersonalizeModeData["Echo_R"], 0);
                            objFittingMode.RustlingNoise_L = Tool.ToInt(objPersonalizeModeData["RustlingNoise_L"], 0);
                            objFittingMode.RustlingNoise_R = Tool.ToInt(objPersonalizeModeData["RustlingNoise_R"], 0);
                            objFittingMode.Nasality_L = Tool.ToInt(objPersonalizeModeData["Nasality_L"], 0);
                            objFittingMode.Nasality_R = Tool.ToInt(objPersonalizeModeData["Nasality_R"], 0);
                            objFittingMode.BuzzingNoise_L = Tool.ToInt(objPersonalizeModeData["BuzzingNoise_L"], 0);
                            objFittingMode.BuzzingNoise_R = Tool.ToInt(objPersonalizeModeData["BuzzingNoise_R"], 0);
                            objFittingMode.FeedbackSuppress_L = Tool.ToInt(objPersonalizeModeData["FeedbackSuppress_L"], 0);
                            objFittingMode.FeedbackSuppress_R = Tool.ToInt(objPersonalizeModeData["FeedbackSuppress_R"], 0);
                            objFittingMode.NoiseSuppress_L = Tool.ToInt(objPersonalizeModeData["NoiseSuppress_L"], 0);
                            objFittingMode.NoiseSuppress_R = Tool.ToInt(objPersonalizeModeData["NoiseSuppress_R"], 0);
                            objFittingMode.ImpulseSuppress_L = Tool.ToInt(objPersonalizeModeData["ImpulseSuppress_L"], 0);
                            objFittingMode.ImpulseSuppress_R = Tool.ToInt(objPersonalizeModeData["ImpulseSuppress_R"], 0);
                            objFittingMode.WindSuppress_L = Tool.ToInt(objPersonalizeModeData["WindSuppress_L"], 0);
                            objFittingMode.WindSuppress_R = Tool.ToInt(objPersonalizeModeData["WindSuppress_R"], 0);
                            objFittingMode.MicDirection_L = Tool.ToInt(objPersonalizeModeData["MicDirection_L"], 0);
                            objFittingMode.MicDirection_R = Tool.ToInt(objPersonalizeModeData["MicDirection_R"], 0);
                            FittingModeList.Add(objFittingMode);
                        }
                        outInfo.FittingMode = FittingModeList;

                        // Feedback rows are keyed by ColumnType "L" or "R" and supply eight
                        // doubles each. Other types are ignored, and a side with no row keeps the
                        // value FeedBack starts with.
                        DataTable objFeedBackDataTable = objDALUtlity.GetFeedBackArray_Info(objPersonalize_Info.CustomerID, "");
                        FeedBack objFeedBack = new FeedBack();
                        foreach (DataRow objFeedBackInfo in objFeedBackDataTable.Rows)
                        {
                            string sFeedBackType = objFeedBackInfo["ColumnType"].ToString();
                            double[] dArrayList = new double[] {
                                Tool.ToDouble(objFeedBackInfo["Array_1"],0),
                                Tool.ToDouble(objFeedBackInfo["Array_2"],0),
                                Tool.ToDouble(objFeedBackInfo["Array_3"],0),
                                Tool.ToDouble(objFeedBackInfo["Array_4"],0),
                                Tool.ToDouble(objFeedBackInfo["Array_5"],0),
                                Tool.ToDouble(objFeedBackInfo["Array_6"],0),
                                Tool.ToDouble(objFeedBackInfo["Array_7"],0),
                                Tool.ToDouble(objFeedBackInfo["Array_8"],0),
                            };
                            if (sFeedBackType == "L") { objFeedBack.FeedBack_L = dArrayList; }
                            else if (sFeedBackType == "R") { objFeedBack.FeedBack_R = dArrayList; }
                        }
                        // The rebuilt record carries the stored global block, every stored mode
                        // and the feedback arrays, and it is serialized below.
                        outInfo.FeedBack = objFeedBack;
                    }
                    else
                    {
                        // In the mismatch branch the record keeps the stored customer ID but takes
                        // the requested ProductID. Nothing is written to the database here, so the
                        // stored fitting for the other product stays as it is.
                        outInfo.CustomerID = Tool.ToTrimString(objDataRow["CustomerID"]);
                        outInfo.ProductID = Tool.ToTrimString(objPersonalize_Info.ProductID);

                        //Lib List
                        ProductParmEntity objProductParmEntity = null;
                        // Product metadata is looked up in the static productList by exact
                        // ProductID equality. The first match is copied into a ProductParmEntity
                        // and the loop stops. With no match the entity stays null, and every
                        // product-based default below falls back to zero.
                        if (BasicConstant.productList != null && BasicConstant.productList.Count > 0)
                        {
                            foreach (ProductEntity objInfo in BasicConstant.productList)
                            {
                                if (objInfo.ProductID == outInfo.ProductID)
                                {
                                    objProductParmEntity = new ProductParmEntity();
                                    objProductParmEntity.ProductID = objInfo.ProductID;
                                    objProductParmEntity.FreqNum = objInfo.FreqNum;
                                    objProductParmEntity.FreqPts = objInfo.FreqPts;
                                    objProductParmEntity.DevType = objInfo.DevType;
                                    objProductParmEntity.AudiometerMin = objInfo.AudiometerMin;
                                    objProductParmEntity.AudiometerMax = objInfo.AudiometerMax;
                                    objProductParmEntity.ModeNum = objInfo.ModeNum;
                                    objProductParmEntity.ModeName = objInfo.ModeName;
                                    objProductParmEntity.Allow_MicDirection = objInfo.Allow_MicDirection;
                                    objProductParmEntity.Allow_SceneAI = objInfo.Allow_SceneAI;
                                    objProductParmEntity.Allow_SpecialFlag = objInfo.Allow_SpecialFlag;
                                    objProductParmEntity.MicDirectionNum = objInfo.MicDirectionNum;
                                    objProductParmEntity.MicDirectionName = objInfo.MicDirectionName;
                                    objProductParmEntity.SceneAI_Default = objInfo.SceneAI_Default;
                                    objProductParmEntity.MicDirection_Default = objInfo.MicDirection_Default;
                                    objProductParmEntity.Formula_List = objInfo.Formula_List;
                                    objProductParmEntity.Formula_Default = objInfo.Formula_Default;
                                    break;
                                }
                            }
                        }


                        FittingGlobal objFittingGlobal = new FittingGlobal();
                        objFittingGlobal.SpecialFlag_L = 0;
                        objFittingGlobal.SpecialFlag_R = 0;
                        objFittingGlobal.SceneAI_L = 0;
                        objFittingGlobal.SceneAI_R = 0;
                        // Generated defaults set Experienced to -1. Stored data that cannot be
                        // converted uses 1 instead, so the two cases can be told apart.
                        objFittingGlobal.Experienced = -1;
                        // With a known product, SceneAI on both ears takes the product's
                        // SceneAI_Default. Formula takes Formula_Default only when the product
                        // lists at least one formula; otherwise it is 0.
                        if (objProductParmEntity != null)
                        {
                            objFittingGlobal.SceneAI_L = objProductParmEntity.SceneAI_Default;
                            objFittingGlobal.SceneAI_R = objProductParmEntity.SceneAI_Default;
                            if (objProductParmEntity.Formula_List != null && objProductParmEntity.Formula_List.Count > 0)
                            {
                                objFittingGlobal.Formula = objProductParmEntity.Formula_Default;
                            }
                            else
                            {
                                objFittingGlobal.Formula = 0;
                            }
                        }
                        else
                        {
                            objFittingGlobal.SceneAI_L = 0;
                            objFittingGlobal.SceneAI_R = 0;
                            objFittingGlobal.Formula = 0;
                        }
                        // Each gain and MPO array is eight zeros, because new int[8] is
                        // zero-initialised. That matches the eight columns the stored branch
                        // reads.
                        objFittingGlobal.GLow_L = new int[8];
                        objFittingGlobal.GLow_R = new int[8];
                        objFittingGlobal.GMid_L = new int[8];
                        objFittingGlobal.GMid_R = new int[8];
                        objFittingGlobal.GHigh_L = new int[8];
                        objFittingGlobal.GHigh_R = new int[8];
                        objFittingGlobal.MPO_L = new int[8];
                        objFittingGlobal.MPO_R = new int[8];
                        outInfo.FittingGlobal = objFittingGlobal;

                        
                        List<FittingMode> FittingModeList = new List<FittingMode>();
                        // Exactly eight default modes are generated, whatever the product's
                        // ModeNum says.
                        for (int i=0;i <8; i++)
                        {
                            FittingMode objFittingMode = new FittingMode();
                            objFittingMode.Volume_L = 0;
                            objFittingMode.Volume_R = 0;
                            objFittingMode.Sharpness_L = 0;
                            objFittingMode.Sharpness_R = 0;
                            objFittingMode.OwnVoice_L = 0;
                            objFittingMode.OwnVoice_R = 0;
                            objFittingMode.LoudOptimize_L = 0;
                            objFittingMode.LoudOptimize_R = 0;
                            objFittingMode.SoftOptimize_L = 0;
                            objFittingMode.SoftOptimize_R = 0;
                            objFittingMode.VibrateOcclude_L = 0;
                            objFittingMode.VibrateOcclude_R = 0;
                            objFittingMode.Loudness_L = 0;
                            objFittingMode.Loudness_R = 0;
                            objFittingMode.Clarity_L = 0;
                            objFittingMode.Clarity_R = 0;
                            objFittingMode.Echo_L = 0;
                            objFittingMode.Echo_R = 0;
                            objFittingMode.RustlingNoise_L = 0;
                            objFittingMode.RustlingNoise_R = 0;
                            objFittingMode.Nasality_L = 0;
                            objFittingMode.Nasality_R = 0;
                            objFittingMode.BuzzingNoise_L = 0;
                            objFittingMode.BuzzingNoise_R = 0;
                            objFittingMode.FeedbackSuppress_L = 0;
                            objFittingMode.FeedbackSuppress_R = 0;
                            objFittingMode.NoiseSuppress_L = 0;
                            objFittingMode.NoiseSuppress_R = 0;
                            objFittingMode.ImpulseSuppress_L = 0;
                            objFittingMode.ImpulseSuppress_R = 0;
                            objFittingMode.WindSuppress_L = 0;
                            objFittingMode.WindSuppress_R = 0;
                            // Each mode's mic direction comes from the product's
                            // MicDirection_Default at the same index, and both ears get the same
                            // value. With a default array of {2, 1}, mode 0 gets 2, mode 1 gets 1,
                            // and modes 2 to 7 get 0.
                            if (objProductParmEntity != null && objProductParmEntity.MicDirection_Default != null && objProductParmEntity.MicDirection_Default.Length>i)
                            {
                                objFittingMode.MicDirection_L = objProductParmEntity.MicDirection_Default[i];
                                objFittingMode.MicDirection_R = objProductParmEntity.MicDirection_Default[i];
                            }
                            else
                            {
                                objFittingMode.MicDirection_L = 0;
                                objFittingMode.MicDirection_R = 0;
                            }
                            FittingModeList.Add(objFittingMode);
                        }
                        outInfo.FittingMode = FittingModeList;
                        FeedBack objFeedBack = new FeedBack();
                        // Default feedback is eight zeros per ear, the same shape as the stored
                        // feedback rows.
                        objFeedBack.FeedBack_L = new Double[8];
                        objFeedBack.FeedBack_R = new Double[8];
                        outInfo.FeedBack = objFeedBack;
                    }

                    // Both branches end here, so the caller receives the same JSON shape whether
                    // the data was stored or generated.
                    objResultEntity.data = JsonConvert.SerializeObject(outInfo);
                }
                else
                {
                    // With no personalize row there is nothing to rebuild or default from, so code
                    // 2 is returned. InitProductData is the method in this class that stores an
                    // initial record.
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Fitting data does not exist.");
                }
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when obtain fitting data: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// Get the Product
        /// </summary>
        public ResultEntity GetProduct(SelectParm objSelectParm)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                if (objSelectParm == null || Tool.ToTrimString(objSelectParm.CustomerID) == string.Empty)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "CustomerID");
                    return objResultEntity;
                }

                DALUtlity objDALUtlity = new DALUtlity();
                // Besides returning the product, this operation writes: when the customer has no
                // feedback rows, InsertFeedBack_Info is called first. It runs before the
                // personalize lookup, so it happens even for a customer with no product stored.
                DataTable objFeedBackDataTable = objDALUtlity.GetFeedBackArray_Info(objSelectParm.CustomerID, "");
                if (objFeedBackDataTable == null || objFeedBackDataTable.Rows.Count == 0)
                {
                    objDALUtlity.InsertFeedBack_Info(objSelectParm.CustomerID);
                }
                // data is the ProductID of the first personalize row. With no row, data stays
                // empty with code 1, which separates "no product chosen" from an error.
                DataTable objDataTable = objDALUtlity.GetPersonalize_Info(objSelectParm.CustomerID);
                if (objDataTable != null && objDataTable.Rows.Count > 0)
                {
                    objResultEntity.data = objDataTable.Rows[0]["ProductID"].ToString();
                }
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when obtain selected product: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// Import
        /// </summary>
        public ResultEntity Import(FileEntity objFileEntity)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // The file path is required and must exist; both are checked before the DAL opens
                // anything.
                if (objFileEntity == null || string.IsNullOrEmpty(objFileEntity.FilePath))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "FilePath");
                    return objResultEntity;
                }
                if (!File.Exists(objFileEntity.FilePath))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("File [{0}] does not exist.", objFileEntity.FilePath);
                    return objResultEntity;
                }

                DALUtlity objDALUtlity = new DALUtlity();
                // GetImportData loads the file into a DataTable. A null or empty table is treated
                // as success, and nothing is imported.
                DataTable objDataTable = objDALUtlity.GetImportData(objFileEntity.FilePath);
                if (objDataTable != null && objDataTable.Rows.Count > 0)
                {
                    // Here DALUtlity.Import receives true and the source file path. Export below
                    // calls the same method with false and the export path.
                    if (!objDALUtlity.Import(objDataTable, true, objFileEntity.FilePath))
                    {
                        objResultEntity.code = 2;
                        objResultEntity.message = string.Format("Fail to import data.");
                    }
                }
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when import data: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// ImportOld
        /// </summary>
        public ResultEntity ImportOld(FileEntity objFileEntity)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                if (objFileEntity == null || string.IsNullOrEmpty(objFileEntity.FilePath))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "FilePath");
                    return objResultEntity;
                }
                // The checks match Import. The two differ only in the DAL call made once rows are
                // found.
                if (!File.Exists(objFileEntity.FilePath))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("File [{0}] does not exist.", objFileEntity.FilePath);
                    return objResultEntity;
                }

                DALUtlity objDALUtlity = new DALUtlity();
                DataTable objDataTable = objDALUtlity.GetImportData(objFileEntity.FilePath);
                if (objDataTable != null && objDataTable.Rows.Count > 0)
                {
                    // ImportOld receives only the table, not the file path.
                    if (!objDALUtlity.ImportOld(objDataTable))
                    {
                        objResultEntity.code = 2;
                        objResultEntity.message = string.Format("Fail to import data.");
                    }
                }
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when import data: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// Export
        /// </summary>
        public ResultEntity Export(FileEntity objFileEntity)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // Only a null request or a null client list is rejected here. The IDs themselves
                // are checked after the file copy.
                if (objFileEntity == null || objFileEntity.Customer_Info == null)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Please select the client.");
                    return objResultEntity;
                }

                // A template database file under Localization in the application base directory is
                // the starting point for every export.
                string TempPath = AppDomain.CurrentDomain.BaseDirectory + "Localization/Temp_IxreViaSQL.DB";
              
                //生成的路径
                string ExportPath = string.Empty;
                // Only the target directory has to exist. A file already at the target path is
                // overwritten by the copy below.
                if (Directory.Exists(Path.GetDirectoryName(Tool.ToTrimString(objFileEntity.FilePath))))
                {
                    ExportPath = Tool.ToTrimString(objFileEntity.FilePath);
                }
                else
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Fail to export: directory does not exist.");
                    return objResultEntity;
                }
                // The copy happens before the ID list is built. A request whose IDs are all empty
                // therefore still leaves a copy of the template at the target before it returns
                // "Please select the client."
                File.Copy(TempPath, ExportPath, true);

                string IDList = string.Empty;
                // IDs are joined and quoted exactly as in DeleteCustomer_Info: quotes doubled,
                // empty IDs skipped, trailing comma removed.
                for (int iInx = 0; iInx < objFileEntity.Customer_Info.Count; iInx++)
                {
                    if (!string.IsNullOrEmpty(objFileEntity.Customer_Info[iInx].ID))
                    {
                        IDList += "'" + objFileEntity.Customer_Info[iInx].ID.Replace("'", "''") + "',";
                    }
               
                }

                if (string.IsNullOrEmpty(IDList))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Please select the client.");
                    return objResultEntity;
                }

                IDList = IDList.Substring(0, IDList.Length - 1);
                DALUtlity objDALUtlity = new DALUtlity();
                // GetExportData fetches rows for the listed IDs, and Import with false writes them
                // into the copied file. An empty result leaves the file as the bare template with
                // code 1.
                DataTable objDataTable = objDALUtlity.GetExportData(IDList);                
                if (objDataTable != null && objDataTable.Rows.Count > 0)
                {
                    if (!objDALUtlity.Import(objDataTable, false, ExportPath))
                    {
                        objResultEntity.code = 2;
                        objResultEntity.message = string.Format("Fail to export data.");
                    }
                }
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when export data: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// ExportAll
        /// </summary>
        public ResultEntity ExportAll(FileEntity objFileEntity)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // The whole database is exported in one step. SQLHelp.m_strConnectionString is
                // used as the source path for File.Copy, so it has to name a file for this to
                // work. A null request throws on the FilePath access and is reported through the
                // catch.
                if (Directory.Exists(Path.GetDirectoryName(objFileEntity.FilePath)))
                {
                    File.Copy(SQLHelp.m_strConnectionString, objFileEntity.FilePath, true);
                }
                else
                {
                    // A missing target directory is reported as code 2 without throwing, and
                    // nothing is copied.
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Fail to export: directory does not exist.");
                }
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when export data: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// GetProductList
        /// </summary>
        public ResultEntity GetProductList()
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            // Each catalogue entry becomes a ReturnProductEntity that carries only the ID, the
            // name and an icon path.
            List<ReturnProductEntity> outInfo = new List<ReturnProductEntity>();
            try
            {
                if (BasicConstant.productList != null && BasicConstant.productList.Count > 0)
                {
                    foreach (ProductEntity objInfo in BasicConstant.productList)
                    {
                        ReturnProductEntity objReturnProductEntity = new ReturnProductEntity();
                        objReturnProductEntity.ProductID = objInfo.ProductID;
                        objReturnProductEntity.ProductName = objInfo.ProductName;

                        // The icon path is SourcePath followed by "_", the product ID and ".jpg",
                        // for example SourcePath + "_A1.jpg". If that file is missing, ".png" is
                        // tried; if neither exists, the path is empty. The stored file is what
                        // GetImage decrypts, using the same naming pattern.
                        string StrFileName = BasicConstant.SourcePath + "_" + objInfo.ProductID + ".jpg";
                        if (!File.Exists(StrFileName))
                        {
                            StrFileName = BasicConstant.SourcePath + "_" + objInfo.ProductID + ".png";
                            if (!File.Exists(StrFileName))
                            {
                               StrFileName = string.Empty;
                            }
                           
                        }
                        objReturnProductEntity.ProductIcon = StrFileName;

                        outInfo.Add(objReturnProductEntity);
                    }
                }

                // An empty or missing catalogue leaves data as "" with code 1, not an empty JSON
                // array.
                if (outInfo.Count > 0)
                {
                    objResultEntity.data = JsonConvert.SerializeObject(outInfo);
                }
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when obtain product list: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// GetPicture
        /// </summary>
        public ResultEntity GetPicture(ReturnProductEntity objReturnProductEntity)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // ProductIcon carries the key used to build a file name, such as a product ID, not
                // a full path.
                if (objReturnProductEntity == null || Tool.ToTrimString(objReturnProductEntity.ProductIcon) == string.Empty)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "ProductIcon");
                    return objResultEntity;
                }

                // Same probe order as GetProductList: ".jpg" first, then ".png".
                string StrFileName = BasicConstant.SourcePath + "_" + Tool.ToTrimString(objReturnProductEntity.ProductIcon) + ".jpg";
                if (!File.Exists(StrFileName))
                {
                    StrFileName = BasicConstant.SourcePath + "_" + Tool.ToTrimString(objReturnProductEntity.ProductIcon) + ".png";
                    if (!File.Exists(StrFileName))
                    {
                        objResultEntity.code = 2;
                        objResultEntity.message = string.Format("Picture does not exist.");
                        return objResultEntity;
                    }
                    
                }

                // data is the server-side path of the file that was found.
                objResultEntity.data = StrFileName;

            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when obtain the picture: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// GetImage
        /// </summary>
        public Stream GetImage(string ProductIcon)
        {
            string TempFileName = string.Empty;
            try
            {
              

                // Every failure in this method returns null. The result is a raw stream, not a
                // ResultEntity.
                if (string.IsNullOrEmpty(ProductIcon))
                {
                    return null;
                }

                // StrFileName holds only the icon key plus extension, without the "_" prefix. It
                // names both the temp copy and the file that is decrypted.
                string StrFileName = ProductIcon + ".jpg";
                if (!File.Exists(BasicConstant.SourcePath + "_" + StrFileName))
                {
                    StrFileName = ProductIcon + ".png";
                    if (!File.Exists(BasicConstant.SourcePath + "_" + StrFileName))
                    {
                        return null;
                    }
                 
                }

                // The Temp folder under DB_File is created when first needed. CloseService deletes
                // it with everything inside.
                if (!Directory.Exists(BasicConstant.DB_File + "Temp"))
                {
                    Directory.CreateDirectory(BasicConstant.DB_File + "Temp");
                }
                // The decrypted copy lands at a predictable path, such as DB_File + "Temp/A1.png",
                // so concurrent requests for the same icon share one temp file.
                TempFileName = BasicConstant.DB_File + "Temp/" + StrFileName;

                // The stored image is decrypted from SourcePath into the temp file with the key
                // that dicKey holds for ProductIcon. A key with no entry throws, and a return
                // value of -1 means failure; both end with null.
                if (Decrypt.AESDecryptFile(BasicConstant.SourcePath, "_" + StrFileName, TempFileName, BasicConstant.dicKey[ProductIcon]) == -1)
                {
                    return null;
                }

                // The stream is opened read-only with FileShare.ReadWrite, so other handles can
                // read or write the same temp file while it is open. The stream is returned to WCF
                // as the response body.
                FileStream fileStream = new FileStream(TempFileName, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                // The content type is chosen from the extension the probe found, so the client
                // gets image/png or image/jpeg to match the file.
                WebOperationContext.Current.OutgoingResponse.ContentType = StrFileName.EndsWith(".png") ? "image/png" : "image/jpeg";
                return fileStream;

            }
            catch 
            {
                return null;
            }
        }

        /// <summary>
        /// GetProductInfo
        /// </summary>
        public ResultEntity GetProductInfo(ProductEntity inProductEntity)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // A missing or blank ProductID is rejected. The lookup below compares the ID
                // exactly as sent, without trimming.
                if (inProductEntity == null || Tool.ToTrimString(inProductEntity.ProductID) == string.Empty)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "ProductID");
                    return objResultEntity;
                }

                ProductParmEntity objProductParmEntity = null;
                if (BasicConstant.productList != null && BasicConstant.productList.Count > 0)
                {
                    foreach (ProductEntity objInfo in BasicConstant.productList)
                    {
                        // The first catalogue entry with an equal ProductID is copied and the loop
                        // stops.
                        if (objInfo.ProductID == inProductEntity.ProductID)
                        {
                            objProductParmEntity = new ProductParmEntity();
                            objProductParmEntity.ProductID = objInfo.ProductID;                          
                            objProductParmEntity.FreqNum = objInfo.FreqNum;
                            objProductParmEntity.FreqPts = objInfo.FreqPts;
                            objProductParmEntity.DevType = objInfo.DevType;
                            objProductParmEntity.AudiometerMin = objInfo.AudiometerMin;
                            objProductParmEntity.AudiometerMax = objInfo.AudiometerMax;
                            objProductParmEntity.ModeNum = objInfo.ModeNum;
                            objProductParmEntity.ModeName = objInfo.ModeName;
                            objProductParmEntity.Allow_MicDirection = objInfo.Allow_MicDirection;
                            objProductParmEntity.Allow_SceneAI = objInfo.Allow_SceneAI;
                            objProductParmEntity.Allow_SpecialFlag = objInfo.Allow_SpecialFlag;
                            objProductParmEntity.MicDirectionNum = objInfo.MicDirectionNum;
                            objProductParmEntity.MicDirectionName = objInfo.MicDirectionName;
                            objProductParmEntity.SceneAI_Default = objInfo.SceneAI_Default;
                            objProductParmEntity.MicDirection_Default = objInfo.MicDirection_Default;
                            // A product with no formulas gets a single placeholder formula, ID 0
                            // named "Default formula", with a default of 0. The client therefore
                            // always receives at least one formula, and the ID matches the Formula
                            // value of 0 that the default fitting code uses in this case.
                            if(objInfo.Formula_List == null || objInfo.Formula_List.Count== 0)
                            {
                                List<Formula> objFormulaList = new List<Formula>();
                                Formula objFormula = new Formula();
                                objFormula.ID = 0;
                                objFormula.Name = "Default formula";
                                objFormulaList.Add(objFormula);
                                objProductParmEntity.Formula_List = objFormulaList;
                                objProductParmEntity.Formula_Default = 0;
                            }else
                            {
                                objProductParmEntity.Formula_List = objInfo.Formula_List;
                                objProductParmEntity.Formula_Default = objInfo.Formula_Default;
                            }
                            break;
                        }
                    }
                }

                // With no matching catalogue entry the result is code 2 and nothing is serialized.
                if (objProductParmEntity == null)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Product does not exist.");
                    return objResultEntity;
                }


                objResultEntity.data = JsonConvert.SerializeObject(objProductParmEntity);

            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when obtain product: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// Fitting
        /// </summary>
        public ResultEntity ScanData(ScanEntiey objScanEntiey)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // Requires a Personalize_Info with a CustomerID. A null request throws on the
                // property access and is reported through the catch as a fitting error.
                if (objScanEntiey.Personalize_Info == null || Tool.ToTrimString(objScanEntiey.Personalize_Info.CustomerID) == string.Empty)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "CustomerID");
                    return objResultEntity;
                }

                // FittingCalculation receives the personalize data and MemoryId, and its whole
                // result is serialized into data.
                FittingCalculationListEntity objFittingCalculationListEntity = ProductManager.Instance.FittingCalculation(objScanEntiey.Personalize_Info, objScanEntiey.MemoryId);
                objResultEntity.data = JsonConvert.SerializeObject(objFittingCalculationListEntity);


            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Fitting error: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// GetCommunicationInterfaceList
        /// </summary>
        public ResultEntity GetCommunicationInterfaceList()
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                string outStr = string.Empty;
                List<string> objList = ProductManager.Instance.GetCommunicationInterface();
                // The JSON array is built by hand. ["COM3", "USB"] gives
                // [{"name":"COM3"},{"name":"USB"}], and an empty list leaves data as "".
                if (objList.Count > 0)
                {
                    outStr = "[";
                    for (int iInx = 0; iInx < objList.Count; iInx++)
                    {
                        // A comma goes before every element except the first.
                        if (iInx > 0)
                        {
                            outStr += ",";
                        }
                        outStr += "{\"name\":\"" + objList[iInx] + "\"}";
                    }
                    outStr += "]";
                }

                objResultEntity.data = outStr;
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when obtain the connection: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// Connect
        /// </summary>
        public ResultEntity Connect(ConnectEntity objConnectEntity)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            // Connection failures keep code 1, and the status is carried in data instead: "1"
            // means connected, "2" a failure, and "3" a recognised hardware or communication
            // problem with a guidance message.
            objResultEntity.data = "1";
            try
            {
                // Programmer is required. CommunicationPort is passed on without any check.
                if (objConnectEntity == null || string.IsNullOrEmpty(objConnectEntity.Programmer))
                {
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "Programmer");
                    objResultEntity.data = "2";
                    return objResultEntity;
                }

                // A false return, without an exception, reports data "2" with a generic message.
                if (!ProductManager.Instance.Connect(objConnectEntity.CommunicationPort, objConnectEntity.Programmer))
                {
                    objResultEntity.message = "Exception in device connection.";
                    objResultEntity.data = "2";
                }
            }
            catch (Exception oExce)
            {
                // Exceptions are sorted by substrings of their message. These texts must match
                // what the device layer throws exactly, or the error falls through to the generic
                // branch. The guidance messages contain <t> and <br> markup for the client to
                // render.
                if (oExce.Message.Contains("Cannot configure the communication hardware or driver. Check that the hardware and drivers are installed correctly."))
                {
                    objResultEntity.message = "<t>Fail to connect! Please check:</t><br>(1) Chosen programmer matches your hardware<br>(2) The programmer hardware is correctly connected to computer, and you may try unplugging and plugging the cable once again<br>(3) The programmer driver has been correctly installed and configured on your computer<br>(4) The software may have been stuck, and you may try closing and opening it again";
                    objResultEntity.data = "3";
                }
                else if (oExce.Message.Contains("An error occurred sending data. Check your communication hardware."))
                {
                    objResultEntity.message = "<t>Fail to download or communicate! Please check:</t><br>(1) The device has been power on, and is operating normally with sufficient battery<br>(2) The connection between programmer and device is ready, and you may try unplugging and plugging the cable once again or flipping the cable connector";
                    objResultEntity.data = "3";
                }
                else
                {
                    // Any other exception gets data "2" with the raw exception text.
                    objResultEntity.message = "Error in device connection: " + oExce.Message;
                    objResultEntity.data = "2";
                }                
            }
            return objResultEntity;
        }

        /// <summary>
        /// WriteParm
        /// </summary>
        public ResultEntity WriteParm(ConnectEntity objConnectEntity)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            // Same status convention as Connect: code stays 1, and data is "1" for success or "2"
            // for failure.
            objResultEntity.data = "1";
            try
            {
                // Only a null request is rejected, using the same data "2" convention.
                // CommunicationPort itself is passed through unchecked.
                if (objConnectEntity == null)
                {
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "CommunicationPort");
                    objResultEntity.data = "2";
                    return objResultEntity;
                }

                ProductManager.Instance.WriteParam(objConnectEntity.CommunicationPort);

            }
            catch (Exception oExce)
            {
                // A failed download leaves code at 1 and reports the error in message with data
                // "2".
                objResultEntity.message = "Error when download: " + oExce.Message;
                objResultEntity.data = "2";
            }
            return objResultEntity;
        }

        /// <summary>
        /// ValidationDeviceData
        /// </summary>
        public ResultEntity ValidationDeviceData(ConnectEntity objConnectEntity)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                if (objConnectEntity == null)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "CommunicationPort");
                    return objResultEntity;
                }

                string message = string.Empty;
                // ProductManager reports validation problems through the ref message rather than
                // by throwing. A non-empty message gives code 1, data "3" and the text; an empty
                // one gives plain success with empty data. Only exceptions give code 2.
                ProductManager.Instance.ValidationDeviceData(objConnectEntity.CommunicationPort, ref message);
                if (!string.IsNullOrEmpty(message))
                {
                    
                    objResultEntity.code = 1;
                    objResultEntity.message = message;
                    objResultEntity.data = "3";
                    return objResultEntity;
                }

            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when verify fitting data: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// ReadDeviceData
        /// </summary>
        public ResultEntity ReadDeviceData(ConnectEntity objConnectEntity)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                if (objConnectEntity == null)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "CommunicationPort");
                    return objResultEntity;
                }
                // Trim on a null CustomerID throws inside the try. That case is reported by the
                // catch with code 2 and the read-error message, not the parameter message.
                if (string.IsNullOrEmpty(objConnectEntity.CustomerID.Trim()))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "CustomerID");
                    return objResultEntity;
                }

                // The trimmed CustomerID is passed on. Nothing comes back in data, so success only
                // means the call did not throw.
                ProductManager.Instance.ReadDeviceData(objConnectEntity.CommunicationPort, objConnectEntity.CustomerID.Trim());

            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when read fitting data from device: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// LoadProduct
        /// </summary>
        public ResultEntity LoadProduct(ReturnProductEntity objReturnProductEntity)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                if (objReturnProductEntity == null || string.IsNullOrEmpty(objReturnProductEntity.ProductID))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "ProductID");
                    return objResultEntity;
                }

                string sLibraryFileName = string.Empty;
                // objProductEntity starts as an empty ProductEntity and is replaced only by a
                // catalogue match.
                ProductEntity objProductEntity = new ProductEntity();
                if (BasicConstant.productList != null && BasicConstant.productList.Count > 0)
                {
                    foreach (ProductEntity objInfo in BasicConstant.productList)
                    {
                        // Both IDs are trimmed before comparing, unlike the exact comparisons in
                        // GetProductInfo and InitProductData.
                        if (Tool.ToTrimString(objInfo.ProductID) == Tool.ToTrimString(objReturnProductEntity.ProductID))
                        {
                            // The library path follows the same pattern as the icons, such as
                            // SourcePath + "_A1.library".
                            sLibraryFileName = BasicConstant.SourcePath + "_" + Tool.ToTrimString(objInfo.ProductID) + ".library";
                            objProductEntity = objInfo;
                            break;
                        }
                    }
                }

                // With no catalogue match the path is still "", and File.Exists returns false for
                // it. An unknown product and a missing library file therefore give the same error.
                if (!File.Exists(sLibraryFileName))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Error when obtain library file of product.");
                    return objResultEntity;
                }

                // Initialize receives the matched entity and the library path; the remaining
                // arguments are fixed literals. The loaded product is held by the
                // ProductManager.Instance singleton that the later device operations use.
                ProductManager.Instance.Initialize(objProductEntity, sLibraryFileName, 0, null, "Communication Accelerator Adaptor");
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when initialize the product: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// StartTestListening
        /// </summary>
        public ResultEntity StartTestListening()
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            try
            {
                // Takes no port or customer. It acts on whatever ProductManager.Instance currently
                // holds, and success means only that no exception was thrown.
                ProductManager.Instance.StartTestListening();
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when start audiometry operation: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// OnPlay
        /// </summary>
        public ResultEntity OnPlay(CommonEntity objCommonEntity)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // A Frequency of 0 counts as missing. CommunicationPort and Amplitude are passed
                // through unchecked, so an amplitude of 0 is accepted.
                if (objCommonEntity == null || objCommonEntity.Frequency == 0)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "Frequency");
                    return objResultEntity;
                }

                ProductManager.Instance.OnPlay(objCommonEntity.CommunicationPort, objCommonEntity.Frequency, objCommonEntity.Amplitude);

            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error in audiometry operation: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// EndTestListening
        /// </summary>
        public ResultEntity EndTestListening()
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            try
            {
                // Ends the audiometry started by StartTestListening. Like that method, it takes no
                // arguments and reports only whether an exception occurred.
                ProductManager.Instance.EndTestListening();
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when finish audiometry operation: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// InitFeedback
        /// </summary>
        public ResultEntity InitFeedback(CommonEntity objCommonEntity)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            try
            {
                // Only a null request is rejected; the port value inside it is passed through
                // unchecked.
                if (objCommonEntity == null)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "CommunicationPort");
                    return objResultEntity;
                }

                ProductManager.Instance.InitFeedback(objCommonEntity.CommunicationPort);
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when initialize the test: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// StartFeedback
        /// </summary>
        public ResultEntity StartFeedback(CommonEntity objCommonEntity)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                if (objCommonEntity == null)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "CommunicationPort");
                    return objResultEntity;
                }

                // A CustomerID that is null, empty or whitespace is rejected here, before the
                // device is touched.
                if (string.IsNullOrWhiteSpace(objCommonEntity.CustomerID))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "CustomerID");
                    return objResultEntity;
                }

                // The value ProductManager.Instance.StartFeedback returns becomes data as it is.
                objResultEntity.data = ProductManager.Instance.StartFeedback(objCommonEntity.CommunicationPort, objCommonEntity.CustomerID);
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when start the test: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// EndFeedback 
        /// </summary>
        public ResultEntity EndFeedback(CommonEntity objCommonEntity)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            try
            {
                if (objCommonEntity == null)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "CommunicationPort");
                    return objResultEntity;
                }

                // Finishes the feedback run for the given port. As with InitFeedback, only a null
                // request is checked.
                ProductManager.Instance.EndFeedback(objCommonEntity.CommunicationPort);
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when finish the test: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// Close
        /// </summary>
        public ResultEntity Close(CommonEntity objCommonEntity)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            // Follows the Connect status convention for exceptions: code stays 1, and data is "1"
            // or "2". A null request is the exception to this and gets code 2.
            objResultEntity.data = "1";
            try
            {
                if (objCommonEntity == null)
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "CommunicationPort");
                    return objResultEntity;
                }

                ProductManager.Instance.Close(objCommonEntity.CommunicationPort);
            }
            catch (Exception oExce)
            {
                // A failed disconnect keeps code 1 and reports data "2" with the exception text.
                objResultEntity.message = "Error when disconnect: " + oExce.Message;
                objResultEntity.data = "2";
            }
            return objResultEntity;
        }

        /// <summary>
        /// FastDownLoad
        /// </summary>
        public ResultEntity FastDownLoad(CommonEntity objCommonEntity)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                if (objCommonEntity == null )
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "CommunicationPort");
                    return objResultEntity;
                }               

                // The Memory value is passed to FastDownLoad together with the port, without a
                // range check.
                ProductManager.Instance.FastDownLoad(objCommonEntity.CommunicationPort, objCommonEntity.Memory);

            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = string.Format("Error when try it on device: " + oExce.Message);
            }
            return objResultEntity;
        }

        /// <summary>
        /// GetDownloadSchedule
        /// </summary>
        public ResultEntity GetDownloadSchedule()
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // The schedule value from ProductManager is converted with ToString, so a progress
                // value of 50 is returned as "50".
                objResultEntity.data = ProductManager.Instance.GetDownloadSchedule().ToString();
            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                // On failure the message is the bare exception text, with no prefix.
                objResultEntity.message = oExce.Message;
            }

            return objResultEntity;
        }

        /// <summary>
        /// CloseService
        /// </summary>
        public void CloseService()
        {
            try
            {
                // Deletes the Temp folder of decrypted images recursively. Any error during
                // deletion is swallowed.
                if (Directory.Exists(BasicConstant.DB_File + "Temp"))
                {
                    Directory.Delete(BasicConstant.DB_File + "Temp", true);
                }
            }
            catch
            {
            }
            finally
            {
                // Because it sits in finally, Environment.Exit(0) runs whether or not the deletion
                // succeeded. It ends the whole hosting process with exit code 0, not just this
                // service instance.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// ValidationIntegrity
        /// </summary>
        public ResultEntity ValidationIntegrity(FileEntity objFileEntity)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            try
            {
                // The file path and the expected hash are both required, and the file must exist
                // before it is hashed.
                if (objFileEntity == null || string.IsNullOrEmpty(Tool.ToTrimString(objFileEntity.FilePath)))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "FilePath");
                    return objResultEntity;
                }
                if (string.IsNullOrEmpty(Tool.ToTrimString(objFileEntity.ValidateCode)))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "ValidateCode");
                    return objResultEntity;
                }
                if (!File.Exists(objFileEntity.FilePath))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("File [{0}] does not exist.", objFileEntity.FilePath);
                    return objResultEntity;
                }

                ComMethod oComMethod = new ComMethod();
                // The file's MD5 from ComMethod.GetMD5HashFromFile is compared with the trimmed
                // ValidateCode using String.Equals, which is ordinal and case-sensitive. The code
                // must therefore use the same letter case and format as GetMD5HashFromFile
                // produces.
                if (!oComMethod.GetMD5HashFromFile(objFileEntity.FilePath).Equals(Tool.ToTrimString(objFileEntity.ValidateCode)))
                {
                    objResultEntity.code = 2;
                    // A mismatch returns code 2 with a fixed message; the computed hash is not
                    // returned.
                    objResultEntity.message = "The update package is incomplete or corrupted, please try again.";
                    return objResultEntity;
                }

            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = oExce.Message;
            }
            return objResultEntity;
        }

        /// <summary>
        /// InitProductData
        /// </summary>
        public ResultEntity InitProductData(ConnectEntity objConnectEntity)
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            objResultEntity.data = string.Empty;
            
            try
            {
                // CustomerID and ProductID are both required and may not be blank.
                if (objConnectEntity == null || string.IsNullOrWhiteSpace(objConnectEntity.CustomerID))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "CustomerID");
                    return objResultEntity;
                }

                if (string.IsNullOrWhiteSpace(objConnectEntity.ProductID))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Parameter [{0}] empty error.", "ProductID");
                    return objResultEntity;
                }


                // The new record stores both IDs trimmed. The catalogue lookup below compares the
                // untrimmed ProductID, so an ID with surrounding spaces is stored but matches no
                // product, and the product defaults fall back to zero.
                Personalize_Info personalizeInfo = new Personalize_Info();
                personalizeInfo.CustomerID = Tool.ToTrimString(objConnectEntity.CustomerID);
                personalizeInfo.ProductID = Tool.ToTrimString(objConnectEntity.ProductID);

                ProductParmEntity objProductParmEntity = null;
                if (BasicConstant.productList != null && BasicConstant.productList.Count > 0)
                {
                    foreach (ProductEntity objInfo in BasicConstant.productList)
                    {
                        if (objInfo.ProductID == objConnectEntity.ProductID)
                        {
                            objProductParmEntity = new ProductParmEntity();
                            objProductParmEntity.ProductID = objInfo.ProductID;
                            objProductParmEntity.FreqNum = objInfo.FreqNum;
                            objProductParmEntity.FreqPts = objInfo.FreqPts;
                            objProductParmEntity.DevType = objInfo.DevType;
                            objProductParmEntity.AudiometerMin = objInfo.AudiometerMin;
                            objProductParmEntity.AudiometerMax = objInfo.AudiometerMax;
                            objProductParmEntity.ModeNum = objInfo.ModeNum;
                            objProductParmEntity.ModeName = objInfo.ModeName;
                            objProductParmEntity.Allow_MicDirection = objInfo.Allow_MicDirection;
                            objProductParmEntity.Allow_SceneAI = objInfo.Allow_SceneAI;
                            objProductParmEntity.Allow_SpecialFlag = objInfo.Allow_SpecialFlag;
                            objProductParmEntity.MicDirectionNum = objInfo.MicDirectionNum;
                            objProductParmEntity.MicDirectionName = objInfo.MicDirectionName;
                            objProductParmEntity.SceneAI_Default = objInfo.SceneAI_Default;
                            objProductParmEntity.MicDirection_Default = objInfo.MicDirection_Default;
                            objProductParmEntity.Formula_List = objInfo.Formula_List;
                            objProductParmEntity.Formula_Default = objInfo.Formula_Default;
                            break;
                        }
                    }
                }


                // Builds the same defaults as the mismatch branch of GetPersonalize_Info: special
                // flags 0, Experienced -1, SceneAI and Formula taken from the product when it is
                // known.
                FittingGlobal objFittingGlobal = new FittingGlobal();
                objFittingGlobal.SpecialFlag_L = 0;
                objFittingGlobal.SpecialFlag_R = 0;
                objFittingGlobal.Experienced = -1;
                if (objProductParmEntity != null)
                {
                    objFittingGlobal.SceneAI_L = objProductParmEntity.SceneAI_Default;
                    objFittingGlobal.SceneAI_R = objProductParmEntity.SceneAI_Default;
                    if (objProductParmEntity.Formula_List != null && objProductParmEntity.Formula_List.Count > 0)
                    {
                        objFittingGlobal.Formula = objProductParmEntity.Formula_Default;
                    }
                    else
                    {
                        objFittingGlobal.Formula = 0;
                    }
                }
                else
                {
                    objFittingGlobal.SceneAI_L = 0;
                    objFittingGlobal.SceneAI_R = 0;
                    objFittingGlobal.Formula = 0;
                }
                // Each gain and MPO array is written as eight explicit zeros, the same content as
                // new int[8].
                objFittingGlobal.GLow_L = new int[] { 0, 0, 0, 0, 0, 0, 0, 0 };
                objFittingGlobal.GLow_R = new int[] { 0, 0, 0, 0, 0, 0, 0, 0 };
                objFittingGlobal.GMid_L = new int[] { 0, 0, 0, 0, 0, 0, 0, 0 };
                objFittingGlobal.GMid_R = new int[] { 0, 0, 0, 0, 0, 0, 0, 0 };
                objFittingGlobal.GHigh_L = new int[] { 0, 0, 0, 0, 0, 0, 0, 0 };
                objFittingGlobal.GHigh_R = new int[] { 0, 0, 0, 0, 0, 0, 0, 0 };
                objFittingGlobal.MPO_L = new int[] { 0, 0, 0, 0, 0, 0, 0, 0 };
                objFittingGlobal.MPO_R = new int[] { 0, 0, 0, 0, 0, 0, 0, 0 };
                personalizeInfo.FittingGlobal = objFittingGlobal;


                List<FittingMode> FittingModeList = new List<FittingMode>();
                // Eight default modes; mic direction comes from the product's default array by
                // index, as in GetPersonalize_Info, and every other mode value is 0.
                for (int i = 0; i < 8; i++)
                {
                    FittingMode objFittingMode = new FittingMode();
                    objFittingMode.Volume_L = 0;
                    objFittingMode.Volume_R = 0;
                    objFittingMode.Sharpness_L = 0;
                    objFittingMode.Sharpness_R = 0;
                    objFittingMode.OwnVoice_L = 0;
                    objFittingMode.OwnVoice_R = 0;
                    objFittingMode.LoudOptimize_L = 0;
                    objFittingMode.LoudOptimize_R = 0;
                    objFittingMode.SoftOptimize_L = 0;
                    objFittingMode.SoftOptimize_R = 0;
                    objFittingMode.VibrateOcclude_L = 0;
                    objFittingMode.VibrateOcclude_R = 0;
                    objFittingMode.Loudness_L = 0;
                    objFittingMode.Loudness_R = 0;
                    objFittingMode.Clarity_L = 0;
                    objFittingMode.Clarity_R = 0;
                    objFittingMode.Echo_L = 0;
                    objFittingMode.Echo_R = 0;
                    objFittingMode.RustlingNoise_L = 0;
                    objFittingMode.RustlingNoise_R = 0;
                    objFittingMode.Nasality_L = 0;
                    objFittingMode.Nasality_R = 0;
                    objFittingMode.BuzzingNoise_L = 0;
                    objFittingMode.BuzzingNoise_R = 0;
                    objFittingMode.FeedbackSuppress_L = 0;
                    objFittingMode.FeedbackSuppress_R = 0;
                    objFittingMode.NoiseSuppress_L = 0;
                    objFittingMode.NoiseSuppress_R = 0;
                    objFittingMode.ImpulseSuppress_L = 0;
                    objFittingMode.ImpulseSuppress_R = 0;
                    objFittingMode.WindSuppress_L = 0;
                    objFittingMode.WindSuppress_R = 0;
                    if (objProductParmEntity != null && objProductParmEntity.MicDirection_Default != null && objProductParmEntity.MicDirection_Default.Length > i)
                    {
                        objFittingMode.MicDirection_L = objProductParmEntity.MicDirection_Default[i];
                        objFittingMode.MicDirection_R = objProductParmEntity.MicDirection_Default[i];
                    }
                    else
                    {
                        objFittingMode.MicDirection_L = 0;
                        objFittingMode.MicDirection_R = 0;
                    }
                    FittingModeList.Add(objFittingMode);
                }
                // No FeedBack is assigned here, unlike the defaults GetPersonalize_Info returns.
                // The record is stored with FeedBack as Personalize_Info constructs it.
                personalizeInfo.FittingMode = FittingModeList;


                DALUtlity oDALUtlity = new DALUtlity();
                // DALUtlity.InitProductData stores the record. A false return gives code 2;
                // exceptions give code 2 with the bare exception text.
                if (!oDALUtlity.InitProductData(personalizeInfo))
                {
                    objResultEntity.code = 2;
                    objResultEntity.message = string.Format("Fail to edit fitting data.");
                }

            }
            catch (Exception oExce)
            {
                objResultEntity.code = 2;
                objResultEntity.message = oExce.Message;
            }
            return objResultEntity;
        }


        /// <summary>
        /// WriteParamAll
        /// </summary>
        public ResultEntity WriteParamAll()
        {
            ResultEntity objResultEntity = new ResultEntity();
            objResultEntity.code = 1;
            objResultEntity.message = "success";
            // Takes no arguments and follows the Connect status convention: code stays 1, and data
            // is "1" for success or "2" for failure.
            objResultEntity.data = "1";
            try
            {
                ProductManager.Instance.WriteParamAll();
            }catch (Exception oExce)
            {
                objResultEntity.message = "Error when download: " + oExce.Message;
                objResultEntity.data = "2";
            }
            return objResultEntity;
        }
    }
}
