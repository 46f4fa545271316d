/*
 * Validation action built on the purchase invoice search. It takes its settings from
 * ValidationSettingDefinitions and reports through ValidateSearch with its own message for the
 * case of no match.
 */
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;

namespace PriraTor.Connectors.VelviNix.Financials.Client.Actions
{
    [ActionDescriptor("ValidatePurchaseInvoice", "Validate Purchase Invoice",
        Description = "Validate that a matching purchase invoice exists.")]
    internal class ValidatePurchaseInvoice : SearchPurchaseInvoices, IValidation
    {
        public ValidatePurchaseInvoice(Connector connector) : base(connector)
        {
        }

        /// <summary>
        /// Explicit interface implementation: hosts that call IActionProvider.SettingDefinitions
        /// get the result of ValidationSettingDefinitions. The context argument is ignored.
        /// </summary>
        bool IActionProvider.SettingDefinitions(IContext context, ISettings setting_definitions) => ValidationSettingDefinitions(setting_definitions);

        public ActionResult Validate(IContext context, ISettings connection_settings, ISettings validation_settings)
        {
            return ValidateSearch(context, connection_settings, validation_settings, "No matching purchase invoice was found.");
        }
    }
}
