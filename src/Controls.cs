/*
 * Reads taxpayer details from the tax device into the shared Global state, then pushes the current
 * settings in the background and may start automatic upload. ReadSPWithoutUI fills
 * Global.SettingModel with the device's taxpayer, and SaveWithoutUI sends that same object through
 * SetSettingsEx. Both treat a non-empty MsgData from DriveHelper.GetTaxInfo as failure and stop
 * there. The IDC calls count a non-empty result string as failure.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DALMEVIA.DAL;

using veltelix.Model;
using veltelix.DbHelper;
using System.Data.Common;
using log4net;
using System.Threading.Tasks;
using veltelix.DriverHelper;
namespace veltelix
{
    /// <summary>
    /// 共用的控件类
    /// </summary>
    public class Controls
    {
        SettingModel sm = new SettingModel();

        public Controls()
        {
            //初始化一些信息
            IDC.Instance.GetSettings("");
        }
        /// <summary>
        /// 在后台读取税盘
        /// </summary>
        public void ReadSPWithoutUI()
        {
            try
            {
                                 
                // The shared settings are created and loaded only when none exist yet; later calls
                // reuse the object and overwrite its taxpayer fields.
                if(Global.SettingModel==null)
                {
                    Global.SettingModel = new SettingModel();

                    //读本地信息
                    IDC.Instance.GetSettings("");
                }
                Msg msg = DriveHelper.GetTaxInfo();
                // A non-empty MsgData ends the call before any global field is touched, so earlier
                // taxpayer values stay in place.
                if (!string.IsNullOrEmpty(msg.MsgData))
                {
                    return;
                }

                Taxpayerinfo taxpayerinfo = new Taxpayerinfo();
                taxpayerinfo.TaxDeviceNo = msg.DeviceNo;
                taxpayerinfo.TaxpayerCode = msg.TaxpayerNo;
                taxpayerinfo.TaxpayerName = msg.TaxpayerName;
                // The device holds no alias or sequence, so a stored taxpayer keeps its own.
                Taxpayerinfo stored = SqliteHelper.Instance.GetTaxpayerInfoModel(taxpayerinfo);
                if (stored != null)
                {
                    taxpayerinfo.TaxpayerAlias = stored.TaxpayerAlias;
                    taxpayerinfo.TaxpayerSeq = stored.TaxpayerSeq;
                }
                            
                // These lines publish the merged values. GetTimes then uses the same record to
                // load its date ranges into Global.
                Global.SettingModel.TaxpayerAlias = taxpayerinfo.TaxpayerAlias ;
                Global.SettingModel.TaxpayerCode = taxpayerinfo.TaxpayerCode;
                Global.SettingModel.TaxpayerName = taxpayerinfo.TaxpayerName;
                Global.SettingModel.DeviceNo= taxpayerinfo.TaxDeviceNo;
                Global.TaxpayerSeq = taxpayerinfo.TaxpayerSeq;
                Global.GetTimes(taxpayerinfo);

            }
            catch(Exception ex)
            {
                // Any exception is logged and swallowed, and the method returns normally.
                LogHelper.ErrorLog("ReadSPWithoutUI:", ex);
            }
        }
        public   void SaveWithoutUI()
        {
            string strResult = "";
            // Without an internet connection nothing is sent and the method returns at once.
            if (Global.GetInternetStatus())
            {
                if (!string.IsNullOrEmpty(DriveHelper.GetTaxInfo().MsgData))
                {
                    return;
                }

                // The task only sends the settings, and an empty result string counts as success.
                // strResult is shared with the continuation below, which runs after the task and
                // reuses it.
                Task<bool> task = new Task<bool>(() =>
                {
                    strResult = IDC.Instance.SetSettingsEx(Global.SettingModel);
                    if (!string.IsNullOrEmpty(strResult))
                    {
                        LogHelper.WriteLog("设置系统参数失败");
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                });

                task.Start();

                // The method returns without waiting. The continuation runs once the task has
                // ended, so task.Result does not block here.
                task.ContinueWith((t) =>
                {
                    if (task.Result && Global.SettingModel.IsAuto == "1") //自动上传，当已接收的消息为零时才开始
                    {
                        // Automatic start needs every counted upload done and no run in progress.
                        // For example, NeedUploadCount 5 with DoneUploadCount 3 logs pending data
                        // and stops.
                        if (Global.DoneUploadCount != Global.NeedUploadCount || Global.IsRunning)
                        {
                            LogHelper.WriteLog("有未处理数据");
                            return;
                        }
                        strResult = IDC.Instance.StartEx();
                        if (!string.IsNullOrEmpty(strResult))
                        {
                            LogHelper.WriteLog("启动失败");
                            return;
                        }
                        else
                        {
                            LogHelper.WriteLog("启动成功");
                        }
                    }
                });

            }
        }
        

    }
}
