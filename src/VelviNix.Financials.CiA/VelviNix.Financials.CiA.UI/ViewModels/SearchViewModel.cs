/*
 * Holds the state a search dialog binds to: the field, column and result collections, busy and
 * error flags, a status message, the selected row and four commands. The collections are created
 * once in the constructor and never replaced. Any change to one of them also raises
 * PropertyChanged for that collection's property name. The presenter holds the logic: it assigns
 * the commands, fills the collections and sets IsBusy around a search.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using PriraTor.UI.Wpf.Framework;

namespace PriraTor.Connectors.VelviNix.Financials.UI.ViewModels
{
    public class SearchViewModel : ObservableObject
    {
        public ObservableCollection<SearchFieldViewModel> SearchFields { get; }
        public ObservableCollection<SearchResultColumnViewModel> SearchResultColumns { get; }
        /// <summary>
        /// Typed as object so one view model serves every model type; SearchPresenterBase casts the
        /// selected row back to its own model type.
        /// </summary>
        public ObservableCollection<object> SearchResults { get; }

        private bool _isBusy = false;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetValueProperty(ref _isBusy, value); }
        }

        private object _selectedItem;
        public object SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }

        private bool _hasError;
        public bool HasError
        {
            get { return _hasError; }
            set { SetValueProperty(ref _hasError, value); }
        }

        private string _statusMessage;
        public string StatusMessage
        {
            get { return _statusMessage; }
            set { SetProperty(ref _statusMessage, value); }
        }

        /// <summary>
        /// These stay null until a presenter assigns them; SearchPresenterBase does so in its
        /// constructor.
        /// </summary>
        public IDelegateCommand Reset { get; set; }
        public IDelegateCommand Search { get; set; }
        public IDelegateCommand Select { get; set; }
        public IDelegateCommand Cancel { get; set; }

        public SearchViewModel()
        {
            SearchFields = new ObservableCollection<SearchFieldViewModel>();
            SearchFields.CollectionChanged += SearchFields_CollectionChanged;
            SearchResultColumns = new ObservableCollection<SearchResultColumnViewModel>();
            SearchResultColumns.CollectionChanged += SearchResultColumns_CollectionChanged;
            SearchResults = new ObservableCollection<object>();
            SearchResults.CollectionChanged += SearchResults_CollectionChanged;
        }

        /// <summary>
        /// Raising PropertyChanged for the collection property lets bindings on the property itself
        /// update after items are added, removed or cleared.
        /// </summary>
        private void SearchFields_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged(nameof(SearchFields));
        }

        private void SearchResultColumns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged(nameof(SearchResultColumns));
        }

        private void SearchResults_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged(nameof(SearchResults));
        }
    }
}
