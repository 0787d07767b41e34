/*
 * Exposes the printer as a license consumer and keeps the trial license it relies on. Reinit reads
 * the stored license data and keeps the first license that passes CheckTrialLicenseIsValid. Status
 * and CheckIfTrialLicenseActive both report on that single field, which AddItem consults before
 * applying its item limits.
 */
using System;
using System.Linq;
using System.Text;

using Warehouse.Business.Devices;
using Warehouse.Business.Licensing;
using Warehouse.Business;
using Warehouse.Data;

namespace Warehouse.Hardware.Shtrih {
    public abstract partial class ShtrihPrinter {
        #region BlockProperties

        #region ILicenseConsumer Members

        public string Name {
            get { return this.ToString(); }
        }

        public string Description {
            get {
                return Translator.GetString(Data.Properties.Resources.ShtrihLicenseAdditionalText, null);
            }
        }

        public string LicenseType {
            get { return PRODUCT_NAME; }
        }

        public string ChallengeCode {
            get { return null; }
        }

        public LicenseConsumerStatus Status {
            get {
                // Reflects only the result of the last Reinit; it does not run a fresh check.
                return trialLicense != null ? LicenseConsumerStatus.Valid : LicenseConsumerStatus.Invalid;
            }
        }

        public bool CareAboutCashReceiptPrinter {
            get { return true; }
        }

        #endregion

        #endregion BlockProperties

        #region BlockInternalLicense

        internal License CheckIfTrialLicenseActive() {
            return trialLicense;
        }

        public void Reinit() {
            var licenseStore = new ShtrihLicenseProvider(BusinessDomain.GetLicenseData());

            // FirstOrDefault leaves trialLicense null when no license passes, which makes Status
            // report Invalid.
            trialLicense = licenseStore.GetLicenses().FirstOrDefault(CheckTrialLicenseIsValid);
        }

        private static bool CheckTrialLicenseIsValid(License license) {
            // A license must have a non-empty type containing PRODUCT_NAME, be reported valid by
            // the provider, and make IsTrialPeriodExpired return true.
            return !String.IsNullOrEmpty(license.Type) && license.Type.Contains(PRODUCT_NAME)
                && ShtrihLicenseProvider.GetLicenseStatus(license) == LicenseStatus.Valid 
                && ShtrihLicenseProvider.IsTrialPeriodExpired(license);
        }

        #endregion BlockInternalLicense
    }
}
