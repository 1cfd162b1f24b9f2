using GalnoZo.Entity;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace GalnoZo.DAL
{
    /// <summary>
    /// Data access of the new service: a fitting also keeps the product a demo stands for
    /// (TryOutUID) and the device's volume control, sound volume and usage statistics settings.
    /// </summary>
    public class DALNewUtlity : DALUtlity
    {
        protected override Dictionary<string, object> GlobalColumns(Personalize_Info info)
        {
            Dictionary<string, object> columns = base.GlobalColumns(info);
            FittingGlobal global = info.FittingGlobal ?? new FittingGlobal();
            columns["TryOutUID"] = info.TryOutUID ?? string.Empty;
            columns["Volume_Control"] = global.Volume_Control;
            columns["Sound_Volume"] = global.Sound_Volume;
            columns["Usage_Statistics"] = global.Usage_Statistics;
            return columns;
        }

        /// <summary>
        /// The client's fitting row; only for the product when productID is set.
        /// </summary>
        public DataTable GetPersonalize_Info(string customerID, string productID)
        {
            return SQLHelp.ExecuteQueryParas("SELECT * FROM Personalize_Info WHERE CustomerID = @CustomerID AND (@ProductID = '' OR ProductID = @ProductID)",
                new[] { P("@CustomerID", customerID), P("@ProductID", productID ?? string.Empty) });
        }

        /// <summary>
        /// Makes the client's fitting row, with no fitting yet.
        /// </summary>
        public bool InsertPersonalize_Info(string customerID, string productID)
        {
            return SQLHelp.ExecuteNonQuery("INSERT OR IGNORE INTO Personalize_Info (CustomerID, ProductID) VALUES (@CustomerID, @ProductID)",
                new[] { P("@CustomerID", customerID), P("@ProductID", productID ?? string.Empty) });
        }

        /// <summary>
        /// Moves the client's fitting to another product, keeping the fitting.
        /// </summary>
        public bool UpdateProduct(Personalize_Info info)
        {
            return SQLHelp.ExecuteNonQuery("UPDATE Personalize_Info SET ProductID = @ProductID, TryOutUID = @TryOutUID WHERE CustomerID = @CustomerID",
                new[] { P("@CustomerID", info.CustomerID), P("@ProductID", info.ProductID), P("@TryOutUID", info.TryOutUID ?? string.Empty) });
        }

        /// <summary>
        /// Every feedback path measured for the client, by ear and memory.
        /// </summary>
        public DataTable GetFeedBackMemory_Info(string customerID)
        {
            return SQLHelp.ExecuteQueryParas("SELECT * FROM FeedBackArray_Info WHERE CustomerID = @CustomerID ORDER BY ColumnType, Memory", new[] { P("@CustomerID", customerID) });
        }
    }
}
