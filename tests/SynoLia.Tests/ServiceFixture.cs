using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>
    /// The running program: reuses one that answers on the README's address, else starts it with
    /// the README's command (start.sh) and stops it at the end.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const string Address = "http://127.0.0.1:8090/";
        public static readonly string Root = FindRoot();
        readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };
        readonly Process started;
        readonly string connectionString;

        public ServiceFixture()
        {
            for (int i = 0; i < 90 && !Answers() && Host_Running(); i++)
                System.Threading.Thread.Sleep(1000);
            if (!Answers())
            {
                Directory.CreateDirectory(Path.Combine(Root, "run"));
                started = Process.Start(new ProcessStartInfo("bash", "-c \"exec bash start.sh > run/test-start.log 2>&1\"")
                    { WorkingDirectory = Root, UseShellExecute = false });
                Stopwatch wait = Stopwatch.StartNew();
                while (!Answers())
                {
                    if (started.HasExited || wait.Elapsed > TimeSpan.FromMinutes(5))
                        throw new Exception("start.sh did not bring the program up: " + File.ReadAllText(Path.Combine(Root, "run/test-start.log")));
                    System.Threading.Thread.Sleep(1000);
                }
            }
            connectionString = XDocument.Load(Path.Combine(Root, "src/Web.config")).Descendants("add")
                .First(e => (string)e.Attribute("name") == "accolades_db_connection").Attribute("connectionString").Value;
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "start.sh"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        /// <summary>A host started by hand may still be starting: wait for it rather than start another.</summary>
        static bool Host_Running()
        {
            Process pgrep = Process.Start(new ProcessStartInfo("pgrep", "-f src/bin/Host.exe") { UseShellExecute = false, RedirectStandardOutput = true });
            pgrep.WaitForExit();
            return pgrep.ExitCode == 0;
        }

        bool Answers()
        {
            try { return Post("Service1.svc", "Master_State", "{}") != null; }
            catch (Exception) { return false; }
        }

        string Post(string service, string operation, string requestData)
        {
            string body = JsonConvert.SerializeObject(new { requestData });
            HttpResponseMessage response = http.PostAsync(Address + service + "/" + operation, new StringContent(body, Encoding.UTF8, "application/json")).Result;
            return JsonConvert.DeserializeObject<string>(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>Calls an operation with the request object and gives the JSON it answers.</summary>
        public JToken Call(string service, string operation, object request)
        {
            return JToken.Parse(Post(service + ".svc", operation, request as string ?? JsonConvert.SerializeObject(request)));
        }

        /// <summary>Runs SQL on the program's database; @p0, @p1, ... are the values; gives the first value.</summary>
        public object Sql(string sql, params object[] values)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                MySqlCommand command = new MySqlCommand(sql, connection);
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                return command.ExecuteScalar();
            }
        }

        /// <summary>Adds an employee with a login that has no password yet; gives the EmployeeId.</summary>
        public long Add_Employee(string code, string designation, long parentId = 0, long hqId = 0)
        {
            long id = Convert.ToInt64(Sql("INSERT INTO EmployeeMaster (EmployeeCode, FirstName, LastName, DesignationId, ParentEmployeeId, HeadQuaterId, ContactNo, EmailId) " +
                "VALUES (@p0, @p1, 'Test', @p4, NULLIF(@p2, 0), NULLIF(@p3, 0), '9000000000', CONCAT(@p0, '@mail.example')); " +
                "SELECT LAST_INSERT_ID();", code, "Name" + code, parentId, hqId, Array.IndexOf(new[] { "BM", "RM", "ZM", "NSM" }, designation) + 1));
            Sql("INSERT INTO Login (EmployeeId) VALUES (@p0)", id);
            return id;
        }

        public static string New_Code(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpper();
        }

        public void Dispose()
        {
            if (started != null && !started.HasExited)
            {
                Process.Start("pkill", "-f src/bin/Host.exe").WaitForExit();
                started.WaitForExit(10000);
            }
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
