// A stand-in for the outside SMTP server: it listens on 127.0.0.1, speaks enough SMTP for
// System.Net.Mail.SmtpClient and stores each message it receives as one .eml file in a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SynoLiaHost
{
    static class SmtpStandIn
    {
        static string mailDir;
        static int count;

        public static void Start(int port, string folder)
        {
            mailDir = Path.GetFullPath(folder);
            Directory.CreateDirectory(mailDir);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SMTP stand-in: 127.0.0.1:" + port + ", mail in " + mailDir);
            new Thread(() => {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        static void Serve(TcpClient client)
        {
            // Latin-1 passes every byte through unchanged.
            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, latin1))
            using (var writer = new StreamWriter(stream, latin1) { NewLine = "\r\n", AutoFlush = true })
            {
                try
                {
                    string from = null;
                    var to = new List<string>();
                    writer.WriteLine("220 127.0.0.1 SMTP stand-in ready");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string verb = (line.Length >= 4 ? line.Substring(0, 4) : line).ToUpperInvariant();
                        // Unlike a real SMTP server, EHLO here answers with a single 250 line that
                        // lists no extensions, so a client is offered no AUTH, STARTTLS or SIZE.
                        // Every MAIL and RCPT address is accepted without a check, and any verb
                        // not handled below, AUTH and STARTTLS included, gets 502.
                        if (verb == "EHLO" || verb == "HELO") { from = null; to.Clear(); writer.WriteLine("250 127.0.0.1"); }
                        else if (verb == "MAIL") { from = Address(line); to.Clear(); writer.WriteLine("250 OK"); }
                        else if (verb == "RCPT") { to.Add(Address(line)); writer.WriteLine("250 OK"); }
                        else if (verb == "RSET") { from = null; to.Clear(); writer.WriteLine("250 OK"); }
                        else if (verb == "NOOP") writer.WriteLine("250 OK");
                        else if (verb == "QUIT") { writer.WriteLine("221 Bye"); break; }
                        else if (verb == "DATA")
                        {
                            if (from == null || to.Count == 0) { writer.WriteLine("503 MAIL and RCPT first"); continue; }
                            writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            var message = new StringBuilder();
                            message.Append("X-Envelope-From: <" + from + ">\r\n");
                            message.Append("X-Envelope-To: <" + string.Join(">, <", to) + ">\r\n");
                            while ((line = reader.ReadLine()) != null && line != ".")
                                message.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                            if (line == null) break;
                            Save(message.ToString(), latin1);
                            from = null; to.Clear();
                            writer.WriteLine("250 OK message stored");
                        }
                        else writer.WriteLine("502 Command not implemented");
                    }
                }
                catch (IOException) { }
            }
        }

        // "MAIL FROM:<a@b> SIZE=12" gives "a@b".
        static string Address(string line)
        {
            int start = line.IndexOf('<'), end = line.IndexOf('>');
            if (start >= 0 && end > start) return line.Substring(start + 1, end - start - 1);
            int colon = line.IndexOf(':');
            return line.Substring(colon + 1).Trim().Split(' ')[0];
        }

        // Written under a temporary name first, so that an .eml file is always complete.
        static void Save(string message, Encoding encoding)
        {
            string name = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + Interlocked.Increment(ref count).ToString("D4");
            string temp = Path.Combine(mailDir, name + ".tmp");
            File.WriteAllText(temp, message, encoding);
            File.Move(temp, Path.Combine(mailDir, name + ".eml"));
        }
    }
}
