/*
 * Collects invoices from the tax device's local invoicing database and queues those not yet
 * uploaded. Begin picks the connection string by device type, opens the database without creating
 * it, and makes two passes. Issued invoices whose issue date falls outside Global.BeginDt–EndDt go
 * to FpkjUploadQueue. Voided invoices whose void date falls outside Global.ZfBeginDt–ZfEndDt go to
 * FpkjZfUploadQueue. The first pass does not filter on zfbz, so a voided invoice can land in both
 * queues. Before queuing, each invoice gets its detail and list lines loaded on the same
 * connection, and Global.NeedUploadCount rises by one per invoice.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Reflection;
using veltelix.DbHelper;
using veltelix.Model;
using veltelix.Queue;

namespace veltelix.Methods
{
    /// <summary>
    /// 从税控设备对应的开票数据库采集尚未上传的开具发票与作废发票,放入上传队列
    /// </summary>
    public class CollectDataMethods
    {
        public static readonly CollectDataMethods Instance = new CollectDataMethods();

        private CollectDataMethods() { }

        /// <summary>
        /// 采集:stype 为设备类型(0 金税盘 kprj.db,1 税控盘 skpkprj.db,2 UKey ukeykprj.db)
        /// </summary>
        public void Begin(int stype, string deviceNo, string taxpayerNo)
        {
            // This is set before anything can fail, so it shows the requested type even when the
            // database cannot be opened.
            Global.CurrentType = stype;
            // This default serves type 0 and any value other than 1 or 2.
            string conString = Global.KprjConString;
            if (stype == 1)
            {
                // The path is built from the application base directory plus Global.TempDbPath and
                // Global.SkpTempDbName; OpenConnection later turns the backslash into the local
                // separator.
                conString = string.Format("Data Source={0}{1}\\{2};Version=3;", AppDomain.CurrentDomain.SetupInformation.ApplicationBase, Global.TempDbPath, Global.SkpTempDbName);
            }
            else if (stype == 2)
            {
                conString = Global.UkeykprjConString;
            }
            try
            {
                // FailIfMissing makes opening throw when the file is absent instead of creating an
                // empty database; the catch below logs it and nothing is queued. Appending the
                // option relies on conString ending with ';'.
                using (SQLiteConnection connection = SqliteHelper.OpenConnection(conString + "FailIfMissing=True;"))
                {
                    // 开具发票:开票日期不在已上传的区间内
                    foreach (Fpkj fpkj in Read<Fpkj>(connection, "SELECT * FROM fpkj WHERE skpbh = @a AND xf_nsrsbh = @b ORDER BY kprq", deviceNo, taxpayerNo))
                    {
                        if (Outside(fpkj.kprq, Global.BeginDt, Global.EndDt))
                        {
                            Enqueue(connection, fpkj, FpkjUploadQueue.Instance);
                        }
                    }
                    // 作废发票:作废日期不在已上传的区间内
                    foreach (Fpkj fpkj in Read<Fpkj>(connection, "SELECT * FROM fpkj WHERE skpbh = @a AND xf_nsrsbh = @b AND zfbz = '1' ORDER BY zfrq", deviceNo, taxpayerNo))
                    {
                        if (Outside(fpkj.zfrq, Global.ZfBeginDt, Global.ZfEndDt))
                        {
                            Enqueue(connection, fpkj, FpkjZfUploadQueue.Instance);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure part-way through leaves invoices already queued in their queues and
                // NeedUploadCount already raised.
                LogHelper.ErrorLog("CollectDataMethods.Begin error:" + conString, ex);
            }
        }

        /// <summary>
        /// The bounds count as inside: with begin 10:00 and end 12:00, a time of 09:59 gives true
        /// and 10:00 or 12:00 gives false. A date that does not parse gives false, so such invoices
        /// are skipped without notice.
        /// </summary>
        private static bool Outside(string date, DateTime begin, DateTime end)
        {
            DateTime dt;
            return DateTime.TryParse(date, out dt) && (dt < begin || dt > end);
        }

        private static void Enqueue(SQLiteConnection connection, Fpkj fpkj, FpkjQueue queue)
        {
            // The list lines from fpkjqd use the same Fpkjmx model as the detail lines and are
            // filled by column name in the same way.
            fpkj.FpkjmxItems = Read<Fpkjmx>(connection, "SELECT * FROM fpkjmx WHERE fpdm = @a AND fphm = @b ORDER BY fpmxxh", fpkj.fpdm, fpkj.fphm);
            fpkj.FpkjqdItems = Read<Fpkjmx>(connection, "SELECT * FROM fpkjqd WHERE fpdm = @a AND fphm = @b ORDER BY fpmxxh", fpkj.fpdm, fpkj.fphm);
            // The count rises once per queued invoice, for either queue.
            Global.NeedUploadCount++;
            queue.EnQueue(fpkj);
        }

        /// <summary>
        /// 按列名填充同名字段
        /// </summary>
        private static List<T> Read<T>(SQLiteConnection connection, string sql, string a, string b) where T : new()
        {
            List<T> result = new List<T>();
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                // Every query in this class binds exactly @a and @b, in that order of meaning:
                // device and taxpayer number, or invoice code and number.
                command.Parameters.AddWithValue("@a", a);
                command.Parameters.AddWithValue("@b", b);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        T item = new T();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // GetField finds only a public instance field whose name matches the
                            // column name exactly, case included; columns with no such field are
                            // ignored.
                            FieldInfo field = typeof(T).GetField(reader.GetName(i));
                            if (field != null && !reader.IsDBNull(i))
                            {
                                // Every value is stored as its string form through
                                // Convert.ToString, so numeric columns become text. A NULL column
                                // leaves the field null.
                                field.SetValue(item, Convert.ToString(reader.GetValue(i)));
                            }
                        }
                        result.Add(item);
                    }
                }
            }
            return result;
        }
    }
}
