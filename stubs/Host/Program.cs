// A stand-in doing IIS's part for the service: it creates an ASP.NET application domain over the
// site folder (src/, the folder holding Web.config), so that WebConfigurationManager reads Web.config
// and Server.MapPath resolves under the site folder, and opens in that domain a WebServiceHost for
// each of the three services at its .svc address, and serves the site folder's files on the same port.
// It also starts the SMTP and SMS stand-ins.
//
// Usage: mono src/bin/Host.exe [siteFolder] [port] [smtpPort] [smsPort]
//   siteFolder defaults to the parent of the folder holding Host.exe (src/), port to 8090,
//   smtpPort to 2525, smsPort to 8091. MAIL_DIR and SMS_DIR override where mail and SMS
//   messages are stored (default: run/mail and run/sms beside the site folder).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Threading;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;

namespace SynoLiaHost
{
    public class Program : MarshalByRefObject
    {
        static void Main(string[] args)
        {
            string exeDir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            string site = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(exeDir, ".."));
            int port = args.Length > 1 ? int.Parse(args[1]) : 8090;
            int smtpPort = args.Length > 2 ? int.Parse(args[2]) : 2525;
            int smsPort = args.Length > 3 ? int.Parse(args[3]) : 8091;
            string run = Path.GetFullPath(Path.Combine(site, "..", "run"));

            foreach (string folder in new[] { "profile-photo", "feedback-image", "pobPhotos", "expense-type", "App_Data" })
                Directory.CreateDirectory(Path.Combine(site, folder));

            SmtpStandIn.Start(smtpPort, Environment.GetEnvironmentVariable("MAIL_DIR") ?? Path.Combine(run, "mail"));
            SmsGatewayStandIn.Start("http://127.0.0.1:" + smsPort + "/", Environment.GetEnvironmentVariable("SMS_DIR") ?? Path.Combine(run, "sms"));

            var app = (Program)ApplicationHost.CreateApplicationHost(typeof(Program), "/", site);
            foreach (string address in app.Open(port))
                Console.WriteLine("Listening: " + address);
            Console.WriteLine("Site folder: " + site);
            Thread.Sleep(Timeout.Infinite);
        }

        // The object lives in the ASP.NET domain for as long as the program runs.
        public override object InitializeLifetimeService() { return null; }

        static readonly List<WebServiceHost> hosts = new List<WebServiceHost>();

        // Runs in the ASP.NET application domain.
        public string[] Open(int port)
        {
            var services = new[] {
                new { Name = "Service1.svc", Type = typeof(SynoLia.Service1), Contract = typeof(SynoLia.IService1) },
                new { Name = "retailerapp.svc", Type = typeof(SynoLia.retailerapp), Contract = typeof(SynoLia.Iretailerapp) },
                new { Name = "visit.svc", Type = typeof(SynoLia.visit), Contract = typeof(SynoLia.Ivisit) },
            };
            var addresses = new List<string>();
            foreach (var s in services)
            {
                const int max = 20 * 1024 * 1024;   // a base64 photo of several MB
                var web = new WebHttpBinding { MaxReceivedMessageSize = max, MaxBufferSize = max, MaxBufferPoolSize = max };
                web.HostNameComparisonMode = HostNameComparisonMode.Exact;   // listen on 127.0.0.1 only
                web.ReaderQuotas.MaxStringContentLength = max;
                web.ReaderQuotas.MaxArrayLength = max;
                web.ReaderQuotas.MaxBytesPerRead = max;
                string address = "http://127.0.0.1:" + port + "/" + s.Name;
                var host = new WebServiceHost(s.Type, new Uri(address));
                host.AddServiceEndpoint(s.Contract, web, "");
                host.Description.Behaviors.Add(new HttpContextBehavior(s.Name));
                host.Open();
                hosts.Add(host);
                addresses.Add(address);
            }
            ServeFiles(port);
            return addresses.ToArray();
        }

        // IIS's static files: a GET of any other address answers the file at that path under the site
        // folder (a double slash as one), when its type is known and it is not in bin/ or App_Data/, else 404.
        static void ServeFiles(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() => {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    try { ServeFile(context); }
                    catch (Exception e) { Console.WriteLine("Files: " + e.Message); }
                }
            }) { IsBackground = true }.Start();
        }

        static void ServeFile(HttpListenerContext context)
        {
            using (HttpListenerResponse response = context.Response)
            {
                string site = HttpRuntime.AppDomainAppPath;
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Replace('\\', '/');
                string file = Path.GetFullPath(Path.Combine(site, path.TrimStart('/')));
                string type = MimeMapping.GetMimeMapping(file);
                if (!file.StartsWith(site) || !File.Exists(file) || type == "application/octet-stream" || path.Split('/').Intersect(new[] { "bin", "App_Data" }, StringComparer.OrdinalIgnoreCase).Any())
                {
                    response.StatusCode = 404;
                    return;
                }
                byte[] bytes = File.ReadAllBytes(file);
                response.ContentType = type;
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
        }
    }

    // Gives each call an HttpContext, as IIS did, so that HttpContext.Current.Server.MapPath works,
    // and the culture of Web.config's system.web/globalization, as IIS set it for each request.
    // Under Mono the inspector runs on the thread that then runs the operation. The context needs
    // a worker request: Mono's HttpRequest.MapPath gives null without one. The page is the .svc
    // name, so relative paths resolve against the site folder as they did under IIS.
    //
    // It also answers a request that fails outside the operation (a body that is not the wrapped
    // JSON, a wrong content type) with a JSON error of status 500: Mono's own fault reply for those
    // throws while being written and ends the whole process.
    class HttpContextBehavior : IServiceBehavior, IDispatchMessageInspector, IErrorHandler
    {
        readonly string page;
        public HttpContextBehavior(string page) { this.page = page; }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher cd in host.ChannelDispatchers)
            {
                cd.ErrorHandlers.Add(this);
                foreach (EndpointDispatcher ed in cd.Endpoints)
                    ed.DispatchRuntime.MessageInspectors.Add(this);
            }
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest(page, "", TextWriter.Null));
            var globalization = (GlobalizationSection)WebConfigurationManager.GetSection("system.web/globalization");
            Thread.CurrentThread.CurrentCulture = new CultureInfo(globalization.Culture);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(globalization.UICulture);
            return null;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, "", error.Message, new DataContractJsonSerializer(typeof(string)));
            fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
            fault.Properties.Add(HttpResponseMessageProperty.Name, new HttpResponseMessageProperty { StatusCode = HttpStatusCode.InternalServerError });
        }

        public bool HandleError(Exception error)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("s") + " request failed: " + error.Message);
            return false;   // under Mono, true would mean "no reply at all" and ProvideFault would not be called
        }

        public void BeforeSendReply(ref Message reply, object correlationState) { }
        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }
        public void Validate(ServiceDescription description, ServiceHostBase host) { }
    }
}
