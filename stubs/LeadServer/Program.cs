// Stand-in for the lead server that ZenmeBex syncs with; the real server is not part of this code.
// A small HttpListener program that keeps one employee's campaigns, contacts and DNC rows from a JSON data file in memory.
// Usage: mono LeadServer.exe PORT DATA_FILE
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LeadServer
{
    public class Server
    {
        readonly HttpListener listener = new HttpListener();
        readonly JObject data;

        public Server(int port, string dataFile)
        {
            data = JObject.Parse(File.ReadAllText(dataFile));
            foreach (JToken contact in Contacts)
                contact["updated_at"] = DateTime.UtcNow;
            listener.Prefixes.Add("http://*:" + port + "/");
        }

        JArray Contacts => (JArray)data["contacts"];

        public static void Main(string[] args)
        {
            new Server(int.Parse(args[0]), args[1]).Start();
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    Handle(context);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        /// <summary>Any path outside /api/ answers 200 (the add-in's connection check); /api/ wants the employee's token.</summary>
        void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            int status = 200;
            JToken answer = "ok";
            if (path[0] == "api")
            {
                string body = new StreamReader(request.InputStream).ReadToEnd();
                if (request.Headers["Authorization"] != "Token " + data["token"])
                    status = 401;
                else
                {
                    try
                    {
                        answer = Api(request.HttpMethod + " " + string.Join("/", path.Skip(1).Select((p, i) => i == 1 ? "{uid}" : p)),
                            path.Length > 2 ? path[2] : null, request.QueryString, body);
                        status = answer == null ? 404 : 200;
                    }
                    catch (JsonException)
                    {
                        status = 400;
                        answer = null;
                    }
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer == null ? "" : answer.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        JToken Api(string route, string uid, NameValueCollection query, string body)
        {
            switch (route)
            {
                case "GET campaigns":
                    // An employee other than the data file's has no campaign list.
                    return query["employee_id"] == data["employee_id"].ToString() ? data["campaigns"] : JValue.CreateNull();
                case "GET campaigns/{uid}/contacts":
                    DateTime? since = query["since"] == null ? (DateTime?)null
                        : DateTime.Parse(query["since"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                    return new JArray(Contacts.Where(c => (string)c["campaign_UID"] == uid && (since == null || (DateTime)c["updated_at"] > since)));
                case "GET campaigns/{uid}/dnc":
                    return new JArray(data["dnc"].Where(d => (string)d["campaign_UID"] == uid));
                case "POST campaigns/{uid}/contacts":
                    var added = JArray.Parse(body);
                    foreach (JToken contact in added)
                    {
                        contact["contact_UID"] = Guid.NewGuid().ToString();
                        contact["campaign_UID"] = uid;
                        contact["updated_at"] = DateTime.UtcNow;
                        Contacts.Add(contact);
                    }
                    return added;
                case "PUT contacts":
                    var updated = new JArray();
                    foreach (JObject change in JArray.Parse(body))
                    {
                        var stored = (JObject)Contacts.FirstOrDefault(c => (string)c["contact_UID"] == (string)change["contact_UID"]);
                        if (stored == null)
                            continue;
                        stored.Merge(change);
                        stored["updated_at"] = DateTime.UtcNow;
                        updated.Add(stored);
                    }
                    return updated;
                default:
                    return null;
            }
        }
    }
}
