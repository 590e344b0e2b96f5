/*
 * Posts a JSON string to a service URL with the sig query parameter and Authorization header built
 * by CallConfig, then returns the response body as text. Both credentials come from one timestamp
 * taken at the start.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace BELVADEX.Caller.Framework.Caller
{
    /// <summary>
    /// 发起请求
    /// </summary>
    public class RequestHelper
    {
        /// <summary>
        /// 发起请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        public static string GetResponse(string url, string json)
        {
            // The time is read once so the sig and the Authorization header share the same second.
            // Two separate DateTime.Now reads could cross a second boundary and disagree.
            var dateTime = new DateTime(DateTime.Now.Ticks);
            // sig is appended with "?", so url must not already carry a query string.
            url = url + "?sig=" + CallConfig.GetSigParameter(dateTime);

            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Credentials = CredentialCache.DefaultCredentials;
            request.ContentType = "application/json;charset=utf-8;";
            request.Method = "POST";
            request.Headers.Add("Authorization:" + CallConfig.GetAuthorization(dateTime) + ";");
            request.Accept = "application/json;";
            
            //序列化JSON，发送请求
            byte[] bufferUTF8 = Encoding.UTF8.GetBytes(json);

            Stream newStream = request.GetRequestStream();
            newStream.Write(bufferUTF8, 0, bufferUTF8.Length);
            newStream.Close();

            //接收响应报文
            string result = null;
            using (WebResponse response = request.GetResponse())
            {
                Stream stream = response.GetResponseStream();
                // A null stream gives null. A non-success HTTP status makes GetResponse throw
                // WebException before this point is reached.
                if (stream == null) return null;
                StreamReader sr = new StreamReader(stream);
                result = sr.ReadToEnd();
                sr.Close();
                stream.Close();
                response.Close();
            }
            return result;
        }
    }
}
