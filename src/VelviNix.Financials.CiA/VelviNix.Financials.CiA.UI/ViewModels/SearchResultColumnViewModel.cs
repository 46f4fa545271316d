/*
 * Describes one result column; SearchPresenterBase sets both Name and MemberName to the same
 * display field name, taken either from the caller or from a TModel property.
 */
namespace PriraTor.Connectors.VelviNix.Financials.UI.ViewModels
{
    public class SearchResultColumnViewModel : PriraTor.UI.Wpf.Framework.ObservableObject
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        private string _memberName;
        public string MemberName
        {
            get { return _memberName; }
            set { SetProperty(ref _memberName, value); }
        }
    }
}
