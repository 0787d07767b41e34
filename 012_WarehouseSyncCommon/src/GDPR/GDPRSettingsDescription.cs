/*
 * Holds GDPR-related settings as plain settable properties with no logic: a list of per-field
 * settings and four independent flags for forgetting partners or users and for logging when
 * partner information is displayed or exported.
 */
using System.Collections.Generic;

namespace Warehouse.Sync.Common.GDPR
{
    public class GDPRSettingsDescription
    {
        /// <summary>
        /// Stays null until a caller assigns it, since nothing here creates the list, so readers
        /// must allow for null.
        /// </summary>
        private List<FieldSettingsDescription> _fieldSettings;
        private bool _allowPartnerForget;
        private bool _logPartnerInformationDisplayed;
        private bool _logPartnerInformationExported;
        private bool _allowUserForget;

        public List<FieldSettingsDescription> FieldSettings
        {
            get => _fieldSettings;
            set => _fieldSettings = value;
        }

        public bool AllowPartnerForget
        {
            get => _allowPartnerForget;
            set => _allowPartnerForget = value;
        }

        public bool LogPartnerInformationDisplayed
        {
            get => _logPartnerInformationDisplayed;
            set => _logPartnerInformationDisplayed = value;
        }

        public bool LogPartnerInformationExported
        {
            get => _logPartnerInformationExported;
            set => _logPartnerInformationExported = value;
        }

        public bool AllowUserForget
        {
            get => _allowUserForget;
            set => _allowUserForget = value;
        }
    }
}
