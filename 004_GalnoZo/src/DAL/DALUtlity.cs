/*
 * Stores the fitting service's data in SQLite: clients, their audiograms, fitting curves, fitting
 * memories and feedback paths, and copies clients between the service database and separate client
 * files. Most writes are not run one at a time: a method collects statements in a dictionary keyed
 * by SQL text, through Add or AddRow, and hands the whole batch to SQLHelp. Every client-owned
 * table is listed in ClientTables, so deleting, copying, importing and exporting a client all walk
 * the same seven tables. Fitting writes go through GlobalColumns, which a derived class overrides
 * to store more columns in the same statements.
 */
using GalnoZo.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;

namespace GalnoZo.DAL
{
    /// <summary>
    /// Data access of the service over SQLHelp: clients, audiograms and fittings, and the import
    /// and export of client files. Every value goes into the SQL as a parameter.
    /// </summary>
    public class DALUtlity
    {
        /// <summary>
        /// The tables that hold a client's data, each with the column that names the client.
        /// </summary>
        private static readonly string[,] ClientTables =
        {
            { "Customer_Info", "ID" },
            { "Listening_Info", "CustomerID" },
            { "ListeningArray_Info", "CustomerID" },
            { "Personalize_Info", "CustomerID" },
            { "PersonalizeArray_Info", "CustomerID" },
            { "PersonalizeMode_Info", "CustomerID" },
            { "FeedBackArray_Info", "CustomerID" }
        };

        /// <summary>
        /// Client columns that ImportOld copies, and only when the old file's table has them too.
        /// </summary>
        private static readonly string[] CustomerColumns = { "ID", "Name", "Gender", "Birthday", "Phone", "Cantact", "Address", "Notes", "Time", "CreateTime" };

        /// <summary>
        /// The eight points of a curve row, in array order.
        /// </summary>
        protected static readonly string[] ArrayColumns = { "ArrayOne", "ArrayTwo", "ArrayThree", "ArrayFour", "ArrayFive", "ArrayFix", "ArraySeven", "ArrayEight" };

        #region Database
        /// <summary>
        /// Makes the database file from the schema script beside the program, when it is missing.
        /// </summary>
        public static void CreateDatabase(string file)
        {
            // An existing file is kept as it is; its contents and schema are not checked.
            if (File.Exists(file))
            {
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The whole script is run as one command, so it may hold every CREATE statement of the
            // schema.
            string script = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "IxreViaSQL.sql");
            using (SQLiteConnection conn = new SQLiteConnection("data source=" + file))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(script, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// A null value becomes DBNull.Value, so it is stored as SQL NULL rather than left unbound.
        /// </summary>
        protected static SQLiteParameter P(string name, object value)
        {
            return new SQLiteParameter(name, value ?? DBNull.Value);
        }

        /// <summary>
        /// Adds a statement to a batch; the batch is keyed by SQL text, so each key is made unique.
        /// </summary>
        protected static void Add(Dictionary<string, SQLiteParameter[]> dicSQL, string sql, params SQLiteParameter[] parms)
        {
            dicSQL.Add(sql + " /*" + dicSQL.Count + "*/", parms);
        }

        /// <summary>
        /// An insert (or replace) of the row, its key column given a new value when newKey is set.
        /// </summary>
        private static void AddRow(Dictionary<string, SQLiteParameter[]> dicSQL, string table, DataRow row, IEnumerable<string> columns, string keyColumn = null, string newKey = null)
        {
            // Each column becomes the parameter @p plus its position, so the names stay valid
            // whatever the column is called. For Listening_Info with key CustomerID and newKey G,
            // CustomerID takes @p0 = G and FittingEar takes @p1 from the row.
            List<string> names = columns.ToList();
            SQLiteParameter[] parms = names.Select((c, i) => P("@p" + i, c == keyColumn && newKey != null ? newKey : row[c])).ToArray();
            // INSERT OR REPLACE lets a row that clashes with an existing key overwrite it, which
            // is how copies and imports replace a client already there.
            Add(dicSQL, "INSERT OR REPLACE INTO " + table + " (" + string.Join(", ", names) + ") VALUES (" + string.Join(", ", parms.Select(p => p.ParameterName)) + ")", parms);
        }

        private static IEnumerable<string> Columns(DataTable table)
        {
            // Column names in the DataTable's order, so AddRow sees every column the query
            // returned.
            return table.Columns.Cast<DataColumn>().Select(c => c.ColumnName);
        }

        /// <summary>
        /// The IDs of a list such as 'a','b''c' (quoted, quotes doubled, comma separated).
        /// </summary>
        protected static List<string> SplitIDList(string IDList)
        {
            // The parser walks the string once: id is null between quotes and collects characters
            // inside them.
            List<string> ids = new List<string>();
            StringBuilder id = null;
            for (int i = 0; i < IDList.Length; i++)
            {
                char c = IDList[i];
                if (id == null)
                {
                    // Commas, spaces and any other character outside quotes are skipped, so only
                    // quoted text counts.
                    if (c == '\'')
                    {
                        id = new StringBuilder();
                    }
                }
                else if (c == '\'' && i + 1 < IDList.Length && IDList[i + 1] == '\'')
                {
                    id.Append(c);
                    i++;
                }
                else if (c == '\'')
                {
                    // A single quote closes the ID. Tracing 'a','b''c' gives ["a", "b'c"]; an ID
                    // with no closing quote is dropped, and an empty string gives an empty list.
                    ids.Add(id.ToString());
                    id = null;
                }
                else
                {
                    id.Append(c);
                }
            }
            return ids;
        }

        private static string InList(List<string> ids, out SQLiteParameter[] parms)
        {
            // Each ID gets its own parameter, so for two IDs the text is "(@id0, @id1)" and no ID
            // is ever placed in the SQL itself.
            parms = ids.Select((id, i) => P("@id" + i, id)).ToArray();
            return "(" + string.Join(", ", parms.Select(p => p.ParameterName)) + ")";
        }

        private static string Now()
        {
            // This text format sorts in time order, which GetCustomer_Info's ORDER BY CreateTime
            // relies on; the time is local.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
        #endregion

        #region Clients
        public bool InsertCustomer_Info(Customer_Info info)
        {
            // Time and CreateTime are both set from one reading, so a new client starts with equal
            // values.
            string now = Now();
            // A client with no ID is given a new GUID; a given ID is kept as it is.
            return SQLHelp.ExecuteNonQuery("INSERT INTO Customer_Info (ID, Name, Gender, Birthday, Phone, Cantact, Address, Notes, Time, CreateTime) VALUES (@ID, @Name, @Gender, @Birthday, @Phone, @Cantact, @Address, @Notes, @Time, @CreateTime)",
                new[] { P("@ID", string.IsNullOrEmpty(info.ID) ? Guid.NewGuid().ToString() : info.ID), P("@Name", info.Name), P("@Gender", info.Gender), P("@Birthday", info.Birthday), P("@Phone", info.Phone), P("@Cantact", info.Cantact), P("@Address", info.Address), P("@Notes", info.Notes), P("@Time", now), P("@CreateTime", now) });
        }

        public bool UpdateCustomer_Info(Customer_Info info)
        {
            // Only Time is refreshed, so CreateTime and with it the list order of GetCustomer_Info
            // stay fixed.
            return SQLHelp.ExecuteNonQuery("UPDATE Customer_Info SET Name = @Name, Gender = @Gender, Birthday = @Birthday, Phone = @Phone, Cantact = @Cantact, Address = @Address, Notes = @Notes, Time = @Time WHERE ID = @ID",
                new[] { P("@ID", info.ID), P("@Name", info.Name), P("@Gender", info.Gender), P("@Birthday", info.Birthday), P("@Phone", info.Phone), P("@Cantact", info.Cantact), P("@Address", info.Address), P("@Notes", info.Notes), P("@Time", Now()) });
        }

        /// <summary>
        /// Deletes the clients of the ID list and all their data.
        /// </summary>
        public bool DeleteCustomer_Info(string IDList)
        {
            List<string> ids = SplitIDList(IDList);
            Dictionary<string, SQLiteParameter[]> dicSQL = new Dictionary<string, SQLiteParameter[]>();
            // One DELETE per table in ClientTables, each matching that table's client column
            // against the whole ID list.
            for (int t = 0; t < ClientTables.GetLength(0); t++)
            {
                SQLiteParameter[] parms;
                // A fresh parameter array is built for each statement, so no parameter object is
                // shared between the seven statements.
                string inList = InList(ids, out parms);
                Add(dicSQL, "DELETE FROM " + ClientTables[t, 0] + " WHERE " + ClientTables[t, 1] + " IN " + inList, parms);
            }
            return SQLHelp.ExecuteUpdNonQuery(dicSQL);
        }

        /// <summary>
        /// Copies each client that has an ID, with all its data, under a new ID.
        /// </summary>
        public bool CopyCustomer_Info(List<Customer_Info> infoList)
        {
            Dictionary<string, SQLiteParameter[]> dicSQL = new Dictionary<string, SQLiteParameter[]>();
            // A client without an ID is skipped, and each remaining client gets a new GUID shared
            // by all its copied rows.
            foreach (Customer_Info info in infoList.Where(i => !string.IsNullOrEmpty(i.ID)))
            {
                string newID = Guid.NewGuid().ToString();
                for (int t = 0; t < ClientTables.GetLength(0); t++)
                {
                    // The rows are read at once, while the inserts are only collected and run
                    // together at the end.
                    DataTable rows = SQLHelp.ExecuteQueryParas("SELECT * FROM " + ClientTables[t, 0] + " WHERE " + ClientTables[t, 1] + " = @ID", new[] { P("@ID", info.ID) });
                    foreach (DataRow row in rows.Rows)
                    {
                        // Index 0 of ClientTables is Customer_Info; the copy gets the current time
                        // as both its creation and change time.
                        if (t == 0)
                        {
                            row["CreateTime"] = row["Time"] = Now();
                        }
                        // The client column, ID in Customer_Info and CustomerID elsewhere, takes
                        // the new GUID, so the copy sits beside the original. Changing the DataRow
                        // above touches only the in-memory table, not the source row.
                        AddRow(dicSQL, ClientTables[t, 0], row, Columns(rows), ClientTables[t, 1], newID);
                    }
                }
            }
            // With nothing to copy the batch is empty and false is returned without calling
            // SQLHelp.
            return dicSQL.Count > 0 && SQLHelp.ExecuteNonQuery(dicSQL);
        }

        private static string CustomerFilter(SelectParm parm, out List<SQLiteParameter> parms)
        {
            // A null keyword counts as empty, and an empty keyword or client ID turns its
            // condition off in the WHERE text below.
            string keyWord = parm.KeyWord ?? string.Empty;
            // @Like wraps the keyword in %, so it matches anywhere in Name or Phone: "13" finds
            // "0135".
            parms = new List<SQLiteParameter> { P("@CustomerID", parm.CustomerID ?? string.Empty), P("@KeyWord", keyWord), P("@Like", "%" + keyWord + "%") };
            return " WHERE (@CustomerID = '' OR ID = @CustomerID) AND (@KeyWord = '' OR Name LIKE @Like OR Phone LIKE @Like)";
        }

        /// <summary>
        /// The clients that match the filter, newest first, one page at a time.
        /// </summary>
        public DataTable GetCustomer_Info(SelectParm parm)
        {
            List<SQLiteParameter> parms;
            string where = CustomerFilter(parm, out parms);
            // In SQLite a LIMIT of -1 means no limit, so a PageSize of 0 or less returns every
            // match.
            parms.Add(P("@Limit", parm.PageSize > 0 ? parm.PageSize : -1));
            // Pages count from 1, and a PageIndex below 1 is read as 1: PageSize 20 with PageIndex
            // 3 skips 40 rows.
            parms.Add(P("@Offset", parm.PageSize > 0 ? (Math.Max(parm.PageIndex, 1) - 1) * parm.PageSize : 0));
            // rowid breaks ties between clients made in the same second, so the paging order is
            // stable.
            return SQLHelp.ExecuteQueryParas("SELECT * FROM Customer_Info" + where + " ORDER BY CreateTime DESC, rowid DESC LIMIT @Limit OFFSET @Offset", parms.ToArray());
        }

        public int GetCustomer_InfoCount(SelectParm parm)
        {
            List<SQLiteParameter> parms;
            string where = CustomerFilter(parm, out parms);
            // Uses the same filter without paging, so the count covers every page.
            return Convert.ToInt32(SQLHelp.ExecuteScalar("SELECT COUNT(*) FROM Customer_Info" + where, parms.ToArray()));
        }
        #endregion

        #region Audiogram
        public DataTable GetListening_Info(string customerID)
        {
            return SQLHelp.ExecuteQueryParas("SELECT * FROM Listening_Info WHERE CustomerID = @CustomerID", new[] { P("@CustomerID", customerID) });
        }

        /// <summary>
        /// The audiogram curves of a client; all of them when columnType is empty.
        /// </summary>
        public DataTable GetListeningArray_Info(string customerID, string columnType)
        {
            return CurveRows("ListeningArray_Info", customerID, columnType);
        }

        /// <summary>
        /// Replaces the client's audiogram: the curves given are stored, the others dropped.
        /// </summary>
        public bool UpdateListening_Info(Listening_Info info)
        {
            Dictionary<string, SQLiteParameter[]> dicSQL = new Dictionary<string, SQLiteParameter[]>();
            // A missing part is replaced by an empty object, so its curves come out null and are
            // skipped below.
            HearingData hearing = info.HearingData ?? new HearingData();
            Audiometry audiometry = info.Audiometry ?? new Audiometry();
            // The audiogram row is written or replaced first; the DELETE then drops every stored
            // curve of the client, so only the curves added after it remain.
            Add(dicSQL, "INSERT OR REPLACE INTO Listening_Info (CustomerID, FittingEar) VALUES (@CustomerID, @FittingEar)", P("@CustomerID", info.CustomerID), P("@FittingEar", hearing.FittingEar));
            Add(dicSQL, "DELETE FROM ListeningArray_Info WHERE CustomerID = @CustomerID", P("@CustomerID", info.CustomerID));
            Dictionary<string, int?[]> curves = new Dictionary<string, int?[]>
            {
                { "HearingAir_L", hearing.HearingAir_L }, { "HearingAir_R", hearing.HearingAir_R },
                { "HearingBone_L", hearing.HearingBone_L }, { "HearingBone_R", hearing.HearingBone_R },
                { "MaskAir_L", Nullable(hearing.MaskAir_L) }, { "MaskAir_R", Nullable(hearing.MaskAir_R) },
                { "MaskBone_L", Nullable(hearing.MaskBone_L) }, { "MaskBone_R", Nullable(hearing.MaskBone_R) },
                { "Audiometry_L", audiometry.Audiometry_L }, { "Audiometry_R", audiometry.Audiometry_R }
            };
            // A null curve is left out, so after the DELETE it is no longer stored at all.
            foreach (KeyValuePair<string, int?[]> curve in curves.Where(c => c.Value != null))
            {
                AddCurve(dicSQL, "ListeningArray_Info", info.CustomerID, curve.Key, curve.Value);
            }
            return SQLHelp.ExecuteUpdNonQuery(dicSQL);
        }

        private static int?[] Nullable(int[] values)
        {
            // Keeps the values and their order; a null array stays null so the caller can skip it.
            return values == null ? null : values.Select(v => (int?)v).ToArray();
        }

        private static DataTable CurveRows(string table, string customerID, string columnType)
        {
            // The table name comes only from this class's constants; an empty columnType disables
            // the type condition and returns every curve.
            return SQLHelp.ExecuteQueryParas("SELECT * FROM " + table + " WHERE CustomerID = @CustomerID AND (@Type = '' OR columnType = @Type)",
                new[] { P("@CustomerID", customerID), P("@Type", columnType ?? string.Empty) });
        }

        private static void AddCurve(Dictionary<string, SQLiteParameter[]> dicSQL, string table, string customerID, string columnType, int?[] values)
        {
            List<SQLiteParameter> parms = new List<SQLiteParameter> { P("@CustomerID", customerID), P("@columnType", columnType) };
            // The eight points are filled from the start of the array: six values leave ArraySeven
            // and ArrayEight NULL, and values past the eighth are ignored.
            parms.AddRange(ArrayColumns.Select((c, i) => P("@" + c, i < values.Length ? values[i] : null)));
            // Column names double as parameter names, so the VALUES list reads "@ArrayOne,
            // @ArrayTwo, …" in the same order as the columns.
            Add(dicSQL, "INSERT OR REPLACE INTO " + table + " (CustomerID, columnType, " + string.Join(", ", ArrayColumns) + ") VALUES (@CustomerID, @columnType, @" + string.Join(", @", ArrayColumns) + ")", parms.ToArray());
        }
        #endregion

        #region Fitting
        public DataTable GetPersonalize_Info(string customerID)
        {
            return SQLHelp.ExecuteQueryParas("SELECT * FROM Personalize_Info WHERE CustomerID = @CustomerID", new[] { P("@CustomerID", customerID) });
        }

        public DataTable GetPersonalizeArray_Info(string customerID, string columnType)
        {
            return CurveRows("PersonalizeArray_Info", customerID, columnType);
        }

        /// <summary>
        /// The memories of a client's fitting in order; only the one of modeIndex when it is set.
        /// </summary>
        public DataTable GetPersonalizeMode_Info(string customerID, string modeIndex)
        {
            return SQLHelp.ExecuteQueryParas("SELECT * FROM PersonalizeMode_Info WHERE CustomerID = @CustomerID AND (@Mode = '' OR ModeIndex = @Mode) ORDER BY ModeIndex",
                new[] { P("@CustomerID", customerID), P("@Mode", modeIndex ?? string.Empty) });
        }

        public DataTable GetFeedBackArray_Info(string customerID, string columnType)
        {
            // Only memory 0 is read here; GetFeedBackMemory_Info of the derived class returns
            // every memory.
            return SQLHelp.ExecuteQueryParas("SELECT * FROM FeedBackArray_Info WHERE CustomerID = @CustomerID AND Memory = 0 AND (@Type = '' OR ColumnType = @Type)",
                new[] { P("@CustomerID", customerID), P("@Type", columnType ?? string.Empty) });
        }

        /// <summary>
        /// Makes the client's empty feedback rows, one an ear.
        /// </summary>
        public bool InsertFeedBack_Info(string customerID)
        {
            // OR IGNORE keeps any row the client already has, so calling this twice does not fail
            // or reset data.
            return SQLHelp.ExecuteUpdNonQuery(new Dictionary<string, SQLiteParameter[]>
            {
                { "INSERT OR IGNORE INTO FeedBackArray_Info (CustomerID, ColumnType) VALUES (@CustomerID, 'L')", new[] { P("@CustomerID", customerID) } },
                { "INSERT OR IGNORE INTO FeedBackArray_Info (CustomerID, ColumnType) VALUES (@CustomerID, 'R')", new[] { P("@CustomerID", customerID) } }
            });
        }

        /// <summary>
        /// Stores a measured feedback path of one ear (L or R) in one memory.
        /// </summary>
        public bool UpdateFeedBack_Info(string customerID, string columnType, int memory, double[] values)
        {
            List<SQLiteParameter> parms = new List<SQLiteParameter> { P("@CustomerID", customerID), P("@ColumnType", columnType), P("@Memory", memory) };
            // The column count follows the array: three values give Array_1 to Array_3, and the
            // other Array columns of the row are not named.
            parms.AddRange(values.Select((v, i) => P("@Array_" + (i + 1), v)));
            string columns = string.Join(", ", Enumerable.Range(1, values.Length).Select(i => "Array_" + i));
            // The VALUES list is built from the column list by putting @ before each name:
            // "Array_1, Array_2" becomes "@Array_1, @Array_2".
            return SQLHelp.ExecuteNonQuery("INSERT OR REPLACE INTO FeedBackArray_Info (CustomerID, ColumnType, Memory, " + columns + ") VALUES (@CustomerID, @ColumnType, @Memory, @" + columns.Replace(", ", ", @") + ")", parms.ToArray());
        }

        /// <summary>
        /// The fitting values stored in the Personalize_Info row; the new service stores more.
        /// </summary>
        protected virtual Dictionary<string, object> GlobalColumns(Personalize_Info info)
        {
            // Keys are column names and also become parameter names; Experienced and Formula are
            // stored under the columns Experience_Level and Prescription_Formula.
            FittingGlobal global = info.FittingGlobal ?? new FittingGlobal();
            return new Dictionary<string, object>
            {
                { "SpecialFlag_L", global.SpecialFlag_L }, { "SpecialFlag_R", global.SpecialFlag_R },
                { "SceneAI_L", global.SceneAI_L }, { "SceneAI_R", global.SceneAI_R },
                { "Experience_Level", global.Experienced }, { "Prescription_Formula", global.Formula }
            };
        }

        /// <summary>
        /// Stores a client's fitting: its values, curves and memories. The client must have a
        /// fitting row (GetProduct or InitProductData make it).
        /// </summary>
        public bool UpdatePersonalize_Info(Personalize_Info info)
        {
            // Without an existing row nothing is written and false is returned, since the UPDATE
            // would change no row.
            if (GetPersonalize_Info(info.CustomerID).Rows.Count == 0)
            {
                return false;
            }
            Dictionary<string, object> columns = GlobalColumns(info);
            Dictionary<string, SQLiteParameter[]> dicSQL = new Dictionary<string, SQLiteParameter[]>();
            List<SQLiteParameter> parms = columns.Select(c => P("@" + c.Key, c.Value)).ToList();
            parms.Add(P("@CustomerID", info.CustomerID));
            // For the base columns this gives "SpecialFlag_L = @SpecialFlag_L, …" with one
            // parameter per key, whichever columns an override adds.
            Add(dicSQL, "UPDATE Personalize_Info SET " + string.Join(", ", columns.Keys.Select(c => c + " = @" + c)) + " WHERE CustomerID = @CustomerID", parms.ToArray());
            AddCurvesAndModes(dicSQL, info);
            return SQLHelp.ExecuteUpdNonQuery(dicSQL);
        }

        /// <summary>
        /// Gives the client the product's default fitting, unless the client is already fitted
        /// with that product.
        /// </summary>
        public bool InitProductData(Personalize_Info info)
        {
            DataTable stored = GetPersonalize_Info(info.CustomerID);
            // Only the first stored row is compared. A NULL column reads as an empty string, which
            // matches a null TryOutUID, so an unchanged product and demo leave the fitting
            // untouched.
            if (stored.Rows.Count > 0 && stored.Rows[0]["ProductID"].ToString() == info.ProductID && stored.Rows[0]["TryOutUID"].ToString() == (info.TryOutUID ?? string.Empty))
            {
                return true;
            }
            Dictionary<string, object> columns = GlobalColumns(info);
            // The key columns are added to the same dictionary, so the INSERT names every fitting
            // column and writes the whole row.
            columns["CustomerID"] = info.CustomerID;
            columns["ProductID"] = info.ProductID;
            Dictionary<string, SQLiteParameter[]> dicSQL = new Dictionary<string, SQLiteParameter[]>();
            // OR REPLACE overwrites a row the client already has, which moves the client to the
            // new product's defaults.
            Add(dicSQL, "INSERT OR REPLACE INTO Personalize_Info (" + string.Join(", ", columns.Keys) + ") VALUES (@" + string.Join(", @", columns.Keys) + ")", columns.Select(c => P("@" + c.Key, c.Value)).ToArray());
            AddCurvesAndModes(dicSQL, info);
            return SQLHelp.ExecuteUpdNonQuery(dicSQL);
        }

        private static void AddCurvesAndModes(Dictionary<string, SQLiteParameter[]> dicSQL, Personalize_Info info)
        {
            // The curves are written with OR REPLACE and nothing is deleted first, so a stored
            // curve whose value here is null stays as it was.
            FittingGlobal global = info.FittingGlobal ?? new FittingGlobal();
            Dictionary<string, int[]> curves = new Dictionary<string, int[]>
            {
                { "GLow_L", global.GLow_L }, { "GLow_R", global.GLow_R }, { "GMid_L", global.GMid_L }, { "GMid_R", global.GMid_R },
                { "GHigh_L", global.GHigh_L }, { "GHigh_R", global.GHigh_R }, { "MPO_L", global.MPO_L }, { "MPO_R", global.MPO_R }
            };
            foreach (KeyValuePair<string, int[]> curve in curves.Where(c => c.Value != null))
            {
                AddCurve(dicSQL, "PersonalizeArray_Info", info.CustomerID, curve.Key, Nullable(curve.Value));
            }
            // With no memory list the stored memories are kept; with a list, even an empty one,
            // they are all replaced.
            if (info.FittingMode == null)
            {
                return;
            }
            // All of the client's memories are dropped first, then each one is inserted with its
            // list position as ModeIndex, starting at 0.
            Add(dicSQL, "DELETE FROM PersonalizeMode_Info WHERE CustomerID = @CustomerID", P("@CustomerID", info.CustomerID));
            for (int i = 0; i < info.FittingMode.Count; i++)
            {
                // Each public property of FittingMode is a column of the same name, so a property
                // added to the class must also exist in the table.
                List<SQLiteParameter> parms = typeof(FittingMode).GetProperties().Select(p => P("@" + p.Name, p.GetValue(info.FittingMode[i]))).ToList();
                // The names are taken from the same parameter list, so columns and values stay in
                // the same order whatever order the properties come in.
                string names = string.Join(", ", parms.Select(p => p.ParameterName.Substring(1)));
                parms.Add(P("@CustomerID", info.CustomerID));
                parms.Add(P("@ModeIndex", i));
                Add(dicSQL, "INSERT INTO PersonalizeMode_Info (CustomerID, ModeIndex, " + names + ") VALUES (@CustomerID, @ModeIndex, @" + names.Replace(", ", ", @") + ")", parms.ToArray());
            }
        }
        #endregion

        #region Files
        public DataTable GetExportData(string IDList)
        {
            SQLiteParameter[] parms;
            // The clients whose IDs appear in the quoted ID list.
            string inList = InList(SplitIDList(IDList), out parms);
            return SQLHelp.ExecuteQueryParas("SELECT * FROM Customer_Info WHERE ID IN " + inList, parms);
        }

        /// <summary>
        /// The clients of a client file.
        /// </summary>
        public DataTable GetImportData(string filePath)
        {
            // The query runs against the file at filePath rather than the service database.
            return SQLHelp.ExecuteQuery("SELECT * FROM Customer_Info", filePath);
        }

        /// <summary>
        /// Copies the clients of the table, with all their data, from the file into the database
        /// (isImport) or from the database into the file; a client already there is replaced.
        /// </summary>
        public bool Import(DataTable dtCustomer, bool isImport, string filePath)
        {
            // The client IDs to copy; every table below keeps only the rows whose client column is
            // in this set.
            HashSet<string> ids = new HashSet<string>(dtCustomer.Rows.Cast<DataRow>().Select(r => r["ID"].ToString()));
            Dictionary<string, SQLiteParameter[]> dicSQL = new Dictionary<string, SQLiteParameter[]>();
            for (int t = 0; t < ClientTables.GetLength(0); t++)
            {
                // Each table is read in full from the source side and filtered in memory, rather
                // than queried per client.
                DataTable rows = isImport ? SQLHelp.ExecuteQuery("SELECT * FROM " + ClientTables[t, 0], filePath) : SQLHelp.ExecuteQuery("SELECT * FROM " + ClientTables[t, 0]);
                foreach (DataRow row in rows.Rows.Cast<DataRow>().Where(r => ids.Contains(r[ClientTables[t, 1]].ToString())))
                {
                    // Rows keep their own IDs, unlike CopyCustomer_Info, so a client already at
                    // the target is replaced.
                    AddRow(dicSQL, ClientTables[t, 0], row, Columns(rows));
                }
            }
            // The batch is written to the side the rows were not read from: the database on
            // import, the file on export.
            return isImport ? SQLHelp.ExecuteNonQuery(dicSQL) : SQLHelp.ExecuteNonQuery(dicSQL, filePath);
        }

        /// <summary>
        /// Imports the clients of an old-format file: its client rows only, in the columns both
        /// formats have.
        /// </summary>
        public bool ImportOld(DataTable dtCustomer)
        {
            // Columns the old table lacks are left out of the INSERT, so those columns take the
            // schema's defaults.
            List<string> columns = CustomerColumns.Where(c => dtCustomer.Columns.Contains(c)).ToList();
            Dictionary<string, SQLiteParameter[]> dicSQL = new Dictionary<string, SQLiteParameter[]>();
            foreach (DataRow row in dtCustomer.Rows)
            {
                // Only the client rows are copied; an old file's client already in the database is
                // replaced by its ID.
                AddRow(dicSQL, "Customer_Info", row, columns);
            }
            return SQLHelp.ExecuteNonQuery(dicSQL);
        }
        #endregion
    }
}
