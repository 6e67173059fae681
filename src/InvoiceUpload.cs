/*
 * Starts a local TCP listener on the first free port in a small range, then uses a timer to
 * trigger controls.SaveWithoutUI by dialing that same listener. StartUpdateInvoiceData reads the
 * last used port from portRecord.json, starts a SocketHelper on a free port, records that port,
 * loads the settings and arms the timer. On each tick, Theout opens a fresh TcpClient to the local
 * address and port, and StartWork saves only when that connection succeeds. usingPort and
 * isSocketSuccess are shared by start-up and the ticks. FinishUpdateInvoiceData stores mark times
 * and then stops the IDC instance, the timer and the listener.
 */
using System;
using Newtonsoft.Json;
using System.IO;
using System.Timers;
using System.Net.Sockets;
using System.Net;
using System.Runtime.Remoting.Messaging;
using Newtonsoft.Json.Linq;
using veltelix.DbHelper;
using System.Net.NetworkInformation;
using veltelix.Model;
namespace veltelix
{
    /// <summary>
    /// 上传开具发票数据
    /// </summary>
    public class InvoiceUpload
    {
        /// <summary>
        /// Created in StartUpdateInvoiceData and null until then, which is why shutdown stops it
        /// with ?. .
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Replaced by a listener on the chosen port in StartUpdateInvoiceData; shutdown stops
        /// whichever instance is held here.
        /// </summary>
        SocketHelper _socketHelper = new SocketHelper("192.168.16.82", 1114);
        Controls controls = new Controls();

        /// <summary>
        /// 监听IP
        /// </summary>
        string ip = "192.168.16.82";

        /// <summary>
        /// Overwritten on every tick; StartWork closes each client through the async state, not
        /// through this field.
        /// </summary>
        TcpClient tcpClient;

        /// <summary>
        /// 程序启动
        /// </summary>
        public void StartUpdateInvoiceData()
        {
            try
            {
                usingPort = ReadPort();
                // Wraps the stored port back to 1114 once the next port would reach 1119. Example:
                // a stored 1118 gives 1119, so the scan restarts at 1114 and tries 1114–1118; a
                // stored 1117 is kept and the scan tries 1117–1121.
                if (usingPort + 1 >= 1119)
                {
                    usingPort = 1114;
                }
                // Only the first free port whose Start returns an empty string is kept in usingPort,
                // which Theout dials, and written back. If all five are busy or fail, no port is
                // saved and usingPort keeps the value that was read.
                for (int i = usingPort; i < usingPort + 5; i++)
                {
                    if (!PortInUse(i))
                    {
                        LogHelper.WriteLog("idc端口:" + i.ToString());
                        ip = NetWorkHelper.GetAddressIP();
                        _socketHelper = new SocketHelper(ip, i);
                        _socketHelper.OnConnected += OnConnected;
                        // An empty return means the listener started; any other text is logged as
                        // the error, and the next port is tried.
                        string started = _socketHelper.Start();
                        if (started != "")
                        {
                            LogHelper.WriteLog("启动失败:" + started);
                        }
                        else
                        {
                            isSocketSuccess = true;
                            usingPort = i;
                            WritePort(i);
                            break;
                        }
                    }
                }
                if (!isSocketSuccess)
                {
                    LogHelper.WriteLog("IDC-Socket启动失败:接口被占用");
                }

                // Settings are read after the socket attempt, so the timer is armed even when no
                // port opened; ticks then dial usingPort and save nothing unless something is
                // listening there.
                Global.SettingModel.Interval = IDC.GetIntervalValue();
                Global.SettingModel.IsAuto = IDC.GetIsUpLoadValue();

                controls.ReadSPWithoutUI();
                // Interval is in minutes and is converted to milliseconds, e.g. 5 gives 300000. A
                // non-positive interval makes the Timer constructor throw, which the catch below
                // logs, and no timer runs.
                _timer = new System.Timers.Timer(Global.SettingModel.Interval * 60000);
                // With IsAuto other than "1", the timer fires only once.
                _timer.AutoReset = Global.SettingModel.IsAuto == "1";
                _timer.Elapsed += Theout;
                _timer.Enabled = true;
                _timer.Start();
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("StartUpdateInvoiceData启动失败：", ex);
            }
        }

        public void OnConnected(string clientIP)
        {
            string ip = clientIP.Split(':')[0];
            string port = clientIP.Split(':')[1];
        }

        /// <summary>
        /// Checks only active TCP listeners and matches by port number, whatever the bound address;
        /// a port held only by an outgoing connection or a UDP socket counts as free.
        /// </summary>
        public static bool PortInUse(int port)
        {
            bool inUse = false;

            //获取本地计算机的网络连接和通信统计数据的信息 
            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();

            //返回本地计算机上的 Internet 协议版本4(IPv4 监听端口。 
            IPEndPoint[] ipEndPoints = ipProperties.GetActiveTcpListeners();  //TCP终端

            //循环判断正在使用的端口是否已被使用 
            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                if (endPoint.Port == port)
                {
                    inUse = true;
                    break;
                }
            }

            return inUse;
        }

        /// <summary>
        /// Resolved against the application base directory, not the working directory.
        /// </summary>
        string RecordPath = AppDomain.CurrentDomain.BaseDirectory + "portRecord.json";

        /// <summary>
        /// Stores the idcport value in usingPort as well as returning it; any exception while
        /// opening or parsing the file is logged and yields 1114.
        /// </summary>
        private int ReadPort()
        {
            try
            {
                using (StreamReader file = File.OpenText(RecordPath))
                {
                    JsonTextReader reader = new JsonTextReader(file);
                    JObject idcObj = (JObject)JToken.ReadFrom(reader);
                    usingPort = (int)idcObj["idcport"];
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("ReadPort失败：", ex);
                usingPort = 1114;
            }
            return usingPort;
        }

        /// <summary>
        /// Edits the existing file so that its other keys survive. If the file does not exist,
        /// ReadAllText throws, the error is logged and nothing is written.
        /// </summary>
        private void WritePort(int port)
        {
            try
            {
                string json = File.ReadAllText(RecordPath);
                dynamic jsonObj = JsonConvert.DeserializeObject(json);
                jsonObj["idcport"] = port;
                string output = JsonConvert.SerializeObject(jsonObj, Formatting.Indented);
                File.WriteAllText(RecordPath, output);

            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("WritePort失败：", ex);
            }
        }
        int usingPort = 1114;

        bool isSocketSuccess = false;

        /// <summary>
        /// 定时触发函数
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        public void Theout(object source, ElapsedEventArgs e)
        {
            
            // Resolved on every tick and paired with the port chosen at start-up.
            string ip = NetWorkHelper.GetAddressIP();

            // A new client is created on every tick, and StartWork closes it. It connects to this
            // service's own listening port, so an upload happens only while the local socket is
            // accepting connections.
            tcpClient = new TcpClient();
            if (!tcpClient.Connected)
            {
                // StartWork runs when the attempt completes, whether or not it connected; the
                // client travels as the async state.
                tcpClient.BeginConnect(ip, usingPort, StartWork, tcpClient);
            }
        }

        /// <summary>
        /// 创建tcp连接
        /// </summary>
        /// <param name="ar"></param>
        private void StartWork(IAsyncResult ar)
        {
            TcpClient client = (TcpClient)ar.AsyncState;
            try
            {
                // A refused or failed connection leaves Connected false, so no save happens on
                // that tick.
                if (client.Connected)
                {
                    controls.SaveWithoutUI();
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("StartWork失败：", ex);
            }
            finally
            {
                // Closes the client on every path, including after a failed connect.
                client.Close();
            }
        }
        /// <summary>
        /// 程序关闭
        /// </summary>
        public void FinishUpdateInvoiceData()
        {
            try
            {
                Taxpayerinfo taxpayerinfo = Global.SettingModel.ToTaxPayerInfo("", "");
                if (!string.IsNullOrEmpty(taxpayerinfo.TaxpayerCode))
                {
                    // Global.EndDt moves to now only when the SQLite write reports success; the
                    // same holds for ZfEndDt below. Both writes happen only when a taxpayer code
                    // is set.
                    if (SqliteHelper.Instance.AddOrUpdateMarkTime(taxpayerinfo, Global.BeginDt.ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")))
                    {
                        Global.EndDt = DateTime.Now;
                    }

                    if (SqliteHelper.Instance.AddOrUpdateZfMarkTime(taxpayerinfo, Global.ZfBeginDt.ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")))
                    {
                        Global.ZfEndDt = DateTime.Now;
                    }
                }

                // Mark times are saved before anything is stopped; failures while stopping are
                // logged under their own message by the inner catch.
                IDC.Instance.Stop();
                try
                {
                    usingPort = ReadPort();
                    _timer?.Stop();
                    _socketHelper?.Stop();
                }
                catch (System.Exception ex)
                {
                    LogHelper.ErrorLog(" Stop出错：", ex);
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.ErrorLog(" FinishUpdateInvoiceData失败：", ex);
            }
        }
    }
}
