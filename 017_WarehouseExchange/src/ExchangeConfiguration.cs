/*
 * Registers a configuration add-in with one per-workstation boolean setting, defaulting to false
 * and stored under its own database key. A static property returns this add-in's instance from the
 * application configuration.
 */
using Mono.Addins;
using Warehouse.Business;

namespace Warehouse.Exchange
{
    [Extension("/Warehouse/Business/Config")]
    internal class ExchangeConfiguration : ConfigurationBase, IConfigurationAddin
    {
        private bool chooseAllElectronicScales;

        [ConfigurationMember("false", PerWorkstation = true, DbKey = "ExchangeChooseAllElectronicScales")]
        public bool ChooseAllElectronicScales
        {
            get { return this.chooseAllElectronicScales; }
            set { SetValueConfig(ref this.chooseAllElectronicScales, value); }
        }

        public static ExchangeConfiguration Addin
        {
            get { return (ExchangeConfiguration)BusinessDomain.AppConfiguration.Addins[typeof(ExchangeConfiguration)]; }
        }
    }
}
