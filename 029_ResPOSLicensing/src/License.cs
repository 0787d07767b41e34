/*
 * Holds a license (organization, hardware identifiers, POS options and an RSA signature) and moves
 * it between objects and base64 text. Sign serializes a copy with the signature cleared and stores
 * an RSA SHA-256 signature over those bytes. Save serializes the whole object, signature included,
 * packs it and writes base64 ASCII text. FromBase64String and LoadFromFile reverse that path and
 * keep the input text, so Sign should run before Save if the file is to carry a signature.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Runtime.InteropServices;
using System.Management;

namespace ResPOS.Licensing
{
    /// <summary>
    /// The contract Name, Namespace and member Order values define the serialized form, so changing
    /// any of them changes the bytes Sign covers.
    /// </summary>
    [DataContract(Name = "License", Namespace = "http://vendor.example/ResPOS")]
    internal class License
    {
        /// <summary>
        /// Set only by FromBase64String and returned unchanged by GetEncodedText; Sign and Save
        /// never update it, and it stays null for licenses built with the constructor.
        /// </summary>
        private string original_base64_string;
        private Guid uuid;
        public License()
        {
            // Each constructed license gets a fresh random Id, which is serialized first (Order 1)
            // and so is covered by the signature.
            Id = Guid.NewGuid();
        }

        [DataMember(Order = 2, Name = "Organization")]
        string organization;

        #region [ LICENSE_PARAMETERS ]

        [DataMember(Order = 1, Name = "Id")]
        public Guid Id
        {
            get { return uuid; }
            internal set { uuid = value; }
        }

        /// <summary>
        /// Nullable, so a hardware identifier can be left unset.
        /// </summary>
        [DataMember(Order = 11, Name = "SMBIOS_UUID")]
        Guid? smbios_uid;

        [DataMember(Order = 12, Name = "Processor_ID")]
        string processor_id;

        [DataMember(Order = 13, Name = "DiskSerial")]
        string hdd_serial;

        [DataMember(Order = 14, Name = "DiskSignature")]
        uint? hdd_signature;

        [DataMember(Order = 15, Name = "MACAddress")]
        string mac_address;

        public string Organization
        {
            get { return organization; }
            internal set { organization = value; }
        }

        public Guid? SMBIOS_UUID
        {
            get { return smbios_uid; }
            internal set { smbios_uid = value; }
        }

        public string Processor_ID
        {
            get { return processor_id; }
            internal set { processor_id = value; }
        }

        public string HddSerial
        {
            get { return hdd_serial; }
            internal set { hdd_serial = value; }
        }

        public uint? HddSignature
        {
            get { return hdd_signature; }
            internal set { hdd_signature = value; }
        }

        public string MACAddress
        {
            get { return mac_address; }
            internal set { mac_address = value; }
        }
        #endregion

        #region [ LICENSE_OPTIONS ]

        [DataMember(Order = 21, Name = "SupportedPOSType")]
        int[] supported_pos_type;

        [DataMember(Order = 22, Name = "Supported1CModes")]
        string supported_1C_mode;

        public int[] SupportedPOSType
        {
            get { return supported_pos_type; }
            internal set { supported_pos_type = value; }
        }

        public string Supported1CModes
        {
            get { return supported_1C_mode; }
            internal set { supported_1C_mode = value; }
        }

        #endregion

        /// <summary>
        /// Order 100500 places the signature after every other member.
        /// </summary>
        [DataMember(Order = 100500, Name = "RSASignature")]
        byte[] rsa_signature;
        [Obfuscation(Exclude = false)]
        public byte[] RSASignature
        {
            get { return rsa_signature; }
            internal set { rsa_signature = value; }
        }

        internal static License FromBase64String(string base64)
        {
            try
            {
                // Any failure, including null or malformed base64, becomes a LicensingException
                // and the original cause is dropped.
                var data = extention_methods.unpack(Convert.FromBase64String(base64));
                var license = serializer.deserialize(data);
                license.original_base64_string = base64;
                return license;
            }
            catch
            {
                throw new LicensingException("Некорректная лицензия");
            }
        }

        internal static License LoadFromFile(string filename)
        {
            // Save inserts line breaks, which Convert.FromBase64String skips as whitespace; the
            // stored original text keeps them.
            var str = File.ReadAllText(filename, Encoding.ASCII);
            return License.FromBase64String(str);
        }

        public override string ToString()
        {
            // Returns null when no organization is set.
            return Organization;
        }

        public void Sign(string private_key)
        {
            // буфер для подписи - сериализованная структура, у которой поле RSASignature установлено в null
            var signing_buffer = (License)this.MemberwiseClone();
            signing_buffer.RSASignature = null;
            var buffer = serializer.serialize(signing_buffer);

            var csp = extention_methods.new_csp(private_key);
            // SignData hashes the buffer with SHA-256 and then signs it; changing any serialized
            // property after this invalidates the stored signature.
            var signature = csp.SignData(buffer, SHA256.Create());
            RSASignature = signature;
        }

        public void Save(string filename)
        {
            // Unlike Sign, this serializes the object with its current signature.
            var data = extention_methods.pack(serializer.serialize(this));

            File.WriteAllText(filename, Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks), Encoding.ASCII);
        }

        internal string GetEncodedText()
        {
            return original_base64_string;
        }

        internal License Clone()
        {
            // Shallow copy: the SupportedPOSType and RSASignature arrays are shared with the
            // original.
            return (License)this.MemberwiseClone();
        }
    }
}
