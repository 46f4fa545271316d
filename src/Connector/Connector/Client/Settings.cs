/*
 * Turns a connection's stored settings into typed values for the connector, and describes those
 * settings for the settings dialog. Load reads the service URL, makes it end in exactly one slash
 * and rejects it unless it is absolute, then reads either the OAuth client pair or the login pair,
 * depending on the parsed authentication type. SettingDefinitions registers the six settings and
 * hooks two dialog events, so only the fields for the chosen authentication type stay visible.
 * Load must run before the properties are read; any property it does not set stays null.
 */
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.VelviNix.Financials.Library;
using System;
using AuthenticationTypes = PriraTor.Connectors.VelviNix.Financials.Library.AuthenticationTypes;

namespace PriraTor.Connectors.VelviNix.Financials.Client
{
	public partial class Connector
	{
		public class Settings
		{
			public Uri ServiceUrl { get; private set; }

			public AuthenticationTypes.Options AuthenticationType { get; private set; }

			public string ClientId { get; private set; }

			public string ClientSecret { get; private set; }

			public string UserId { get; private set; }

			public string Password { get; private set; }

			public const string SERVICE_URL = "ServiceUrl";
			public const string AUTHENTICATION_TYPE = "AuthenticationType";
			public const string CLIENT_ID = "ClientId";
			public const string CLIENT_SECRET = "ClientSecret";
			public const string USER_ID = "UserId";
			public const string PASSWORD = "Password";

			public void Load(IContext context, ISettings action_settings)
			{
				// get and check service url
				string service_url = null;

				if (!string.IsNullOrEmpty(action_settings[SERVICE_URL].Value))
				{
					service_url = action_settings[SERVICE_URL].Value.TrimEnd('/') + @"/";
				}

				// An empty setting leaves service_url null, which TryCreate rejects, so a missing
				// URL and a malformed one raise the same error.
				if (!Uri.TryCreate(service_url, UriKind.Absolute, out var url))
				{
					throw new Exception("A valid Service URL is required.");
				}

				ServiceUrl = url;

				// get authentication type & check settings are present
				var authentication_type = action_settings[AUTHENTICATION_TYPE].Value;

				AuthenticationType = AuthenticationTypes.Parse(authentication_type);

				// For OAuth, only the client pair is read and the method returns early, so UserId
				// and Password stay null.
				if (AuthenticationType == AuthenticationTypes.Options.OAuth)
				{
					ClientId = action_settings[CLIENT_ID].Value;
					ClientSecret = action_settings[CLIENT_SECRET].Value;
					return;
				}

				if (AuthenticationType == AuthenticationTypes.Options.Login)
				{
					// Both login values go through placeholder replacement, but only the password
					// may also use secure placeholders.
					UserId = context.ReplacePlaceholders(action_settings[USER_ID].Value);
					Password = context.ReplacePlaceholders(action_settings[PASSWORD].Value, new ReplacePlaceholderOptions { IncludeSecurePlaceholders = true });
				}
			}

			public static bool SettingDefinitions(IContext context, ISettings setting_definitions)
			{
				setting_definitions.AddTextSetting(SERVICE_URL, "Service URL", "Service URL for VelviNix Financials CiA");

				setting_definitions.AddListSetting(AUTHENTICATION_TYPE, "Authentication Type", "The type of authentication to use, default is Login.", ConnectorEditModes.Readonly, AuthenticationTypes.Options.Login.ToString(), AuthenticationTypes.AUTHENTICATION_TYPES);
				setting_definitions.AddTextSetting(CLIENT_ID, "Client ID", "Client ID of the OAuth application registered for VelviNix Financials CiA");
				setting_definitions.AddPasswordSetting(CLIENT_SECRET, "Client Secret", "Client Secret of the OAuth application registered for VelviNix Financials CiA");
				setting_definitions.AddTextSetting(USER_ID, "User ID", "User ID for VelviNix Financials CiA");
				setting_definitions.AddPasswordSetting(PASSWORD, PASSWORD, "Password for VelviNix Financials CiA");

				// Visibility is set once when the dialog is initialised for editing, and again
				// each time the authentication type changes.
				setting_definitions.InitialisedForEdit += OnInitialiseSettings;
				setting_definitions.SettingChanging += OnSettingChanging;

				return true;
			}

			private static void OnSettingChanging(object sender, SettingChangingEventArgs e)
			{
				if (e.CurrentSetting.Id == AUTHENTICATION_TYPE)
				{
					UpdateAuthSettingsVisibility(e.NewValue, e.ActionSettings);
				}
			}

			private static void OnInitialiseSettings(object sender, SettingsInitialisedEventArgs e)
			{
				UpdateAuthSettingsVisibility(e.ActionSettings[AUTHENTICATION_TYPE].Value, e.ActionSettings);
			}

			private static void UpdateAuthSettingsVisibility(string authentication_type, ISettings connection_settings)
			{
				// This compares the raw text, so any value other than these two leaves every
				// field's visibility as it was.
				switch (authentication_type)
				{
					case "Login":
						connection_settings[USER_ID].Visible = true;
						connection_settings[PASSWORD].Visible = true;
						connection_settings[CLIENT_ID].Visible = false;
						connection_settings[CLIENT_SECRET].Visible = false;
						break;
					case "OAuth":
						connection_settings[USER_ID].Visible = false;
						connection_settings[PASSWORD].Visible = false;
						connection_settings[CLIENT_ID].Visible = true;
						connection_settings[CLIENT_SECRET].Visible = true;
						break;
				}
			}
		}
	}
}
