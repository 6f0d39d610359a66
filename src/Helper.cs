using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Web.Configuration;
using Newtonsoft.Json.Linq;
using SynoLia;

/// <summary>
/// The helpers that the services share: the request JSON, sessions, codes, lookups by name,
/// distances, dates and the mails and SMS that the operations send.
/// </summary>
public static class Helper
{
    static readonly Random random = new Random();

    /// <summary>
    /// The request's plain fields become the one row of Tables[0], as the text they were sent as;
    /// each array of objects in it (an empty one too) becomes a further table, in their order.
    /// </summary>
    public static DataSet convertJsonStringToDataSet(string jsonString)
    {
        DataSet ds = new DataSet();
        JObject request = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(jsonString, new Newtonsoft.Json.JsonSerializerSettings { DateParseHandling = Newtonsoft.Json.DateParseHandling.None });
        DataTable fields = ds.Tables.Add("Table");
        DataRow row = fields.NewRow();
        fields.Rows.Add(row);
        foreach (JProperty property in request.Properties())
        {
            if (property.Value.Type == JTokenType.Array && property.Value.All(t => t.Type == JTokenType.Object))
            {
                DataTable list = ds.Tables.Add(property.Name);
                foreach (JObject item in property.Value)
                {
                    DataRow itemRow = list.NewRow();
                    foreach (JProperty itemProperty in item.Properties())
                    {
                        if (!list.Columns.Contains(itemProperty.Name)) list.Columns.Add(itemProperty.Name);
                        itemRow[itemProperty.Name] = Field_Value(itemProperty.Value);
                    }
                    list.Rows.Add(itemRow);
                }
            }
            else
            {
                fields.Columns.Add(property.Name);
                row[property.Name] = Field_Value(property.Value);
            }
        }
        return ds;
    }

    static object Field_Value(JToken token)
    {
        if (token.Type == JTokenType.Null) return DBNull.Value;
        if (token.Type == JTokenType.Object || token.Type == JTokenType.Array) return token.ToString(Newtonsoft.Json.Formatting.None);
        return Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
    }

    /// <summary>The session id of a login: the same two values always give the same id.</summary>
    public static string Generate_N_Validate_Session(string id, string loginId)
    {
        using (SHA256 sha = SHA256.Create())
        {
            byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(id.Trim() + "|" + loginId.Trim()));
            return string.Concat(hash.Select(b => b.ToString("x2")));
        }
    }

    public static long getParentEmployeeId(long employeeId, string connString)
    {
        object parentId = SqlHelper.ExecuteScalar(connString, "EmployeeMaster_Get_ParentEmployeeId", employeeId);
        return (parentId == null || parentId == DBNull.Value) ? 0 : Convert.ToInt64(parentId);
    }

    public static DataSet Get_Employee_Designation_By_EmployeeId(long employeeId)
    {
        string connString = WebConfigurationManager.ConnectionStrings["accolades_db_connection"].ConnectionString;
        return SqlHelper.ExecuteDataset(connString, "EmployeeMaster_Get", employeeId);
    }

    public static string GetRandomPasswordUsingGUID(int length)
    {
        return Guid.NewGuid().ToString("N").Substring(0, length);
    }

    public static string getRandomNumericDateTimeValue()
    {
        lock (random) return DateTime.Now.ToString("yyMMddHHmmss") + random.Next(100, 1000);
    }

    public static string generateRandom8DigitNumber()
    {
        lock (random) return random.Next(10000000, 100000000).ToString();
    }

    /// <summary>The id of the state of that name; a state not yet known is added.</summary>
    public static long State_Id_Get_By_StateName(string connString, string stateName, long employeeId = 0)
    {
        return Convert.ToInt64(SqlHelper.ExecuteScalar(connString, "StateMaster_Get_Id_By_StateName", stateName, employeeId));
    }

    /// <summary>The id of the city of that name in the state; a city not yet known is added.</summary>
    public static long City_Id_Get_By_CityName(string connString, string cityName, long stateId, long employeeId = 0)
    {
        return Convert.ToInt64(SqlHelper.ExecuteScalar(connString, "CityMaster_Get_Id_By_CityName", cityName, stateId, employeeId));
    }

    /// <summary>The id of the area of that name in the city; an area not yet known is added.</summary>
    public static long CityArea_Id_Get_By_CityAreaName(string connString, string cityAreaName, long cityId, long employeeId = 0)
    {
        return Convert.ToInt64(SqlHelper.ExecuteScalar(connString, "CityAreaMaster_Get_Id_By_CityAreaName", cityAreaName, cityId, employeeId));
    }

    public static string Order_Get_New_OrderNo(string connString)
    {
        return Convert.ToString(SqlHelper.ExecuteScalar(connString, "Order_Get_New_OrderNo"));
    }

    public static DateTime getIndianTime()
    {
        return DateTime.UtcNow.AddHours(5.5);
    }

    /// <summary>The week of the month that the date falls in, weeks starting on Sunday.</summary>
    public static int GetWeekOfMonth(this DateTime date)
    {
        DateTime first = new DateTime(date.Year, date.Month, 1);
        return (date.Day + (int)first.DayOfWeek - 1) / 7 + 1;
    }

    /// <summary>The distance between two points: unit 'K' kilometres, 'N' nautical miles, else miles.</summary>
    public static double distanceInKilometer(double lat1, double lon1, double lat2, double lon2, char unit)
    {
        double theta = lon1 - lon2;
        double dist = Math.Sin(Radians(lat1)) * Math.Sin(Radians(lat2)) + Math.Cos(Radians(lat1)) * Math.Cos(Radians(lat2)) * Math.Cos(Radians(theta));
        dist = Math.Acos(Math.Min(1, Math.Max(-1, dist))) * 180 / Math.PI * 60 * 1.1515;
        if (unit == 'K') return dist * 1.609344;
        if (unit == 'N') return dist * 0.8684;
        return dist;
    }

    static double Radians(double degrees)
    {
        return degrees * Math.PI / 180;
    }

    /// <summary>The great-circle distance in kilometres (haversine, on a sphere of radius 6376.5 km).</summary>
    public static double CalculateDistanceInKms(double lat1, double lon1, double lat2, double lon2)
    {
        double a = Math.Pow(Math.Sin(Radians(lat2 - lat1) / 2), 2) + Math.Cos(Radians(lat1)) * Math.Cos(Radians(lat2)) * Math.Pow(Math.Sin(Radians(lon2 - lon1) / 2), 2);
        return 6376.5 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
    }

    /// <summary>A name made fit for a file name: letters and digits stay, the rest become '_'.</summary>
    public static string Format_Image_Name(string name)
    {
        return new string(Convert.ToString(name).Trim().Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
    }

    public static string Email_Standard_Template(string message)
    {
        return "<html><body style=\"font-family:Arial,sans-serif;font-size:14px\"><p>Dear Sir/Madam,</p><div>" + message +
            "</div><p>Regards,<br/>Admin</p><p style=\"font-size:11px;color:#888\">This is a system generated mail, please do not reply.</p></body></html>";
    }

    public static string Email_Standard_Template_RetailerApp(string message)
    {
        return "<html><body style=\"font-family:Arial,sans-serif;font-size:14px\"><p>Dear Customer,</p><p>Thank you for your order.</p><div>" + message +
            "</div><p>Regards,<br/>Orders Team</p><p style=\"font-size:11px;color:#888\">This is a system generated mail, please do not reply.</p></body></html>";
    }

    /// <summary>The products of the order as an HTML table.</summary>
    public static string Email_Template_Order_Detail_RetailerApp(long orderId, string connString)
    {
        DataSet ds = SqlHelper.ExecuteDataset(connString, "Order_Products_Get_By_OrderId", orderId);
        StringBuilder html = new StringBuilder("<table border=\"1\" cellpadding=\"4\" cellspacing=\"0\"><tr>");
        if (ds.Tables.Count == 0) return html.Append("</tr></table>").ToString();
        foreach (DataColumn dc in ds.Tables[0].Columns) html.Append("<th>").Append(WebUtility.HtmlEncode(dc.ColumnName)).Append("</th>");
        html.Append("</tr>");
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            html.Append("<tr>");
            foreach (DataColumn dc in ds.Tables[0].Columns) html.Append("<td>").Append(WebUtility.HtmlEncode(Convert.ToString(dr[dc]))).Append("</td>");
            html.Append("</tr>");
        }
        return html.Append("</table>").ToString();
    }

    /// <summary>
    /// Sends an HTML mail through the SMTP server of Web.config (system.net/mailSettings).
    /// Addresses in to, cc and bcc are separated by ';'.
    /// </summary>
    public static void Send_Email_Custom_Sender(string to, string htmlBody, string subject, string bcc, string cc, string from)
    {
        using (MailMessage mail = new MailMessage())
        {
            mail.From = new MailAddress(from);
            foreach (string address in Convert.ToString(to).Split(';').Where(a => a.Trim() != "")) mail.To.Add(address.Trim());
            foreach (string address in Convert.ToString(cc).Split(';').Where(a => a.Trim() != "")) mail.CC.Add(address.Trim());
            foreach (string address in Convert.ToString(bcc).Split(';').Where(a => a.Trim() != "")) mail.Bcc.Add(address.Trim());
            mail.Subject = subject;
            mail.Body = htmlBody;
            mail.IsBodyHtml = true;
            using (SmtpClient smtp = new SmtpClient())
                smtp.Send(mail);
        }
    }

    public static void send_Email_Retailer_App(string to, string htmlBody, string subject, string bcc, string cc, string from)
    {
        Send_Email_Custom_Sender(to, htmlBody, subject, bcc, cc, from);
    }

    /// <summary>
    /// Calls the SMS gateway with the URL's path and query, at the gateway address of Web.config
    /// (appSetting SMSGatewayAddress), and returns its answer.
    /// </summary>
    public static string Call_SMS_URL(string url)
    {
        Uri uri = new Uri(url);
        string gateway = WebConfigurationManager.AppSettings["SMSGatewayAddress"].TrimEnd('/');
        using (WebClient client = new WebClient())
            return client.DownloadString(gateway + uri.PathAndQuery);
    }
}
