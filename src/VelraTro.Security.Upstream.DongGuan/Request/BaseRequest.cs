/*
 * Base for every upstream request. The JsonIgnore properties say where and how to call, and
 * ExecuteAsyc reads them for the URL and for logging. Only Data is serialized, which gives a body
 * like {"Data":{...}}.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;

namespace VelraTro.Security.Upstream.DongGuan.Request
{
    /// <summary>A call to the DongGuan system; only <see cref="BaseRequest{TData}.Data"/> goes into the body.</summary>
    public abstract class BaseRequest
    {
        [JsonIgnore]
        public Uri EndPointBaseUri { get; set; }
        [JsonIgnore]
        public String Token { get; set; }
        [JsonIgnore]
        public String Timestamp { get; set; }
        [JsonIgnore]
        public String Signature { get; set; }
        /// <summary>
        /// Goes into the query as version unless it is replaced.
        /// </summary>
        [JsonIgnore]
        public String Version { get; set; } = "1.0";
        /// <summary>
        /// Optional; ExecuteAsyc logs through it only when it is set.
        /// </summary>
        [JsonIgnore]
        public ILogger Logger { get; set; }
        [JsonIgnore]
        public IServiceProvider Service { get; set; }
    }

    public abstract class BaseRequest<TData> : BaseRequest
    {
        public TData Data { get; set; }
    }
}
