/*
 * Sends GET and form POST requests with a configurable user agent. Both share one cookie
 * container, so cookies set by one request are sent on later ones until ClearCookies replaces the
 * container.
 */
using System.Net;
using System.IO;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace AdsHelper
{
    public class WebQuery
    {
        private CookieContainer _cookies = new CookieContainer();

        public Uri ResponseUri { get; private set; }

        public string UserAgent { get; set; }

        public void ClearCookies()
        {
            _cookies = new CookieContainer();
        }

        /// <summary>
        /// Returns the response body as text, and ResponseUri records the final address after any
        /// redirects. Error status codes arrive as a WebException thrown by GetResponse.
        /// </summary>
        public string Get(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.UserAgent = UserAgent;
            request.CookieContainer = _cookies;

            var response = (HttpWebResponse)request.GetResponse();
            ResponseUri = response.ResponseUri;
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Posts a single form field, waits synchronously for the response and then reads the body.
        /// A non-success status returns an empty string. The handler is disposed here, but the
        /// cookie container stays with this instance.
        /// </summary>
        public async Task<string> Post(Uri url, KeyValuePair<string, string> values)
        {
            using (var handler = new HttpClientHandler() { CookieContainer = this._cookies })
            using (var client = new HttpClient(handler))
            {
                client.DefaultRequestHeaders.Add("User-Agent", this.UserAgent);

                using (var content = new FormUrlEncodedContent(new[] { values }))
                using (var result = client.PostAsync(url, content).Result)
                {
                    if (result.IsSuccessStatusCode)
                    {
                        return await result.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
            }
        }
    }
}
