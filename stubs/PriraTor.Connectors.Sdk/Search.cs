// Stand-in for the connector SDK's search contract (PriraTor.Connectors.Sdk.Service.Actions.Search) and the
// search node types of PriraTor.Connectors.Sdk.Shared and PriraTor.Connectors.Sdk.Core.Messages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Authorisation;

namespace PriraTor.Connectors.Sdk.Service.Actions.Search
{
    public enum FilterOperators
    {
        Is,
        Contains,
    }

    public enum NodePropertyTypes
    {
        String,
        Numeric,
        Boolean,
    }

    public interface ISearch
    {
        bool SettingDefinitions(IContext context, ISettings setting_definitions);

        Task<GetSearchTypesResult> GetSearchTypesAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings search_settings, CancellationToken cancellation_token);

        Task<SearchNodesResult> SearchNodesAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings search_settings, SearchQuery search_query, string parent_id, CancellationToken cancellation_token);
    }

    public interface ISearchNode
    {
        string Id { get; }

        string Name { get; }

        IEnumerable<KeyValuePair<string, string>> PropertyValues { get; }
    }

    /// <summary>
    /// A named value: a node's property, or a result column (name and the member it shows).
    /// </summary>
    public class NodeProperty
    {
        public NodeProperty(string name, object value, NodePropertyTypes type = NodePropertyTypes.String)
        {
            Name = name;
            Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            Type = type;
        }

        public string Name { get; }

        public string Value { get; }

        public NodePropertyTypes Type { get; }
    }

    public class SearchFilter
    {
        public string FieldId { get; set; }

        public string Value { get; set; }
    }

    public class SearchQuery
    {
        public List<SearchFilter> Filters { get; } = new List<SearchFilter>();

        public List<Shared.SearchNode> SearchNodes { get; } = new List<Shared.SearchNode>();
    }

    public class SearchField
    {
        public SearchField(string id, string name, IEnumerable<FilterOperators> operators, string default_value)
        {
            Id = id;
            Name = name;
            Operators = operators.ToList();
            DefaultValue = default_value;
        }

        public string Id { get; }

        public string Name { get; }

        public List<FilterOperators> Operators { get; }

        public string DefaultValue { get; }
    }

    public class SearchType
    {
        public SearchType(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }

        public List<SearchField> Fields { get; } = new List<SearchField>();
    }

    public class GetSearchTypesResult : ActionResult
    {
        public GetSearchTypesResult(StatusCodes status, IEnumerable<SearchType> search_types) : base(status)
        {
            SearchTypes = search_types.ToList();
        }

        public List<SearchType> SearchTypes { get; }
    }

    public class SearchNodesResult : ActionResult
    {
        public SearchNodesResult(StatusCodes status, params string[] errors) : base(status, errors)
        {
        }

        public SearchNodesResult(StatusCodes status, IEnumerable<ISearchNode> search_nodes)
            : this(status, Enumerable.Empty<NodeProperty>(), search_nodes)
        {
        }

        public SearchNodesResult(StatusCodes status, IEnumerable<NodeProperty> columns, IEnumerable<ISearchNode> search_nodes) : base(status)
        {
            Columns = columns.ToList();
            SearchNodes = search_nodes.ToList();
        }

        public List<NodeProperty> Columns { get; } = new List<NodeProperty>();

        public List<ISearchNode> SearchNodes { get; } = new List<ISearchNode>();
    }
}

namespace PriraTor.Connectors.Sdk.Shared
{
    using PriraTor.Connectors.Sdk.Service.Actions.Search;

    public class SearchNode : ISearchNode
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public DateTime DateCreated { get; set; }

        public IEnumerable<SearchNode> SearchNodes { get; set; }

        public List<NodeProperty> Properties { get; set; } = new List<NodeProperty>();

        public IEnumerable<KeyValuePair<string, string>> PropertyValues => Properties.Select(p => new KeyValuePair<string, string>(p.Name, p.Value));
    }

    public static class StringExtensions
    {
        public static int? TryAsInt32(this string value) => int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : (int?)null;

        public static bool? TryAsBoolean(this string value) => bool.TryParse(value, out var result) ? result : (bool?)null;

        public static DateTime? TryAsDateTime(this string value, DateTimeStyles styles) => DateTime.TryParse(value, CultureInfo.InvariantCulture, styles, out var result) ? result : (DateTime?)null;
    }
}

namespace PriraTor.Connectors.Sdk.Core.Messages
{
    using PriraTor.Connectors.Sdk.Service.Actions.Search;

    public static class LogLevel
    {
        public const Core.LogLevel Tracing = Core.LogLevel.Verbose;
    }

    public class SearchNode : ISearchNode
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        public IEnumerable<KeyValuePair<string, string>> PropertyValues => Properties;
    }

    public class SearchNodeList : List<SearchNode>
    {
    }
}
