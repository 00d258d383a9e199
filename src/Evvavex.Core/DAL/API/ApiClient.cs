using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace Evvavex.Core.DAL.API
{
    /// <summary>Calls the lead server's JSON API with the user's token.</summary>
    public static class ApiClient
    {
        /// <summary>The API's address: https, unless the host's appSettings give an ApiBaseUrl.</summary>
        public static string BaseUrl = "https://app.leadsync.example/api/";

        /// <summary>Sends a GET (no body) or the body as JSON with the given method, and reads the answer as T.</summary>
        public static T Send<T>(string method, string path, string token, object body = null)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.Authorization] = "Token " + token;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // method is used only when there is a body; without one the request is always a
                // GET.
                string answer = body == null
                    ? client.DownloadString(BaseUrl + path)
                    : client.UploadString(BaseUrl + path, method, JsonConvert.SerializeObject(body));
                // A JSON null answer gives default(T), which is null for a list. An error status
                // makes WebClient throw WebException first.
                return JsonConvert.DeserializeObject<T>(answer);
            }
        }
    }
}
