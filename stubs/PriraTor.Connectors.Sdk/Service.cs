// Stand-in for the service side of the connector SDK (PriraTor.Connectors.Sdk.Service and its
// Actions, Authorisation and Extensions namespaces): the service connector contract, its settings and results.
using System;
using System.Collections.Generic;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.OAuth;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Authorisation;

namespace PriraTor.Connectors.Sdk.Service
{
    public enum StatusCodes
    {
        Success = 0,
        OK = 0,
        InvalidOrMissingSetting,
        OperationFailed,
    }

    public enum TextBoxValidations
    {
        None,
        Integer,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActionDescriptorAttribute : ActionDescriptorBaseAttribute
    {
        public ActionDescriptorAttribute(string id, string name) : base(id, name)
        {
        }
    }

    public interface IContext : ILogger
    {
    }

    public interface ISetting
    {
        string Id { get; }

        string Value { get; }
    }

    public interface ISettings
    {
        ISetting this[string id] { get; }

        void AddTextSetting(string id, string name, string description, TextBoxValidations validation = TextBoxValidations.None, string default_value = "");

        void AddListSetting(string id, string name, string description, string default_value, IEnumerable<string> items);

        void AddPasswordSetting(string id, string name, string description);
    }

    public interface IConnector
    {
        string Id { get; }

        string DisplayName { get; }

        string Description { get; }

        string DocumentationPath { get; }

        bool Load(IContext context);

        bool Heartbeat(IContext context);

        bool Unload(IContext context);

        ActionResult CheckUserAuth(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation);

        bool InteractiveAuthorisationParameters(IContext context, ISettings connection_settings, InteractiveAuthorisationParameters authorisation_parameters);

        void RegisterActions(IContext context, IConnectorActions actions);

        bool SettingDefinitions(IContext context, ISettings setting_definitions);
    }
}

namespace PriraTor.Connectors.Sdk.Service.Actions
{
    public class ActionResult
    {
        public ActionResult(StatusCodes status = StatusCodes.Success, params string[] errors)
        {
            Status = status;
            Errors = errors;
        }

        public StatusCodes Status { get; }

        public string[] Errors { get; }
    }
}

namespace PriraTor.Connectors.Sdk.Service.Authorisation
{
    /// <summary>
    /// A user's authorisation, kept by the service between calls.
    /// </summary>
    public class ClientAuthorisation
    {
        public string AccessToken { get; set; }
    }

    public class InteractiveAuthorisationParameters
    {
    }

    public class ServiceTokenStore : ITokenStore
    {
        private readonly ClientAuthorisation _clientAuthorisation;

        public ServiceTokenStore(ClientAuthorisation client_authorisation)
        {
            _clientAuthorisation = client_authorisation ?? throw new ArgumentNullException(nameof(client_authorisation));
        }

        public string AccessToken
        {
            get => _clientAuthorisation.AccessToken;
            set => _clientAuthorisation.AccessToken = value;
        }
    }
}

namespace PriraTor.Connectors.Sdk.Extensions
{
    public static class SettingExtensions
    {
        public static int ValueAsInt32(this Service.ISetting setting, int default_value)
        {
            return int.TryParse(setting?.Value, out var value) ? value : default_value;
        }
    }
}
