/*
 * Writes info and error messages through two named log4net loggers. Every call reloads
 * log4net.config from the application base folder before checking whether the level is enabled.
 */
using System;
using log4net;
using System.IO;
namespace veltelix
{
    /// <summary>
    /// log日志辅助工具类
    /// </summary>
    public class LogHelper
    {
        public static readonly ILog loginfo = log4net.LogManager.GetLogger("loginfo");
        public static readonly ILog logerror = log4net.LogManager.GetLogger("logerror");

        /// <summary>
        /// 写info日志
        /// </summary>
        /// <param name="info">要写入的字符串</param>
        public static void WriteLog(string info)
        {
            //配置文件路径--读取配置文件
            log4net.Config.XmlConfigurator.Configure(new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "log4net.config"));
            // When the configuration disables the info level, the message is dropped without
            // error.
            if (loginfo.IsInfoEnabled)
            {
                loginfo.Info(info);
            }
        }
        /// <summary>
        /// 写错误日志
        /// </summary>
        /// <param name="info">要写入的字符串</param>
        /// <param name="exc">Exception对象</param>
        public static void ErrorLog(string info, Exception exc)
        {
            //配置文件路径--读取配置文件
            log4net.Config.XmlConfigurator.Configure(new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "log4net.config"));

            if (logerror.IsErrorEnabled)
            {
                // The exception goes to log4net together with the message, so its details reach
                // the configured error output.
                logerror.Error(info, exc);
            }
        }

    }
}
