// Stand-in for the maker's message bus (VelraTro.CAP), which is not to be had here:
// the one member that the providers call, and a publisher that keeps its messages in memory.
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraTro.CAP
{
    public interface ICapPublisher
    {
        Task PublishAsync<T>(String name, T contentObj);
    }

    public class InMemoryCapPublisher : ICapPublisher
    {
        public ConcurrentQueue<KeyValuePair<String, String>> Messages { get; } = new ConcurrentQueue<KeyValuePair<String, String>>();

        public Task PublishAsync<T>(String name, T contentObj)
        {
            Messages.Enqueue(new KeyValuePair<String, String>(name, JsonConvert.SerializeObject(contentObj)));
            return Task.CompletedTask;
        }
    }
}
