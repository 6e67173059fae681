/*
 * Listens for TCP connections on a given address and port, reports each client's remote "ip:port"
 * through OnConnected, and then closes that connection at once without reading or writing
 * anything. Start begins an asynchronous accept, and its callback starts the next accept only
 * after handling the current one, so connections are handled one at a time on thread-pool threads.
 * Stop closes the listener; the pending accept then fails inside Accept and the loop ends.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace veltelix
{
    /// <summary>
    /// IDC 监听:每接受一个连接就以客户端的 "ip:port" 触发 OnConnected
    /// </summary>
    public class SocketHelper
    {
        private readonly string ip;
        private readonly int port;
        private TcpListener listener;

        public event Action<string> OnConnected;

        public SocketHelper(string ip, int port)
        {
            this.ip = ip;
            this.port = port;
        }

        /// <summary>
        /// 开始监听 ip:port;成功返回空字符串,否则返回失败原因
        /// </summary>
        public string Start()
        {
            try
            {
                // A malformed ip makes IPAddress.Parse throw, and a port already in use makes
                // Start throw; both come back as the message text.
                listener = new TcpListener(IPAddress.Parse(ip), port);
                listener.Start();
                listener.BeginAcceptTcpClient(Accept, listener);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private void Accept(IAsyncResult ar)
        {
            TcpListener current = (TcpListener)ar.AsyncState;
            try
            {
                using (TcpClient client = current.EndAcceptTcpClient(ar))
                {
                    // The handler runs before the next accept is started. If it throws, the
                    // exception is logged below and no new accept begins, so listening stops.
                    OnConnected?.Invoke(client.Client.RemoteEndPoint.ToString());
                }
                current.BeginAcceptTcpClient(Accept, current);
            }
            catch (ObjectDisposedException)
            {
                // 已停止监听
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("SocketHelper.Accept error", ex);
            }
        }

        public void Stop()
        {
            listener?.Stop();
        }
    }
}
