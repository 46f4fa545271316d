// Stand-in for what the desktop scanning client supplies to a client connector: its settings dialog (a settings
// collection raising the settings events) and its context (routing mode, running as a service, the document's
// field values for {name} placeholders, the user's error messages and the choose-from-list form).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.OAuth;

namespace PriraTor.Connectors.Sdk.Host
{
    public class ClientSetting : Setting, Client.ISetting
    {
    }

    public class ClientSettings : SettingsCollection<ClientSetting>, Client.ISettings
    {
        Client.ISetting Client.ISettings.this[string id] => this[id];

        public event EventHandler<SettingsInitialisedEventArgs> InitialisedForEdit;

        public event EventHandler<SettingChangingEventArgs> SettingChanging;

        public event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;

        public void AddTextSetting(string id, string name, string description, ConnectorTextBoxValidations validation = ConnectorTextBoxValidations.None,
            string default_value = "", string group = "", string help_text = "") => Add(id, name, default_value);

        public void AddPasswordSetting(string id, string name, string description) => Add(id, name, "");

        public void AddListSetting(string id, string name, string description, ConnectorEditModes edit_mode, string default_value,
            IEnumerable<string> items, string group = "", string help_text = "") => Add(id, name, default_value, items);

        public void AddCheckBoxSetting(string id, string name, string description, string checked_value, string unchecked_value,
            bool default_checked, string group, string help_text)
        {
            Add(id, name, default_checked ? checked_value : unchecked_value).CheckedValue = checked_value;
        }

        public void AddBrowseSetting(string id, string name, string description, ConnectorBrowseButtons buttons, ConnectorEditModes edit_mode,
            string default_value, string group, string help_text) => Add(id, name, default_value);

        /// <summary>
        /// The settings dialog opens.
        /// </summary>
        public void OpenForEdit() => InitialisedForEdit?.Invoke(this, new SettingsInitialisedEventArgs { ActionSettings = this });

        /// <summary>
        /// The user changes a setting in the dialog.
        /// </summary>
        public void Change(string id, string new_value)
        {
            SettingChanging?.Invoke(this, new SettingChangingEventArgs { CurrentSetting = this[id], NewValue = new_value, ActionSettings = this });
            this[id].Value = new_value;
        }

        /// <summary>
        /// The user presses a setting's browse button; false when the browse was cancelled.
        /// </summary>
        public bool Browse(Client.IContext context, string id)
        {
            var e = new SettingBrowsingEventArgs { Context = context, CurrentSetting = this[id], NewValue = this[id].Value };
            SettingBrowsing?.Invoke(this, e);
            if (e.Cancel)
            {
                return false;
            }

            this[id].Value = e.NewValue;
            return true;
        }
    }

    public class ClientContext : HostContext, Client.IContext, IFormTools, IUserCredentials
    {
        private static readonly Regex _placeholder = new Regex(@"\{(?<name>[^\}]+)\}");

        public bool RoutingMode { get; set; }

        public bool RunningAsService { get; set; }

        public IntPtr OwnerWindow => IntPtr.Zero;

        public IFormTools FormTools => this;

        /// <summary>
        /// The document's field values, for {name} placeholders.
        /// </summary>
        public Dictionary<string, string> FieldValues { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Values replaced only where secure placeholders are asked for.
        /// </summary>
        public Dictionary<string, string> SecureValues { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// What the user picks in the choose-from-list form; null cancels it.
        /// </summary>
        public List<string> ChooseFromListAnswer { get; set; }

        /// <summary>
        /// The user's sign-in for the OAuth password grant.
        /// </summary>
        public string UserName { get; set; }

        public string Password { get; set; }

        public List<string> UserErrors { get; } = new List<string>();

        public string ReplacePlaceholders(string text, ReplacePlaceholderOptions options = null)
        {
            return text == null ? null : _placeholder.Replace(text, match =>
            {
                var name = match.Groups["name"].Value;
                return FieldValues.TryGetValue(name, out var value)
                    || (options?.IncludeSecurePlaceholders == true && SecureValues.TryGetValue(name, out value)) ? value : match.Value;
            });
        }

        public void LogUserErrorMessage(string message) => UserErrors.Add(message);

        public void LogException(Exception exception) => LogException(LogLevel.Error, exception, false);

        public ActionResult ShowChooseFromListForm(string title, string prompt, List<string> items, IEnumerable<string> selected_items,
            bool multi_select, out IEnumerable<string> chosen_items, string help_text, IntPtr owner_window)
        {
            chosen_items = ChooseFromListAnswer?.Where(items.Contains).ToList();
            return chosen_items == null ? ActionResult.Failed : ActionResult.Success;
        }
    }
}
