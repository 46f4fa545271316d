/*
 * Validation action built on the purchase order search. It defines the same settings as
 * ValidationSettingDefinitions and passes the check to ValidateSearch with a message for when no
 * order matches.
 */
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;

namespace PriraTor.Connectors.VelviNix.Financials.Client.Actions
{
    [ActionDescriptor("ValidatePurchaseOrder", "Validate Purchase Order",
        Description = "Validate that a matching purchase order exists.")]
    internal class ValidatePurchaseOrder : SearchPurchaseOrders, IValidation
    {
        public ValidatePurchaseOrder(Connector connector) : base(connector)
        {
        }

        /// <summary>
        /// Implemented explicitly, so calls through IActionProvider reach
        /// ValidationSettingDefinitions; the context is not used.
        /// </summary>
        bool IActionProvider.SettingDefinitions(IContext context, ISettings setting_definitions) => ValidationSettingDefinitions(setting_definitions);

        public ActionResult Validate(IContext context, ISettings connection_settings, ISettings validation_settings)
        {
            return ValidateSearch(context, connection_settings, validation_settings, "No matching purchase order was found.");
        }
    }
}
