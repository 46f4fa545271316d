// Stand-in for the client side of the connector SDK (PriraTor.Connectors.Sdk.Client, .Client.Actions and
// PriraTor.Connectors.Sdk.Common): the contract between the desktop scanning client and a client connector.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Client
{
    public enum ActionResult
    {
        Success = 0,
        RESULT_OK = 0,
        Error,
        Failed,
    }

    public enum ConnectorTextBoxValidations
    {
        None,
    }

    public enum ConnectorEditModes
    {
        Default,
        Readonly,
        IsStatic,
    }

    public enum ConnectorBrowseButtons
    {
        Default,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActionDescriptorAttribute : ActionDescriptorBaseAttribute
    {
        public ActionDescriptorAttribute(string id, string name) : base(id, name)
        {
        }
    }

    public class ReplacePlaceholderOptions
    {
        public bool IncludeSecurePlaceholders { get; set; }
    }

    public interface IFormTools
    {
        ActionResult ShowChooseFromListForm(string title, string prompt, List<string> items, IEnumerable<string> selected_items,
            bool multi_select, out IEnumerable<string> chosen_items, string help_text, IntPtr owner_window);
    }

    public interface IContext : ILogger
    {
        bool RoutingMode { get; }

        bool RunningAsService { get; }

        IntPtr OwnerWindow { get; }

        IFormTools FormTools { get; }

        string ReplacePlaceholders(string text, ReplacePlaceholderOptions options = null);

        void LogUserErrorMessage(string message);

        void LogException(Exception exception);
    }

    public interface ISetting
    {
        string Id { get; }

        string Value { get; }

        bool Visible { get; set; }

        bool Checked { get; }
    }

    public class SettingsInitialisedEventArgs : EventArgs
    {
        public ISettings ActionSettings { get; set; }
    }

    public class SettingChangingEventArgs : EventArgs
    {
        public ISetting CurrentSetting { get; set; }

        public string NewValue { get; set; }

        public ISettings ActionSettings { get; set; }
    }

    public class SettingBrowsingEventArgs : EventArgs
    {
        public IContext Context { get; set; }

        public ISetting CurrentSetting { get; set; }

        public string NewValue { get; set; }

        public bool Cancel { get; set; }
    }

    public interface ISettings
    {
        ISetting this[string id] { get; }

        event EventHandler<SettingsInitialisedEventArgs> InitialisedForEdit;

        event EventHandler<SettingChangingEventArgs> SettingChanging;

        event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;

        void AddTextSetting(string id, string name, string description, ConnectorTextBoxValidations validation = ConnectorTextBoxValidations.None,
            string default_value = "", string group = "", string help_text = "");

        void AddPasswordSetting(string id, string name, string description);

        void AddListSetting(string id, string name, string description, ConnectorEditModes edit_mode, string default_value,
            IEnumerable<string> items, string group = "", string help_text = "");

        void AddCheckBoxSetting(string id, string name, string description, string checked_value, string unchecked_value,
            bool default_checked, string group, string help_text);

        void AddBrowseSetting(string id, string name, string description, ConnectorBrowseButtons buttons, ConnectorEditModes edit_mode,
            string default_value, string group, string help_text);
    }

    public interface IConnector
    {
        string Id { get; }

        string DisplayName { get; }

        string Description { get; }

        string DocumentationPath { get; }

        ActionResult Load(IContext context);

        ActionResult Heartbeat(IContext context);

        ActionResult Unload(IContext context);

        void RegisterActions(IContext context, IConnectorActions actions);

        bool SettingDefinitions(IContext context, ISettings setting_definitions);
    }
}

namespace PriraTor.Connectors.Sdk.Client.Actions
{
    public enum KfiFieldTypes
    {
        Text,
        ComboBox,
    }

    public interface IActionProvider
    {
        bool SettingDefinitions(IContext context, ISettings setting_definitions);
    }

    /// <summary>
    /// A key-field lookup: fills a document field from the values it finds.
    /// </summary>
    public interface IKfiBrowse : IActionProvider
    {
        ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values);

        ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values);

        ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out KfiFieldTypes field_type);

        ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out bool returns_hidden_data);
    }

    /// <summary>
    /// A validation of the document's field values.
    /// </summary>
    public interface IValidation : IActionProvider
    {
        ActionResult Validate(IContext context, ISettings connection_settings, ISettings validation_settings);
    }
}

namespace PriraTor.Connectors.Sdk.Common
{
    public static class CommonFunctions
    {
        /// <summary>
        /// Follow a property path such as "Supplier.Name" from the object; null where a step is missing.
        /// </summary>
        public static object GetPropertyValue(object value, string path, char separator)
        {
            foreach (var name in path.Split(separator))
            {
                value = value?.GetType().GetProperty(name)?.GetValue(value);
            }

            return value;
        }
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// The value's Description attribute, else its name.
        /// </summary>
        public static string GetDescription<T>(this T value) where T : struct, Enum
        {
            return typeof(T).GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }

        /// <summary>
        /// The enum value whose description is given; the first value when none is.
        /// </summary>
        public static T GetValue<T>(this string description) where T : struct, Enum
        {
            return Enum.GetValues(typeof(T)).Cast<T>().FirstOrDefault(value => value.GetDescription() == description);
        }
    }
}
