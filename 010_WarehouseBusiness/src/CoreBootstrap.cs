using Warehouse.Data;

namespace Warehouse.Business
{
    /// <summary>
    /// Arranque del núcleo FUERA del WinForms, donde no hay Program.cs que lo
    /// haga. Idempotente: cada pieza solo se pone si falta, y debe llamarse
    /// antes de construir BusinessDomain para que la sesión tome estos valores.
    /// </summary>
    public static class CoreBootstrap
    {
        /// <summary>
        /// These names are used only when DataHelper does not already hold a product or company
        /// name.
        /// </summary>
        public const string DefaultProductName = "AxisPOS";
        public const string DefaultCompanyName = "SyneVik";

        public static void EnsureStarted(string productName = DefaultProductName, string companyName = DefaultCompanyName, ITranslationProvider? translator = null, ConfigurationHolder? configuration = null)
        {
            if (string.IsNullOrEmpty(DataHelper.ProductName))
            {
                DataHelper.ProductName = productName;
            }
            if (string.IsNullOrEmpty(DataHelper.CompanyName))
            {
                DataHelper.CompanyName = companyName;
            }
            if (BusinessDomain.AppConfiguration is null)
            {
                // These defaults apply only when nothing has set AppConfiguration yet; a
                // configuration that was passed in is used as it is.
                var appConfiguration = configuration ?? new InMemoryConfigurationHolder();
                if (configuration is null)
                {
                    appConfiguration.DbConnectTimeout = 20;
                    appConfiguration.DbCommandTimeout = 100;
                    appConfiguration.QuantityPrecision = 3;
                    appConfiguration.CurrencyPrecision = 2;
                    appConfiguration.PurchaseCurrencyPrecision = 3;
                    appConfiguration.AutoGenerateItemCodes = true;
                    appConfiguration.AutoGeneratePartnerCodes = true;
                    appConfiguration.AutoGenerateLocationCodes = true;
                    appConfiguration.AutoGenerateUserCodes = true;
                    appConfiguration.ItemCodePattern = "#";
                    appConfiguration.PartnerCodePattern = "#";
                    appConfiguration.LocationCodePattern = "#";
                    appConfiguration.UserCodePattern = "#";
                    appConfiguration.UseSystemLocalization = false;
                    appConfiguration.Mode24Hours = true;
                }
                BusinessDomain.AppConfiguration = appConfiguration;
            }
            if (Translator.GetHelper() is null)
            {
                // The translator is installed only when none exists, so an earlier one is kept.
                Translator.Init(translator ?? new PassthroughTranslationProvider());
            }
        }
    }
}
