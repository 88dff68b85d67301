using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using Common.Shared;
using Newtonsoft.Json;

namespace Common.Extensions
{
    /// <summary>
    /// JSON calls to the app's web APIs. Calls are synchronous (callers run them on the thread pool) and never throw:
    /// a failure comes back as <see cref="SharedEnums.ApiStatus.Error"/> with its message and exception.
    /// </summary>
    public static class ApiExtensions
    {
        #region Fields

        private const string JSON_MEDIA_TYPE = "application/json";

        private static HttpClient _client = CreateClient(null);
        private static IWebProxy _systemProxy;

        #endregion

        #region Requests

        /// <summary>
        /// GETs <paramref name="baseUrl"/>/<paramref name="endpoint"/> with the public properties of
        /// <paramref name="queryParams"/> as the query string, and reads the JSON answer as <typeparamref name="T"/>.
        /// The message is the answer's text (the server's message when it failed).
        /// </summary>
        public static (T Response, SharedEnums.ApiStatus Status, string Message, Exception Exception) Get<T>(this string baseUrl, string endpoint, object queryParams = null)
        {
            return Send<T>(HttpMethod.Get, baseUrl, endpoint, null, queryParams);
        }

        /// <summary>
        /// <see cref="Get{T}(string, string, object)"/> with the query parameters first.
        /// </summary>
        public static (T Response, SharedEnums.ApiStatus Status, string Message, Exception Exception) Get<T>(this string baseUrl, object queryParams, string endpoint)
        {
            return Send<T>(HttpMethod.Get, baseUrl, endpoint, null, queryParams);
        }

        /// <summary>
        /// POSTs <paramref name="body"/> as JSON (no content when null) to <paramref name="baseUrl"/>/<paramref name="endpoint"/>
        /// with the query string of <paramref name="queryParams"/>, and reads the JSON answer as <typeparamref name="T"/>.
        /// </summary>
        public static (T Response, SharedEnums.ApiStatus Status, string Message, Exception Exception) Post<T>(this string baseUrl, string endpoint, object body = null, object queryParams = null)
        {
            return Send<T>(HttpMethod.Post, baseUrl, endpoint, body, queryParams);
        }

        /// <summary>
        /// True when <paramref name="url"/> answers through <paramref name="proxy"/> (the default proxy when null). An
        /// answer of the proxy itself (407) or a server failure (5xx) does not count.
        /// </summary>
        public static bool CheckResponse(this string url, WebProxy proxy = null)
        {
            try
            {
                using var client = new HttpClient(new HttpClientHandler { Proxy = proxy });
                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                using var response = client.Send(request, HttpCompletionOption.ResponseHeadersRead);
                SharedObjects.StatusCode = ((int)response.StatusCode).ToString();
                return (int)response.StatusCode < 500 && response.StatusCode != HttpStatusCode.ProxyAuthenticationRequired;
            }
            catch (Exception ex)
            {
                SharedObjects.StatusCode = GetStatusCode(ex);
                Log.Event($"Cannot connect to {url}", ex, SharedEnums.LogLevel.Warning);
                return false;
            }
        }

        /// <summary>
        /// Requests <paramref name="url"/> once: its HTTP status code and reason, or no code and the error message.
        /// </summary>
        public static (int? StatusCode, string Message) Ping(this string url)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                using var response = _client.Send(request, HttpCompletionOption.ResponseHeadersRead);
                return ((int)response.StatusCode, response.ReasonPhrase);
            }
            catch (Exception ex)
            {
                Log.Event($"Cannot ping {url}", ex, SharedEnums.LogLevel.Warning);
                return (null, ex.Message);
            }
        }

        #endregion

        #region Proxy

        /// <summary>
        /// Sends the API calls through <paramref name="proxy"/>; null means the system's default proxy. When
        /// <paramref name="isGlobal"/>, every other HTTP client of the process uses it too.
        /// </summary>
        public static void ConfigureProxy(this WebProxy proxy, bool isGlobal = false)
        {
            _client = CreateClient(proxy);
            if (isGlobal)
            {
                _systemProxy ??= HttpClient.DefaultProxy;
                HttpClient.DefaultProxy = (IWebProxy)proxy ?? _systemProxy;
            }

            Log.Event(proxy == null ? "No proxy configured" : $"Proxy configured: {proxy.Address}");
        }

        #endregion

        #region Methods

        private static HttpClient CreateClient(WebProxy proxy)
        {
            return new HttpClient(new HttpClientHandler { Proxy = proxy });
        }

        private static (T, SharedEnums.ApiStatus, string, Exception) Send<T>(HttpMethod method, string baseUrl, string endpoint, object body, object queryParams)
        {
            try
            {
                using var request = new HttpRequestMessage(method, BuildUrl(baseUrl, endpoint, queryParams));
                request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(JSON_MEDIA_TYPE));
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, JSON_MEDIA_TYPE);
                }

                using var response = _client.Send(request);
                using var reader = new StreamReader(response.Content.ReadAsStream());
                var text = reader.ReadToEnd();
                SharedObjects.StatusCode = ((int)response.StatusCode).ToString();
                if (!response.IsSuccessStatusCode)
                {
                    Log.Event($"{method} {endpoint} answered {(int)response.StatusCode}: {text}", SharedEnums.LogLevel.Error);
                    return (default, SharedEnums.ApiStatus.Error, string.IsNullOrWhiteSpace(text) ? response.ReasonPhrase : text, null);
                }

                return (JsonConvert.DeserializeObject<T>(text), SharedEnums.ApiStatus.Success, text, null);
            }
            catch (Exception ex)
            {
                SharedObjects.StatusCode = GetStatusCode(ex);
                Log.Event($"{method} {endpoint} failed", ex);
                return (default, SharedEnums.ApiStatus.Error, ex.Message, ex);
            }
        }

        /// <summary>
        /// baseUrl/endpoint?name=value&amp;... from the public properties of <paramref name="queryParams"/>; null values
        /// are left out.
        /// </summary>
        private static string BuildUrl(string baseUrl, string endpoint, object queryParams)
        {
            var url = $"{baseUrl?.TrimEnd('/')}/{endpoint?.TrimStart('/')}";
            var query = string.Join("&", (queryParams?.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance) ?? [])
                .Select(p => (p.Name, Value: p.GetValue(queryParams)))
                .Where(p => p.Value != null)
                .Select(p => $"{Uri.EscapeDataString(p.Name)}={Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture))}"));
            return query.Length == 0 ? url : $"{url}{(url.Contains('?') ? "&" : "?")}{query}";
        }

        /// <summary>
        /// The status code a failed request carries (e.g. 407 from a proxy), or null.
        /// </summary>
        private static string GetStatusCode(Exception exception)
        {
            return (exception as HttpRequestException)?.StatusCode is HttpStatusCode statusCode ? ((int)statusCode).ToString() : null;
        }

        #endregion
    }
}
