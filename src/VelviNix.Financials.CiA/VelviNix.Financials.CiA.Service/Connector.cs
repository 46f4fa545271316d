using System;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.OAuth;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Actions.Search;
using PriraTor.Connectors.Sdk.Extensions;
using PriraTor.Connectors.VelviNix.Financials.Library;
using PriraTor.Connectors.VelviNix.Financials.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Authorisation;
using LogLevel = PriraTor.Connectors.Sdk.Core.LogLevel;


namespace PriraTor.Connectors.VelviNix.Financials.Service
{
    /// <summary>
    /// VelviNix Financials CiAnywhere connector.
    /// </summary>
    public class Connector : IConnector
    {
        #region Constants

        /// <summary>
        /// Service URL setting.
        /// </summary>
        private const string SERVICE_URL = "ServiceUrl";

        /// <summary>
        /// User ID setting.
        /// </summary>
        private const string USER_ID = "UserId";

        /// <summary>
        /// Pasword setting.
        /// </summary>
        private const string PASSWORD = "Password";

        #endregion

        #region Properties

        /// <summary>
        /// Unique connector ID.
        /// </summary>
        public string Id { get; } = "VelviNix.Financials.CiA";

        /// <summary>
        /// Connector name.
        /// </summary>
        public string DisplayName { get; } = "VelviNix Financials Ci Anywhere";

        /// <summary>
        /// Description of connector.
        /// </summary>
        public string Description { get; } = "VelviNix Financials Ci Anywhere Connector";

        /// <summary>
        /// Location of connector documentation.
        /// </summary>
        public string DocumentationPath { get; }

        #endregion

        /// <summary>
        /// Authorise user when Validate button is clicked.
        /// </summary>
        /// 
        /// <param name="context">
        /// Used for logging.
        /// </param>
        /// 
        /// <param name="connection_settings">
        /// Settings specified in the connector setting configuration.
        /// </param>
        /// 
        /// <param name="client_authorisation">
        /// User authorisation for certain scopes to perform query/action.
        /// </param>
        /// 
        /// <returns></returns>
        public ActionResult CheckUserAuth(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation)
        {
            return new ActionResult();
        }

        /// <summary>
        /// Generic connector settings.
        /// Users must have configured these for each query/action.
        /// </summary>
        public class Settings
        {
            #region Constants

            /// <summary>
            /// Service URL setting.
            /// </summary>
            public const string SERVICE_URL = "ServiceUrl";

            /// <summary>
            /// Authentication type setting
            /// </summary>
            public const string AUTHENTICATION_TYPE = "AuthenticationType";

            /// <summary>
            /// OAuth client ID setting.
            /// </summary>
            public const string CLIENT_ID = "ClientId";

            /// <summary>
            /// OAuth client secret setting.
            /// </summary>
            public const string CLIENT_SECRET = "ClientSecret";

            /// <summary>
            /// User ID setting.
            /// </summary>
            public const string USER_ID = "UserId";

            /// <summary>
            /// Pasword setting.
            /// </summary>
            public const string PASSWORD = "Password";

            #endregion

            #region Properties

            /// <summary>
            /// Service URL.
            /// </summary>
            public Uri ServiceUrl { get; private set; }

            /// <summary>
            /// Auth type.
            /// </summary>
            public AuthenticationTypes.Options AuthenticationType { get; private set; }

            /// <summary>
            /// OAuth client ID.
            /// </summary>
            public string ClientId { get; private set; }

            /// <summary>
            /// OAuth client secret.
            /// </summary>
            public string ClientSecret { get; private set; }

            /// <summary>
            /// Login auth user ID.
            /// </summary>
            public string UserId { get; private set; }

            /// <summary>
            /// Login auth password.
            /// </summary>
            public string Password { get; private set; }

            #endregion

            /// <summary>
            /// Load setting values.
            /// </summary>
            /// 
            /// <param name="context">
            /// Used for logging.
            /// </param>
            /// 
            /// <param name="action_settings">
            /// Settings defined by this class.
            /// </param>
            public void Load(IContext context, ISettings action_settings)
            {
                // Note: No need to check any of these are null, it will return empty setting object if the collection does not have them.

                var service_url = action_settings[SERVICE_URL].Value;

                // The trailing slash matters because the OAuth token URL is built with new
                // Uri(base, relative). Without it, the last path segment of the base, such as
                // "api" in ".../api", would be replaced rather than kept. Null or empty values
                // skip this step, since TrimEnd would throw on null, and they then fail the check
                // below.
                if (!string.IsNullOrEmpty(service_url))
                {
                    // Add a trailing slash if one does not exist
                    service_url = service_url.TrimEnd('/') + "/";
                }

                // Only absolute URIs pass, so a missing, empty or relative Service URL throws
                // here. CreateClient reports that as InvalidOrMissingSetting.
                if (!(Uri.TryCreate(service_url, UriKind.Absolute, out var service_uri)))
                {
                    throw new Exception("A valid Service URL is required.");
                }

                ServiceUrl = service_uri;


                AuthenticationType = AuthenticationTypes.Parse(action_settings[AUTHENTICATION_TYPE].Value);

                // Only the credentials for the chosen type are loaded; the other pair stays null.
                // For example, with OAuth selected, UserId and Password are null.
                switch (AuthenticationType)
                {
                    case AuthenticationTypes.Options.OAuth:
                        {
                            ClientId = action_settings[CLIENT_ID].Value;
                            ClientSecret = action_settings[CLIENT_SECRET].Value;
                        }
                        break;
                    case AuthenticationTypes.Options.Login:
                        {
                            UserId = action_settings[USER_ID].Value;
                            Password = action_settings[PASSWORD].Value;
                        }
                        break;
                }
            }

            public static bool SettingDefinitions(IContext context, ISettings setting_definitions)
            {
                setting_definitions.AddTextSetting(SERVICE_URL, "Service URL", "Service URL for VelviNix Financials CiA");

                // "Login" is the default selection, which also matches the fallback used in
                // CreateClient.
                setting_definitions.AddListSetting(
                    AUTHENTICATION_TYPE,
                    "Authentication Type",
                    "The type of authentication to use, default is Login.",
                    "Login",
                    AuthenticationTypes.AUTHENTICATION_TYPES
                );

                // All credential settings are registered whatever the authentication type. Load
                // only reads the pair for the selected type.
                setting_definitions.AddTextSetting(CLIENT_ID, "Client ID", "Client ID of the OAuth application registered for VelviNix Financials CiA");
                setting_definitions.AddPasswordSetting(CLIENT_SECRET, "Client Secret", "Client Secret of the OAuth application registered for VelviNix Financials CiA");

                setting_definitions.AddTextSetting(USER_ID, "User ID", "User ID for VelviNix Financials CiA");
                setting_definitions.AddPasswordSetting(PASSWORD, "Password", "Password for VelviNix Financials CiA");

                return true;
            }
        }

        /// <summary>
        /// Create a basic authentication handler.
        /// </summary>
        /// 
        /// <param name="context">
        /// Used for logging.
        /// </param>
        /// 
        /// <param name="settings">
        /// Authentication settings.
        /// </param>
        /// 
        /// <returns>
        /// New instance of <see cref="BasicAuthenticationHandler"/>
        /// </returns>
        private BasicAuthenticationHandler CreateBaseAuthenticationHandler(IContext context, Settings settings)
        {
            return new BasicAuthenticationHandler(context)
            {
                Username = settings.UserId,
                Password = settings.Password
            };
        }

        /// <summary>
        /// Create authentication handler that uses OAuth to aquire a token.
        /// </summary>
        /// 
        /// <param name="context">
        /// Used for logging.
        /// </param>
        /// 
        /// <param name="settings">
        /// OAuth configuration settings.
        /// </param>
        /// 
        /// <param name="client_authorisation">
        /// Object to store a users tokens.
        /// </param>
        /// 
        /// <returns>
        /// New instance of <see cref="OAuthAuthenticationHandler"/>
        /// </returns>
        private OAuthAuthenticationHandler CreateOAuthAuthenticationHandler(IContext context, Settings settings, ClientAuthorisation client_authorisation)
        {
            var oauth_client = new OAuthClient();
            oauth_client.ClientId = settings.ClientId;
            oauth_client.ClientSecret = settings.ClientSecret;

            // Tokens obtained by the OAuth session are kept in client_authorisation through this
            // store.
            var token_store = new ServiceTokenStore(client_authorisation);
            // The token endpoint is resolved relative to ServiceUrl, which relies on the trailing
            // slash added in Settings.Load.
            var oauth_server = new AuthorizationServer(null, new Uri(settings.ServiceUrl, "oauth2/access_token"));
            // The client credentials grant uses only the client ID and secret; UserId and Password
            // play no part in OAuth mode.
            var oauth_provider = AuthorizationProviderFactory.Create(GrantTypes.ClientCredentials, oauth_server);

            var session = new OAuthSession(context, oauth_client, token_store, oauth_provider);

            return new OAuthAuthenticationHandler(context, session);
        }

        /// <summary>
        /// Create a new instance of the Financials API web client.
        /// </summary>
        /// 
        /// <param name="context">
        /// Used for logging.
        /// </param>
        /// 
        /// <param name="connection_settings">
        /// Settings specified in the connector setting configuration:
        /// 
        /// <see cref="Connector.Settings.SERVICE_URL"/>
        /// <see cref="Connector.Settings.USER_ID"/>
        /// <see cref="Connector.Settings.PASSWORD"/>
        /// </param>
        /// 
        /// <param name="client_authorisation">
        /// Handles authorising user and provides token to create the client.
        /// </param>
        /// 
        /// <param name="client">
        /// Newly created client objet.
        /// </param>
        /// 
        /// <returns>
        /// Intance of <see cref="ActionResult" /> indicating success or failure for creating the client instance.
        /// </returns>
        internal ActionResult CreateClient(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, out FinancialsClient client)
        {
            // Client is set to null first so that every failure path hands back null. The caller's
            // finally block then skips disposal.
            client = null;

            try
            {
                var settings = new Settings();
                settings.Load(context, connection_settings);

                // Local function that captures context and client_authorisation, so only the
                // settings need to be passed in.
                AuthenticationHandler GetAuthHandler(Settings auth_settings)
                {
                    switch (auth_settings.AuthenticationType)
                    {
                        case AuthenticationTypes.Options.Login: return CreateBaseAuthenticationHandler(context, auth_settings);
                        case AuthenticationTypes.Options.OAuth: return CreateOAuthAuthenticationHandler(context, auth_settings, client_authorisation);
                    }

                    // Reached for any authentication type other than Login or OAuth, which makes
                    // basic authentication the fallback.
                    return CreateBaseAuthenticationHandler(context, auth_settings);
                }

                var authentication_handler = GetAuthHandler(settings);

                // Ownership of the client passes to the caller, which is expected to dispose it.
                // SearchProviderBase does this in its finally block.
                client = new FinancialsClient(settings.ServiceUrl, context, authentication_handler);

                return new ActionResult();
            }
            catch (Exception ex)
            {
                context.LogException(LogLevel.Error, ex, false);
                // Every failure while creating the client is reported as a setting problem,
                // including a bad URL or an authentication type that fails to parse. The exception
                // message is passed through to the caller.
                return new ActionResult(StatusCodes.InvalidOrMissingSetting, ex.Message);
            }
        }

        /// <summary>
        /// Lifetime management, not used.
        /// </summary>
        bool IConnector.Heartbeat(IContext context) => true;

        /// <summary>
        /// Lifetime management, not used.
        /// </summary>
        bool IConnector.Load(IContext context) => true;

        /// <summary>
        /// Lifetime management, not used.
        /// </summary>
        bool IConnector.Unload(IContext context) => true;

        /// <summary>
        /// Locate target software for connection, only used for desktop connectors.
        /// </summary>
        /// 
        /// <param name="context">
        /// Used for logging.
        /// </param>
        /// 
        /// <param name="connection_settings">
        /// Settings specified in the connector setting configuration.
        /// </param>
        /// 
        /// <param name="authorisation_parameters">
        /// Defines the user prompt values to find the target application or specific documents.
        /// </param>
        /// 
        /// <returns>
        /// True to start the connector provided interactive UI, otherwise false.
        /// </returns>
        public bool InteractiveAuthorisationParameters(IContext context, ISettings connection_settings, Sdk.Service.Authorisation.InteractiveAuthorisationParameters authorisation_parameters) => true;

        /// <summary>
        /// Register the actions supported by this connector.
        /// </summary>
        /// 
        /// <param name="context">
        /// Used for logging.
        /// </param>
        /// 
        /// <param name="actions">
        /// Register supported actions.
        /// </param>
        public void RegisterActions(IContext context, IConnectorActions actions)
        {
            // Each factory passes this connector to the provider, so all searches build their
            // clients through CreateClient with the same setting rules.
            actions.RegsiterType<ISearch, SearchPurchaseInvoices>(() => new SearchPurchaseInvoices(this));
            actions.RegsiterType<ISearch, SearchPurchaseOrders>(() => new SearchPurchaseOrders(this));
            actions.RegsiterType<ISearch, SearchSuppliers>(() => new SearchSuppliers(this));
            actions.RegsiterType<ISearch, SearchOriginalInvoices>(() => new SearchOriginalInvoices(this));
            actions.RegsiterType<ISearch, SearchOriginalOrders>(() => new SearchOriginalOrders(this));
        }

        /// <summary>
        /// Set up setting that are common to all actions of the connector.
        /// </summary>
        /// 
        /// <param name="context">
        /// Used for logging.
        /// </param>
        /// 
        /// <param name="setting_definitions">
        /// Collection to add new settings to.
        /// </param>
        /// 
        /// <returns></returns>
        public bool SettingDefinitions(IContext context, ISettings setting_definitions) => Settings.SettingDefinitions(context, setting_definitions);
    }
}
