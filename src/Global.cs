/*
 * Holds process-wide static state. It builds database paths and SQLite connection strings from the
 * application base folder and keeps the current settings and taxpayer sequence. It also keeps the
 * date ranges loaded by GetTimes, plus the upload counters and running flag that SaveWithoutUI
 * checks before an automatic start. Callers set and read these fields directly.
 */
using System;
using System.Windows;
using veltelix.DbHelper;
using veltelix.Model;
namespace veltelix
{
    public class Global
    {
        /// <summary>
        /// The format relies on ApplicationBase ending in a separator, so C:\App\ gives
        /// C:\App\DataBase\veltelix_bak.db.
        /// </summary>
        public static string BackupDatabasePath = string.Format("{0}DataBase\\veltelix_bak.db", AppDomain.CurrentDomain.SetupInformation.ApplicationBase);

        public static string DatabasePath = string.Format("{0}DataBase\\veltelix.db", AppDomain.CurrentDomain.SetupInformation.ApplicationBase);
    
        /// <summary>
        /// Points at the same file as DatabasePath, written in the Data Source/Version form that
        /// SQLite connection strings use.
        /// </summary>
        public static string ConString = string.Format("Data Source={0}DataBase\\veltelix.db;Version=3;", AppDomain.CurrentDomain.SetupInformation.ApplicationBase);


        public static string KprjConString = string.Format("Data Source={0}DataBase\\kprj.db;Version=3;", AppDomain.CurrentDomain.SetupInformation.ApplicationBase);
        
        public static string UkeykprjConString = string.Format("Data Source={0}DataBase\\ukeykprj.db;Version=3;", AppDomain.CurrentDomain.SetupInformation.ApplicationBase);


        /// <summary>
        /// Stays null until ReadSPWithoutUI creates it on finding none.
        /// </summary>
        public static SettingModel SettingModel;
        
        public static string WebserviceUrl = "";

        public static DateTime BeginDt;
        public static DateTime EndDt;

        public static DateTime ZfBeginDt;
        public static DateTime ZfEndDt;


        public static bool IsRunning = false;

        /// <summary>
        /// 测试临时文件名
        /// </summary>
        public static string TempDbName = "kprj.db";
        /// <summary>
        /// 测试临时文件名-skp
        /// </summary>
        public static string SkpTempDbName = "skpkprj.db";
        /// <summary>
        /// 测试临时文件名-UKEY
        /// </summary>
        public static string UkeyTempDbName = "ukeykprj.db";

        /// <summary>
        /// 测试临时文件路径
        /// </summary>
        public static string TempDbPath = "DataBase";

        /// <summary>
        /// 纳税人识别号
        /// </summary>
        public static string TaxpayerSeq = "";

        public static int CurrentType = 0;

        /// <summary>
        /// SaveWithoutUI starts automatic upload only while this equals DoneUploadCount and
        /// IsRunning is false.
        /// </summary>
        public static int NeedUploadCount = 0;

        public static int DoneUploadCount = 0;

        public static bool Collectnow = false;
        public static Msg Msg;

     
        /// <summary>
        /// 查找当前可操作的报税月份
        /// </summary>
        /// <param name="taxpayerinfo"></param>
        public static void GetTimes(Taxpayerinfo taxpayerinfo)
        {
            try
            {
                if (taxpayerinfo != null)
                {
                    // Indexes 0 to 3 are read, so a shorter array throws and is caught below.
                    // Start dates fall back to now on a bad value, but end dates do not. A failed
                    // TryParse leaves an end date at DateTime.MinValue, so an empty s[1] gives an
                    // EndDt of MinValue.
                    string[] s = SqliteHelper.Instance.GetFpkjTime(taxpayerinfo);
                    if (!DateTime.TryParse(s[0], out BeginDt))
                    {
                        BeginDt = DateTime.Now;
                    }
                    DateTime.TryParse(s[1], out EndDt);
                    if (!DateTime.TryParse(s[2], out ZfBeginDt))
                    {
                        ZfBeginDt = DateTime.Now;
                    }
                    DateTime.TryParse(s[3], out ZfEndDt);
                }
                else
                {
                    // With no taxpayer only BeginDt is reset, and the other three keep whatever an
                    // earlier call stored.
                    BeginDt = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("GetTimes出错:", ex);
            }
        }

        internal static bool GetInternetStatus()
        {
            int flags = 0;
            // Returns the Win32 InternetGetConnectedState result and discards the flags it fills
            // in.
            return NativeMethods.InternetGetConnectedState(ref flags, 0);   
        }
    }
}
