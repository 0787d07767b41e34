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
                var configuration2 = configuration ?? new InMemoryConfigurationHolder();
                if (configuration is null)
                {
                    configuration2.DbConnectTimeout = 20;
                    configuration2.DbCommandTimeout = 100;
                    configuration2.QuantityPrecision = 3;
                    configuration2.CurrencyPrecision = 2;
                    configuration2.PurchaseCurrencyPrecision = 3;
                    configuration2.AutoGenerateItemCodes = true;
                    configuration2.AutoGeneratePartnerCodes = true;
                    configuration2.AutoGenerateLocationCodes = true;
                    configuration2.AutoGenerateUserCodes = true;
                    configuration2.ItemCodePattern = "#";
                    configuration2.PartnerCodePattern = "#";
                    configuration2.LocationCodePattern = "#";
                    configuration2.UserCodePattern = "#";
                    configuration2.UseSystemLocalization = false;
                    configuration2.Mode24Hours = true;
                }
                BusinessDomain.AppConfiguration = configuration2;
            }
            if (Translator.GetHelper() is null)
            {
                // The translator is installed only when none exists, so an earlier one is kept.
                Translator.Init(translator ?? new PassthroughTranslationProvider());
            }
        }
    }
}
