namespace Warehouse.Sync.Common {
    using System;
    using System.Collections.Generic;
    using Warehouse.Data;
    using Warehouse.Business;
    using Warehouse.Business.Entities;
    
    
    /// <summary>
    /// Clasa ajutatoare pentru operatii legate de servicii.
    /// </summary>
    public static class ServiceHelper {
        
        /// <summary>
        /// ObjectsContainer list with all cloud-synchro item fields / user friendly name associations.
        /// </summary>
        /// <returns>
        /// Matrice de tip ObjectsContainer&lt;string,string&gt;.
        /// </returns>
        public static ObjectsContainer<string, string>[] GetAllSeldaNexMatchItemFields() {
            // The order of this array is the order callers receive. Each key is the item field
            // name and each value is its translated label, looked up on every call so a language
            // change shows up.
            return new ObjectsContainer<string, string>[] {
                    new ObjectsContainer<string, string>("Code", Translator.GetString("Code")),
                    new ObjectsContainer<string, string>("Name", Translator.GetString("Name")),
                    new ObjectsContainer<string, string>("Si", Translator.GetString("Si")),
                    new ObjectsContainer<string, string>("Custom0", Translator.GetString("Custom0")),
                    new ObjectsContainer<string, string>("Brand", Translator.GetString("Brand"))};
        }
        
        /// <summary>
        /// ObjectsContainer list with all external-sync item fields / user friendly name associations.
        /// </summary>
        /// <param name="fields">
        /// Parametru de tip string[].
        /// </param>
        /// <returns>
        /// Matrice de tip ObjectsContainer&lt;string,string&gt;.
        /// </returns>
        public static ObjectsContainer<string, string>[] GetAllExternalMatchItemFields(string[] fields) {
            // The result follows the order of the input, keeps duplicates and drops any field not
            // listed below. A null array throws when the loop starts, and an empty one gives an
            // empty result.
            List<ObjectsContainer<string, string>> associations = new List<ObjectsContainer<string, string>>();
            foreach (string field in fields) {
                // The UID, WarehouseUID, AccountingSystemUID and Brand labels are fixed text and
                // are not passed through the translator. Only Name gets a translated label.
                if (field == "UID") {
                    associations.Add(new ObjectsContainer<string, string>(field, "UID"));
                    continue;
                }
                if (field == "WarehouseUID") {
                    associations.Add(new ObjectsContainer<string, string>(field, field));
                    continue;
                }
                if (field == "AccountingSystemUID") {
                    associations.Add(new ObjectsContainer<string, string>(field, "AccountingId"));
                    continue;
                }
                if (field == "Name") {
                    associations.Add(new ObjectsContainer<string, string>(field, Translator.GetString("Name")));
                    continue;
                }
                // This is the last branch, so it needs no continue. Example: { "Brand", "Foo",
                // "UID" } gives Brand→Manufacturer and UID→UID, and Foo is dropped.
                if (field == "Brand") {
                    associations.Add(new ObjectsContainer<string, string>(field, "Manufacturer"));
                }
            }
            return associations.ToArray();
        }
        
        /// <summary>
        /// Actiunile posibile pentru articolele lipsa.
        /// </summary>
        /// <returns>
        /// Matrice de tip ObjectsContainer&lt;MissingEntityAction,string&gt;.
        /// </returns>
        public static ObjectsContainer<MissingEntityAction, string>[] GetAllMissingItemActions() {
            // These use the same actions, labels and order as GetAllMissingPartnerActions, but in
            // a different container type. Change both together if a shared list is expected.
            return new ObjectsContainer<MissingEntityAction, string>[] {
                    new ObjectsContainer<MissingEntityAction, string>(MissingEntityAction.NotSet, Translator.GetString("NotSet")),
                    new ObjectsContainer<MissingEntityAction, string>(MissingEntityAction.Create, Translator.GetString("Create", "Objects")),
                    new ObjectsContainer<MissingEntityAction, string>(MissingEntityAction.UseDefault, Translator.GetString("useDefaultItem", "Objects")),
                    new ObjectsContainer<MissingEntityAction, string>(MissingEntityAction.Skip, Translator.GetString("skipLine"))};
        }
        
        /// <summary>
        /// ObjectsContainer list with all cloud-synchro partner fields / user friendly name associations.
        /// </summary>
        /// <returns>
        /// Matrice de tip ObjectsContainer&lt;string,string&gt;.
        /// </returns>
        public static ObjectsContainer<string, string>[] GetAllSeldaNexMatchPartnerFields() {
            // This is a fixed list. The external partner list below can offer more fields, such as
            // Code and AddInfo, than cloud sync does.
            return new ObjectsContainer<string, string>[] {
                    new ObjectsContainer<string, string>("Name", Translator.GetString("Name")),
                    new ObjectsContainer<string, string>("FirstName", Translator.GetString("FirstName")),
                    new ObjectsContainer<string, string>("LastName", Translator.GetString("LastName")),
                    new ObjectsContainer<string, string>("Custom", Translator.GetString("Custom"))};
        }
        
        /// <summary>
        /// ObjectsContainer list with all external-sync partner fields / user friendly name associations.
        /// </summary>
        /// <param name="fields">
        /// Parametru de tip string[].
        /// </param>
        /// <returns>
        /// Matrice de tip ObjectsContainer&lt;string,string&gt;.
        /// </returns>
        public static ObjectsContainer<string, string>[] GetAllExternalMatchPartnerFields(string[] fields) {
            // As with items, the result keeps the input order and duplicates, and unmatched names
            // are skipped. A null array throws.
            List<ObjectsContainer<string, string>> associations = new List<ObjectsContainer<string, string>>();
            foreach (string field in fields) {
                switch (field) {
                case "Name":
                    associations.Add(new ObjectsContainer<string, string>(field, Translator.GetString("Name")));
                    break;
                case "Code":
                    associations.Add(new ObjectsContainer<string, string>(field, Translator.GetString("Code")));
                    break;
                case "FirstName":
                    associations.Add(new ObjectsContainer<string, string>(field, Translator.GetString("FirstName")));
                    break;
                case "LastName":
                    associations.Add(new ObjectsContainer<string, string>(field, Translator.GetString("LastName")));
                    break;
                // IsLabelOption1 and Custom both map to the "Custom" label, so a list holding both
                // shows two entries with the same text.
                case "IsLabelOption1":
                    associations.Add(new ObjectsContainer<string, string>(field, Translator.GetString("Custom")));
                    break;
                case "Custom":
                    associations.Add(new ObjectsContainer<string, string>(field, Translator.GetString("Custom")));
                    break;
                case "IsLabelOption2":
                    associations.Add(new ObjectsContainer<string, string>(field, Translator.GetString("Custom1")));
                    break;
                case "IsLabelOption3":
                    associations.Add(new ObjectsContainer<string, string>(field, Translator.GetString("Custom2")));
                    break;
                case "AddInfo":
                    associations.Add(new ObjectsContainer<string, string>(field, Translator.GetString("AddInfo")));
                    break;
                case "Customized":
                    associations.Add(new ObjectsContainer<string, string>(field, Translator.GetString("Customized")));
                    break;
                }
            }
            return associations.ToArray();
        }
        
        /// <summary>
        /// KeyValuePair list with all actions for missing partners.
        /// </summary>
        /// <returns>
        /// Matrice de tip KeyValuePair&lt;MissingEntityAction,string&gt;.
        /// </returns>
        public static KeyValuePair<MissingEntityAction, string>[] GetAllMissingPartnerActions() {
            // This mirrors GetAllMissingItemActions, including the item-oriented "useDefaultItem"
            // label.
            return new KeyValuePair<MissingEntityAction, string>[] {
                    new KeyValuePair<MissingEntityAction, string>(MissingEntityAction.NotSet, Translator.GetString("NotSet")),
                    new KeyValuePair<MissingEntityAction, string>(MissingEntityAction.Create, Translator.GetString("Create", "Objects")),
                    new KeyValuePair<MissingEntityAction, string>(MissingEntityAction.UseDefault, Translator.GetString("useDefaultItem", "Objects")),
                    new KeyValuePair<MissingEntityAction, string>(MissingEntityAction.Skip, Translator.GetString("skipLine"))};
        }
        
        /// <summary>
        /// Setarea unei configurari de serviciu.
        /// </summary>
        /// <param name="serviceType">
        /// Parametru de tip ServiceType.
        /// </param>
        /// <param name="state">
        /// Parametru de tip bool.
        /// </param>
        /// <returns>
        /// Valoare booleana pentru True daca metoda se finalizeaza cu succes.
        /// </returns>
        public static bool SetServiceEnabled(ServiceType serviceType, bool state) {
            // The key has the form "Services.<enum name>.Enabled". A value not defined in
            // ServiceType formats as its number, so such a value gets its own key.
            return ConfigEntry.SaveValue(
                    "Services." + serviceType.ToString() + ".Enabled", 
                    state, 
                    null, 
                    null);
        }
        
        /// <summary>
        /// Setarea unei configurari de serviciu.
        /// </summary>
        /// <param name="serviceType">
        /// Parametru de tip ServiceType.
        /// </param>
        /// <param name="state">
        /// Parametru de tip bool.
        /// </param>
        /// <returns>
        /// Valoare booleana pentru True daca metoda se finalizeaza cu succes.
        /// </returns>
        public static bool SetServiceConfigured(ServiceType serviceType, bool state) {
            // The key format matches the one in CheckServiceConfigured and
            // ClearAllServiceConfiguration. Changing it in one place orphans the values saved
            // earlier.
            return ConfigEntry.SaveValue(
                    "Services." + serviceType.ToString() + ".Configured", 
                    state, 
                    null, 
                    null);
        }
        
        /// <summary>
        /// Testeaza daca un serviciu este activat.
        /// </summary>
        /// <param name="serviceType">
        /// Parametru de tip ServiceType.
        /// </param>
        /// <returns>
        /// Valoare booleana pentru True daca metoda se finalizeaza cu succes.
        /// </returns>
        public static bool CheckServiceEnabled(ServiceType serviceType) {
            // This reads false when no entry exists, so a service that was never set counts as
            // disabled.
            return ConfigEntry.GetBoolValue(
                    "Services." + serviceType.ToString() + ".Enabled", 
                    null, 
                    null, 
                    false);
        }
        
        /// <summary>
        /// Testeaza daca un serviciu este complet configurat.
        /// </summary>
        /// <param name="serviceType">
        /// Parametru de tip ServiceType.
        /// </param>
        /// <returns>
        /// Valoare booleana pentru True daca metoda se finalizeaza cu succes.
        /// </returns>
        public static bool CheckServiceConfigured(ServiceType serviceType) {
            // This reads false when no entry exists, so an unset service counts as not configured.
            return ConfigEntry.GetBoolValue(
                    "Services." + serviceType.ToString() + ".Configured", 
                    null, 
                    null, 
                    false);
        }
        
        /// <summary>
        /// Stergere toate configurarile existente.
        /// </summary>
        public static void ClearAllServiceConfiguration() {
            // This covers only values defined in ServiceType. Keys saved for undefined numeric
            // values are not removed.
            Array types = Enum.GetValues(typeof(ServiceType));
            foreach (ServiceType type in types) {
                ConfigEntry.Delete(
                        "Services." + type.ToString() + ".Enabled", 
                        null);
                ConfigEntry.Delete(
                        "Services." + type.ToString() + ".Configured", 
                        null);
            }
        }
    }
}
