// Stand-in for the connector SDK's OAuth support (PriraTor.Connectors.Sdk.OAuth): fetches an access token
// from the token endpoint (password or client-credentials grant), keeps it in a token store and signs
// requests with it as a bearer token.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.OAuth
{
    public enum GrantTypes
    {
        Password,
        ClientCredentials,
    }

    public class OAuthClient
    {
        public string ClientId { get; set; }

        public string ClientSecret { get; set; }
    }

    public class AuthorizationServer
    {
        public AuthorizationServer(Uri authorization_endpoint, Uri token_endpoint)
        {
            AuthorizationEndpoint = authorization_endpoint;
            TokenEndpoint = token_endpoint;
        }

        public Uri AuthorizationEndpoint { get; }

        public Uri TokenEndpoint { get; }
    }

    /// <summary>
    /// Where an OAuth session keeps its access token.
    /// </summary>
    public interface ITokenStore
    {
        string AccessToken { get; set; }
    }

    /// <summary>
    /// The user's name and password for the password grant, supplied by the host.
    /// </summary>
    public interface IUserCredentials
    {
        string UserName { get; }

        string Password { get; }
    }

    public class SessionData
    {
        public SessionData(OAuthClient client, string access_token)
        {
            Client = client;
            AccessToken = access_token;
        }

        public OAuthClient Client { get; }

        public string AccessToken { get; set; }
    }

    public class MemoryTokenStore : ITokenStore
    {
        private readonly SessionData _sessionData;

        public MemoryTokenStore(ILogger logger, SessionData session_data)
        {
            _sessionData = session_data ?? throw new ArgumentNullException(nameof(session_data));
        }

        public string AccessToken
        {
            get => _sessionData.AccessToken;
            set => _sessionData.AccessToken = value;
        }
    }

    public class AuthorizationProvider
    {
        public AuthorizationProvider(GrantTypes grant_type, AuthorizationServer server)
        {
            GrantType = grant_type;
            Server = server ?? throw new ArgumentNullException(nameof(server));
        }

        public GrantTypes GrantType { get; }

        public AuthorizationServer Server { get; }

        public async Task<string> RequestTokenAsync(ILogger logger, OAuthClient client, CancellationToken cancellation_token)
        {
            var form = new Dictionary<string, string>
            {
                ["client_id"] = client.ClientId,
                ["client_secret"] = client.ClientSecret,
            };

            if (GrantType == GrantTypes.Password)
            {
                var user = logger as IUserCredentials ?? throw new InvalidOperationException("No user credentials are available for the OAuth password grant.");
                form["grant_type"] = "password";
                form["username"] = user.UserName;
                form["password"] = user.Password;
            }
            else
            {
                form["grant_type"] = "client_credentials";
            }

            logger.LogDebugMessage(LogLevel.Debug, $"Requesting access token from {Server.TokenEndpoint}");

            using (var http = new HttpClient())
            using (var response = await http.PostAsync(Server.TokenEndpoint, new FormUrlEncodedContent(form), cancellation_token).ConfigureAwait(false))
            {
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException($"Token request failed: {(int)response.StatusCode} {response.ReasonPhrase}. {content}");
                }

                return (string)JObject.Parse(content)["access_token"];
            }
        }
    }

    public static class AuthorizationProviderFactory
    {
        public static AuthorizationProvider Create(GrantTypes grant_type, AuthorizationServer server) => new AuthorizationProvider(grant_type, server);
    }

    public class OAuthSession
    {
        private readonly ILogger _logger;
        private readonly OAuthClient _client;
        private readonly ITokenStore _tokenStore;
        private readonly AuthorizationProvider _provider;

        public OAuthSession(ILogger logger, OAuthClient client, ITokenStore token_store, AuthorizationProvider provider)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _client = client ?? throw new ArgumentNullException(nameof(client));
            _tokenStore = token_store ?? throw new ArgumentNullException(nameof(token_store));
            _provider = provider ?? throw new ArgumentNullException(nameof(provider));
        }

        public async Task<string> GetAccessTokenAsync(CancellationToken cancellation_token)
        {
            if (string.IsNullOrEmpty(_tokenStore.AccessToken))
            {
                _tokenStore.AccessToken = await _provider.RequestTokenAsync(_logger, _client, cancellation_token).ConfigureAwait(false);
            }

            return _tokenStore.AccessToken;
        }
    }

    public class OAuthAuthenticationHandler : AuthenticationHandler
    {
        private readonly OAuthSession _session;

        public OAuthAuthenticationHandler(ILogger logger, OAuthSession session) : base(logger)
        {
            _session = session ?? throw new ArgumentNullException(nameof(session));
        }

        protected override async Task<AuthenticationHeaderValue> GetAuthorizationAsync(CancellationToken cancellation_token)
        {
            return new AuthenticationHeaderValue("Bearer", await _session.GetAccessTokenAsync(cancellation_token).ConfigureAwait(false));
        }
    }
}
