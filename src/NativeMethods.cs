/*
 * Declares the Windows WinINet call that reports whether the machine is connected to the internet.
 */
using System.Runtime.InteropServices;

namespace veltelix
{
    internal static class NativeMethods
    {
        /// <summary>
        /// 本机是否联网;lpdwFlags 收到连接方式
        /// </summary>
        [DllImport("wininet.dll")]
        internal static extern bool InternetGetConnectedState(ref int lpdwFlags, int dwReserved);
    }
}
