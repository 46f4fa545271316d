/*
 * Runs one client connector action from the command line. It builds a ClientContext from the
 * options, loads the connector, prints its registered actions and defines the connection settings.
 * The action name "settings" edits those settings from the arguments and stops there with exit
 * code 0. Any other name is looked up by id, and the Name=Value arguments fill its settings and
 * the document's field values. It then runs a browse, a validation or a field lookup, and prints
 * the result and any user errors the context collected. The exit code is 0 only for
 * ActionResult.Success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Host;

namespace ConnectorHost
{
    /// <summary>
    /// Does the desktop scanning client's part: loads the client connector and runs a lookup or a validation
    /// for a document whose field values are given. Options: --routing (run as a routing rule),
    /// --signin=USER:PASSWORD (the user's OAuth sign-in), --browse=SETTING with --choose=ITEM,ITEM
    /// (press the setting's browse button and choose those items).
    /// </summary>
    internal static class ClientHost
    {
        public static int Run(string action_name, string[] args)
        {
            // The split is limited to two parts, so the password keeps any further colons:
            // --signin=u:p:q gives user "u" and password "p:q". With no colon, ElementAtOrDefault
            // leaves Password null.
            var signin = Option(args, "--signin")?.Split(new[] { ':' }, 2);
            var context = new ClientContext
            {
                RoutingMode = args.Contains("--routing"),
                ChooseFromListAnswer = Option(args, "--choose")?.Split(',').ToList(),
                UserName = signin?[0],
                Password = signin?.ElementAtOrDefault(1),
            };

            IConnector connector = new PriraTor.Connectors.VelviNix.Financials.Client.Connector();
            connector.Load(context);

            var actions = new ConnectorActions();
            connector.RegisterActions(context, actions);
            Program.PrintActions(actions);

            var connection_settings = new ClientSettings();
            connector.SettingDefinitions(context, connection_settings);
            // Arguments starting with "--" are options and are left out here. Without that filter
            // they would be parsed as Name=Value pairs and land in settings or field values.
            var arguments = Program.ParseArguments(args.Where(a => !a.StartsWith("--"))).ToList();

            if (action_name == "settings")
            {
                // The changes are applied after OpenForEdit, one by one in argument order. The
                // printed list is the visibility left after the last change.
                connection_settings.OpenForEdit();
                arguments.ForEach(argument => connection_settings.Change(argument.Name, argument.Value));
                Console.WriteLine($"Visible settings: {string.Join(", ", connection_settings.All.Where(s => s.Visible).Select(s => s.Id))}");
                return 0;
            }

            // First throws InvalidOperationException when no registered action has this id. A
            // misspelled action name therefore ends the run with an exception rather than exit
            // code 1.
            var registered = actions.Actions.First(a => a.Descriptor.Id == action_name);
            // Create returns an object. This cast throws if that object is not an IActionProvider.
            var action = (IActionProvider)registered.Create();
            var action_settings = new ClientSettings();
            action.SettingDefinitions(context, action_settings);

            // Each name is tried against the connection settings first and then the action
            // settings. Only a name matching neither becomes a document field value, so a field
            // whose name equals a setting id can't be set this way.
            foreach (var (name, value) in arguments)
            {
                if (connection_settings.Contains(name))
                {
                    connection_settings[name].Value = value;
                }
                else if (action_settings.Contains(name))
                {
                    action_settings[name].Value = value;
                }
                else
                {
                    context.FieldValues[name] = value;
                }
            }

            ActionResult result;
            // When --browse is given, it takes precedence over the action's kind. Only that
            // setting's browse runs and its resulting value is printed; Validate and
            // GetFieldValues are not called.
            var browse = Option(args, "--browse");
            if (browse != null)
            {
                result = action_settings.Browse(context, browse) ? ActionResult.Success : ActionResult.Failed;
                Console.WriteLine($"{browse}: {action_settings[browse].Value}");
            }
            else if (registered.Interface == typeof(IValidation))
            {
                result = ((IValidation)action).Validate(context, connection_settings, action_settings);
                Console.WriteLine(result == ActionResult.Success ? "Validation passed" : "Validation failed");
            }
            else
            {
                var display_values = new List<string>();
                var hidden_values = new List<string>();
                // Every action not registered under IValidation is cast to IKfiBrowse. The cast
                // throws if the action implements neither interface.
                result = ((IKfiBrowse)action).GetFieldValues(context, connection_settings, action_settings, display_values, hidden_values);
                Console.WriteLine($"Display values: {string.Join(" | ", display_values)}");
                Console.WriteLine($"Output values: {string.Join(" | ", hidden_values)}");
            }

            Console.WriteLine($"Result: {result}");
            context.UserErrors.ForEach(error => Console.WriteLine($"User error: {error}"));
            return result == ActionResult.Success ? 0 : 1;
        }

        /// <summary>
        /// Returns the text after the first argument that starts with "name=", or null when there
        /// is none. For example --choose=A,B gives "A,B". A bare "--choose" without '=' is not
        /// matched.
        /// </summary>
        private static string Option(string[] args, string name)
        {
            return args.Where(a => a.StartsWith(name + "=")).Select(a => a.Substring(name.Length + 1)).FirstOrDefault();
        }
    }
}
