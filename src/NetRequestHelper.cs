/*
 * Sends a string as a UTF-8 JSON POST body and reduces the outcome to one string: the response
 * body on success, "402" when the server answers 402 Payment Required or no response arrives, and
 * the fixed network-error string for a failed write or any other HTTP error status.
 * SendAutoJsonRequest passes SendJsonPostRequest's result straight through, so callers of either
 * compare the text against those two fixed values.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using System.Net.Cache;
using System.Net.NetworkInformation;
using System.Threading;
using System.Runtime.CompilerServices;

namespace veltelix
{
    public class NetRequestHelper
    {
        /// <summary>
        /// Returns SendJsonPostRequest's result unchanged, so callers get the same three
        /// outcomes: response body, the fixed network-error string, or "402".
        /// </summary>
        public static string SendAutoJsonRequest(string urlStr, string body, int timeout = 10000) {
            string result;
            string response = SendJsonPostRequest(urlStr, body, timeout);
            if (response == "402") {
                result = "402";
            }
            else
                result = response;
            return result;
        }
        public static string SendJsonPostRequest(string urlStr, string json, int timeout = 10000) {
            // A null json throws ArgumentNullException here, before any try block, and reaches the
            // caller.
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            string result;
            try
            {
                Stream requestStream = null;
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(urlStr);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Accept = "*/*";
                // Timeout is in milliseconds and bounds both GetRequestStream and GetResponse; the
                // default 10000 is ten seconds.
                httpWebRequest.Timeout = timeout;
                httpWebRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;) eqjs_client";
                // ContentLength must be the encoded byte count, not json.Length: a two-character
                // CJK string is six UTF-8 bytes.
                httpWebRequest.ContentLength = bytes.Length;
                // Without this the body would wait for a 100-Continue reply; the setting lives on
                // the ServicePoint, which other requests to the same host share.
                httpWebRequest.ServicePoint.Expect100Continue = false;
                HttpRequestCachePolicy httpRequestCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                httpWebRequest.CachePolicy = httpRequestCachePolicy;
                try
                {
                    requestStream = httpWebRequest.GetRequestStream();
                    requestStream.Write(bytes, 0, bytes.Length);
                    requestStream.Close();
                }
                catch (WebException)
                {
                    // requestStream is still null if GetRequestStream itself failed, so only a
                    // stream obtained before a failing Write gets closed.
                    if (requestStream != null)
                    {
                        requestStream.Close();
                    }
                    return "网络连接异常";
                }
                catch (Exception)
                {
                    if (requestStream != null)
                    {
                        requestStream.Close();
                    }
                    return "网络连接异常";
                }
                // The body is read as UTF-8 whatever charset the server declares.
                // The response is closed with its reader, so the connection goes back to the pool.
                using (StreamReader reader = new StreamReader(httpWebRequest.GetResponse().GetResponseStream(), Encoding.UTF8))
                {
                    result = reader.ReadToEnd();
                }
            }
            catch (WebException webException)
            {
                HttpWebResponse response = (HttpWebResponse)webException.Response;
                // With no response, as on a timeout or failed connection, the result is "402", the
                // same as a real 402 status.
                if (response == null)
                {
                    result = "402";
                }
                else if (response.StatusCode != HttpStatusCode.PaymentRequired)
                {
                    result = "网络连接异常";
                }
                else
                {
                    result = "402";
                }
                // Closing the error response frees its connection; the null-conditional call
                // covers the no-response case.
                response?.Close();
            }
            return result;
        }
    }
}
