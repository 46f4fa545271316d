using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.OAuth;
using PriraTor.Connectors.VelviNix.Financials.Client.Actions;
using PriraTor.Connectors.VelviNix.Financials.Library;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AuthenticationTypes = PriraTor.Connectors.VelviNix.Financials.Library.AuthenticationTypes;

namespace PriraTor.Connectors.VelviNix.Financials.Client
{
	/// <summary>
	/// VelviNix Finance service connector.
	/// </summary>
	public partial class Connector : IConnector
	{
		private Dictionary<string, SessionData> _sessions;
		/// <summary>
		/// Unique Id for this connector
		/// </summary>
		public string Id { get; } = "VelviNix.Financials.CiA";
		/// <summary>
		/// Name of this connector
		/// </summary>
		public string DisplayName { get; } = "VelviNix Financials Ci Anywhere";
		/// <summary>
		/// Description of this connector
		/// </summary>
		public string Description { get; } = "VelviNix Financials Ci Anywhere Connector";

		/// <summary>
		/// Gets the path of the documentation Help file for this connector
		/// </summary>
		public string DocumentationPath => null;

		/// <summary>
		/// Method called by the Scanning Client to obtain a list of actions supported by this connector.
		/// </summary>
		public void RegisterActions(IContext context, IConnectorActions actions)
		{
			actions.RegsiterType<IKfiBrowse, SearchPurchaseInvoices>(() => new SearchPurchaseInvoices(this));
			actions.RegsiterType<IKfiBrowse, SearchPurchaseOrders>(() => new SearchPurchaseOrders(this));
			actions.RegsiterType<IKfiBrowse, SearchSuppliers>(() => new SearchSuppliers(this));
			actions.RegsiterType<IValidation, ValidatePurchaseInvoice>(() => new ValidatePurchaseInvoice(this));
			actions.RegsiterType<IValidation, ValidatePurchaseOrder>(() => new ValidatePurchaseOrder(this));
			actions.RegsiterType<IValidation, ValidateSupplier>(() => new ValidateSupplier(this));
		}

		/// <summary>
		/// Method called by the Scanning Clients ConnectorSettings dialog to obtain a list of configurable settings for an action
		/// </summary>
		public bool SettingDefinitions(IContext context, ISettings setting_definitions)
		{
			return Settings.SettingDefinitions(context, setting_definitions);
		}

		/// <summary>
		/// Method called by the Scanning Client, checks that connection details are valid and action is still supported by connector 
		/// </summary>
		public ActionResult Heartbeat(IContext context)
		{
			// no connection settings available here
			return ActionResult.RESULT_OK;
		}

		/// <summary>
		/// Method called by the Scanning Client when first loading this Connector.
		/// </summary>
		public ActionResult Load(IContext context)
		{
			_sessions = new Dictionary<string, SessionData>();

			return ActionResult.RESULT_OK;
		}

		/// <summary>
		/// Method called by the Scanning Client when closing.
		/// </summary>
		public ActionResult Unload(IContext context)
		{
			_sessions?.Clear();

			return ActionResult.RESULT_OK;
		}

		private BasicAuthenticationHandler CreateBaseAuthenticationHandler(IContext context, Settings settings)
		{
			return new BasicAuthenticationHandler(context)
			{
				Username = settings.UserId,
				Password = settings.Password
			};
		}

		internal OAuthAuthenticationHandler CreateOAuthAuthenticationHandler(IContext context, Settings settings)
		{
			// 1. get/create session data
			var oauth_client = new OAuthClient
			{
				ClientId = settings.ClientId,
				ClientSecret = settings.ClientSecret
			};

			if (!_sessions.TryGetValue(oauth_client.ClientId, out var session_data))
			{
				context.LogDebugMessage(LogLevel.Full, $"Creating new session data: ClientId='{settings.ClientId}'");

				session_data = new SessionData(oauth_client, null);

				_sessions.Add(settings.ClientId, session_data);
			}
			else
			{
				context.LogDebugMessage(LogLevel.Full, $"Found existing session data: ClientId='{settings.ClientId}'");
			}

			// 2. check that we are running in Scanning Client 
			if (context.RoutingMode || context.RunningAsService)
			{
				throw new Exception("OAuth is currently not supported when using this connector in a background service.");
			}

			// 3. create auth handler
			var token_store = new MemoryTokenStore(context, session_data);

			var authorization_server = new AuthorizationServer(null, new Uri(settings.ServiceUrl, "oauth2/access_token"));

			var authorization_provider = AuthorizationProviderFactory.Create(GrantTypes.Password, authorization_server);

			var oauth_session = new OAuthSession(context, oauth_client, token_store, authorization_provider);

			return new OAuthAuthenticationHandler(context, oauth_session);
		}

		internal bool CreateClient(IContext context, ISettings connection_settings, out FinancialsClient client)
		{
			AuthenticationHandler GetAuthHandler(Settings auth_settings)
			{
				switch (auth_settings.AuthenticationType)
				{
					case AuthenticationTypes.Options.OAuth:
						return CreateOAuthAuthenticationHandler(context, auth_settings);
					default:
						return CreateBaseAuthenticationHandler(context, auth_settings);
				}
			}

			client = null;

			try
			{
				var settings = new Settings();
				settings.Load(context, connection_settings);

				// 1. check/setup authentication handler
				var auth_handler = GetAuthHandler(settings);

				// create client
				client = new FinancialsClient(settings.ServiceUrl, context, auth_handler);

				return true;
			}
			catch (Exception ex)
			{
				// Log it
				context.LogException(ex);

				// show error
				context.LogUserErrorMessage(ex.Message);
			}

			return false;
		}
	}
}
