/*
 * Shapes of upstream answers: a status code, a message, an error and typed ResultData. It also
 * holds the id payloads returned when registering a company, project or worker, and the dictionary
 * entries.
 */
using System;

namespace VelraTro.Security.Upstream.DongGuan.Response
{
    public class ResponseResult<T>
    {
        public Int32 StatusCode { get; set; }
        public String Message { get; set; }
        /// <summary>
        /// Computed rather than read from the JSON: only status 1 counts as success.
        /// </summary>
        public Boolean IsSuccessful => StatusCode == 1;
        public String Error { get; set; }
        public T ResultData { get; set; }
    }

    public class CompanyResult
    {
        /// <summary>
        /// Nullable, so an answer that carries no id parses to null rather than 0.
        /// </summary>
        public Int32? ComId { get; set; }
    }

    public class ItemResult
    {
        public Int32? ItemId { get; set; }
    }

    public class WorkerResult
    {
        public Int32? RosterWokerId { get; set; }
    }

    public class DataDictionaryResult
    {
        public Int32 Id { get; set; }
        public String Name { get; set; }
    }
}
