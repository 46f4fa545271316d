/*
 * Entry point: checks the mode word and the action name, then passes the remaining arguments to
 * the service host or the client host. It also holds the argument parsing and the action listing
 * that both hosts share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.Connectors.Sdk.Host;

namespace ConnectorHost
{
    /// <summary>
    /// An example host: loads a connector as the scanning client or the background service would, and runs one action.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Exit code 2 marks a usage error, kept apart from the 0 and 1 that the hosts return.
            if (args.Length < 2 || (args[0] != "service" && args[0] != "client"))
            {
                Console.Error.WriteLine("usage: ConnectorHost.exe service|client ActionName [Name=Value ...]");
                return 2;
            }

            var rest = args.Skip(2).ToArray();
            return args[0] == "service" ? ServiceHost.Run(args[1], rest) : ClientHost.Run(args[1], rest);
        }

        public static IEnumerable<(string Name, string Value)> ParseArguments(IEnumerable<string> args)
        {
            foreach (var arg in args)
            {
                // Splits at the first '=', so "A=b=c" gives name "A" and value "b=c". An argument
                // with no '=' becomes a name with an empty value. The method yields lazily, so
                // each argument is parsed only as the caller enumerates.
                var split = arg.IndexOf('=');
                yield return split < 0 ? (arg, "") : (arg.Substring(0, split), arg.Substring(split + 1));
            }
        }

        public static void PrintActions(ConnectorActions actions)
        {
            Console.WriteLine("Actions:");
            foreach (var action in actions.Actions)
            {
                Console.WriteLine($"  {action.Interface.Name} {action.Descriptor.Id}: {action.Descriptor.Name}");
            }
        }
    }
}
