using Newtonsoft.Json;
using Warehouse.Business.Entities;


namespace Warehouse.Hardware.Obrarix.Tanzania
{
    public partial class HeaderLines
    {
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
