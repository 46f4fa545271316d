/*
 * Validation action built on the supplier search. It exposes ValidationSettingDefinitions as its
 * settings and uses ValidateSearch with a message for when no supplier matches.
 */
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;

namespace PriraTor.Connectors.VelviNix.Financials.Client.Actions
{
    [ActionDescriptor("ValidateSupplier", "Validate Supplier",
        Description = "Validate that a matching supplier exists.")]
    internal class ValidateSupplier : SearchSuppliers, IValidation
    {
        public ValidateSupplier(Connector connector) : base(connector)
        {
        }

        /// <summary>
        /// An IActionProvider caller gets ValidationSettingDefinitions here, and the context
        /// argument is unused.
        /// </summary>
        bool IActionProvider.SettingDefinitions(IContext context, ISettings setting_definitions) => ValidationSettingDefinitions(setting_definitions);

        public ActionResult Validate(IContext context, ISettings connection_settings, ISettings validation_settings)
        {
            return ValidateSearch(context, connection_settings, validation_settings, "No matching supplier was found.");
        }
    }
}
