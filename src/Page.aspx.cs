/*
 * A web form that sends email and phone validation requests as JSON POSTs and shows the raw reply
 * and response time in text boxes. It also exposes two static page methods that client script
 * calls for address search suggestions and for the details of one chosen address. Every call uses
 * a WebClient with the same auth header and Content-Type and times only the transfer with a
 * Stopwatch. The instance helpers write their output to page controls. The static helper returns
 * elapsed time and raw body through out parameters, because static page methods cannot reach the
 * controls.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;
using System.Web.Script.Services;

namespace ExperianIntegration
{
    public partial class Page : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void btnValidateEmail_Click(object sender, EventArgs e)
        {
            // The path is appended to the configured base with plain concatenation, so the setting
            // must end with a slash.
            var url = ConfigurationManager.AppSettings["ExperianUrl"] + @"sync/queryresult/EmailValidate/1.0/";
            var body = new
            {
                inputEmail = tbEmail.Text,
                QueryOption = "5",
                IsAddToRepository = "True"
            };
            // PostExperian itself fills tbOutput and tbResponseTime, so the handler needs no
            // further step.
            var response = PostExperian(url, body);
        }

        protected void btnValidatePhone_Click(object sender, EventArgs e)
        {
            var url = ConfigurationManager.AppSettings["ExperianUrl"] + @"sync/queryresult/PhoneValidate/3.0/";
            var body = new
            {
                PhoneNumber = tbPhone.Text
            };
            var response = PostExperian(url, body);
        }

        [WebMethod, ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public static SuggestResult GetAddressSugestions(string request)
        {
            // {0} receives the escaped query; country is fixed to AUS and take=7 asks for seven
            // suggestions.
            var urlFormatted = ConfigurationManager.AppSettings["EdqUrl"] + @"capture/address/v2/search?country=AUS&query={0}&take=7";
            // A blank query returns null to the client without calling the service.
            if (string.IsNullOrWhiteSpace(request))
            {
                return null;
            }
            // Escaping keeps the query intact inside the URL: "1 Main St & Co" becomes
            // "1%20Main%20St%20%26%20Co".
            var hrefFormatted = string.Format(urlFormatted, Uri.EscapeDataString(request));
            // This is a process-wide ServicePointManager setting, so it applies to every later
            // connection in the application, not just this one.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            double elapsed;
            string response;
            var result = GetStaticExperian<SuggestResult>(hrefFormatted, out elapsed, out response);
            result.Elapsed = elapsed;
            result.Response = response;
            return result;
        }

        [WebMethod, ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public static FormattedAddressResult GetAddressByLink(string link)
        {
            if (string.IsNullOrWhiteSpace(link))
            {
                return null;
            }
            // The link arrives from the client, normally as the Link of a suggestion. It is
            // fetched only if its origin matches the configured service.
            if (!IsAddressServiceLink(link))
            {
                return null;
            }
            double elapsed;
            string response;
            var result = GetStaticExperian<AddressResult>(link, out elapsed, out response);

            var formatted = new FormattedAddressResult();

            // Address entries come first, followed by components, and the returned order follows
            // that.
            var entries = new List<object>(result.Address);
            entries.AddRange(result.Components);
            formatted.Properties = entries.Select(x =>
            {
                // Each entry is read as a JSON object whose first property holds a scalar. Key
                // takes that value's JSON path, which ends in the property name. Value is null for
                // anything that is not a string, such as a number.
                var value = (JValue)((JProperty)((JToken)x).First).Value;
                return new FormattedAddressResult.Property
                {
                    Key = value.Path,
                    Value = value.Value as string
                };
            }).ToArray();
            formatted.Elapsed = elapsed;
            formatted.Response = response;
            return formatted;
        }

        /// <summary>
        /// Scheme, host (case-insensitive) and port must equal the configured base, and user info
        /// must be empty. Path and query are not compared.
        /// </summary>
        private static bool IsAddressServiceLink(string link)
        {
            var serviceBase = new Uri(ConfigurationManager.AppSettings["EdqUrl"] + @"capture/address/v2/");
            Uri uri;
            return Uri.TryCreate(link, UriKind.Absolute, out uri)
                && uri.Scheme == serviceBase.Scheme
                && string.Equals(uri.Host, serviceBase.Host, StringComparison.OrdinalIgnoreCase)
                && uri.Port == serviceBase.Port
                && string.IsNullOrEmpty(uri.UserInfo);
        }

        /// <summary>
        /// Serializes body with Json.NET and POSTs it. On any exception it writes the message to
        /// tbOutput and returns null. The finally block writes elapsed milliseconds to
        /// tbResponseTime, or null if timing never started.
        /// </summary>
        private string PostExperian<T>(string url, T body)
        {
            Stopwatch stopwatch = null;
            string result = null;
            try
            {
                using (var wc = new WebClient())
                {
                    wc.Headers.Add("Auth-Token", @"YOUR-AUTH-TOKEN");
                    wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                    stopwatch = Stopwatch.StartNew();
                    result = wc.UploadString(url, JsonConvert.SerializeObject(body));
                    stopwatch.Stop();

                    tbOutput.Text = result;
                }
            }
            catch (Exception exc)
            {
                // When the upload throws, the stopwatch is still running; stopping it makes the
                // reported time end at the failure.
                if (stopwatch != null) stopwatch.Stop();
                tbOutput.Text = exc.Message;
            }
            finally
            {
                tbResponseTime.Text = stopwatch != null ? stopwatch.Elapsed.TotalMilliseconds.ToString() : null;
            }
            return result;
        }

        /// <summary>
        /// This is the GET counterpart of PostExperian. For a non-string T it deserializes the
        /// body. For a string T the method returns default, so the raw text appears only in
        /// tbOutput.
        /// </summary>
        private T GetExperian<T>(string url)
        {
            Stopwatch stopwatch = null;
            T result = default(T);
            string response = null;
            try
            {
                using (var wc = new WebClient())
                {
                    wc.Headers.Add("Auth-Token", @"YOUR-AUTH-TOKEN");
                    wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                    stopwatch = Stopwatch.StartNew();
                    response = wc.DownloadString(url);
                    stopwatch.Stop();

                    tbOutput.Text = response;
                }
            }
            catch (Exception exc)
            {
                if (stopwatch != null) stopwatch.Stop();
                tbOutput.Text = exc.Message;
            }
            finally
            {
                tbResponseTime.Text = stopwatch != null ? stopwatch.Elapsed.TotalMilliseconds.ToString() : null;
            }
            if (typeof(T) != typeof(string))
            {
                result = JsonConvert.DeserializeObject<T>(response);
            }
            return result;
        }

        /// <summary>
        /// Exceptions are swallowed, which leaves response null. Deserialization runs after the try
        /// block either way.
        /// </summary>
        private static T GetStaticExperian<T>(string url, out double elapsed, out string response)
        {
            Stopwatch stopwatch = null;
            T result = default(T);
            response = null;
            try
            {
                using (var wc = new WebClient())
                {
                    wc.Headers.Add("Auth-Token", @"YOUR-AUTH-TOKEN");
                    wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                    stopwatch = Stopwatch.StartNew();
                    response = wc.DownloadString(url);
                    stopwatch.Stop();
                }
            }
            catch (Exception)
            {
                if (stopwatch != null) stopwatch.Stop();
            }
            finally
            {
                // The elapsed value is 0 when the stopwatch never started.
                elapsed = stopwatch != null ? stopwatch.Elapsed.TotalMilliseconds : 0;
            }
            if (typeof(T) != typeof(string))
            {
                result = JsonConvert.DeserializeObject<T>(response);
            }
            return result;
        }
    }

    /// <summary>
    /// This is the shape GetAddressByLink returns to client script: flattened key/value pairs plus
    /// timing and the raw reply.
    /// </summary>
    public class FormattedAddressResult
    {
        public Property[] Properties { get; set; }
        public double Elapsed { get; set; }
        public string Response { get; set; }

        public class Property
        {
            public string Key { get; set; }
            public string Value { get; set; }
        }
    }

    /// <summary>
    /// The arrays are typed as object so that entries of any shape deserialize. Each element
    /// arrives as a Json.NET token, which GetAddressByLink casts.
    /// </summary>
    public class AddressResult
    {
        [JsonProperty("address")]
        public object[] Address { get; set; }
        [JsonProperty("components")]
        public object[] Components { get; set; }
    }

    public class SuggestResult
    {
        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("results")]
        public Result[] Results { get; set; }

        /// <summary>
        /// JsonIgnore keeps these fields out of the Json.NET read of the service reply; they are
        /// filled afterwards. The page-method serializer does not read Json.NET attributes, so they
        /// still reach the client.
        /// </summary>
        [JsonIgnore]
        public double Elapsed { get; set; }

        [JsonIgnore]
        public string Response { get; set; }
    }

    public class Result
    {
        [JsonProperty("suggestion")]
        public string Suggestion { get; set; }
        [JsonProperty("matched")]
        public int[] Matched { get; set; }
        /// <summary>
        /// The service's "format" field holds the URL that the client later passes to
        /// GetAddressByLink.
        /// </summary>
        [JsonProperty("format")]
        public string Link { get; set; }
    }
}
