/*
 * Builds and sends POST requests to the back end with RestSharp, plus one multipart image upload,
 * and turns reply text into objects. Each call makes its own RestClient and sets a 20-second
 * timeout, the API key header and a SESSION_GUID header read from UserControl at call time.
 * Overloads taking a UserKey also send the USER_KEY header, and the async ones move the blocking
 * Execute onto a worker thread.
 */
using Newtonsoft.Json;
using RestSharp;
using SparkApp.DataModels;
using System.Threading.Tasks;

namespace SparkApp.Modules
{
    public static class RestHelper
    {
        /// <summary>
        /// apikeyvalue goes out unchanged in the API_KEY header of each request built here.
        /// </summary>
        private const string apikeyheadername = "API_KEY";
        private const string apikeyvalue = "<API_KEY>";
        private const string userkeyheader = "USER_KEY";

        public static IRestResponse Post(string baseUrl, string resourceUrl, string json)
        {
            var client = new RestClient(baseUrl);
            var request = new RestRequest(resourceUrl, Method.POST);
            // Timeout is in milliseconds, so 20000 gives up after 20 seconds.
            request.Timeout = 20000;
            request.AddHeader(apikeyheadername, apikeyvalue);
            request.AddHeader("SESSION_GUID", UserControl.SessionGuid);
            // The JSON string goes as the raw request body with content type application/json, not
            // as a form field.
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            request.RequestFormat = DataFormat.Json;

            // RestSharp's Execute records transport errors on the returned response instead of
            // throwing, so callers must inspect the response rather than catch.
            return client.Execute(request);
        }

        public static IRestResponse Post(string baseUrl, string resourceUrl, string json, string UserKey)
        {
            var client = new RestClient(baseUrl);
            var request = new RestRequest(resourceUrl, Method.POST);
            request.Timeout = 20000;
            request.AddHeader(apikeyheadername, apikeyvalue);
            // Same as the overload above plus the user key, which LogControl fills with the
            // current UserGuid.
            request.AddHeader(userkeyheader, UserKey);
            request.AddHeader("SESSION_GUID", UserControl.SessionGuid);
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            request.RequestFormat = DataFormat.Json;

            return client.Execute(request);
        }

        public static IRestResponse PostImage(string baseUrl, string resourceUrl, string UserKey, string imageKey)
        {
            var client = new RestClient(baseUrl);
            var request = new RestRequest(resourceUrl, Method.POST);
            request.Timeout = 20000;
            request.AddHeader(apikeyheadername, apikeyvalue);
            request.AddHeader(userkeyheader, UserKey);
            request.AddHeader("SESSION_GUID", UserControl.SessionGuid);
            // AddFile reads the file at the path in imageKey and sends it as a multipart form part
            // named Image; no JSON body is set.
            request.AddFile("Image", imageKey);
            request.RequestFormat = DataFormat.Json;

            return client.Execute(request);
        }

        /// <summary>
        /// The request runs on a worker thread, so an awaiting caller on the UI thread is not
        /// blocked while it waits for the reply.
        /// </summary>
        public static async Task<IRestResponse> PostAsync(string baseUrl, string resourceUrl, string json)
        {
            var client = new RestClient(baseUrl);
            var request = new RestRequest(resourceUrl, Method.POST);
            request.Timeout = 20000;
            request.AddHeader(apikeyheadername, apikeyvalue);
            request.AddHeader("SESSION_GUID", UserControl.SessionGuid);
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            request.RequestFormat = DataFormat.Json;

            return await Task.Run(() => client.Execute(request));
        }

        /// <summary>
        /// Runs on a worker thread like the overload above, but also sends the user key header.
        /// </summary>
        public static async Task<IRestResponse> PostAsync(string baseUrl, string resourceUrl, string json, string UserKey)
        {
            var client = new RestClient(baseUrl);
            var request = new RestRequest(resourceUrl, Method.POST);
            request.Timeout = 20000;
            request.AddHeader(apikeyheadername, apikeyvalue);
            request.AddHeader(userkeyheader, UserKey);
            request.AddHeader("SESSION_GUID", UserControl.SessionGuid);
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            request.RequestFormat = DataFormat.Json;

            return await Task.Run(() => client.Execute(request));
        }


        public static string ConvertObjectToJson(object arg)
        {
            return JsonConvert.SerializeObject(arg);
        }

        /// <summary>
        /// An empty reply (the request failed or timed out) or one starting with '&lt;' (an HTML
        /// error page) shows a toast and returns default(T) instead of parsing.
        /// </summary>
        public static T ConvertJsonToObject<T>(string json)
        {
            // The null-or-empty test must stay first, since || short-circuits and json[0] on an
            // empty string would throw.
            if (string.IsNullOrEmpty(json) || json[0] == '<')
            {
                ToastMessage.Show("Server error");
                return default(T);
            }
                
            // Text that is neither empty, HTML nor valid JSON reaches Json.NET, which throws here
            // instead of showing the toast.
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
