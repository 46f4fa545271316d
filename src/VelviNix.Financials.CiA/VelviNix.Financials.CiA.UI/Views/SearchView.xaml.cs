using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PriraTor.Connectors.VelviNix.Financials.UI.ViewModels;

namespace PriraTor.Connectors.VelviNix.Financials.UI.Views
{
    /// <summary>
    /// The search window: search fields, results and the Search, Reset, Select and Cancel commands.
    /// </summary>
    public partial class SearchView : Window
    {
        public SearchView()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => AddResultColumns();
        }

        /// <summary>
        /// One results column for each of the view model's result columns.
        /// </summary>
        private void AddResultColumns()
        {
            ResultsGrid.Columns.Clear();

            if (DataContext is SearchViewModel view_model)
            {
                foreach (var column in view_model.SearchResultColumns)
                {
                    ResultsGrid.Columns.Add(new DataGridTextColumn { Header = column.Name, Binding = new Binding(column.MemberName) });
                }
            }
        }
    }
}
