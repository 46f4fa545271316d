// Stand-in for the scanning product's connector SDK (PriraTor.Connectors.Sdk.Core): logging,
// action registration and the HTTP authentication handlers that sign every request.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.Connectors.Sdk.Core
{
    public enum LogLevel
    {
        Error,
        Warning,
        Debug,
        Detail,
        Verbose,
        Full,
    }

    public interface ILogger
    {
        void LogDebugMessage(LogLevel level, string message);

        void LogException(LogLevel level, Exception exception, bool show_user);
    }

    public interface IConnectorActions
    {
        void RegsiterType<TInterface, TAction>(Func<TAction> create) where TAction : TInterface;
    }

    /// <summary>
    /// Base of the client and service ActionDescriptor attributes: the action's id and name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public abstract class ActionDescriptorBaseAttribute : Attribute
    {
        protected ActionDescriptorBaseAttribute(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }

        public string Description { get; set; }
    }

    /// <summary>
    /// Signs each request sent through it.
    /// </summary>
    public abstract class AuthenticationHandler : DelegatingHandler
    {
        protected AuthenticationHandler(ILogger logger)
        {
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
            InnerHandler = new HttpClientHandler();
        }

        protected ILogger Logger { get; }

        protected abstract Task<AuthenticationHeaderValue> GetAuthorizationAsync(CancellationToken cancellation_token);

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellation_token)
        {
            request.Headers.Authorization = await GetAuthorizationAsync(cancellation_token).ConfigureAwait(false);
            return await base.SendAsync(request, cancellation_token).ConfigureAwait(false);
        }
    }

    public class BasicAuthenticationHandler : AuthenticationHandler
    {
        public BasicAuthenticationHandler(ILogger logger) : base(logger)
        {
        }

        public string Username { get; set; }

        public string Password { get; set; }

        protected override Task<AuthenticationHeaderValue> GetAuthorizationAsync(CancellationToken cancellation_token)
        {
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Username}:{Password}"));
            return Task.FromResult(new AuthenticationHeaderValue("Basic", credentials));
        }
    }
}
