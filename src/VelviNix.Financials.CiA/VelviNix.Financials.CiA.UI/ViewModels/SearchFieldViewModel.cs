/*
 * Holds one editable search criterion: a label, an operator caption, the value the user enters,
 * and an input kind with optional list items. SearchFieldDataTemplateSelector uses the input kind
 * to pick a template, and the presenters read Value when a search runs.
 */
using System.Collections.Generic;

namespace PriraTor.Connectors.VelviNix.Financials.UI.ViewModels
{
    public class SearchFieldViewModel : PriraTor.UI.Wpf.Framework.ObservableObject
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        private string _operator;
        public string Operator
        {
            get { return _operator; }
            set { SetProperty(ref _operator, value); }
        }

        /// <summary>
        /// Defaults to TextBox, so fields created without setting InputType, as both presenters
        /// create them, get the text box template.
        /// </summary>
        private SearchFieldInputTypes _inputType = SearchFieldInputTypes.TextBox;
        public SearchFieldInputTypes InputType
        {
            get { return _inputType; }
            set { SetValueProperty(ref _inputType, value); }
        }

        private string _value;
        public string Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }

        private IReadOnlyList<string> _listItems;
        public IReadOnlyList<string> ListItems
        {
            get { return _listItems; }
            set { SetProperty(ref _listItems, value); }
        }
    }
}
