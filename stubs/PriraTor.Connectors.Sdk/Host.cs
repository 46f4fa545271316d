// Stand-in for what the host program (the scanning client or the background service) supplies to a
// connector: the settings collections it fills, the context it logs through, and its registry of actions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service;

namespace PriraTor.Connectors.Sdk.Host
{
    public class Setting : ISetting
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public List<string> Items { get; set; }

        public bool Visible { get; set; } = true;

        public string CheckedValue { get; set; }

        public bool Checked => CheckedValue != null && string.Equals(Value, CheckedValue, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The settings of a connection or an action, in the order they were defined.
    /// A setting that was never defined reads as an empty one.
    /// </summary>
    public class SettingsCollection<TSetting> where TSetting : Setting, new()
    {
        private readonly List<TSetting> _settings = new List<TSetting>();

        public TSetting this[string id] => _settings.FirstOrDefault(s => s.Id == id) ?? new TSetting { Id = id };

        public IReadOnlyList<TSetting> All => _settings;

        public bool Contains(string id) => _settings.Any(s => s.Id == id);

        public TSetting Add(string id, string name, string default_value, IEnumerable<string> items = null)
        {
            var setting = new TSetting { Id = id, Name = name, Value = default_value, Items = items?.ToList() };
            _settings.Add(setting);
            return setting;
        }
    }

    public class ServiceSettings : SettingsCollection<Setting>, ISettings
    {
        ISetting ISettings.this[string id] => this[id];

        public void AddTextSetting(string id, string name, string description, TextBoxValidations validation = TextBoxValidations.None, string default_value = "") => Add(id, name, default_value);

        public void AddListSetting(string id, string name, string description, string default_value, IEnumerable<string> items) => Add(id, name, default_value, items);

        public void AddPasswordSetting(string id, string name, string description) => Add(id, name, "");
    }

    /// <summary>
    /// The host's context: keeps every log line.
    /// </summary>
    public class HostContext : IContext
    {
        public List<string> Log { get; } = new List<string>();

        public void LogDebugMessage(LogLevel level, string message) => Log.Add($"{level}: {message}");

        public void LogException(LogLevel level, Exception exception, bool show_user) => Log.Add($"{level}: {exception}");
    }

    public class RegisteredAction
    {
        public Type Interface { get; set; }

        public ActionDescriptorBaseAttribute Descriptor { get; set; }

        public Func<object> Create { get; set; }
    }

    /// <summary>
    /// The host's registry of the actions a connector registers.
    /// </summary>
    public class ConnectorActions : IConnectorActions
    {
        public List<RegisteredAction> Actions { get; } = new List<RegisteredAction>();

        public void RegsiterType<TInterface, TAction>(Func<TAction> create) where TAction : TInterface
        {
            Actions.Add(new RegisteredAction
            {
                Interface = typeof(TInterface),
                Descriptor = typeof(TAction).GetCustomAttribute<ActionDescriptorBaseAttribute>(),
                Create = () => create(),
            });
        }

        public TInterface Create<TInterface>(string id)
        {
            var action = Actions.FirstOrDefault(a => a.Descriptor?.Id == id && a.Interface == typeof(TInterface))
                ?? throw new ArgumentException($"No {typeof(TInterface).Name} action '{id}' is registered.");
            return (TInterface)action.Create();
        }
    }
}
