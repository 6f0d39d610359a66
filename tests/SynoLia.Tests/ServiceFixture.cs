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
            long id = Insert("INSERT INTO EmployeeMaster (EmployeeCode, FirstName, LastName, DesignationId, ParentEmployeeId, HeadQuaterId, ContactNo, EmailId) " +
                "VALUES (@p0, @p1, 'Test', @p4, NULLIF(@p2, 0), NULLIF(@p3, 0), '9000000000', CONCAT(@p0, '@mail.example'))",
                code, "Name" + code, parentId, hqId, Array.IndexOf(new[] { "BM", "RM", "ZM", "NSM" }, designation) + 1);
            Sql("INSERT INTO Login (EmployeeId) VALUES (@p0)", id);
            return id;
        }

        /// <summary>Runs an INSERT (values as in Sql); gives the id that it made.</summary>
        public long Insert(string sql, params object[] values)
        {
            return Convert.ToInt64(Sql(sql + "; SELECT LAST_INSERT_ID();", values));
        }

        /// <summary>The password that Sign_In_Employee and Sign_In_Retailer create.</summary>
        public const string Password = "Welcome@123";

        /// <summary>An employee (see Add_Employee) who has created the first password and signed in:
        /// the fields that each of its calls carries (EmployeeId, SessionID, DeviceID), and its EmpCode.</summary>
        public JObject Sign_In_Employee(string designation, long parentId = 0, long hqId = 0)
        {
            string code = New_Code(designation);
            long id = Add_Employee(code, designation, parentId, hqId);
            Call("Service1", "Create_Password_For_FirstTime", new { EmpCode = code, Password });
            JToken login = Call("Service1", "Validate_Employee_Login", new { EmpCode = code, Password, DeviceID = "D1" })[0];
            return new JObject { ["EmployeeId"] = id.ToString(), ["SessionID"] = (string)login["SessionId"], ["DeviceID"] = "D1", ["EmpCode"] = code };
        }

        /// <summary>A retailer of the employee (Asha Kale, "Shop " and the code), with a login that has no password yet; gives its id.</summary>
        public long Add_Retailer(string code, long employeeId = 0, long customerTypeId = 1, string phone = "9811111111")
        {
            long id = Insert("INSERT INTO BusinessPartnerMaster (Code, FirstName, LastName, BusinessName, CustomerTypeId, EmployeeId, Phone1) " +
                "VALUES (@p0, 'Asha', 'Kale', CONCAT('Shop ', @p0), @p1, @p2, @p3)", code, customerTypeId, employeeId, phone);
            Sql("INSERT INTO Login (BusinessPartnerId, Password) VALUES (@p0, '')", id);
            return id;
        }

        /// <summary>A retailer (see Add_Retailer) who has created the first password and signed in in retailerapp:
        /// the fields that each of its calls carries (BusinessPartnerId, SessionID, DeviceID).</summary>
        public JObject Sign_In_Retailer(long customerTypeId = 1, long employeeId = 0, string code = null)
        {
            code = code ?? New_Code("BP");
            long id = Add_Retailer(code, employeeId, customerTypeId);
            Call("retailerapp", "Create_BusinessPartner_Password_For_FirstTime", new { BPCode = code, Password });
            JToken login = Call("retailerapp", "Validate_BusinessPartner_Login", new { BPCode = code, Password, DeviceID = "D1" })[0];
            return new JObject { ["BusinessPartnerId"] = id.ToString(), ["SessionID"] = (string)login["SessionId"], ["DeviceID"] = "D1" };
        }

        /// <summary>Calls an operation with the request (as Sign_In_Employee gives it, say) and the operation's own fields; gives the first answer.</summary>
        public JToken Call(string operation, object request, object fields = null, string service = "Service1")
        {
            return Call(service, operation, fields == null ? request : JObject.FromObject(request).With(fields))[0];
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

    /// <summary>Requests of a signed-in person and the values of answers.</summary>
    public static class Json
    {
        /// <summary>A copy of the request with the operation's own fields added (a field given replaces the request's).</summary>
        public static JObject With(this JObject request, object fields)
        {
            JObject all = (JObject)request.DeepClone();
            all.Merge(JObject.FromObject(fields));
            return all;
        }

        /// <summary>The EmployeeId of a signed-in employee.</summary>
        public static long Id(this JObject employee) => (long)employee["EmployeeId"];

        /// <summary>The EmpCode of a signed-in employee.</summary>
        public static string Code(this JObject employee) => (string)employee["EmpCode"];

        /// <summary>The values of one field of the listed rows.</summary>
        public static string[] Names(this JToken list, string field)
        {
            return list.Select(item => (string)item[field]).ToArray();
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
