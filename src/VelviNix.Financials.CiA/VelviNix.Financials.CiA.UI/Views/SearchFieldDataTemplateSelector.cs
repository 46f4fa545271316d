/*
 * Chooses the data template for a search field from its InputType, looking the template up by
 * resource key from the container element.
 */
using System.Windows;
using System.Windows.Controls;
using PriraTor.Connectors.VelviNix.Financials.UI.ViewModels;

namespace PriraTor.Connectors.VelviNix.Financials.UI.Views
{
    public class SearchFieldDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is SearchFieldViewModel field)
            {
                string template_name = null;

                switch (field.InputType)
                {
                    case SearchFieldInputTypes.TextBox:
                        template_name = "SearchFieldTextBoxTemplate";
                        break;
                    case SearchFieldInputTypes.ComboBox:
                        template_name = "SearchFieldComboBoxTemplate";
                        break;
                }

                // An item that is not a SearchFieldViewModel, an InputType with no case, or a
                // container that is not a FrameworkElement all fall through to the base selector.
                if (!string.IsNullOrEmpty(template_name))
                {
                    FrameworkElement element = container as FrameworkElement;

                    if (element != null)
                    {
                        // FindResource searches the element, its ancestors and the application
                        // resources, and throws if the key is not found.
                        return element.FindResource(template_name) as DataTemplate;
                    }
                }
            }

            return base.SelectTemplate(item, container);
        }
    }
}
