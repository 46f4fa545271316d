using System.Collections.Generic;

namespace PriraTor.Connectors.VelviNix.Financials.Library
{
    /// <summary>
    /// One page of a collection resource.
    /// </summary>
    public class CollectionResponse<T>
    {
        public List<T> DataSet { get; set; } = new List<T>();

        public int TotalRecordCount { get; set; }
    }
}
