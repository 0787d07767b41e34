using System;
using System.Linq;
using Warehouse.Business.Entities;

namespace Warehouse.Server.Helpers
{
    /// <summary>
    /// Strict partner matching with auto-creation for ERP integrations.
    /// Guest check: id empty/null + name empty/null + phone null → partner id 1.
    /// Matching: name + phone + (bulstat|others optional), any mismatch → create new.
    /// </summary>
    public static class PartnerMatchingHelper
    {
        /// <summary>Name given to a partner created without one.</summary>
        private const string DefaultPartnerName = "Клиент";

        /// <summary>
        /// Strict match or auto-create a partner from CustInfo data.
        /// Matching: name + phone + (bulstat if idType=1) must all match.
        /// Any mismatch → create new partner with all available data.
        /// </summary>
        public static Partner FindOrCreateStrictMatch(string custName, string custPhone,
            string custIdType, string custId)
        {
            // Guest check: no ID, no name, no phone (phone may be null for some operators)
            if (string.IsNullOrEmpty(custId) && string.IsNullOrEmpty(custName) && string.IsNullOrWhiteSpace(custPhone))
                return Partner.GetById(1);

            // Extract bulstat from custId only when idType=1 (БУЛСТАТ)
            // If idType=other and custId happens to match a bulstat, we must NOT match a bulstat partner
            var effectiveBulstat = (custIdType == CustIdTypes.TIN) ? custId : null;

            // Tiered matching: phone, then bulstat, then name
            var found = LookupStrictMatch(custName, custPhone, effectiveBulstat, custIdType, custId);
            // Any existing partner found is returned unchanged; its document property is not
            // updated here.
            if (found != null) return found;

            // Auto-create
            var partner = new Partner
            {
                Name = custName ?? DefaultPartnerName,
                Telephone = custPhone ?? string.Empty
            };
            // Only the TIN id type sets Bulstat; other id types go into a document property.
            if (custIdType == CustIdTypes.TIN) partner.Bulstat = custId;
            partner.CommitChanges();
            // Called after CommitChanges because the document property needs the partner's Id.
            UpsertDocProperty(partner, custIdType, custId);
            return partner;
        }

        /// <summary>
        /// Map web-ordering DocumentType enum value to SE TIN custom type code.
        /// </summary>
        public static string DocTypeToIdType(PartnerDocumentProperty.DocumentType? docType)
        {
            // A missing document type maps to TIN, while an unknown value maps to Nil.
            if (!docType.HasValue) return CustIdTypes.TIN;
            switch (docType.Value)
            {
                case PartnerDocumentProperty.DocumentType.IdentificationCard: return CustIdTypes.NationalId;   // 5
                case PartnerDocumentProperty.DocumentType.VoterCard:          return CustIdTypes.VoterNumber; // 3
                case PartnerDocumentProperty.DocumentType.DriverLicense:      return CustIdTypes.DriverLicense; // 2
                case PartnerDocumentProperty.DocumentType.Passport:           return CustIdTypes.Passport;     // 4
                default:                                                       return CustIdTypes.Nil;          // 6
            }
        }

        /// <summary>
        /// Look up a partner with strict matching: name + phone + bulstat|others.
        /// Tiered: phone → bulstat → name.
        /// </summary>
        private static Partner LookupStrictMatch(string name, string phone,
            string bulstat, string idType, string otherId)
        {
            // Check phone first (unique identifier, clean match)
            if (!string.IsNullOrEmpty(phone))
            {
                // A phone hit that fails verification does not stop the search; the bulstat and
                // name lookups still run.
                var byPhone = Partner.GetByPhone(phone);
                if (byPhone != null && VerifyStrictMatch(byPhone, name, phone, idType, otherId))
                    return byPhone;
            }

            // Check bulstat
            if (!string.IsNullOrEmpty(bulstat))
            {
                var byBulstat = Partner.GetByBulstat(bulstat);
                if (byBulstat != null && VerifyStrictMatch(byBulstat, name, phone, idType, otherId))
                    return byBulstat;
            }

            // Check name
            if (!string.IsNullOrEmpty(name))
            {
                var byName = Partner.Cache.GetByName(name);
                if (byName != null && VerifyStrictMatch(byName, name, phone, idType, otherId))
                    return byName;
            }

            return null;
        }

        private static bool VerifyStrictMatch(Partner candidate,
            string name, string phone, string idType, string otherId)
        {
            // Name comparison is exact and case-sensitive, and a null name matches only a partner
            // saved under the default name.
            if (candidate.Name != (name ?? DefaultPartnerName)) return false;
            // A null phone skips the phone check, but an empty phone must equal the candidate's
            // telephone.
            if (phone != null && candidate.Telephone != phone) return false;

            // When idType is BULSTAT (1): candidate must have matching bulstat
            if (idType == CustIdTypes.TIN)
            {
                if (candidate.Bulstat != otherId) return false;
            }
            // When idType is a document type: candidate must have matching doc property
            else if (!string.IsNullOrEmpty(idType) && idType != CustIdTypes.Nil)
            {
                // Only the first document property is compared, and its Type is not checked, only
                // its Number.
                var prop = candidate.Properties.OfType<PartnerDocumentProperty>().FirstOrDefault();
                if (prop == null || prop.Number != otherId)
                    return false;
            }

            return true;
        }

        private static void UpsertDocProperty(Partner partner, string idType, string docNumber)
        {
            // With no document number nothing is stored; TIN and Nil map to no document type and
            // are skipped below.
            if (string.IsNullOrEmpty(docNumber)) return;

            PartnerDocumentProperty.DocumentType? docType = null;
            switch (idType)
            {
                case CustIdTypes.NationalId: docType = PartnerDocumentProperty.DocumentType.IdentificationCard; break;
                case CustIdTypes.VoterNumber: docType = PartnerDocumentProperty.DocumentType.VoterCard; break;
                case CustIdTypes.DriverLicense: docType = PartnerDocumentProperty.DocumentType.DriverLicense; break;
                case CustIdTypes.Passport: docType = PartnerDocumentProperty.DocumentType.Passport; break;
            }
            if (!docType.HasValue) return;

            UpsertDocPropertyEntity(partner, docType, docNumber);
        }

        private static void UpsertDocPropertyEntity(Partner partner, PartnerDocumentProperty.DocumentType? docType, string docNumber)
        {
            if (!docType.HasValue) return;

            // A partner keeps at most one document property through this path: the first one found
            // is overwritten rather than a second being added.
            var existing = partner.Properties.OfType<PartnerDocumentProperty>().FirstOrDefault();
            if (existing == null)
            {
                var prop = new PartnerDocumentProperty
                {
                    PartnerId = partner.Id,
                    Type = docType.Value,
                    Number = docNumber
                };
                // The property is committed before being added to the in-memory collection, so the
                // collection only holds saved entries.
                prop.CommitChanges();
                partner.Properties.Add(prop);
            }
            else if (existing.Type != docType.Value || existing.Number != docNumber)
            {
                existing.Type = docType.Value;
                existing.Number = docNumber;
                existing.CommitChanges();
            }
        }

        /// <summary>SE customIdType codes for web-ordering docType mapping.</summary>
        public static class CustIdTypes
        {
            public const string TIN = "1";
            public const string DriverLicense = "2";
            public const string VoterNumber = "3";
            public const string Passport = "4";
            public const string NationalId = "5";
            public const string Nil = "6";
        }
    }
}
