/*
 * Holds the four credentials for the RsGe connection and moves them to and from the local
 * configuration store. GetFromLocalConfig builds an instance only when all four keys hold usable
 * values, and it decrypts the stored password. SetInLocalConfig writes the values back with the
 * password encrypted, and UnsetInLocalConfig blanks all four keys. Both writers signal the
 * configuration collection once, and only when some save reported a change.
 */
using System;
using Warehouse.Business;

namespace Warehouse.Sync.Common.RsGe
{
    public class RsGeConnectorDescription
    {
        private String m_ServiceUser;
        private String m_ServicePassword;
        private Int32 m_SellerID;
        private Int32 m_UserID;

        public RsGeConnectorDescription()
        {
        }

        public String ServiceUser

        {
            get
            { return m_ServiceUser; }
            set
            { m_ServiceUser = value; }
        }

        public String ServicePassword

        {
            get
            { return m_ServicePassword; }
            set
            { m_ServicePassword = value; }
        }

        public Int32 SellerId

        {
            get
            { return m_SellerID; }
            set
            { m_SellerID = value; }
        }

        public Int32 UserId

        {
            get
            { return m_UserID; }
            set
            { m_UserID = value; }
        }

        /// <summary>
        /// Returns null at the first empty entry or non-positive id, so callers get a complete
        /// description or none; a SellerId of 0, for example, stops the read before UserId is
        /// looked at.
        /// </summary>
        public static RsGeConnectorDescription GetFromLocalConfig()
        {
            string userName = Warehouse.Business.Entities.ConfigEntry.GetStringValue("RsGe.UserName");

            if (string.IsNullOrEmpty(userName))

            { return null; }

            RsGeConnectorDescription description =

            new RsGeConnectorDescription

            {
                ServiceUser = userName
            };

            // The userName variable is reused to hold the stored password, which is the Base64
            // text of the encrypted value.
            userName = Warehouse.Business.Entities.ConfigEntry.GetStringValue("RsGe.Password");

            if (string.IsNullOrEmpty(userName))
            { return null; }

            description.ServicePassword = Warehouse.Business.Encryption.DecryptFromBase64(userName);

            Int32 temp = Warehouse.Business.Entities.ConfigEntry.GetIntValue("RsGe.SellerId");

            if (temp <= 0)

            { return null; }

            description.SellerId = temp;

            temp = Warehouse.Business.Entities.ConfigEntry.GetIntValue("RsGe.UserId");

            if (temp <= 0)

            { return null; }

            description.UserId = temp;

            return description;
        }

        public bool SetInLocalConfig()
        {
            bool isAdded = false;
            // Non-short-circuit |= makes all four saves run, and isAdded ends true if any
            // SaveValue returned true.
            isAdded |= Warehouse.Business.Entities.ConfigEntry.SaveValue("RsGe.UserName", ServiceUser);
            isAdded |= Warehouse.Business.Entities.ConfigEntry.SaveValue("RsGe.Password", Warehouse.Business.Encryption.EncryptToBase64(ServicePassword));
            isAdded |= Warehouse.Business.Entities.ConfigEntry.SaveValue("RsGe.SellerId", SellerId);
            isAdded |= Warehouse.Business.Entities.ConfigEntry.SaveValue("RsGe.UserId", UserId);

            // The collection-change step runs once after the whole batch rather than after each
            // save, and is skipped when no save reported a change.
            if (isAdded) Warehouse.Business.Entities.ConfigEntry.ExecutePendingLazySetCollectionHasChanged();

            return isAdded;
        }

        public static bool UnsetInLocalConfig()
        {
            bool isAdded = false;
            // Blanking UserName alone makes GetFromLocalConfig return null afterwards, because it
            // checks that key first.
            isAdded |= Warehouse.Business.Entities.ConfigEntry.SaveValue("RsGe.UserName", string.Empty);
            isAdded |= Warehouse.Business.Entities.ConfigEntry.SaveValue("RsGe.Password", string.Empty);
            isAdded |= Warehouse.Business.Entities.ConfigEntry.SaveValue("RsGe.SellerId", string.Empty);
            isAdded |= Warehouse.Business.Entities.ConfigEntry.SaveValue("RsGe.UserId", string.Empty);

            if (isAdded) Warehouse.Business.Entities.ConfigEntry.ExecutePendingLazySetCollectionHasChanged();

            return isAdded;
        }
    }
}
