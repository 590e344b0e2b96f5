// Stand-in host for the remote HTTP servers the library talks to (UU errand API, ShanSong delivery API,
// privacy-number "Caller" service, Baidu Map, WeChat): one HttpListener on this machine. Paths under /uu/, /shansong/,
// /caller/, /baidu/ and /wx/ go to the stand-in of that server; the settings UUApiUrl, ShanSongHost, CallBaseUrl,
// BaiduMapUrl and WxPay_RefundUrl point here.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class StandInServer
    {
        private HttpListener listener;
        private readonly UUStandIn uu = new UUStandIn();
        private readonly ShanSongStandIn shanSong = new ShanSongStandIn();
        private readonly MaskNumberStandIn maskNumber = new MaskNumberStandIn();
        private readonly BaiduMapStandIn baiduMap = new BaiduMapStandIn();
        private readonly WxStandIn wx = new WxStandIn();

        /// <summary>Starts listening on a prefix such as "http://127.0.0.1:18080/".</summary>
        public void Start(string prefix)
        {
            listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener?.Stop();
            listener = null;
        }

        private void Loop()
        {
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            string path = request.Url.AbsolutePath;
            string json = null;
            try
            {
                if (path.StartsWith("/uu/"))
                    json = uu.Handle(path.Substring(4), body);
                else if (path.StartsWith("/shansong/"))
                    json = shanSong.Handle(path.Substring(9), request.QueryString, body);
                else if (path.StartsWith("/caller/"))
                    json = maskNumber.Handle(request.QueryString["sig"], request.Headers["Authorization"], body);
                else if (path.StartsWith("/baidu/"))
                    json = baiduMap.Handle(request.QueryString);
                else if (path.StartsWith("/wx/"))
                    json = wx.Handle(path.Substring(4), body);
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 400;
                json = "{\"error\":\"" + ex.Message.Replace("\"", "'") + "\"}";
            }
            if (json == null)
                context.Response.StatusCode = 404;
            byte[] bytes = Encoding.UTF8.GetBytes(json ?? "");
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>Great-circle distance in km, used by the delivery stand-ins to price a trip.</summary>
        internal static double Distance(double lat1, double lng1, double lat2, double lng2)
        {
            double rad = Math.PI / 180;
            double a = Math.Pow(Math.Sin((lat1 - lat2) * rad / 2), 2) + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Pow(Math.Sin((lng1 - lng2) * rad / 2), 2);
            return 2 * Math.Asin(Math.Sqrt(a)) * 6378.137;
        }

        /// <summary>Upper-case hex MD5 of the UTF-8 text, used to derive ids from a request.</summary>
        internal static string Hash(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
        }
    }
}
