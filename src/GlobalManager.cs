using System;

using DALMEVIA.DAL;
using System.Data.SQLite;
using System.Windows;
using System.IO;

namespace veltelix
{
    /// <summary>
    /// 单件模式（两种本地保存模式）
    /// </summary>
    public class GlobalManager
    {   
        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// 数据库连接字符串，用于客户端读取本地数据库
        /// </summary>
        private readonly string _connectionClientString;
        /// <summary>
        /// 报表统计查询数据库连接字符串
        /// </summary>
        private readonly string _connectionLog4H5 = string.Format("data source={0};password=<db-password>", Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "DataBase\\log4h5.db"));
        /// <summary>
        /// url是否加密
        /// </summary>
        private readonly bool _isUrlRootEncrypt = true;

        /// <summary>
        /// Picks invoice.db by the base folder's name. Under UpdateApp it uses the parent's
        /// DataBase folder, otherwise the base folder's own. For example, C:\App\UpdateApp\ gives
        /// C:\App\DataBase\invoice.db.
        /// </summary>
        private GlobalManager()
        {
            DirectoryInfo di = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
            if (di.Name == "InvoiceManager")
            {
                this._connectionString = string.Format("data source={0};password=<db-password>",
                  Path.Combine(di.FullName, "DataBase\\invoice.db"));
            }
            else if (di.Name == "UpdateApp")
            {
                this._connectionString = string.Format("data source={0};password=<db-password>",
                   Path.Combine(di.Parent.FullName, "DataBase\\invoice.db"));
            }
            else
            {
                this._connectionString = string.Format("data source={0};password=<db-password>",
                   Path.Combine(di.FullName, "DataBase\\invoice.db"));
            }
        }

        /// <summary>
        /// The argument only selects this overload. It drops the trailing separator, then the last
        /// folder, so C:\App\Client\ gives C:\App\DataBase\invoice.db. A base path with no
        /// directory separator before its last character makes Substring throw.
        /// </summary>
        private GlobalManager(int enumType)
        {
            string appPath = System.AppDomain.CurrentDomain.BaseDirectory;
            string subPath = appPath.Substring(0, appPath.Length - 1);

            this._connectionClientString = string.Format("data source={0};password=<db-password>",
                Path.Combine(subPath.Substring(0, subPath.LastIndexOf(Path.DirectorySeparatorChar)), "DataBase\\invoice.db"));
        }

        /// <summary>
        /// 单件模式的实例
        /// </summary>
        public static readonly GlobalManager instance = new GlobalManager();
        /// <summary>
        /// 单件模式的客户端实例
        /// </summary>
        public static readonly GlobalManager instanceClient = new GlobalManager(1);
        public enum   EnumClient {
            /// <summary>
            /// 本地数据库
            /// </summary>
            Main,
            /// <summary>
            /// 访问本地数据
            /// </summary>
            Client
        }
        /// <summary>
        /// The main string is only set on instance, so on instanceClient it is null.
        /// </summary>
        public IDAL GetLocalDAL()
        {
            return DALFactory.CreateDAL(DBTypeEnum.SQLite, _connectionString);
        }
        /// <summary>
        /// enumType is ignored. Use this overload on instanceClient, because the client string is
        /// the only one that instance sets.
        /// </summary>
        public IDAL GetLocalDAL(int enumType)
        {
            return DALFactory.CreateDAL(DBTypeEnum.SQLite, _connectionClientString);
        }
    }
}
