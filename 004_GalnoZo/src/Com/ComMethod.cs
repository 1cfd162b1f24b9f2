/*
 * Reads a customer's hearing record and hashes files. GetListening makes two DALUtlity queries.
 * The first row of the customer query supplies the ID and fitting ear. Each row of the array query
 * is then read as an eight-point curve and routed by its columnType into a HearingData or
 * Audiometry object. GetMD5HashFromFile is independent of it. The class holds no fields, so calls
 * share no state and can come in any order.
 */
using GalnoZo.DAL;
using GalnoZo.Entity;
using log4net;
using Newtonsoft.Json;
using SDLib;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GalnoZo.Com
{
    /// <summary>
    /// 指配算法,软件框架方法类
    /// </summary>
    public class ComMethod
    {
        #region 加载客户听力数据
        /// <summary>
        /// 加载客户听力数据
        /// </summary>
        /// <param name="customerID"></param>
        /// <returns></returns>
        public Listening_Info GetListening(String customerID)
        {
            // When no customer row is found, this object is returned with HearingData and
            // Audiometry never assigned, so callers get whatever defaults Listening_Info has
            // rather than empty curves.
            Listening_Info listInfo = new Listening_Info();
            DALUtlity dal = new DALUtlity();
            DataTable dt = dal.GetListening_Info(customerID);
            if (dt != null && dt.Rows.Count > 0)
            {
                // Only the first row is read; any further rows for the same customer are ignored.
                DataRow row = dt.Rows[0];
                listInfo.CustomerID = row["CustomerID"].ToString();
                HearingData hearData = new HearingData();
                hearData.FittingEar = row["FittingEar"].ToString();
                Audiometry audiometry = new Audiometry();


                // Each row here holds one curve, with its eight values in the columns ArrayOne
                // through ArrayEight in that order, tagged by columnType.
                DataTable dtListColumn = dal.GetListeningArray_Info(customerID, "");
                foreach (DataRow rw in dtListColumn.Rows)
                {
                    string columnType = rw["columnType"].ToString();
                    // Air, bone and audiometry curves keep nulls so that untested points stay
                    // distinct. Mask curves use the int copy, where a missing value becomes 0.
                    int?[] nullableCurve = new int?[] { Tool.ToIntNullAble(rw["ArrayOne"]),
                                                Tool.ToIntNullAble(rw["ArrayTwo"]),
                                                Tool.ToIntNullAble(rw["ArrayThree"]),
                                                Tool.ToIntNullAble(rw["ArrayFour"]),
                                                Tool.ToIntNullAble(rw["ArrayFive"]),
                                                Tool.ToIntNullAble(rw["ArrayFix"]),
                                                Tool.ToIntNullAble(rw["ArraySeven"]),
                                                Tool.ToIntNullAble(rw["ArrayEight"])};

                    // The same eight columns are read a second time with 0 as the fallback. For
                    // example, a missing sixth point gives null in nullableCurve but 0 here.
                    int[] curve = new int[] { Tool.ToInt(rw["ArrayOne"],0),
                                                Tool.ToInt(rw["ArrayTwo"],0),
                                                Tool.ToInt(rw["ArrayThree"],0),
                                                Tool.ToInt(rw["ArrayFour"],0),
                                                Tool.ToInt(rw["ArrayFive"],0),
                                                Tool.ToInt(rw["ArrayFix"],0),
                                                Tool.ToInt(rw["ArraySeven"],0),
                                                Tool.ToInt(rw["ArrayEight"],0)};

                    // A columnType matching none of these ten names is skipped. When two rows
                    // share a type, the later row overwrites the earlier one.
                    if (columnType == "HearingAir_L")
                    {
                        hearData.HearingAir_L = nullableCurve;
                    }
                    else if (columnType == "HearingAir_R")
                    {
                        hearData.HearingAir_R = nullableCurve;
                    }
                    else if (columnType == "HearingBone_L")
                    {
                        hearData.HearingBone_L = nullableCurve;
                    }
                    else if (columnType == "HearingBone_R")
                    {
                        hearData.HearingBone_R = nullableCurve;
                    }
                    else if (columnType == "MaskAir_L")
                    {
                        hearData.MaskAir_L = curve;
                    }
                    else if (columnType == "MaskAir_R")
                    {
                        hearData.MaskAir_R = curve;
                    }
                    else if (columnType == "MaskBone_L")
                    {
                        hearData.MaskBone_L = curve;
                    }
                    else if (columnType == "MaskBone_R")
                    {
                        hearData.MaskBone_R = curve;
                    }
                    else if (columnType == "Audiometry_L")
                    {
                        audiometry.Audiometry_L = nullableCurve;
                    }
                    else if (columnType == "Audiometry_R")
                    {
                        audiometry.Audiometry_R = nullableCurve;
                    }
                }

                // These two assignments run only when the customer row exists, after every array
                // row has been dispatched.
                listInfo.HearingData = hearData;
                listInfo.Audiometry = audiometry;
            }
            return listInfo;
        }

        #endregion


        #region 获取文件的 MD5 哈希值
        /// <summary>
        /// 获取文件的 MD5 哈希值--仅用于BIN文件
        /// </summary>
        /// <param name="file">文件绝对路径</param>
        /// <returns>MD5 哈希值</returns>
        public string GetMD5HashFromFile(string file)
        {
            try
            {
                // The result is lowercase hex, two characters per hash byte. MD5 gives 16 bytes,
                // so the string is always 32 characters long; for example a byte of 10 becomes
                // "0a".
                StringBuilder sb = new StringBuilder();
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                    // ComputeHash reads the stream from its current position to the end, which is
                    // the whole file here because it was just opened.
                    byte[] retVal = md5.ComputeHash(fs);
                    fs.Close();
                    for (int i = 0; i < retVal.Length; i++)
                    {
                        sb.Append(retVal[i].ToString("x2"));
                    }
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file or denied access, surfaces as a new
                // Exception whose message carries the original message; the original exception is
                // not attached as its inner exception.
                throw new Exception("GetMD5HashFromFile() fail,error:" + ex.Message);
            }
        }
        #endregion



    }
}
