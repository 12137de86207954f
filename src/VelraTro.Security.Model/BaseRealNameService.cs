/*
 * Abstract base for the upstream providers. It declares four push operations, each reporting
 * success as a bool, and a helper that publishes a pushed entity together with its UpstreamResult
 * on the message bus. The constructor keeps the publisher and the hosting environment, which that
 * helper needs to build its message.
 */
using VelraTro.CAP;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraTro.Security.Model
{
    public abstract class BaseRealNameService
    {
        private readonly ICapPublisher _capPublisher;
        private readonly IHostingEnvironment _env;

        protected BaseRealNameService(ICapPublisher capPublisher, IHostingEnvironment env, ILoggerFactory loggerFactory)
        {
            _capPublisher = capPublisher;
            _env = env;
        }

        public abstract Task<bool> PushProjectAsync(IEnumerable<PushProjectRequest> request, AuthInfo auth);

        public abstract Task<bool> PushPersonnelAsync(IEnumerable<PushPersonnelRequest> request, AuthInfo auth);

        public abstract Task<bool> PushAttendAsync(AttendanceItem item, AuthInfo auth);

        public abstract Task<bool> PushSalaryAsync(IEnumerable<PushSalaryRequest> request, AuthInfo auth);

        /// <summary>Publishes the entity with its result, so that the back end writes both back.</summary>
        protected Task SyncWriteResult(UpstreamResult result, Object entity)
        {
            // The message name starts with the environment name, e.g.
            // Development.Upstream.SyncWriteResult, so each environment publishes under its own
            // name. The payload is an anonymous { Result, Entity } object, and the tests read it
            // back by those two names. Entity is serialized by its runtime type, so fields of a
            // subclass are included.
            return _capPublisher.PublishAsync($@"{_env.EnvironmentName}.Upstream.SyncWriteResult", new { Result = result, Entity = entity });
        }
    }
}
