/*
 * Sends one request upstream. The endpoint, token, timestamp, version and signature go in the
 * query string, the body carries only the Data part, and the JSON answer is parsed with the same
 * settings.
 */
using VelraTro.Security.Upstream.DongGuan.Request;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace VelraTro.Security.Upstream.DongGuan
{
    internal static class HttpClientExtensions
    {
        /// <summary>POSTs {"Data":…} to the endpoint named after the request class, signed in the query, and reads the answer as T.</summary>
        public static async Task<T> ExecuteAsyc<T>( this HttpClient client, BaseRequest request, JsonSerializerSettings settings, Boolean ensureSuccessStatusCode )
        {
            var name = request.GetType().Name;
            // PerWorkerRequest gives PerWorker. A class whose name does not end in Request loses
            // its last seven characters anyway, and throws if its name is shorter than that.
            name = name.Substring(0, name.Length - "Request".Length);
            var uri = $@"{request.EndPointBaseUri}{name}?token={Uri.EscapeDataString(request.Token)}&timestamp={request.Timestamp}&version={request.Version}&sign={request.Signature}";
            var body = JsonConvert.SerializeObject(request, settings);
            request.Logger?.LogDebug($@"POST {uri} {body}");

            using (var response = await client.PostAsync(uri, new StringContent(body, Encoding.UTF8, "application/json")))
            {
                // When this is false, an error status still goes on to parsing, so the error body
                // must be JSON of type T.
                if (ensureSuccessStatusCode) response.EnsureSuccessStatusCode();

                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync(), settings);
            }
        }
    }
}
