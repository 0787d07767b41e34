using System.Linq;
using Newtonsoft.Json;
using Warehouse.Business.Entities;


namespace Warehouse.Hardware.Obrarix.Tanzania
{
    public partial class HeaderLines
    {
        /// <summary>Where the header lines are kept in the customconfig table (as JSON, under the device's serial): their category and sub key.</summary>
        public const string CONFIG_CATEGORY = "";
        public const string HEADER_LINES_CONFIG_KEY = nameof(HeaderLines);

        [JsonProperty("Line1")]
        public string Line1
        {
            get;
            set;
        }

        [JsonProperty("Line2")]
        public string Line2
        {
            get;
            set;
        }

        [JsonProperty("Line3")]
        public string Line3
        {
            get;
            set;
        }

        /// <summary>
        /// Loads the configured header lines
        /// </summary>
        public static HeaderLines Load()
        {
            // Header lines are stored per registration. With no registration, empty lines are
            // returned.
            RegistrationResponse regInfo = RegistrationResponse.Load();
            if (regInfo == null)
            {
                return new HeaderLines();
            }

            return Load(regInfo);
        }

        /// <summary>The header lines kept for the registration's device, or empty lines.</summary>
        public static HeaderLines Load(RegistrationResponse registration)
        {
            CustomConfig stored = CustomConfig.Get(CONFIG_CATEGORY, string.Empty, registration.Serial, HEADER_LINES_CONFIG_KEY).FirstOrDefault();
            return stored?.Data == null ? new HeaderLines() : JsonConvert.DeserializeObject<HeaderLines>(System.Text.Encoding.UTF8.GetString(stored.Data));
        }


        /// <summary>Keeps the header lines for the registration's device.</summary>
        public void CommitChanges(RegistrationResponse registration)
        {
            CustomConfig config = CustomConfig.GetOrNew(CONFIG_CATEGORY, string.Empty, registration.Serial, HEADER_LINES_CONFIG_KEY, null, null, "JSON");
            if (config.SetJsonData(this))
                config.CommitChanges();
        }

        public static void Delete(RegistrationResponse registration)
        {
            // Removes every header-line entry stored under this device serial.
            foreach (CustomConfig customConfig in CustomConfig.Get(CONFIG_CATEGORY, string.Empty, registration.Serial, HEADER_LINES_CONFIG_KEY))
            {
                CustomConfig.Delete(customConfig.Id);
            }
        }
    }
}
