using System;
using System.Collections.Generic;
using System.Text;
using Warehouse.Data;

namespace Warehouse.Business.Devices
{
    /// <summary>
    /// What every driver shares: the commands it supports, the last error state it read, the
    /// models and settings it lists to the host.
    /// </summary>
    public abstract class DriverBase : IConnectableDevice, IDisposable
    {
        public enum TextAlign
        {
            Left,
            Center,
            Right
        }

        /// <summary>
        /// The size of a receipt printer's text, each step up from Normal one underscore deeper in
        /// the receipts' markup.
        /// </summary>
        public enum TextSize
        {
            Normal,
            DoubleHeight,
            DoubleSize,
            TripleSize,
            DoubleWidth,
            TripleWidth,
            TripleHeight,
            None
        }

        /// <summary>The device the driver was connected for, with its receipt settings; set by the device manager.</summary>
        public Warehouse.Business.Entities.Device Owner { get; set; }

        // The keys of the settings a driver lists in GetAttributes.
        protected const string ATTRIBUTE_BAUD_RATE = "Default baud rate";
        protected const string ATTRIBUTE_CASH_DRAWER_MANAGEMENT = "Cash drawer management";
        protected const string ATTRIBUTE_OPEN_DRAWER_AFTER_PAYMENT = "Open drawer after payment";
        protected const string ATTRIBUTE_USES_VAT_GROUP_LETTERS = "Uses VAT group letters";
        protected const string ATTRIBUTE_PRINTS_VAT = "Prints VAT";
        protected const string ATTRIBUTE_PORT_NAME = PortNameAttrName;
        protected const string ATTRIBUTE_HAS_OPERATOR_LOGIN = "Has operator login";
        protected const string PortNameAttrName = "Port name";
        protected const string BaudRateAttrName = ATTRIBUTE_BAUD_RATE;
        protected const string DataBitsAttrName = "Default data bits";
        protected const string StopBitsAttrName = "Default stop bits";
        protected const string ParityAttrName = "Default parity";

        protected readonly object syncRoot = new object ();
        protected ErrorState lastErrorState = new ErrorState ();
        protected Encoding defaultEnc = Encoding.ASCII;

        public ErrorState LastErrorState => lastErrorState;

        /// <summary>
        /// The key of the flag that lets the user change the setting with the given key.
        /// </summary>
        protected static string GetDriverAttrName (string attrName)
        {
            return "Edit " + attrName;
        }

        /// <summary>
        /// False where the driver cannot work on this system.
        /// </summary>
        public virtual bool IsAvailable => true;

        public virtual HashSet<DeviceCommands> SupportedCommands => new HashSet<DeviceCommands> ();

        public virtual SerializableDictionary<string, object> GetAttributes ()
        {
            return new SerializableDictionary<string, object> ();
        }

        public virtual DeviceInfo [] GetSupportedDevices ()
        {
            return new DeviceInfo [0];
        }

        public abstract void Connect (ConnectParametersCollection parameters);

        public virtual void Initialize ()
        {
        }

        public virtual void Disconnect ()
        {
        }

        /// <summary>Removes what the driver keeps for a device that is deleted.</summary>
        public virtual void Delete (ConnectParametersCollection parameters)
        {
        }

        /// <summary>
        /// Texts go to the device in this code page; a code page the system does not know leaves
        /// the encoding as it was. 866111, code page 866 on the device's table 17 (KitchenPrinterDriver),
        /// is text in code page 866.
        /// </summary>
        protected virtual void SetEncoding (int codePage)
        {
            try {
                defaultEnc = Encoding.GetEncoding (codePage == 866111 ? 866 : codePage);
            } catch (NotSupportedException) {
            } catch (ArgumentException) {
            }
        }

        /// <summary>
        /// Takes the code page from the connection parameters, when they have one.
        /// </summary>
        protected void SetEncoding (ConnectParametersCollection parameters)
        {
            if (parameters.TryGetValue (ConnectParameters.EncodingCodePage, out object codePage) && codePage != null)
                SetEncoding (Convert.ToInt32 (codePage));
        }

        /// <summary>
        /// A table a device holds beside its code page, for the letters the code page lacks.
        /// </summary>
        public enum CustomEncoding
        {
            None,
            /// <summary>The Latvian letters of the Baltic DOS table (775) in place of the bytes they have there.</summary>
            Latvian,
            /// <summary>The device's table is the code page it is set to, 866 or 1251, with nothing beside it.</summary>
            Cp866,
            CP866 = Cp866,
            /// <summary>A display's Cyrillic table, which is code page 866 (VFD600DGE).</summary>
            CyrillicCP866 = Cp866,
            Win1251,
            WINDOWS1251 = Win1251,
            /// <summary>The Bulgarian DOS table MIK: the Cyrillic letters А to я at 0x80 to 0xBF, the other characters in the code page.</summary>
            Mik
        }

        protected CustomEncoding customEnc;

        protected byte [] GetTextBytes (string text)
        {
            if (customEnc == CustomEncoding.Mik)
                return text.SelectMany (c => c >= '\u0410' && c <= '\u044F' ? new [] { (byte) (0x80 + c - '\u0410') } : defaultEnc.GetBytes (c.ToString ())).ToArray ();
            if (customEnc != CustomEncoding.Latvian)
                return defaultEnc.GetBytes (text);

            // a letter the code page lacks does not come back from its bytes
            Encoding custom = Encoding.GetEncoding (775);
            var bytes = new List<byte> ();
            foreach (char c in text) {
                byte [] own = defaultEnc.GetBytes (c.ToString ());
                bytes.AddRange (defaultEnc.GetString (own) == c.ToString () ? own : custom.GetBytes (c.ToString ()));
            }
            return bytes.ToArray ();
        }

        /// <summary>
        /// The text in the driver's encoding, with the characters the map names sent as its bytes.
        /// </summary>
        protected byte [] GetTextBytes (string text, Dictionary<char, byte> replacements)
        {
            if (replacements == null)
                return GetTextBytes (text);

            var bytes = new List<byte> ();
            foreach (char c in text)
                bytes.AddRange (replacements.TryGetValue (c, out byte b) ? new [] { b } : defaultEnc.GetBytes (c.ToString ()));
            return bytes.ToArray ();
        }

        public virtual void Dispose ()
        {
            Disconnect ();
        }

        /// <summary>A line of dashes across the width, where a receipt's text asks for a separator.</summary>
        public static string GetSeparatorLine (int width)
        {
            return new string ('-', width);
        }

        /// <summary>
        /// Pads the text with spaces to the width, on the side the alignment says; longer text is
        /// cut to the width.
        /// </summary>
        public static string GetAlignedString (string text, int width, TextAlign align = TextAlign.Left)
        {
            text = text ?? string.Empty;
            if (text.Length >= width)
                return text.Substring (0, width);

            switch (align) {
                case TextAlign.Center:
                    return text.PadLeft ((width + text.Length) / 2).PadRight (width);
                case TextAlign.Right:
                    return text.PadLeft (width);
                default:
                    return text.PadRight (width);
            }
        }
    }

    /// <summary>
    /// A driver that talks to its device over a connector of type T.
    /// </summary>
    public abstract class DriverBase<T> : DriverBase where T : DeviceConnector, new ()
    {
        public T Connector { get; protected set; } = new T ();

        public override void Connect (ConnectParametersCollection parameters)
        {
            if (!Connector.IsConnected)
                Connector.Connect ();
        }

        public override void Disconnect ()
        {
            Connector.Disconnect ();
        }
    }
}
