// A stand-in for the SMS gateway: it takes the gateway's GET requests
// (/API/R1/?module=TRANS_SMS&apikey=..&to=<number>&from=..&templatename=<t>&var1=..&var2=..),
// appends one line per message to messages.txt in a folder, and answers as the gateway does.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace SynoLiaHost
{
    static class SmsGatewayStandIn
    {
        static readonly object fileLock = new object();

        public static void Start(string prefix, string folder)
        {
            string file = Path.Combine(Path.GetFullPath(folder), "messages.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("SMS gateway stand-in: " + prefix + ", messages in " + file);
            new Thread(() => {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    try { Answer(context, file); }
                    catch (Exception e) { Console.WriteLine("SMS stand-in: " + e.Message); }
                }
            }) { IsBackground = true }.Start();
        }

        static void Answer(HttpListenerContext context, string file)
        {
            var q = context.Request.QueryString;
            string body;
            if (!context.Request.Url.AbsolutePath.StartsWith("/API/R1", StringComparison.OrdinalIgnoreCase))
            {
                context.Response.StatusCode = 404;
                body = "{\"Status\":\"Error\",\"Details\":\"Unknown address\"}";
            }
            else if (string.IsNullOrEmpty(q["to"]))
                body = "{\"Status\":\"Error\",\"Details\":\"Missing parameter to\"}";
            else
            {
                string id = Guid.NewGuid().ToString();
                string line = string.Join("\t", q["to"], q["templatename"], q["var1"], q["var2"], DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                lock (fileLock) File.AppendAllText(file, line + Environment.NewLine);
                body = "{\"Status\":\"Success\",\"Details\":\"" + id + "\"}";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
