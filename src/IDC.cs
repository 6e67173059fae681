/*
 * Runs a lazily created singleton that loads settings from the local SQLite parameters and the tax
 * device, then drives two background threads. The collection thread calls the collect method on a
 * timer or on a manual trigger. The upload thread drains the issued-invoice and void-invoice
 * queues in batches of up to 100, posts them, and widens the stored invoice date windows. The two
 * threads coordinate only through Global counters: a new collection round starts only when
 * DoneUploadCount equals NeedUploadCount. The database file is restored from its backup at
 * construction and re-backed up whenever both queues are empty. Static helpers fetch remote
 * settings with a timestamp-and-MD5-signed JSON body.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using log4net;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Timers;
using System.Threading;
using veltelix.DriverHelper;
using veltelix.Model;
using veltelix.Queue;
using System.Text;
using System.Security.Cryptography;

namespace veltelix
{
    public class IDC : IDisposable
    {
        //使用volatile关键字保证当instance初始化为非空时，所有线程都能正确读到instance的值
        private static volatile IDC instance = null;
        //创建锁对象
        private static object lockHelper = new object();

        //开启线程的锁，防止线程重复启动
        private static object lockStartThread = new object();
        /// <summary>
        /// 采集线程
        /// </summary>
        private Thread thdCollect = null;
        /// <summary>
        /// 数据上传线程
        /// </summary>
        private Thread thdUpload = null;


        /// <summary>
        /// 用于测试:数据上传总成功数
        /// </summary>
        private static int testCount = 0;
        private static int diffCount = 0;//差异数

        /// <summary>
        /// 自动上传发票时间间隔缓存
        /// </summary>
        private static int? IntervalValue = null;
        /// <summary>
        /// 是否自动上传发票缓存
        /// </summary>
        private static string IsUpLoadValue = null;

        /// <summary>
        /// 用于测试用，是否不实际上传数据
        /// </summary>
        private  bool isTest = false;
        /// <summary>
        /// The constructor must run the database rollback first, so that every later SQLite read
        /// sees the restored file. If the device reports an error in MsgData, construction stops
        /// early: the taxpayer fields stay empty, TaxpayerSeq is left unchanged and GetTimes is not
        /// called.
        /// </summary>
        private IDC()
        {
            Global.SettingModel = new SettingModel();

            //回滚数据库
            this.RollBackDatabase();

            // The key is matched case-insensitively, so "WebServiceUrl" and "WEBSERVICEURL" both
            // set the URL; if several keys match, the last one wins.
            foreach (var p in DbHelper.SqliteHelper.Instance.GetSyspara())
            {
                if (p.Key.ToUpper() == "WEBSERVICEURL")
                {
                    Global.SettingModel.WebServiceUrl = p.Value.Trim();
                }
            }

            Msg taxinfo_msg = DriveHelper.GetTaxInfo();
            if (!string.IsNullOrEmpty(taxinfo_msg.MsgData))
            {
                return;
            }

            Taxpayerinfo infoTmp = new Taxpayerinfo();

            infoTmp.TaxDeviceNo = taxinfo_msg.DeviceNo;
            infoTmp.TaxpayerCode = taxinfo_msg.TaxpayerNo;
            infoTmp.TaxpayerName = taxinfo_msg.TaxpayerName;
            // The local taxpayer record is looked up by device number, taxpayer code and name as
            // reported by the device. A null result means the device is not yet registered
            // locally.
            infoTmp = DbHelper.SqliteHelper.Instance.GetTaxpayerInfoModel(infoTmp);
            if (infoTmp != null)
            {
                Global.SettingModel.TaxpayerAlias = infoTmp.TaxpayerAlias;
                Global.SettingModel.TaxpayerCode = infoTmp.TaxpayerCode;
                Global.SettingModel.TaxpayerName = infoTmp.TaxpayerName;
                Global.SettingModel.DeviceNo = infoTmp.TaxDeviceNo;
                Global.TaxpayerSeq = infoTmp.TaxpayerSeq;
            }
            else
            {
                // An empty sequence marks an unregistered taxpayer. SetSettingsEx sends this value
                // in its save request.
                Global.TaxpayerSeq = "";
            }

            //缓存开票时间
            Global.GetTimes(infoTmp);
        }

     

        public static string GetSettingValueByKey(string key)
        {
            // Posts the signed JSON {"key":key} to the SettingsServiceUrl app setting with a 10000
            // ms timeout and returns data.value from the reply. It returns null when the helper
            // returns its connection-failure text, and also on any parse or network exception,
            // which is logged.
            try
            {
               
                string url = System.Configuration.ConfigurationManager.AppSettings["SettingsServiceUrl"];

                // The key is placed into the JSON text as-is, so getSign signs exactly this one
                // field plus the timestamp.
                string param = "{\"key\":\"" + key + "\"}"; 
                string sign = getSign(param);
                string source = NetRequestHelper.SendAutoJsonRequest(url, sign, 10000);
                if (source == "网络连接异常")
                {
                    return null;
                }
                return JsonConvert.DeserializeObject<SystemParamsModel>(source).data.value;
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(string.Format("获取{0}设置失败", key), ex);
                return null;
            }
        }

        /// <summary>
        /// 获取自动上传发票时间间隔
        /// </summary>
        /// <returns></returns>
        public static int GetIntervalValue()
        {
            // The parsed value is cached after the first success. If the fetch returns null,
            // int.Parse throws, 10 is returned and nothing is cached, so the next call tries the
            // remote service again.
            try
            {
                if (!IntervalValue.HasValue)
                {
                    IntervalValue = int.Parse(GetSettingValueByKey("UoloadInoiceInfoTime"));
                }
                return IntervalValue.Value;
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("获取自动上传间隔失败", ex);
                return 10;
            }
        }

        /// <summary>
        /// 获取是否自动上传发票
        /// </summary>
        /// <returns></returns>
        public static string GetIsUpLoadValue()
        {
            try
            {
                // Only a null result is re-fetched on later calls. An empty string is cached and
                // still maps to the default "1".
                if (IsUpLoadValue == null)
                {
                    IsUpLoadValue = GetSettingValueByKey("UoloadInoiceInfoSwitch");
                }
                if (string.IsNullOrEmpty(IsUpLoadValue))
                {
                    //默认自动上传
                    return "1";
                }
                return IsUpLoadValue;
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("获取是否自动上传失败", ex);
                return "1";
            }
        }
        public static IDC Instance
        {
            get
            {
                // Double-checked locking: the outer check avoids taking the lock once the instance
                // exists. The inner check stops two threads that both saw null from each
                // constructing an instance. The volatile field makes the published reference
                // visible to all threads.
                if (instance == null)
                {
                    lock (lockHelper)
                    {
                        if (instance == null)
                            instance = new IDC();
                    }
                }
                return IDC.instance;
            }
        }
        /// <summary>
        /// 设置税控盘
        /// </summary>
        public string SetSettingsEx(SettingModel sm)
        {
            // Returns an empty string on success. Otherwise it returns a timeout message, the
            // server's text carried in responseSeq, or a generic failure message if an exception
            // occurs.
            string result = "";
            try
            {
                // The URL is stored before the save request is built.
                Global.SettingModel.WebServiceUrl = sm.WebServiceUrl;
                string responseSeq = "";
                string responseTime = "";
                // The request carries the current TaxpayerSeq (empty for a new taxpayer) and the
                // current time. On success, responseSeq and responseTime come back from the
                // server.
                if (XmlHelper.XmlService.Instance.GetResponseSeqForTaxpayerInfoSaveRequest(XmlHelper.XmlBuilder.Instance.TaxpayerInfoSaveRequest(sm.ToTaxPayerInfo(Global.TaxpayerSeq, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")))
                    , out responseSeq, out responseTime))
                {
                    // Empty sequence and time here make the lookup match only on the fields from
                    // sm.
                    Taxpayerinfo tmpModel = DbHelper.SqliteHelper.Instance.GetTaxpayerInfoModel(sm.ToTaxPayerInfo("", ""));
                    // The server-issued sequence replaces the cached one, even when the existing
                    // local record keeps its own sequence in the update below.
                    Global.TaxpayerSeq = responseSeq;
                    if (tmpModel == null)
                    {
                        DbHelper.SqliteHelper.Instance.AddTaxpayerInfo(sm.ToTaxPayerInfo(responseSeq, responseTime));
                    }
                    else
                    {
                        tmpModel.TaxpayerAlias = sm.TaxpayerAlias;
                        // The update writes sm's fields under the existing record's sequence and
                        // the new response time.
                        DbHelper.SqliteHelper.Instance.UpdateTaxpayerInfo(sm.ToTaxPayerInfo(tmpModel.TaxpayerSeq, responseTime));
                    }
                    // These parameters come from Global.SettingModel, which at this point still
                    // holds the previous settings apart from the new WebServiceUrl; sm replaces it
                    // only below.
                    foreach (Syspara p in Global.SettingModel.ToSysparaList())
                    {
                        DbHelper.SqliteHelper.Instance.UpdateSyspara(p);
                    }
                    result = "";

                    //重新缓存纳税人信息
                    Global.GetTimes(tmpModel);
                }
                else
                {
                    // When the call fails, an empty responseSeq means no answer came back;
                    // otherwise responseSeq carries the server's message and is returned to the
                    // caller as-is.
                    if (String.IsNullOrEmpty(responseSeq))
                    {
                        result = "连接服务器超时，请稍后重试!";
                    }
                    else
                    {
                        result = responseSeq;
                    }
                }
                // sm becomes the global settings whether or not the save succeeded, as long as no
                // exception was thrown first.
                Global.SettingModel = sm;
            }
            catch (Exception ex)
            {
                result = "访问服务器失败!";
                LogHelper.ErrorLog("IDC.SetSettingsEx error", ex);
            }
            return result;
        }

        /// <summary>
        /// 获取设置
        /// </summary> 
        public SettingModel GetSettings(string nsrsbh = "")
        {
            // If any step throws, for example Trim on a null column, this empty model is returned
            // while Global.SettingModel may already be partly updated.
            SettingModel result = new SettingModel();
            try
            {

                foreach (var p in DbHelper.SqliteHelper.Instance.GetSyspara())
                {
                    if (p.Key.ToUpper() == "WEBSERVICEURL")
                    {
                        Global.SettingModel.WebServiceUrl = p.Value.Trim();
                    }
                }
                Taxpayerinfo searchInfo = new Taxpayerinfo();
                Taxpayerinfo tempInfo;
                // nsrsbh is matched as the taxpayer code. With no code given, the parameterless
                // lookup is used instead.
                if (!string.IsNullOrEmpty(nsrsbh))
                {
                    searchInfo.TaxpayerCode = nsrsbh;
                    tempInfo = DbHelper.SqliteHelper.Instance.GetTaxpayerInfoModel(searchInfo);
                }
                else
                {
                    tempInfo = DbHelper.SqliteHelper.Instance.GetTaxpayerInfoModel();
                }
                if (tempInfo != null)
                {
                    // Every stored string is trimmed before it is cached, so padded database
                    // values do not reach callers.
                    Global.SettingModel.DeviceNo = tempInfo.TaxDeviceNo.Trim();
                    Global.SettingModel.TaxpayerAlias = tempInfo.TaxpayerAlias.Trim();
                    Global.SettingModel.TaxpayerCode = tempInfo.TaxpayerCode.Trim();
                    Global.SettingModel.TaxpayerName = tempInfo.TaxpayerName.Trim();
                    Global.SettingModel.UpdateTime = tempInfo.UpdateDate.Trim();
                    Global.TaxpayerSeq = tempInfo.TaxpayerSeq.Trim();
                }
                result = Global.SettingModel;
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("IDC.GetSettings error", ex);
            }

            return result;
        }

        /// <summary>
        /// 开启，如果采集或者上传线程没有在运行则开启运行
        /// </summary>
        public string StartEx()
        {
            string result = "";
            try
            {
                // The checks run in a fixed order and the first empty field's message is returned.
                // Threads start only when all four fields are set, and an empty string means the
                // threads were started or were already running.
                if (String.IsNullOrEmpty(Global.SettingModel.WebServiceUrl))
                {
                    result = "webserviceUrl为空";
                    return result;
                }

                if (String.IsNullOrEmpty(Global.SettingModel.TaxpayerCode))
                {
                    result = "纳税人识别号为空";
                    return result;
                }

                if (String.IsNullOrEmpty(Global.SettingModel.TaxpayerName))
                {
                    result = "纳税人名称为空";
                    return result;
                }

                if (String.IsNullOrEmpty(Global.SettingModel.DeviceNo))
                {
                    result = "设备编号为空";
                    return result;
                }
                this.StartThread();
            }
            catch (Exception ex)
            {
                result = "启动出错:" + ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// 如果采集或者上传线程在运行则停止运行
        /// </summary>
        public string Stop()
        {
            string result = "";
            try
            {
                // Each thread is aborted only if it exists and is still alive. Repeated calls and
                // calls before StartEx therefore do nothing.
                if (thdCollect != null && thdCollect.IsAlive)
                {
                    thdCollect.Abort();//停止采集
                }
                if (thdUpload != null && thdUpload.IsAlive)
                {
                    thdUpload.Abort();//停止上传
                }
                // The pause gives the aborted threads time to end before the caller goes on.
                Thread.Sleep(500);//防止 停止后激活状态仍未-1,让出线程给对方检测到
            }
            catch (Exception ex)
            {
                result = "停止出错:" + ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// 开启线程
        /// </summary> 
        private void StartThread()
        {
            // The lock stops two concurrent StartEx calls from both seeing a dead thread and each
            // starting a copy. Only threads that are missing or finished are recreated, so a call
            // while both threads run does nothing.
            lock (lockStartThread)
            {
                if (thdCollect == null || !thdCollect.IsAlive)
                {
                    thdCollect = new Thread(new ThreadStart(this.StartCollectData));
                    // Background threads do not keep the process alive at shutdown.
                    thdCollect.IsBackground = true;
                    thdCollect.Name = "thdCollect";
                    thdCollect.Start();
                }

                if (thdUpload == null || !thdUpload.IsAlive)
                {
                    thdUpload = new Thread(new ThreadStart(this.StartUploadData));
                    thdUpload.IsBackground = true;
                    thdUpload.Name = "thdUpload";
                    thdUpload.Start();
                }
            }
        }
        /// <summary>
        /// 开始采集数据:循环
        /// </summary> 
        private void StartCollectData()
        {
            while (true)
            {
                try
                {
                    // A round runs when a manual trigger (Collectnow) is set or auto mode (IsAuto
                    // "1") is on.
                    if (Global.Collectnow || Global.SettingModel.IsAuto == "1")
                    {
                        // Every continue below still passes through the finally block. In auto
                        // mode, a round still waiting on uploads is therefore retried only after a
                        // full interval, and in manual mode the trigger is cleared.
                        if (Global.DoneUploadCount != Global.NeedUploadCount)
                        {
                            //上次发票下载尚未结束
                            continue;
                        }
                        else
                        {/*
                          * 发票下载已经全部完成
                          */
                         /*
                          * 采集开始
                          */
                            Msg taxinfo_msg = DriveHelper.GetTaxInfo();
                            // A non-empty MsgData is the device's error text; it is logged and the
                            // round is skipped.
                            if (!string.IsNullOrEmpty(taxinfo_msg.MsgData))
                            {
                                LogHelper.WriteLog(taxinfo_msg.MsgData);
                                continue;
                            }
                            // The device now plugged in must be the one configured; otherwise the
                            // round is skipped.
                            if (taxinfo_msg.DeviceNo != Global.SettingModel.DeviceNo)
                            {
                                LogHelper.WriteLog("税控盘编号改变!");
                                continue;
                            }

                            //缓存纳税人信息的发票下载时间、抄报时间、清卡时间
                            Global.GetTimes(Global.SettingModel.ToTaxPayerInfo("", ""));

                            // Both counters are reset before Begin, so the equality check above
                            // holds again only after the uploads queued in this round have been
                            // counted.
                            Global.NeedUploadCount = 0;
                            Global.DoneUploadCount = 0;
                            Global.IsRunning = true;
                            LogHelper.WriteLog("调用采集方法");
                            Methods.CollectDataMethods.Instance.Begin( taxinfo_msg.Stype,taxinfo_msg.DeviceNo,taxinfo_msg.TaxpayerNo);
                            Global.IsRunning = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog("IDC.StartCollectData：", ex);
                }
                finally
                {
                    // In auto mode, Interval is in minutes. For example, Interval 5 gives 5 * 60 *
                    // 1000 = 300000 ms between rounds. In manual mode the trigger is cleared so
                    // each request runs one round.
                    if (Global.SettingModel.IsAuto == "1")
                    {
                        Thread.Sleep(Global.SettingModel.Interval * 60 * 1000);
                    }
                    else
                    {
                        Global.Collectnow = false;
                    }
                    // This short pause stops the loop from spinning when manual mode is idle.
                    Thread.Sleep(100);
                }
            }
        }

        public void StartUploadData()
        {
            // The queue loop never returns normally, so this catch only logs an exception that
            // escapes it. After that the upload thread ends until StartThread is called again.
            try
            {
                ///用于控制 上传的逻辑:使用开票队列上传
                DealUploadInvoiceQueue();
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("IDC.StartUploadData error", ex);
            }
        }

        /// <summary>
        /// 用于控制 上传的逻辑:使用开票队列上传
        /// </summary>
        private void DealUploadInvoiceQueue()
        {
            // Issued invoices always go before void invoices: the void queue is served only in a
            // pass where the issued queue is empty.
            while (true)
            {
                // The loop pauses 100 ms between batches and 10000 ms when both queues are empty.
                int waitTime = 100;

                if (FpkjUploadQueue.Instance.Count() > 0)
                {
                    Model.Fpkj[] models = GetUploadFpkj();
                    if (models != null)
                    {
                        this.UploadFpkj(models);
                    }
                }
                else if (FpkjZfUploadQueue.Instance.Count() > 0)
                {
                    Model.Fpkj[] models = GetUploadZfFpkj();
                    if (models != null)
                    {
                        this.UploadZfFpkj(models);
                    }
                }
                else
                {
                    // The test counter is reset and the database is backed up only while both
                    // queues are empty, so a backup never runs in the middle of a batch series.
                    testCount = 0;
                    //每次结束备份数据库
                    BackupDatabase();
                    waitTime = 10000;
                }

                Thread.Sleep(waitTime);
            }
        }

        /// <summary>
        /// 获取需要上传的Fpkj 
        /// </summary>
        /// <returns></returns>
        private Fpkj[] GetUploadFpkj()
        {
            // The batch size is capped at 100. For example, 250 queued invoices are sent in three
            // passes of 100, 100 and 50. Returns null when the queue is empty.
            Model.Fpkj[] models = null;
            int num = 100;//一次提交的发票数
            if (FpkjUploadQueue.Instance.Count() > 0)
            {
                if (FpkjUploadQueue.Instance.Count() >= num)
                {
                    models = new Model.Fpkj[num];
                }
                else
                {
                    models = new Model.Fpkj[FpkjUploadQueue.Instance.Count()];
                }

                for (int i = 0; i < models.Length; i++)
                {
                    // The array is sized from Count before dequeuing, so the loop takes exactly
                    // that many items.
                    models[i] = FpkjUploadQueue.Instance.DeQueue();
                }

            }
            return models;
        }

        /// <summary>
        /// 获取需要上传的Fpkj  作废发票
        /// </summary>
        /// <returns></returns>
        private Fpkj[] GetUploadZfFpkj()
        {
            // Same batching as GetUploadFpkj, but it reads from the void-invoice queue.
            Model.Fpkj[] models = null;
            int num = 100;//一次提交的发票数
            if (FpkjZfUploadQueue.Instance.Count() > 0)
            {
                if (FpkjZfUploadQueue.Instance.Count() >= num)
                {
                    models = new Model.Fpkj[num];
                }
                else
                {
                    models = new Model.Fpkj[FpkjZfUploadQueue.Instance.Count()];
                }

                for (int i = 0; i < models.Length; i++)
                {
                    models[i] = FpkjZfUploadQueue.Instance.DeQueue();
                }

            }
            return models;
        }


        private void UploadFpkj(object obj)
        {
            // obj is cast back to the invoice array. Anything else skips the upload and the count
            // in the finally block.
            try
            {
                Model.Fpkj[] models = obj as Model.Fpkj[];
                if (models != null)
                {
                    // The reply maps "fpdm~fphm" keys to each accepted invoice's issue date. These
                    // dates are used to widen the stored begin/end window.
                    Dictionary<string, DateTime> dict = new Dictionary<string, DateTime>();
                    string responseSeq = "";
                    bool isUploadSuccess = false;
                    if (!this.isTest)
                    {
                        isUploadSuccess = XmlHelper.XmlService.Instance.GetResponseForInvoiceListRequest(XmlHelper.XmlBuilder.Instance.InvoiceListRequest(models), out dict, out responseSeq);
                    }
                    else
                    {
                        // Test mode sends nothing and builds the reply locally from each invoice's
                        // code, number and issue date. Two invoices with the same code and number
                        // make Add throw, which the catch below logs.
                        foreach (Fpkj fpkj in models)
                        {
                            dict.Add(fpkj.fpdm + "~" + fpkj.fphm, Convert.ToDateTime(fpkj.kprq));
                        }
                        isUploadSuccess = true;
                    }

                    // A failed call or an empty reply clears the whole issued-invoice queue, not
                    // just this batch.
                    if (isUploadSuccess && dict.Count > 0)
                    {
                        testCount += dict.Count;

                        // The earliest and latest dates are each merged into the window. The
                        // database is written first, and the in-memory bound changes only if the
                        // write reports success. For example, with a window from day 10 to day 20
                        // and a batch from day 8 to day 25, the first pass lowers BeginDt to day 8
                        // and the second raises EndDt to day 25.
                        DateTime time = dict.OrderBy(d => d.Value).Select(d => d.Value).FirstOrDefault();
                        Taxpayerinfo searchInfo = Global.SettingModel.ToTaxPayerInfo("", "");
                        if (time < Global.BeginDt)
                        {
                            if (DbHelper.SqliteHelper.Instance.AddOrUpdateMarkTime(searchInfo, time.ToString("yyyy-MM-dd HH:mm:ss"), Global.EndDt.ToString("yyyy-MM-dd HH:mm:ss")))
                            {
                                Global.BeginDt = time;
                            }
                            Thread.Sleep(1);
                        }
                        else if (time > Global.EndDt)
                        {
                            if (DbHelper.SqliteHelper.Instance.AddOrUpdateMarkTime(searchInfo, Global.BeginDt.ToString("yyyy-MM-dd HH:mm:ss"), time.ToString("yyyy-MM-dd HH:mm:ss")))
                            {
                                Global.EndDt = time;
                            }
                            Thread.Sleep(1);
                        }

                        time = dict.OrderByDescending(d => d.Value).Select(d => d.Value).FirstOrDefault();
                        if (time < Global.BeginDt)
                        {
                            if (DbHelper.SqliteHelper.Instance.AddOrUpdateMarkTime(searchInfo, time.ToString("yyyy-MM-dd HH:mm:ss"), Global.EndDt.ToString("yyyy-MM-dd HH:mm:ss")))
                            {
                                Global.BeginDt = time;
                            }
                            Thread.Sleep(1);
                        }
                        else if (time > Global.EndDt)
                        {
                            if (DbHelper.SqliteHelper.Instance.AddOrUpdateMarkTime(searchInfo, Global.BeginDt.ToString("yyyy-MM-dd HH:mm:ss"), time.ToString("yyyy-MM-dd HH:mm:ss")))
                            {
                                Global.EndDt = time;
                            }
                            Thread.Sleep(1);
                        }

                    }
                    else
                    {
                        //clear queue
                        FpkjUploadQueue.Instance.ClearQueue();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("IDC.UploadFpkj error", ex);
            }
            finally
            {
                // Every invoice taken from the queue is counted here whether the upload succeeded,
                // failed or threw. The collection loop compares this counter with NeedUploadCount
                // before it starts another round.
                Model.Fpkj[] models = obj as Model.Fpkj[];
                if (models != null)
                {
                    Global.DoneUploadCount += models.Length;
                    LogHelper.WriteLog("CurrentThreadNo:" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() + ",Time:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ",TotalDoneNum:" + Global.DoneUploadCount.ToString());
                }
            }
        }


        private void UploadZfFpkj(Model.Fpkj[] models)
        {
            try
            {
               
                // Void invoices are posted with their own request body but parsed with the same
                // reply handler as issued invoices.
                string requestXml = XmlHelper.XmlBuilder.Instance.ZfInvoiceListRequest(models);
                Dictionary<string, DateTime> dict = new Dictionary<string, DateTime>();
                string responseSeq = "";
                if (XmlHelper.XmlService.Instance.GetResponseForInvoiceListRequest(requestXml, out dict, out responseSeq) && dict.Count > 0)
                {
                    testCount += dict.Count;

                    DateTime beginDt = DateTime.Now;
                    DateTime endDt = DateTime.Now;

                    string[] fpdmFphms = dict.Keys.ToArray();
                    // With a single entry, the begin and end dates are the same date. Otherwise
                    // the minimum and maximum of the returned dates are used.
                    if (dict.Count == 1)
                    {
                        beginDt = dict[fpdmFphms[0]];
                        endDt = dict[fpdmFphms[0]];
                    }
                    else
                    {
                        beginDt = dict.Values.Min();
                        endDt = dict.Values.Max();
                    }


                    bool isChange = false;
                    bool isChange2 = false;
                    // Each bound is kept only if it extends the stored void window; otherwise the
                    // stored bound is reused. The written range is therefore always the union. For
                    // example, a stored window of day 10 to day 20 and a batch of day 12 to day 25
                    // writes day 10 to day 25.
                    if (beginDt < Global.ZfBeginDt)
                    {
                        isChange = true;
                    }
                    else
                    {
                        beginDt = Global.ZfBeginDt;
                    }

                    if (endDt > Global.ZfEndDt)
                    {
                        isChange2 = true;
                    }
                    else
                    {
                        endDt = Global.ZfEndDt;
                    }

                    //入库result
                    if (isChange || isChange2)
                    {
                        Taxpayerinfo searchInfo = Global.SettingModel.ToTaxPayerInfo("", "");
                        if (DbHelper.SqliteHelper.Instance.AddOrUpdateZfMarkTime(searchInfo, beginDt.ToString("yyyy-MM-dd HH:mm:ss"), endDt.ToString("yyyy-MM-dd HH:mm:ss")))
                        {
                            Global.ZfBeginDt = beginDt;
                            Global.ZfEndDt = endDt;
                        }
                    }
                    Thread.Sleep(1);
                }
                else
                {
                    //clear queue
                    FpkjZfUploadQueue.Instance.ClearQueue();
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("IDC.UploadZfFpkj error", ex);
            }
            finally
            {
                // As in UploadFpkj, the whole batch counts as done regardless of the outcome.
                Global.DoneUploadCount += models.Length;
                LogHelper.WriteLog("CurrentThreadNo:" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() + ",Time:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ",TotalDoneNum:" + Global.DoneUploadCount.ToString());
            }
        }

        /// <summary>
        /// 数据库大小等于0时进行回滚
        /// </summary>
        /// <returns></returns>
        private void RollBackDatabase()
        {
            // There are three cases. A zero-length database is replaced by the backup, if one
            // exists. A non-empty database refreshes the backup. A missing database is restored
            // from the backup, if one exists. Errors are logged and never stop construction.
            try
            {
                bool isDatabaseExist = File.Exists(Global.DatabasePath);
                if (isDatabaseExist)//如果存在
                {
                    FileInfo fileinfo = new FileInfo(Global.DatabasePath);
                    long size = fileinfo.Length;
                    if (size == 0)//长度等于0
                    {
                        LogHelper.WriteLog("database 0 kb,rollback:" + Global.DatabasePath);
                        if (File.Exists(Global.BackupDatabasePath))
                        {
                            File.Copy(Global.BackupDatabasePath, Global.DatabasePath, true);
                        }
                    }
                    else
                    {
                        File.Copy(Global.DatabasePath, Global.BackupDatabasePath, true);
                    }
                }
                else//如果不存在则copy
                {
                    if (File.Exists(Global.BackupDatabasePath))
                    {
                        File.Copy(Global.BackupDatabasePath, Global.DatabasePath, true);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("IDC.RollBackDatabase出错!", ex);
            }
        }

        /// <summary>
        /// 备份数据库
        /// </summary>
        /// <returns></returns>
        private void BackupDatabase()
        {
            try
            {
                // A zero-length file is never copied over the backup, so the last good copy
                // survives.
                bool isDatabaseExist = File.Exists(Global.DatabasePath);
                if (isDatabaseExist)//如果存在
                {
                    FileInfo fileinfo = new FileInfo(Global.DatabasePath);
                    long size = fileinfo.Length;
                    if (size > 0)//大于0
                    {
                        File.Copy(Global.DatabasePath, Global.BackupDatabasePath, true);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("IDC.BackupDatabase出错!", ex);
            }
        }
        #region
        /// <summary>
        /// 加密获取时间戳
        /// </summary>
        /// <returns></returns>
        public static string GetTimestamp()
        {
            // This is the number of milliseconds since the Unix epoch in UTC. The text before the
            // first '.' drops the fraction of a millisecond.
            TimeSpan ts = DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1);
            return ts.TotalMilliseconds.ToString().Split('.')[0];
        }
        /**
         * 对参数进行加密
         */
        public static string getSign(string json = "")
        {
            // The signed string starts with "timestamp=T", followed by each non-null field in
            // ascending key order as "key=value", joined by '&'. It is hashed with MD5, and the
            // timestamp and hash are added to the fields before the whole map is serialized. For
            // example, {"key":"X"} signs "timestamp=T&key=X" and returns
            // {"key":"X","timestamp":"T","sign":"<hash>"}.
            string stamp = GetTimestamp();

            //拼接参数字符串
            string entryStr = "timestamp=" + stamp + "&";

            Dictionary<String, Object> parm;
            if (!string.IsNullOrEmpty(json))
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // A JSON object comes back as a string-keyed dictionary. Input that is not an
                // object gives null here.
                parm = serializer.DeserializeObject(json) as Dictionary<string, object>;
                //按key升序排序
                parm = parm.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
                foreach (var item in parm)
                {
                    // Null values are left out of the signed string but are still sent in the
                    // output JSON.
                    if (item.Value != null)
                    {
                        String key = item.Key;
                        String val = item.Value.ToString();
                        entryStr += key + "=" + val + "&";
                    }
                }
            }
            else
            {
                // With no input, the signed string is just "timestamp=T" once the trailing '&' is
                // removed.
                parm = new Dictionary<string, Object>();
            }
            //去掉最后一个 &
            entryStr = entryStr.Substring(0, entryStr.Length - 1);
            entryStr = GetMD5ForString(entryStr);

            //在传递的参数上加上签名

            parm.Add("timestamp", stamp);
            parm.Add("sign", entryStr);

            return JsonConvert.SerializeObject(parm);
        }
        /// <summary>   
        /// 得到MD5加密后的字符串       
        /// </summary>   
        /// <param name="source">源文字串</param>   
        /// <returns>MD5加密后字符串</returns>   
        public static string GetMD5ForString(string source)
        {
            // Returns the 16-byte MD5 digest of the UTF-8 text as 32 uppercase hex characters.
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            //将字符串按UTF-8编码存入字节数组    

            byte[] data = Encoding.UTF8.GetBytes(source);

            //把加密后的结果存入result字节数组   
            byte[] result = md5.ComputeHash(data, 0, data.Length);

            md5.Clear();

            string tmp = string.Empty;

            //遍历result的元素，将每一个元素转换成两位16进制字符串   

            for (int i = 0; i < result.Length; i++)
            {
                // Each byte is padded to two hex digits. For example, 0x0A becomes "a", then "0a".
                tmp += Convert.ToString(result[i], 16).PadLeft(2, '0');
            }

            // Sixteen bytes already give 32 characters, so this padding never adds anything.
            tmp = tmp.PadLeft(32, '0');

            //返回加密并转化为16进制的字符串    
            return tmp.ToUpper();

        }
        #endregion

        #region IDisposable 成员

        private bool m_disposed = false;
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposal only records that it happened. The class releases no resources here, and the
        /// worker threads are not stopped by it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                m_disposed = true;
            }
        }

        ~IDC()
        {
            this.Dispose(false);
        }
        #endregion
    }
}
