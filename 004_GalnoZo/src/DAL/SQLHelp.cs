/*
 * Wraps System.Data.SQLite for the app's database file. The file path is built once in the static
 * constructor, and every call opens a fresh connection to that file, except the overloads that are
 * given a path. Query methods fill a DataTable or DataSet. Non-query methods return a bool, worked
 * out from affected-row counts or from reaching the end without an exception. The batch overloads
 * run their statements inside one transaction that is either committed or rolled back. Failures
 * are logged through Loger and rethrown. SQLiteException is usually wrapped in a new Exception
 * whose message names the method.
 */
using GalnoZo.Com;
using log4net;
using log4net.Appender;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Text;

namespace GalnoZo.DAL
{
    public class SQLHelp
    {
       /// <summary>
       /// Holds a database file path, not a full connection string, because GetConnection adds the
       /// "data source=" prefix. It is public and static, so changing it affects every later call
       /// that goes through GetConnection.
       /// </summary>
       public static string m_strConnectionString;
        static SQLHelp()
        {
            // The path is joined by plain concatenation, so BasicConstant.DB_File must already end
            // with a directory separator for the file name to land inside that folder.
            m_strConnectionString = BasicConstant.DB_File + "IxreViaSQL.DB";
        }

        /// <summary>
        /// 返回sqlConnection对象
        /// </summary>
        /// <returns></returns>
        public static SQLiteConnection GetConnection()
        {
            // Returns a new, unopened connection on each call. Callers open it themselves and
            // dispose it through a using block, so no connection outlives a single method call.
            return new SQLiteConnection("data source=" + m_strConnectionString);
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="strSqlText"></param>
        /// <returns></returns>
        public static DataTable ExecuteQueryOut(string strSqlText, int timeout)
        {
            // Works like ExecuteQuery(string, int), except the table name stops at seconds. Two
            // tables filled within the same second therefore get the same name. The timeout
            // argument is passed to CommandTimeout in seconds.
            try
            {
                DataTable dt = new DataTable();
                using (SQLiteConnection conn = GetConnection())
                {
                    // A freshly built connection is closed, so this branch always opens it. The
                    // same check appears in every method below.
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    SQLiteCommand cmd = new SQLiteCommand(strSqlText, conn);
                    cmd.CommandTimeout = timeout;
                    SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
                    // Fill loads every row of the first result set into dt and builds its columns
                    // from that result.
                    da.Fill(dt);
                    // The name is "dt" followed by the current time in yyyyMMddHHmmss form.
                    dt.TableName = "dt" + DateTime.Now.ToString("yyyyMMddHHmmss");
                    cmd.Dispose();
                }
                return dt;
            }
            catch (SQLiteException sqlN) {
                // SQLite errors are logged and wrapped in a new Exception that keeps the original
                // as its inner exception. Other errors are logged and rethrown as they are.
                string strError = string.Format("ExecuteNonQuery(string strSqlText, int timeout)，error：{0}", sqlN.Message);
                GalnoZo.Com.Loger.instance.Value.Error(strError, sqlN);
                throw new Exception(strError, sqlN);
            } 
            catch (Exception E)
            {
                Loger.instance.Value.Error("ExecuteQueryOut(string strSqlText, int timeout)：" + E.Message, E, LogLevels.Info);
                throw E;
            }
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="strSqlText"></param>
        /// <returns></returns>
        public static DataTable ExecuteQuery(string strSqlText, int timeout = 90)
        {
            // The timeout defaults to 90 seconds. The table name adds milliseconds
            // (yyyyMMddHHmmssfff), which keeps names from tables filled in quick succession apart.
            try
            {
                DataTable dt = new DataTable();
                using (SQLiteConnection conn = GetConnection())
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    SQLiteCommand cmd = new SQLiteCommand(strSqlText, conn);
                    cmd.CommandTimeout = timeout;
                    SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
                    da.Fill(dt);
                    dt.TableName = "dt" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                    cmd.Dispose();
                }
                return dt;
            }
            catch (SQLiteException sqlN) {
                // This message includes the SQL text itself, so the failing statement appears in
                // the log and in the thrown exception.
                string strError = string.Format("ExecuteQuery(string strSqlText, int timeout = 90) '{0}'，error：{1}", strSqlText, sqlN.Message);
                GalnoZo.Com.Loger.instance.Value.Error(strError, sqlN);
                throw new Exception(strError, sqlN);
            } 
            catch (Exception E)
            {
                Loger.instance.Value.Error("ExecuteQuery(string strSqlText, int timeout = 90)：" + E.Message, E, LogLevels.Info);
                throw E;
            }
        }

        /// <summary>
        /// Runs a parameterised query with a fixed 60-second timeout. The parameter objects are
        /// attached to this command, so their names must match the placeholders in strSqlText.
        /// </summary>
        public static DataTable ExecuteQueryParas(string strSqlText,SQLiteParameter[] parms)
        {
            try
            {
                DataTable dt = new DataTable();
                using (SQLiteConnection conn = GetConnection())
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    SQLiteCommand cmd = new SQLiteCommand(strSqlText, conn);
                    cmd.CommandTimeout = 60;
                    cmd.Parameters.AddRange(parms);
                    SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
                    da.Fill(dt);
                    dt.TableName = "dt" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                    cmd.Dispose();
                }
                return dt;
            }
            catch (SQLiteException sqlN)
            {
                string strError = string.Format("ExecuteQueryParas(string strSqlText, SQLiteParameter[] paras) '{0}'，error：{1}", strSqlText, sqlN.Message);
                GalnoZo.Com.Loger.instance.Value.Error(strError, sqlN);
                throw new Exception(strError, sqlN);
            }
            catch (Exception E)
            {
                Loger.instance.Value.Error("ExecuteQueryParas(string strSqlText, SQLiteParameter[] paras)：" + E.Message, E, LogLevels.Info);
                throw E;
            }
        }

        /// <summary>
        /// 合并查询SQL返回DataSet,如果使用Dataset时合并查询需要把查询出来的数据注入到实体类中
        /// </summary>
        /// <param name="strSqlText"></param>
        /// <returns></returns>
        public static DataSet ExecuteQuery(List<string> strSqlText)
        {
            // The statements are joined into one command text, each followed by ";". Each result
            // set becomes a table in ds, in order. For example, ["SELECT a FROM t", "SELECT b FROM
            // u"] becomes "SELECT a FROM t;SELECT b FROM u;" and fills two tables, named Table and
            // Table1 by the adapter. No timeout is set here, and SQLite errors are not wrapped.
            try
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < strSqlText.Count; i++)
                {
                    sb.Append(strSqlText[i] + ";");

                }
                DataSet ds = new DataSet();
                using (SQLiteConnection conn = GetConnection())
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    SQLiteCommand cmd = new SQLiteCommand(sb.ToString(), conn);
                    SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
                    da.Fill(ds);
                    cmd.Dispose();
                }
                return ds;
            }
            catch (Exception E)
            {
                Loger.instance.Value.Error("ExecuteQuery(List<string> strSqlText)：" + E.Message, E, LogLevels.Info);
                throw E;
            }
        }


        /// <summary>
        /// 增、删、修改
        /// </summary>
        /// <param name="strSqlText"></param>
        /// <returns></returns>
        public static bool ExecuteNonQuery(string strSqlText, SQLiteParameter[] parms = null)
        {
            try
            {
                // Receives the affected-row count reported by ExecuteNonQuery.
                int returnValue = 0;// 为接收View返回的受影响的行数做准备
                using (SQLiteConnection conn = GetConnection())
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    SQLiteCommand cmd = new SQLiteCommand(strSqlText, conn);
                    cmd.CommandTimeout = 60;
                    // parms is optional; null runs the SQL text with no parameters.
                    if (parms != null)
                    {
                        foreach (SQLiteParameter p in parms)
                        {
                            cmd.Parameters.Add(p);
                        }
                    }
                    returnValue = cmd.ExecuteNonQuery();            // 获取受影响的行数
                    cmd.Dispose();
                }
                // Returns true only when at least one row changed. An UPDATE or DELETE that
                // matches no rows returns false without throwing, so callers must not read false
                // as an error.
                return returnValue > 0;    // 如果大于0说明执行成功
            }
            catch (SQLiteException sqlN)
            {
                string strError = string.Format("ExecuteNonQuery(string strSqlText)，error：{0}", sqlN.Message);
                GalnoZo.Com.Loger.instance.Value.Error(strError, sqlN);
                throw new Exception(strError, sqlN);
            }
            catch (Exception E)
            {
                Loger.instance.Value.Error("ExecuteNonQuery(string strSqlText)：" + E.Message, E, LogLevels.Info);
                throw E;
            }
        }
    
        /// <summary>
        /// 根据事务做的增、删、修改
        /// 字典数据结构，键是SQL语句内容，值是SQL对应的参数数组。
        /// key是SQL语句，值是参数数组
        /// </summary>
        /// <param name="dicSQL"></param>
        /// <returns></returns>
        public static bool ExecuteNonQuery(Dictionary<string, SQLiteParameter[]> dicSQL)
        {
            // Runs each dictionary key as a statement, in the order the dictionary enumerates its
            // keys. Because the SQL text is the key, the same statement cannot appear twice in one
            // call. The first statement that affects zero rows stops the batch and rolls
            // everything back. For example, with three UPDATEs where the second matches nothing,
            // the third never runs, the first is undone, and false is returned.
            bool bolResult = true;
            using (SQLiteConnection conn = GetConnection())
            {
                SQLiteTransaction tran = null;
                try
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    tran = conn.BeginTransaction();
                    SQLiteCommand cmd = new SQLiteCommand(conn);
                    cmd.Transaction = tran;                 //事务注入
                    cmd.CommandTimeout = 180;               //执行超时
                    foreach (string strSQL in dicSQL.Keys)
                    {
                        cmd.CommandText = strSQL;
                        // Parameters are cleared for each statement so that the previous
                        // statement's parameters do not carry over to the next.
                        cmd.Parameters.Clear();
                        if (dicSQL[strSQL] != null && dicSQL[strSQL].Length > 0)
                        {
                            foreach (SQLiteParameter p in dicSQL[strSQL])
                            {
                                cmd.Parameters.Add(p);
                            }
                        }
                        // A zero row count counts as failure for the whole batch, not just for
                        // this statement.
                        if (cmd.ExecuteNonQuery()==0)   //执行SQL
                        {
                            bolResult = false;          //当有结果0时,置为false;
                            break;
                        }
                    }
                    if (bolResult)
                    {
                        tran.Commit();
                    }
                    else
                    {
                        tran.Rollback();
                    }
                    cmd.Dispose();
                    return bolResult;
                }
                catch (SQLiteException sqlN) {
                    // tran is still null if the failure happened before BeginTransaction, which is
                    // why it is checked before rolling back.
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                    string strError = string.Format("ExecuteNonQuery(string strSqlText)，error：{0}", sqlN.Message);
                    GalnoZo.Com.Loger.instance.Value.Error(strError, sqlN);
                    throw new Exception(strError, sqlN);
                } 
                catch (Exception E)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        tran.Rollback();
                    }
                    Loger.instance.Value.Error("ExecuteNonQuery(string strSqlText)：" + E.Message, E, LogLevels.Info);
                    throw E;
                }
            }
        }

        /// <summary>
        /// 根据事务做的增、删、修改
        /// 字典数据结构，键是SQL语句内容，值是SQL对应的参数数组。方法扩展SQL库链接地址
        /// key是SQL语句，值是参数数组
        /// </summary>
        /// <param name="dicSQL"></param>
        /// <returns></returns>
        public static bool ExecuteNonQuery(Dictionary<string, SQLiteParameter[]> dicSQL,string connectionString)
        {
            // Identical to the dictionary overload above, except the connection goes to the file
            // at connectionString. That argument is a path, because "data source=" is added here,
            // and it lets callers write to a database other than m_strConnectionString.
            bool bolResult = true;

            using (SQLiteConnection conn = new SQLiteConnection("data source=" + connectionString))
            {
                SQLiteTransaction tran = null;
                try
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    tran = conn.BeginTransaction();
                    SQLiteCommand cmd = new SQLiteCommand(conn);
                    cmd.Transaction = tran;                 //事务注入
                    cmd.CommandTimeout = 180;               //执行超时
                    foreach (string strSQL in dicSQL.Keys)
                    {
                        cmd.CommandText = strSQL;
                        cmd.Parameters.Clear();
                        if (dicSQL[strSQL] != null && dicSQL[strSQL].Length > 0)
                        {
                            foreach (SQLiteParameter p in dicSQL[strSQL])
                            {
                                cmd.Parameters.Add(p);
                            }
                        }
                        if (cmd.ExecuteNonQuery() == 0)   //执行SQL
                        {
                            bolResult = false;          //当有结果0时,置为false;
                            break;
                        }
                    }
                    if (bolResult)
                    {
                        tran.Commit();
                    }
                    else 
                    {
                        tran.Rollback();
                    }
                    cmd.Dispose();
                    return bolResult;
                }
                catch (SQLiteException sqlN)
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                    string strError = string.Format("ExecuteNonQuery(string strSqlText)，error：{0}", sqlN.Message);
                    GalnoZo.Com.Loger.instance.Value.Error(strError, sqlN);
                    throw new Exception(strError, sqlN);
                }
                catch (Exception E)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        tran.Rollback();
                    }
                    Loger.instance.Value.Error("ExecuteNonQuery(string strSqlText)：" + E.Message, E, LogLevels.Info);
                    throw E;
                }
            }
        }

        /// <summary>
        /// 返回数据的第一行第一列，其他忽略
        /// </summary>
        /// <param name="strSqlText"></param>
        /// <returns></returns>
        public static object ExecuteScalar(string strSqlText)
        {
            // Returns the first column of the first row and ignores the rest. ADO.NET gives null
            // when there are no rows and DBNull when the value is SQL NULL, so callers must handle
            // both. Errors are logged together with the SQL text and rethrown unwrapped.
            try
            {
                using (SQLiteConnection conn = GetConnection())
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    SQLiteCommand cmd = new SQLiteCommand(strSqlText, conn);
                    cmd.CommandTimeout = 90;
                    object reValue = cmd.ExecuteScalar();                     //特有的方法 返回一个根据SQL语句起始行的第一列内容
                    cmd.Dispose();
                    return reValue;
                }
            }
            catch (Exception E)
            {
                Loger.instance.Value.Error("ExecuteScalar(string strSqlText)：" + strSqlText + " , error：" + E.Message, E);
                throw E;
            }
        }

        /// <summary>
        /// 带参数执行SQL，返回数据的第一行第一列，其他忽略
        /// </summary>
        /// <param name="strSqlText"></param>
        /// <returns></returns>
        public static object ExecuteScalar(string strSqlText,SQLiteParameter[] parms)
        {
            // Same as ExecuteScalar(string) but with parameters attached via AddRange, and the
            // same 90-second timeout.
            try
            {
                using (SQLiteConnection conn = GetConnection())
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    SQLiteCommand cmd = new SQLiteCommand(strSqlText, conn);
                    cmd.CommandTimeout = 90;
                    cmd.Parameters.AddRange(parms);
                    object value = cmd.ExecuteScalar();
                    cmd.Dispose();
                    return value;
                }
            }
            catch (Exception E)
            {
                Loger.instance.Value.Error("ExecuteScalar(string strSqlText)：" + strSqlText + " error：" + E.Message, E);
                throw E;
            }
        }



        /// <summary>
        /// 批量增、删、改（需要事务）
        /// </summary>
        /// <param name="lstSQL"></param>
        /// <returns></returns>
        public static bool ExecuteNonQuery(List<string> lstSQL)
        {
            // Runs every statement without parameters in one transaction. Row counts are ignored,
            // so the method returns true whenever no exception occurs. On failure each statement
            // is logged and the transaction is rolled back, so none of the batch is kept.
            using (SQLiteConnection conn = GetConnection())
            {
                SQLiteTransaction oTran = null;                       //初始化事务为null
                try
                {
                    // The command is created before the connection opens. The transaction is then
                    // begun through cmdExeSQL.Connection, which is the same conn.
                    SQLiteCommand cmdExeSQL = conn.CreateCommand();
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    oTran = cmdExeSQL.Connection.BeginTransaction();
                    cmdExeSQL.Transaction = oTran;                      //对话注入事务
                    // The 360-second timeout applies to each statement separately, not to the
                    // batch as a whole.
                    cmdExeSQL.CommandTimeout = 360;                     //执行时间
                    foreach (var strSQLText in lstSQL)
                    {
                        cmdExeSQL.CommandText = strSQLText;
                        cmdExeSQL.ExecuteNonQuery();
                    }
                    oTran.Commit();                             //提交保存
                    cmdExeSQL.Dispose();
                }
                catch (Exception E)
                {
                    Loger.instance.Value.Error("ExecuteNonQuery(List<string> lstSQL)：" + E.Message, E, LogLevels.Info);
                    foreach (var strSQL in lstSQL)
                    {
                        Loger.instance.Value.Info("ExecuteNonQuery(List<string> lstSQL)：" + strSQL);
                    }
                    // Rollback is attempted only when a transaction exists and its connection is
                    // still open. A failure before BeginTransaction skips straight to the rethrow.
                    if (oTran != null && oTran.Connection != null && oTran.Connection.State == ConnectionState.Open)
                    {
                        oTran.Rollback();
                    }
                    throw E;
                }
                return true;
            }
        }
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="strSqlText"></param>
        /// <returns></returns>
        public static DataTable ExecuteQuery(string strSqlText, string filePath)
        {
            // Queries the database file at filePath instead of the default one, with a fixed
            // 60-second timeout. Overload resolution picks this method for ExecuteQuery("sql",
            // "path") and the timeout version for ExecuteQuery("sql", 30).
            try
            {
                DataTable dt = new DataTable();
                using (SQLiteConnection conn = new SQLiteConnection("data source=" + filePath))
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    SQLiteCommand cmd = new SQLiteCommand(strSqlText, conn);
                    cmd.CommandTimeout = 60;
                    SQLiteDataAdapter da = new SQLiteDataAdapter(cmd);
                    da.Fill(dt);
                    dt.TableName = "dt" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                    cmd.Dispose();
                }
                return dt;
            }
            catch (SQLiteException sqlN)
            {
                string strError = string.Format("ExecuteQuery(string strSqlText, int timeout = 90) '{0}' error，Mysql：{1}", strSqlText, sqlN.Message);
                GalnoZo.Com.Loger.instance.Value.Error(strError, sqlN);
                throw new Exception(strError, sqlN);
            }
            catch (Exception E)
            {
                Loger.instance.Value.Error("ExecuteQuery(string strSqlText, int timeout = 90)：" + E.Message, E, LogLevels.Info);
                throw E;
            }
        }

        /// <summary>
        /// 根据事务做的增、删、修改
        /// 字典数据结构，键是SQL语句内容，值是SQL对应的参数数组。
        /// key是SQL语句，值是参数数组
        /// </summary>
        /// <param name="dicSQL"></param>
        /// <returns></returns>
        public static bool ExecuteUpdNonQuery(Dictionary<string, SQLiteParameter[]> dicSQL)
        {
            // Like the dictionary ExecuteNonQuery, but row counts are ignored. Every statement
            // runs, the transaction commits, and true is returned; only an exception causes a
            // rollback. For example, an UPDATE matching no rows does not stop the statements after
            // it.
            using (SQLiteConnection conn = GetConnection())
            {
                SQLiteTransaction tran = null;
                try
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    tran = conn.BeginTransaction();
                    // The using block disposes the command even when a statement throws, before
                    // the catch blocks run.
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        cmd.Transaction = tran;                 //事务注入
                        cmd.CommandTimeout = 180;               //执行超时
                        foreach (string strSQL in dicSQL.Keys)
                        {
                            cmd.CommandText = strSQL;
                            cmd.Parameters.Clear();
                            if (dicSQL[strSQL] != null && dicSQL[strSQL].Length > 0)
                            {
                                foreach (SQLiteParameter p in dicSQL[strSQL])
                                {
                                    cmd.Parameters.Add(p);
                                }
                            }
                            cmd.ExecuteNonQuery();
                        }
                        tran.Commit();
                    }
                    return true;
                }
                catch (SQLiteException sqlN)
                {
                    if (tran != null)
                    {
                        tran.Rollback();
                    }
                    string strError = string.Format("ExecuteUpdNonQuery(string strSqlText) error：{0}", sqlN.Message);
                    GalnoZo.Com.Loger.instance.Value.Error(strError, sqlN);
                    throw new Exception(strError, sqlN);
                }
                catch (Exception E)
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        tran.Rollback();
                    }
                    Loger.instance.Value.Error("ExecuteUpdNonQuery(string strSqlText)：" + E.Message, E, LogLevels.Info);
                    throw E;
                }
            }
        }
    }
}
