// Stand-in for an SMTP mail server: a minimal SMTP listener on this machine (HELO/EHLO, MAIL, RCPT, DATA,
// QUIT) that records each mail (receivers, subject and text) in App_Data/outbox.log instead of sending it on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Stubs
{
    public class SmtpStandIn
    {
        private TcpListener listener;

        public void Start(int port)
        {
            // Binds to the loopback address only, so only clients on this machine can connect,
            // unlike a mail server reachable over the network.
            listener = new TcpListener(IPAddress.Loopback, port);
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
            while (listener != null)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Session(client));
            }
        }

        private static void Session(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                var receivers = new List<string>();
                writer.WriteLine("220 localhost SMTP stand-in");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Commands are accepted in any order, with no sequence checks. EHLO gets a
                    // single 250 line that lists no extensions, and AUTH, STARTTLS and the like
                    // get 502, whereas a real server answers RCPT before MAIL with 503.
                    string command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                    if (command == "QUIT")
                    {
                        writer.WriteLine("221 Bye");
                        return;
                    }
                    if (command == "RCPT")
                    {
                        receivers.Add(line.Substring(line.IndexOf(':') + 1).Trim().Trim('<', '>'));
                        writer.WriteLine("250 OK");
                    }
                    else if (command == "DATA")
                    {
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        var data = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                            data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\n");
                        Part(data.ToString(), out string subject, out string text);
                        // The mail is written to the outbox and never relayed. Its subject and
                        // text come from Part, which follows only the first part of a multipart
                        // message.
                        Outbox.Write("Mail", string.Join(",", receivers), subject + " " + text);
                        receivers.Clear();
                        writer.WriteLine("250 OK queued");
                    }
                    else if (command == "HELO" || command == "EHLO" || command == "MAIL" || command == "RSET" || command == "NOOP")
                        writer.WriteLine("250 OK");
                    else
                        writer.WriteLine("502 Command not implemented");
                }
            }
        }

        /// <summary>Reads the subject and the text of a MIME part (the first part of a multipart one).</summary>
        private static void Part(string message, out string subject, out string text)
        {
            int split = message.IndexOf("\n\n", StringComparison.Ordinal);
            string head = Regex.Replace(split < 0 ? message : message.Substring(0, split), @"\n[ \t]+", " ");
            string body = split < 0 ? "" : message.Substring(split + 2);
            var headers = head.Split('\n').Where(h => h.Contains(":"))
                .GroupBy(h => h.Substring(0, h.IndexOf(':')).Trim().ToLowerInvariant())
                .ToDictionary(g => g.Key, g => g.First().Substring(g.First().IndexOf(':') + 1).Trim());
            headers.TryGetValue("subject", out subject);
            subject = Regex.Replace(subject ?? "", @"=\?([^?]+)\?([BbQq])\?([^?]*)\?=",
                m => Charset(m.Groups[1].Value).GetString(m.Groups[2].Value.ToUpperInvariant() == "B"
                    ? Convert.FromBase64String(m.Groups[3].Value) : QuotedPrintable(m.Groups[3].Value.Replace('_', ' '))));
            headers.TryGetValue("content-type", out string type);
            var boundary = Regex.Match(type ?? "", "boundary=\"?([^\";]+)\"?");
            if (boundary.Success)
            {
                string first = body.Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None).Skip(1).FirstOrDefault() ?? "";
                Part(first.TrimStart('\n'), out _, out text);
                return;
            }
            var charset = Charset(Regex.Match(type ?? "", "charset=\"?([^\";]+)").Groups[1].Value);
            headers.TryGetValue("content-transfer-encoding", out string encoding);
            switch ((encoding ?? "").ToLowerInvariant())
            {
                case "base64":
                    text = charset.GetString(Convert.FromBase64String(body.Replace("\n", "")));
                    break;
                case "quoted-printable":
                    text = charset.GetString(QuotedPrintable(body.Replace("=\n", "")));
                    break;
                default:
                    text = body;
                    break;
            }
            text = text.Trim();
        }

        private static Encoding Charset(string name)
        {
            try
            {
                return string.IsNullOrEmpty(name) ? Encoding.UTF8 : Encoding.GetEncoding(name);
            }
            catch (ArgumentException)
            {
                return Encoding.UTF8;
            }
        }

        private static byte[] QuotedPrintable(string text)
        {
            var bytes = new List<byte>();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '=' && i + 2 < text.Length && Uri.IsHexDigit(text[i + 1]) && Uri.IsHexDigit(text[i + 2]))
                {
                    bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                    bytes.AddRange(Encoding.UTF8.GetBytes(text[i].ToString()));
            }
            return bytes.ToArray();
        }
    }
}
