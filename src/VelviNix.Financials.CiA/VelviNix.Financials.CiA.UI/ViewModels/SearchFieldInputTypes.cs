namespace PriraTor.Connectors.VelviNix.Financials.UI.ViewModels
{
    /// <summary>
    /// How a search field takes its value.
    /// </summary>
    public enum SearchFieldInputTypes
    {
        /// <summary>
        /// Each member is named after the WPF control used to enter the value.
        /// </summary>
        TextBox,
        ComboBox,
    }
}
