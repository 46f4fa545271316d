/*
 * Runs one service search from the command line. It loads the service connector, prints its
 * actions, creates the named ISearch and defines both connection and search settings. The
 * Name=Value arguments are sorted into those settings, into search-node properties or into filters
 * on one SearchQuery. The host fetches and prints the search types, then runs the query, blocking
 * on both async calls with .Result. It exits with 1 when the status isn't Success; otherwise it
 * prints each node's values against the result columns and exits with 0.
 */
using System;
using System.Linq;
using System.Threading;
using PriraTor.Connectors.Sdk.Host;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions.Search;
using PriraTor.Connectors.Sdk.Service.Authorisation;
using PriraTor.Connectors.Sdk.Shared;

namespace ConnectorHost
{
    /// <summary>
    /// Does the background service's part: loads the service connector and runs one of its searches.
    /// </summary>
    internal static class ServiceHost
    {
        public static int Run(string action_name, string[] args)
        {
            var context = new HostContext();
            IConnector connector = new PriraTor.Connectors.VelviNix.Financials.Service.Connector();
            connector.Load(context);

            var actions = new ConnectorActions();
            connector.RegisterActions(context, actions);
            Program.PrintActions(actions);

            var connection_settings = new ServiceSettings();
            connector.SettingDefinitions(context, connection_settings);

            var search = actions.Create<ISearch>(action_name);
            var search_settings = new ServiceSettings();
            search.SettingDefinitions(context, search_settings);

            var search_query = new SearchQuery();
            // Connection settings take precedence, then search settings. A dotted name is split at
            // its first '.': "Supplier.Name=x" adds property "Name" with value "x" to node
            // "Supplier". That node is created on first use, so later "Supplier.*" arguments add
            // to the same node. Any other name becomes a filter on the field of that id.
            foreach (var (name, value) in Program.ParseArguments(args))
            {
                if (connection_settings.Contains(name))
                {
                    connection_settings[name].Value = value;
                }
                else if (search_settings.Contains(name))
                {
                    search_settings[name].Value = value;
                }
                else if (name.Contains('.'))
                {
                    var node_name = name.Substring(0, name.IndexOf('.'));
                    var node = search_query.SearchNodes.FirstOrDefault(n => n.Name == node_name);
                    if (node == null)
                    {
                        search_query.SearchNodes.Add(node = new SearchNode { Name = node_name });
                    }
                    node.Properties.Add(new NodeProperty(name.Substring(node_name.Length + 1), value));
                }
                else
                {
                    search_query.Filters.Add(new SearchFilter { FieldId = name, Value = value });
                }
            }

            var client_authorisation = new ClientAuthorisation();
            // .Result blocks until the task finishes; a failure surfaces as an AggregateException
            // around the original exception.
            var search_types = search.GetSearchTypesAsync(context, connection_settings, client_authorisation, search_settings, CancellationToken.None).Result;
            Console.WriteLine("Search types:");
            foreach (var search_type in search_types.SearchTypes)
            {
                Console.WriteLine($"  {search_type.Id}: {string.Join(", ", search_type.Fields.Select(f => f.Id))}");
            }

            var result = search.SearchNodesAsync(context, connection_settings, client_authorisation, search_settings, search_query, null, CancellationToken.None).Result;
            Console.WriteLine($"Status: {result.Status}");
            foreach (var error in result.Errors)
            {
                Console.WriteLine($"Error: {error}");
            }

            // Errors are printed before this check, so they also appear when the status is
            // Success.
            if (result.Status != StatusCodes.Success)
            {
                return 1;
            }

            Console.WriteLine($"Columns: {string.Join(", ", result.Columns.Select(c => c.Name))}");
            foreach (var node in result.SearchNodes)
            {
                // The node's values are materialised once and then matched to each column by name,
                // ignoring case.
                var values = node.PropertyValues.ToList();
                Console.WriteLine($"{node.Id}: " + string.Join("; ", result.Columns.Select(column =>
                    $"{column.Name}={values.FirstOrDefault(v => string.Equals(v.Key, column.Name, StringComparison.OrdinalIgnoreCase)).Value}")));
            }

            return 0;
        }
    }
}
