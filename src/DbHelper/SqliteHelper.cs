/*
 * Keeps the local SQLite store for system parameters, taxpayer records and per-taxpayer upload
 * time marks. The single instance is built lazily on first access to Instance: its constructor
 * creates the database folder and runs the schema script, so the tables exist before any read or
 * write. The instance methods build parameterized SQL and go through Execute or Query, each of
 * which opens its own connection from Global.ConString and disposes it when done, so no connection
 * is shared between calls. Null values are stored as empty text and NULL columns read back as "",
 * so callers see "" rather than null. Write methods report true when at least one row was
 * affected.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using veltelix.Model;

namespace veltelix.DbHelper
{
    /// <summary>
    /// 本地数据库 DataBase\veltelix.db(Global.ConString):系统参数、纳税人、已上传发票的时间标记
    /// </summary>
    public class SqliteHelper
    {
        /// <summary>
        /// 首次使用时建库
        /// </summary>
        private const string Schema =
            "CREATE TABLE IF NOT EXISTS syspara (Key TEXT PRIMARY KEY, Value TEXT);" +
            "INSERT OR IGNORE INTO syspara (Key, Value) VALUES ('WebServiceUrl', '');" +
            "CREATE TABLE IF NOT EXISTS taxpayerinfo (TaxpayerCode TEXT PRIMARY KEY, TaxpayerSeq TEXT, TaxpayerName TEXT, TaxpayerAlias TEXT, TaxDeviceNo TEXT, UpdateDate TEXT);" +
            "CREATE TABLE IF NOT EXISTS marktime (TaxpayerCode TEXT PRIMARY KEY, BeginTime TEXT, EndTime TEXT, ZfBeginTime TEXT, ZfEndTime TEXT);";

        /// <summary>
        /// The column order here matches the indexes ReadTaxpayer reads (0 TaxpayerCode through 5
        /// UpdateDate), so changing one means changing the other.
        /// </summary>
        private const string TaxpayerColumns = "SELECT TaxpayerCode, TaxpayerSeq, TaxpayerName, TaxpayerAlias, TaxDeviceNo, UpdateDate FROM taxpayerinfo";

        /// <summary>
        /// 首次使用时才建库,在 IDC 还原 DataBase\veltelix.db 之后
        /// </summary>
        private static readonly Lazy<SqliteHelper> instance = new Lazy<SqliteHelper>(() => new SqliteHelper());
        /// <summary>
        /// Lazy uses its default thread-safe mode, so the constructor runs once even when several
        /// threads touch Instance first; if the constructor throws, Lazy keeps that exception and
        /// rethrows it on every later access.
        /// </summary>
        public static SqliteHelper Instance => instance.Value;

        private SqliteHelper()
        {
            // SQLite does not create missing folders, so without this the first open fails on a
            // machine where the folder is absent; CreateDirectory does nothing when the folder
            // already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(LocalPath(Global.DatabasePath)));
            // The script is safe to run on every start: IF NOT EXISTS and INSERT OR IGNORE leave
            // existing tables and rows alone, and a fresh database gets a WebServiceUrl row with
            // an empty value.
            Execute(Schema);
        }

        /// <summary>
        /// SQLite 是原生库,不经过 Mono 的路径映射:连接字符串中的 \ 换成本机的分隔符(Windows 上不变)
        /// </summary>
        private static string LocalPath(string path)
        {
            // Every backslash in the whole string is replaced, so "Data
            // Source=DataBase\veltelix.db" becomes "Data Source=DataBase/veltelix.db" where the
            // separator is '/', and stays as it is on Windows.
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The connection comes back already open and belongs to the caller, who must dispose it;
        /// CollectDataMethods also uses this to open other databases.
        /// </summary>
        public static SQLiteConnection OpenConnection(string conString)
        {
            SQLiteConnection connection = new SQLiteConnection(LocalPath(conString));
            connection.Open();
            return connection;
        }

        public List<Syspara> GetSyspara()
        {
            // There is no ORDER BY, so the rows come back in no guaranteed order.
            return Query("SELECT Key, Value FROM syspara", r => new Syspara { Key = Text(r, 0), Value = Text(r, 1) });
        }

        public bool UpdateSyspara(Syspara p)
        {
            // INSERT OR REPLACE works as an upsert on the primary key Key, and a replaced row also
            // counts as affected, so the result is true for both new and existing keys.
            return Execute("INSERT OR REPLACE INTO syspara (Key, Value) VALUES (@key, @value)", Param("@key", p.Key), Param("@value", p.Value)) > 0;
        }

        public Taxpayerinfo GetTaxpayerInfoModel()
        {
            // With no ORDER BY, which row comes back is not defined when several taxpayers are
            // stored; the result is null when the table is empty.
            return Query(TaxpayerColumns + " LIMIT 1", ReadTaxpayer).FirstOrDefault();
        }

        public Taxpayerinfo GetTaxpayerInfoModel(Taxpayerinfo info)
        {
            // The result is null when no row matches. A null TaxpayerCode is bound as "" by Param,
            // so it matches a row whose code is empty.
            return Query(TaxpayerColumns + " WHERE TaxpayerCode = @code", ReadTaxpayer, Param("@code", info.TaxpayerCode)).FirstOrDefault();
        }

        public bool AddTaxpayerInfo(Taxpayerinfo info)
        {
            // A replace deletes the old row and inserts a new one, so all six columns take the
            // values in info, and null values become "".
            return Execute("INSERT OR REPLACE INTO taxpayerinfo (TaxpayerCode, TaxpayerSeq, TaxpayerName, TaxpayerAlias, TaxDeviceNo, UpdateDate) VALUES (@code, @seq, @name, @alias, @device, @date)", TaxpayerParams(info)) > 0;
        }

        public bool UpdateTaxpayerInfo(Taxpayerinfo info)
        {
            // Unlike AddTaxpayerInfo, this never inserts: the result is false when no row has the
            // given TaxpayerCode.
            return Execute("UPDATE taxpayerinfo SET TaxpayerSeq = @seq, TaxpayerName = @name, TaxpayerAlias = @alias, TaxDeviceNo = @device, UpdateDate = @date WHERE TaxpayerCode = @code", TaxpayerParams(info)) > 0;
        }

        /// <summary>
        /// 已上传发票的开票时间起止、作废时间起止;未保存的为空
        /// </summary>
        public string[] GetFpkjTime(Taxpayerinfo info)
        {
            // The values come back in the order BeginTime, EndTime, ZfBeginTime, ZfEndTime.
            // Columns that were never set are NULL and read back as "", so after only
            // AddOrUpdateMarkTime(info, a, b) the result is { a, b, "", "" }. When no row exists,
            // ?? gives four empty strings.
            return Query("SELECT BeginTime, EndTime, ZfBeginTime, ZfEndTime FROM marktime WHERE TaxpayerCode = @code",
                r => new[] { Text(r, 0), Text(r, 1), Text(r, 2), Text(r, 3) }, Param("@code", info.TaxpayerCode)).FirstOrDefault()
                ?? new[] { "", "", "", "" };
        }

        public bool AddOrUpdateMarkTime(Taxpayerinfo info, string beginTime, string endTime)
        {
            // A new code inserts a row whose Zf columns are NULL. An existing code changes only
            // BeginTime and EndTime and keeps the void-time pair. @begin and @end are each used
            // twice, once in VALUES and once in the UPDATE.
            return Execute("INSERT INTO marktime (TaxpayerCode, BeginTime, EndTime) VALUES (@code, @begin, @end) ON CONFLICT(TaxpayerCode) DO UPDATE SET BeginTime = @begin, EndTime = @end",
                Param("@code", info.TaxpayerCode), Param("@begin", beginTime), Param("@end", endTime)) > 0;
        }

        /// <summary>
        /// This mirrors AddOrUpdateMarkTime for the void-time pair: on conflict, BeginTime and
        /// EndTime are left as they are.
        /// </summary>
        public bool AddOrUpdateZfMarkTime(Taxpayerinfo info, string beginTime, string endTime)
        {
            return Execute("INSERT INTO marktime (TaxpayerCode, ZfBeginTime, ZfEndTime) VALUES (@code, @begin, @end) ON CONFLICT(TaxpayerCode) DO UPDATE SET ZfBeginTime = @begin, ZfEndTime = @end",
                Param("@code", info.TaxpayerCode), Param("@begin", beginTime), Param("@end", endTime)) > 0;
        }

        private static Taxpayerinfo ReadTaxpayer(SQLiteDataReader r)
        {
            return new Taxpayerinfo
            {
                TaxpayerCode = Text(r, 0),
                TaxpayerSeq = Text(r, 1),
                TaxpayerName = Text(r, 2),
                TaxpayerAlias = Text(r, 3),
                TaxDeviceNo = Text(r, 4),
                UpdateDate = Text(r, 5)
            };
        }

        private static SQLiteParameter[] TaxpayerParams(Taxpayerinfo info)
        {
            // These names match the placeholders in both the INSERT and the UPDATE statements; the
            // UPDATE uses @code only in its WHERE clause.
            return new[] { Param("@code", info.TaxpayerCode), Param("@seq", info.TaxpayerSeq), Param("@name", info.TaxpayerName),
                Param("@alias", info.TaxpayerAlias), Param("@device", info.TaxDeviceNo), Param("@date", info.UpdateDate) };
        }

        private static SQLiteParameter Param(string name, string value)
        {
            // Null is stored as empty text, not as NULL, and Text also turns NULL into "", so a
            // value always reads back as a string.
            return new SQLiteParameter(name, value ?? "");
        }

        private static string Text(SQLiteDataReader r, int i)
        {
            return r.IsDBNull(i) ? "" : r.GetString(i);
        }

        private int Execute(string sql, params SQLiteParameter[] parameters)
        {
            // Each call opens and disposes its own connection. ExecuteNonQuery returns the number
            // of rows changed, and callers treat more than zero as success.
            using (SQLiteConnection connection = OpenConnection(Global.ConString))
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// All rows are copied into the list before the connection closes, so results stay usable
        /// afterwards. The read delegate is called once per row with the reader on that row and
        /// must not keep the reader.
        /// </summary>
        private List<T> Query<T>(string sql, Func<SQLiteDataReader, T> read, params SQLiteParameter[] parameters)
        {
            List<T> result = new List<T>();
            using (SQLiteConnection connection = OpenConnection(Global.ConString))
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(read(reader));
                    }
                }
            }
            return result;
        }
    }
}
