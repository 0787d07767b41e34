/*
 * Holds a device's registration answer: the acknowledgement, identity and address fields,
 * credentials and a map of tax codes to rates. Parse builds it from the XML answer, reading the
 * acknowledgement first and the remaining fields only when the acknowledgement signals success.
 * Load() finds the default sales data controller and passes its Password parameter to
 * Load(string). Load(string) prefers a copy stored as JSON under that text as key and otherwise
 * parses the text as XML. CommitChanges and Delete write and remove the stored copy under a
 * certificate thumbprint key, so a thumbprint kept in the device parameter leads Load back to it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System.Globalization;
using Newtonsoft.Json;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;

namespace Warehouse.Hardware.Obrarix.Tanzania
{
    public partial class RegistrationResponse
    {
        /// <summary>Where a stored registration is kept in the customconfig table: its category and its sub key.</summary>
        public const string CONFIG_CATEGORY = "";
        /// <summary>
        /// The key is the class name, so renaming the class would stop Load(string) from finding
        /// registrations stored earlier.
        /// </summary>
        public const string DATAOBJECT_KEY = nameof(RegistrationResponse);

        /// <summary>
        /// Starts empty, so a parsed or newly created registration has a dictionary to add tax
        /// codes to until the setter assigns another one.
        /// </summary>
        private Dictionary<string, double> m_TaxCodes = new Dictionary<string, double>();

        [JsonProperty("AckCode")]
        public string AckCode
        {
            get;
            set;
        }

        [JsonProperty("AckMessage")]
        public string AckMessage
        {
            get;
            set;
        }

        [JsonProperty("RegId")]
        public string RegId
        {
            get;
            set;
        }

        /// <summary>
        /// Counters and HeaderLines key their stored data by this value, so a different serial
        /// means different stored counters and header lines.
        /// </summary>
        [JsonProperty("Serial")]
        public string Serial
        {
            get;
            set;
        }

        [JsonProperty("UIN")]
        public string UIN
        {
            get;
            set;
        }

        [JsonProperty("TIN")]
        public string TIN
        {
            get;
            set;
        }

        [JsonProperty("VRN")]
        public string VRN
        {
            get;
            set;
        }

        [JsonProperty("Mobile")]
        public string Mobile
        {
            get;
            set;
        }

        [JsonProperty("Address")]
        public string Address
        {
            get;
            set;
        }

        [JsonProperty("Street")]
        public string Street
        {
            get;
            set;
        }

        [JsonProperty("City")]
        public string City
        {
            get;
            set;
        }

        [JsonProperty("Country")]
        public string Country
        {
            get;
            set;
        }

        [JsonProperty("Name")]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Counters.SetForNewReceipt uses this as the prefix of every receipt's ECR id and as the
        /// first field of its description.
        /// </summary>
        [JsonProperty("ReceiptCode")]
        public string ReceiptCode
        {
            get;
            set;
        }

        [JsonProperty("Region")]
        public string Region
        {
            get;
            set;
        }

        [JsonProperty("RoutingKey")]
        public string RoutingKey
        {
            get;
            set;
        }

        [JsonProperty("GlobalCounter")]
        public long GlobalCounter
        {
            get;
            set;
        }

        [JsonProperty("TaxOffice")]
        public string TaxOffice
        {
            get;
            set;
        }



        [JsonProperty("UserName")]
        public string UserName
        {
            get;
            set;
        }



        [JsonProperty("Password")]
        public string Password
        {
            get;
            set;
        }



        [JsonProperty("TokenPath")]
        public string TokenPath
        {
            get;
            set;
        }



        /// <summary>
        /// The setter replaces the whole dictionary, including any entry that GetTaxCodes added.
        /// </summary>
        [JsonProperty("TaxCodes")]
        public Dictionary<string, double> TaxCodes
        {
            get
            {
                return m_TaxCodes;
            }
            set
            {
                m_TaxCodes = value;
            }
        }

        /// <summary>
        /// JsonIgnore keeps it out of stored JSON because it is derived: true when VRN holds at
        /// least one digit, and false for a null VRN or one with no digits.
        /// </summary>
        [JsonIgnore]
        public bool IsVatRegistered
        {
            get { return VRN?.Any(char.IsDigit) == true; }
        }

        /// <summary>
        /// Adds or overwrites the tz_tax_E entry with rate 0 in this instance's own dictionary and
        /// returns that same dictionary, so the entry stays and a later CommitChanges stores it.
        /// </summary>
        public Dictionary<string, double> GetTaxCodes()
        {
            TaxCodes["tz_tax_E"] = 0;
            return TaxCodes;
        }


        /// <summary>
        /// Parses a registration response
        /// </summary>
        public static RegistrationResponse Parse(string response)
        {
            // XDocument.Parse throws on malformed XML; a well-formed answer without
            // EFDResponse/RegistrationResponse gives null.
            XElement regSuccessEl = XDocument.Parse(response).Element("EFDResponse")?.Element(nameof(RegistrationResponse));
            if (regSuccessEl == null)
            {
                return null;
            }

            // The children are materialized once because they are walked twice, first for the
            // acknowledgement and then for the other fields.
            var elements = regSuccessEl.Elements().ToList();
            string currentKey;

            RegistrationResponse regSuccess = new RegistrationResponse();
            // Unknown elements are ignored, and a repeated element overwrites the earlier value.
            foreach (var el in elements)
            {
                currentKey = el.Name.LocalName;
                switch (currentKey)
                {
                    case nameof(AckCode):
                        {
                            regSuccess.AckCode = el.Value;
                            break;
                        }
                    case nameof(AckMessage):
                        {
                            regSuccess.AckMessage = el.Value;
                            break;
                        }
                }
            }

            // Any code other than 0 or 400 returns a result that carries only AckCode and
            // AckMessage, with every other field null and TaxCodes empty; a missing AckCode (null)
            // takes this path too.
            if (regSuccess.AckCode != "0" && regSuccess.AckCode != "400")
            {
                return regSuccess;
            }


            string taxCode;

            foreach (var el in elements)
            {
                currentKey = el.Name.LocalName;
                // The case labels use nameof, so renaming a property changes which XML element
                // fills it.
                switch (currentKey)
                {
                    case nameof(RegistrationResponse.RegId):
                        {
                            regSuccess.RegId = el.Value;
                            break;
                        }
                    case nameof(RegistrationResponse.Serial):
                        {
                            regSuccess.Serial = el.Value;
                            break;
                        }
                    case nameof(RegistrationResponse.UIN):
                        {
                            regSuccess.UIN = el.Value;
                            break;
                        }
                    case nameof(RegistrationResponse.TIN):
                        {
                            regSuccess.TIN = el.Value;
                            break;
                        }
                    case nameof(RegistrationResponse.VRN):
                        {
                            regSuccess.VRN = el.Value;
                            break;
                        }
                    case nameof(RegistrationResponse.Mobile):
                        {
                            regSuccess.Mobile = el.Value;
                            break;
                        }
                    case nameof(RegistrationResponse.Address):
                        {
                            regSuccess.Address = el.Value;
                            break;
                        }
                    case nameof(RegistrationResponse.Street):
                        {
                            regSuccess.Street = el.Value;
                            break;
                        }
                    case nameof(RegistrationResponse.City):
                        {
                            regSuccess.City = el.Value;
                            break;
                        }
                    case nameof(RegistrationResponse.Country):
                        {
                            regSuccess.Country = el.Value;
                            break;
                        }
                    case nameof(RegistrationResponse.Name):
                        {
                            regSuccess.Name = el.Value;
                            break;
                        }
                    case nameof(RegistrationResponse.ReceiptCode):
                        {
                            regSuccess.ReceiptCode = el.Value;
                            break;
                        }
                    case nameof(RegistrationResponse.Region):
                        {
                            regSuccess.Region = el.Value;
                            break;
                        }
                    case nameof(RegistrationResponse.RoutingKey):
                        {
                            regSuccess.RoutingKey = el.Value;
                            break;
                        }
                    case nameof(RegistrationResponse.GlobalCounter):
                        {
                            // Convert.ToInt64 throws on a non-numeric value, and Parse then throws
                            // instead of returning.
                            regSuccess.GlobalCounter = Convert.ToInt64(el.Value);
                            break;
                        }
                    case nameof(RegistrationResponse.TaxOffice):
                        {
                            regSuccess.TaxOffice = el.Value;
                            break;
                        }
                    case nameof(RegistrationResponse.UserName):
                        {
                            regSuccess.UserName = el.Value;
                            break;
                        }
                    case nameof(RegistrationResponse.Password):
                        {
                            regSuccess.Password = el.Value;
                            break;
                        }
                    case nameof(RegistrationResponse.TokenPath):
                        {
                            regSuccess.TokenPath = el.Value;
                            break;
                        }
                    case nameof(RegistrationResponse.TaxCodes):
                        {
                            // Keeps only children named tax_ followed by a code whose value parses
                            // as a number, stored under the code without the prefix: tax_A with
                            // 12.5 gives TaxCodes["A"] = 12.5. Other children are skipped.
                            foreach (XElement taxCodeElement in el.Elements())
                            {
                                taxCode = taxCodeElement.Name.LocalName;
                                double taxRate;
                                // NumberStyles.Any with the invariant culture reads a dot as the
                                // decimal separator and also accepts signs, spaces and thousands
                                // separators.
                                if (taxCode.StartsWith("tax_") && double.TryParse(taxCodeElement.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out taxRate))
                                {
                                    regSuccess.TaxCodes[taxCode.Substring(4)] = taxRate;
                                }
                            }
                            break;
                        }

                }
            }

            return regSuccess;
        }


        /// <summary>
        /// Loads registration details from the settings of the default sales data controller
        /// </summary>
        public static RegistrationResponse Load()
        {
            // With no default sales data controller there is no registration, and Counters.Load()
            // then falls back to new counters.
            Device device = Device.GetDefaultSalesDataController();
            if (device == null)
            {
                return null;
            }

            // The Password connection parameter holds the text passed to Load(string), either a
            // storage key or the registration XML; a non-string value becomes null through as.
            string confXml = device.GetParameters()[ConnectParameters.Password] as string;
            
            if (string.IsNullOrEmpty(confXml))
            {
                return null;
            }

            return Load(confXml);
        }

        /// <summary>
        /// The registration kept under the key (a device's certificate thumbprint, see
        /// <see cref="CommitChanges"/>); else the one that the text, a stored registration answer
        /// (its XML), holds; null when it is neither.
        /// </summary>
        public static RegistrationResponse Load(string registrationXml)
        {
            // A copy stored under this exact text is checked first, and the text is parsed only
            // when no such copy exists.
            CustomConfig stored = CustomConfig.Get(CONFIG_CATEGORY, string.Empty, registrationXml, DATAOBJECT_KEY).FirstOrDefault();
            if (stored != null)
                return stored.GetJsonData<RegistrationResponse>();
            // Leading whitespace is ignored; text that does not start with <, such as a key with
            // no stored copy, gives null, and Parse may also return null.
            return registrationXml.TrimStart().StartsWith("<") ? Parse(registrationXml) : null;
        }

        /// <summary>Keeps the registration under the key (a device's certificate thumbprint).</summary>
        public void CommitChanges(string certThumbprint)
        {
            // Uses the same category and key as Load(string), so Load(certThumbprint) returns what
            // is stored here.
            CustomConfig config = CustomConfig.GetOrNew(CONFIG_CATEGORY, string.Empty, certThumbprint, DATAOBJECT_KEY, null, null, "JSON");
            if (config.SetJsonData(this))
                config.CommitChanges();
        }

        /// <summary>
        /// Removes every entry under the thumbprint and reads no state of this instance.
        /// </summary>
        public void Delete(string certThumbprint)
        {
            foreach (CustomConfig customConfig in CustomConfig.Get(CONFIG_CATEGORY, string.Empty, certThumbprint, DATAOBJECT_KEY))
            {
                CustomConfig.Delete(customConfig.Id);
            }
        }
    }
}
