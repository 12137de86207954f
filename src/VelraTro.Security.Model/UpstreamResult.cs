/*
 * Outcome of an upstream call in a provider-neutral form, and the value SyncWriteResult publishes
 * beside each entity. UpstreamResultMessage adds a typed payload, and ProviderAttribute tags a
 * class with a provider name.
 */
using System;

namespace VelraTro.Security.Model
{
    public class UpstreamResult
    {
        public String Code { get; set; }
        public String Message { get; set; }
        public Boolean IsSuccessful { get; set; }
        public String Error { get; set; }
    }

    public class UpstreamResultMessage<T> : UpstreamResult
    {
        public T ResultData { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ProviderAttribute : Attribute
    {
        public ProviderAttribute(String name) => Name = name;

        public String Name { get; }
    }
}
