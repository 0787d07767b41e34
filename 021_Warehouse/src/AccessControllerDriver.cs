/*
 * Talks to a network access controller over HTTP. Every operation builds a DeviceCommandMessage2
 * holding ctrlAddress, a command code and optional Data, sends it as JSON through
 * GetDataFromController, and reads a ConvertorPayload back from the reply. Connect must run first,
 * because it fills ctrlAddress and httpAddr, which every request uses. Most Data text travels
 * doubled: EncodeData puts a '0' before each character and DecodeResponse keeps every second one.
 * Time schedules instead travel as undoubled HHMM digits in eight day blocks ordered by dow. The
 * card, event and delete calls raise HardwareErrorException when the reply's Error is positive.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Globalization;
using System.Text;
using Mono.Addins;
using Newtonsoft.Json;
using Warehouse.Business.Devices;
using Warehouse.Data;
using Warehouse.Hardware;

[Extension("/Warehouse/Business/Drivers")]
sealed class AccessControllerDriver : DriverBase<EmptyDeviceConnector>, IAccessController, IAddinDriver
{
    /// <summary>
    /// Host and port come from the connect parameters. Connect formats them into httpAddr, the
    /// single endpoint that GetDataFromController sends every request to.
    /// </summary>
    string ipHost;
    int ipPort;
    string httpAddr;
    /// <summary>
    /// Parsed from DeviceLogicalAddress in Connect and placed as LogicalAddress in every command
    /// message, so all requests target this one controller until Connect runs again.
    /// </summary>
    int ctrlAddress;

    /// <summary>
    /// Fixes the order of the eight day blocks in the schedule data. ReadTimeSchedule maps the k-th
    /// 32-character block to dow[k], and WriteTimeSchedule emits blocks in this same order, so
    /// reordering the array shifts every day's times.
    /// </summary>
    readonly AccessControllerDayOfWeek[] dow = new AccessControllerDayOfWeek[]
    {
        AccessControllerDayOfWeek.Mon,
        AccessControllerDayOfWeek.Tue,
        AccessControllerDayOfWeek.Wed,
        AccessControllerDayOfWeek.Thu,
        AccessControllerDayOfWeek.Fri,
        AccessControllerDayOfWeek.Sat,
        AccessControllerDayOfWeek.Sun,
        AccessControllerDayOfWeek.Hol
    };

    HashSet<DeviceCommands> supported;
    public override HashSet<DeviceCommands> SupportedCommands
    {
        get
        {
            // Built on first access and reused afterwards; the set holds only the five commands
            // this driver reports as supported.
            if (supported == null)
                supported = new HashSet<DeviceCommands>
                {
                    DeviceCommands.AccessControllerReadTimeSchedule,
                    DeviceCommands.AccessControllerWriteTimeSchedule,
                    DeviceCommands.AccessControllerEnableCard,
                    DeviceCommands.AccessControllerDisableCard,
                    DeviceCommands.AccessControllerReadEventOldest
                };
            return supported;
        }
    }

    /// <summary>
    /// A new dictionary is built on each call, so a caller that modifies the result does not affect
    /// later calls.
    /// </summary>
    public override SerializableDictionary<string, object> GetAttributes()
    {
        var attributes = new SerializableDictionary<string, object>();

        attributes.Add(StringDecoder.GetString(442647688), true);
        attributes.Add(StringDecoder.GetString(442647715), StringDecoder.GetString(442647873));
        attributes.Add(StringDecoder.GetString(442647081), true);
        attributes.Add(StringDecoder.GetString(442647233), 80);
        attributes.Add(StringDecoder.GetString(442656684), true);
        attributes.Add(StringDecoder.GetString(442654791), StringDecoder.GetString(442649926));

        return attributes;
    }

    public override DeviceInfo[] GetSupportedDevices()
    {
        return new DeviceInfo[]
        {
            new DeviceInfo(StringDecoder.GetString(442637906), StringDecoder.GetString(442637888)),
            new DeviceInfo(StringDecoder.GetString(442637906), StringDecoder.GetString(442637942))
        };
    }

    public override void Connect(ConnectParametersCollection connectParameters)
    {
        // A logical address that is not an integer stops Connect before any network field is set.
        // The port is unboxed directly, so a NetworkPort value that is not a boxed int throws
        // InvalidCastException.
        if (!int.TryParse((string)connectParameters[ConnectParameters.DeviceLogicalAddress], out ctrlAddress))
            throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442637926), HardwareErrorSeverity.Error), null);

        ipHost = (string)connectParameters[ConnectParameters.NetworkAddress];
        ipPort = (int)connectParameters[ConnectParameters.NetworkPort];
        httpAddr = string.Format(StringDecoder.GetString(442637854), ipHost, ipPort);

        SetEncoding(1250);
        try
        {
            // If initialization fails, the driver disconnects before throwing, and the original
            // exception is kept as the inner exception of the HardwareErrorException.
            Initialize();
        }
        catch (Exception ex)
        {
            Disconnect();
            throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442637880), HardwareErrorSeverity.Error), ex);
        }
    }

    public void ReadAccessControllerHardwareInfo(Dictionary<AccessControllerInformation, string> ctrlInfo)
    {
        DeviceCommandMessage2 query = new DeviceCommandMessage2
        {
            Command = new DeviceCommandMessage
            {
                LogicalAddress = ctrlAddress,
                Command = StringDecoder.GetString(442647275)
            }
        };

        string response = GetDataFromController(query);
        // Fields are cut at fixed positions of the decoded text: Model 0-1, Version 2-5, Serial
        // 6-8, AutoTime 15 and AntiPassBackTime 16-17, with 9-14 unused. Decoded text shorter than
        // 18 characters (36 raw) makes Substring throw ArgumentOutOfRangeException.
        string decodedData = DecodeResponse(JsonConvert.DeserializeObject<ConvertorPayload>(response).Response.Data);

        ctrlInfo[AccessControllerInformation.Model] = decodedData.Substring(0, 2);
        ctrlInfo[AccessControllerInformation.Version] = decodedData.Substring(2, 4);
        ctrlInfo[AccessControllerInformation.Serial] = decodedData.Substring(6, 3);

        ctrlInfo[AccessControllerInformation.AutoTime] = decodedData.Substring(15, 1);
        ctrlInfo[AccessControllerInformation.AntiPassBackTime] = decodedData.Substring(16, 2);
    }

    /// <summary>
    /// Fills schedule with one entry per dow day, each a list of up to four time ranges. The
    /// reply's Data is read as raw digits, with no DecodeResponse step.
    /// </summary>
    public void ReadTimeSchedule(int scheduleNumber, Dictionary<AccessControllerDayOfWeek, List<Tuple<TimeSpan, TimeSpan>>> schedule)
    {
        var query = new DeviceCommandMessage2
        {
            Command = new DeviceCommandMessage
            {
                LogicalAddress = ctrlAddress,
                Command = StringDecoder.GetString(442652596),
                Data = EncodeData(scheduleNumber.ToString(StringDecoder.GetString(442649291)))
            }
        };

        string response = GetDataFromController(query);
        string decodedData = JsonConvert.DeserializeObject<ConvertorPayload>(response).Response.Data;

        // The first two characters are skipped, the same width WriteTimeSchedule gives the
        // schedule number. Each day then takes 32 characters, made of four 8-character HHMMHHMM
        // slots. For example, Tue (k=1) slot i=2 starts at 2 + 32 + 16 = 50.
        int start = 2;
        foreach (var d in dow)
        {
            var times = new List<Tuple<TimeSpan, TimeSpan>>();
            for (int i = 0; i < 4; i++)
            {
                int offset = (start + i * 8);

                // Once offset+6 reaches the data length, the day's remaining slots are dropped.
                // Later days start further on, so each of them still gets an entry, but it is an
                // empty list.
                if (offset + 6 >= decodedData.Length)
                    break;

                int h1, m1, h2, m2;
                // A slot is kept only if all four pairs parse, hours are at most 23, minutes at
                // most 59, and the start hour does not exceed the end hour. For example, 08001230
                // gives 08:00 to 12:30, while 12000800 is rejected.
                if (int.TryParse(decodedData.Substring(offset, 2), out h1) &&
                    int.TryParse((decodedData.Substring(offset + 2, 2)), out m1) &&
                    int.TryParse((decodedData.Substring(offset + 4, 2)), out h2) &&
                    int.TryParse((decodedData.Substring(offset + 6, 2)), out m2) &&
                    h1 <= 23 && m1 <= 59 &&
                    h2 <= 23 && m2 <= 59 &&
                    h1 <= h2)
                {
                    // Same-hour ranges must not run backwards. 10301015 is skipped with continue,
                    // so only this slot is lost and the next slot is still read.
                    if (h1 == h2 && m1 > m2)
                        continue;

                    // An all-zero slot, 00000000, stands for an unused slot and is not added to
                    // the list.
                    if (h1 > 0 || m1 > 0 || h2 > 0 || m2 > 0)
                        times.Add(new Tuple<TimeSpan, TimeSpan>(new TimeSpan(h1, m1, 0), new TimeSpan(h2, m2, 0)));
                }
            }
            start += 32;
            // Assigned by indexer, replacing any list the caller already had for that day.
            schedule[d] = times;
        }
    }

    /// <summary>
    /// Builds the payload as raw digits: the schedule number, then four HHMMHHMM slots for each dow
    /// day, then a fixed trailer. The day data comes to 8 × 4 × 8 = 256 digits.
    /// </summary>
    public void WriteTimeSchedule(int scheduleNumber, Dictionary<AccessControllerDayOfWeek, List<Tuple<TimeSpan, TimeSpan>>> schedule)
    {
        var sbHex = new StringBuilder();
        // PadLeft only pads up to two characters and never trims. The day blocks follow directly,
        // so their positions depend on this field's width.
        sbHex.Append(scheduleNumber.ToString(StringDecoder.GetString(442649291)).PadLeft(2, '0'));

        foreach (var d in dow)
        {
            List<Tuple<TimeSpan, TimeSpan>> times;
            // A day missing from the dictionary is written as four empty slots.
            if (!schedule.TryGetValue(d, out times))
                times = new List<Tuple<TimeSpan, TimeSpan>>();

            for (int i = 0; i < 4; i++)
            {
                // Ranges beyond the fourth are not sent. Missing slots become 00:00-00:00, which
                // ReadTimeSchedule treats as empty.
                var slot = i < times.Count ? times[i] : new Tuple<TimeSpan, TimeSpan>(TimeSpan.Zero, TimeSpan.Zero);

                // Only the TimeSpan Hours and Minutes components are written, so days and seconds
                // are dropped; for example, 1.02:30 is sent as 0230.
                sbHex.Append(slot.Item1.Hours.ToString().PadLeft(2, '0'));
                sbHex.Append(slot.Item1.Minutes.ToString().PadLeft(2, '0'));

                sbHex.Append(slot.Item2.Hours.ToString().PadLeft(2, '0'));
                sbHex.Append(slot.Item2.Minutes.ToString().PadLeft(2, '0'));
            }
        }
        sbHex.Append(StringDecoder.GetString(442649324));

        var query = new DeviceCommandMessage2
        {
            Command = new DeviceCommandMessage
            {
                LogicalAddress = ctrlAddress,
                Command = StringDecoder.GetString(442638043),
                Data = sbHex.ToString()
            }
        };

        // The reply is discarded, so only an exception from the HTTP exchange signals failure.
        GetDataFromController(query);
    }

    /// <summary>
    /// Sends, in order: the card id after PadOrTrimLeft(10) and the access code after
    /// PadOrTrimLeft(4), both doubled by EncodeData. Then come four schedule fields for keys 0-3
    /// and two mask fields, each prefixed with '0'. Keys other than 0-3 in scheduleInfo are
    /// ignored.
    /// </summary>
    public void EnableCard(string cardUid, string accessCode, Dictionary<int, int> scheduleInfo)
    {
        var sb = new StringBuilder();

        sb.Append(EncodeData(cardUid.PadOrTrimLeft(10, '0')));
        sb.Append(EncodeData(accessCode.PadOrTrimLeft(4, '0')));

        // A present key sends its value in the shared format and sets its mask bit. An absent key
        // sends a fixed placeholder and leaves the bit clear.
        int schmask = scheduleInfo.TryGetValue(0, out int val) ? 1 : 0;
        sb.Append('0');
        sb.Append(schmask == 1 ? val.ToString(StringDecoder.GetString(442649291)) : StringDecoder.GetString(442647029));

        int schmask2 = scheduleInfo.TryGetValue(1, out val) ? 1 : 0;
        sb.Append('0');
        sb.Append(schmask2 == 1 ? val.ToString(StringDecoder.GetString(442649291)) : StringDecoder.GetString(442647029));

        int schmask3 = scheduleInfo.TryGetValue(2, out val) ? 1 : 0;
        sb.Append('0');
        sb.Append(schmask3 == 1 ? val.ToString(StringDecoder.GetString(442649291)) : StringDecoder.GetString(442647029));

        int schmask4 = scheduleInfo.TryGetValue(3, out val) ? 1 : 0;
        sb.Append('0');
        sb.Append(schmask4 == 1 ? val.ToString(StringDecoder.GetString(442649291)) : StringDecoder.GetString(442647029));

        // Bit k is set when key k is present; for example, keys 0 and 2 give 1 | 4 = 5.
        int ac = schmask4 << 3 | schmask3 << 2 | schmask2 << 1 | schmask;
        sb.Append('0');
        sb.Append(ac.ToString(StringDecoder.GetString(442649291)));

        sb.Append('0');
        sb.Append(ac.ToString(StringDecoder.GetString(442649291)));

        var query = new DeviceCommandMessage2
        {
            Command = new DeviceCommandMessage
            {
                LogicalAddress = ctrlAddress,
                Command = StringDecoder.GetString(442662629),
                Data = sb.ToString()
            }
        };

        string response = GetDataFromController(query);

        // A positive Error in the reply becomes a HardwareErrorException; zero or a negative value
        // passes.
        if (JsonConvert.DeserializeObject<ConvertorPayload>(response).Response.Error > 0)
            throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442652688), HardwareErrorSeverity.Error), null);
    }

    /// <summary>
    /// Builds the same layout as EnableCard and uses the same command code, except for one field
    /// before the mask.
    /// </summary>
    public void DisableCard(string cardUid, string accessCode, Dictionary<int, int> scheduleInfo)
    {
        var sb = new StringBuilder();

        sb.Append(EncodeData(cardUid.PadOrTrimLeft(10, '0')));
        sb.Append(EncodeData(accessCode.PadOrTrimLeft(4, '0')));

        int schmask = scheduleInfo.TryGetValue(0, out int val) ? 1 : 0;
        sb.Append('0');
        sb.Append(schmask == 1 ? val.ToString(StringDecoder.GetString(442649291)) : StringDecoder.GetString(442647029));

        int schmask2 = scheduleInfo.TryGetValue(1, out val) ? 1 : 0;
        sb.Append('0');
        sb.Append(schmask2 == 1 ? val.ToString(StringDecoder.GetString(442649291)) : StringDecoder.GetString(442647029));

        int schmask3 = scheduleInfo.TryGetValue(2, out val) ? 1 : 0;
        sb.Append('0');
        sb.Append(schmask3 == 1 ? val.ToString(StringDecoder.GetString(442649291)) : StringDecoder.GetString(442647029));

        int schmask4 = scheduleInfo.TryGetValue(3, out val) ? 1 : 0;
        sb.Append('0');
        sb.Append(schmask4 == 1 ? val.ToString(StringDecoder.GetString(442649291)) : StringDecoder.GetString(442647029));

        // Where EnableCard sends the mask in this field, DisableCard sends 00. With the command
        // code shared, this field is what tells the two requests apart.
        sb.Append('0');
        sb.Append('0');

        int ac = schmask4 << 3 | schmask3 << 2 | schmask2 << 1 | schmask;
        sb.Append('0');
        sb.Append(ac.ToString(StringDecoder.GetString(442649291)));

        var query = new DeviceCommandMessage2
        {
            Command = new DeviceCommandMessage
            {
                LogicalAddress = ctrlAddress,
                Command = StringDecoder.GetString(442662629),
                Data = sb.ToString()
            }
        };

        string response = GetDataFromController(query);

        if (JsonConvert.DeserializeObject<ConvertorPayload>(response).Response.Error > 0)
            throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442652688), HardwareErrorSeverity.Error), null);
    }

    /// <summary>
    /// Fetches one event record. On a normal return ctrlStatus always holds either the full field
    /// set or, when Data is shorter than 62 characters, only the two time keys set to a
    /// placeholder.
    /// </summary>
    public void ReadOldestEvent(out Dictionary<AccessControllerInformation, string> ctrlStatus)
    {
        var query = new DeviceCommandMessage2
        {
            Command = new DeviceCommandMessage
            {
                LogicalAddress = ctrlAddress,
                Command = StringDecoder.GetString(442638028)
            }
        };

        string response = GetDataFromController(query);
        var event_data = JsonConvert.DeserializeObject<ConvertorPayload>(response);

        if (event_data.Response.Error > 0)
            throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442652688), HardwareErrorSeverity.Error), null);

        string data = event_data.Response.Data;

        if (data.Length < 62)
        {
            ctrlStatus = new Dictionary<AccessControllerInformation, string>
            {
                [AccessControllerInformation.ControllerTime] = StringDecoder.GetString(442647029),
                [AccessControllerInformation.CurrentTime] = StringDecoder.GetString(442647029)
            };
            return;
        }

        var statusValues = new Dictionary<AccessControllerInformation, string>();

        // Each time is a doubled 10-character field that decodes to 5 digits. Parsing and then
        // formatting with the invariant culture drops leading zeros: 0000000402 decodes to 00042
        // and is stored as 42. Non-digit text makes int.Parse throw FormatException.
        statusValues.Add(AccessControllerInformation.ControllerTime, int.Parse(DecodeResponse(data.Substring(0, 10))).ToString(CultureInfo.InvariantCulture));
        statusValues.Add(AccessControllerInformation.CurrentTime, int.Parse(DecodeResponse(data.Substring(10, 10))).ToString(CultureInfo.InvariantCulture));
        // Two undoubled hex digits; for example, 1F becomes 31.
        statusValues.Add(AccessControllerInformation.SecondsSinceLastEvent, int.Parse(data.Substring(20, 2), NumberStyles.HexNumber).ToString(CultureInfo.InvariantCulture));
        // The event stamp reverses two groups of two-character pairs, taking 34, 32, 30 and then
        // 26, 24, 22, with separators between them. Characters 28-29 are not used.
        statusValues.Add(AccessControllerInformation.Event, data.Substring(34, 2)
                      + StringDecoder.GetString(442631497)
                      + data.Substring(32, 2)
                      + StringDecoder.GetString(442631497)
                      + data.Substring(30, 2)
                      + StringDecoder.GetString(442648947)
                      + data.Substring(26, 2)
                      + StringDecoder.GetString(442647065)
                      + data.Substring(24, 2)
                      + StringDecoder.GetString(442647065)
                      + data.Substring(22, 2));
        // The access code's 20 raw characters decode to 10, and the last command's 2 raw
        // characters decode to 1. The command result is kept raw as 4 characters, so a
        // 62-character Data ends exactly at 58 + 4.
        statusValues.Add(AccessControllerInformation.AccessCode, DecodeResponse(data.Substring(36, 20)));
        statusValues.Add(AccessControllerInformation.LastCommand, DecodeResponse(data.Substring(56, 2)));
        statusValues.Add(AccessControllerInformation.CommandResult, data.Substring(58, 4));

        // Assigned only after every field has parsed, so a parse failure ends in an exception and
        // the caller gets no partial dictionary.
        ctrlStatus = statusValues;
    }

    public void DeleteOldestEvent()
    {
        var query = new DeviceCommandMessage2
        {
            Command = new DeviceCommandMessage
            {
                LogicalAddress = ctrlAddress,
                Command = StringDecoder.GetString(442638069)
            }
        };

        // Sends the bare command with no Data and treats a positive Error as failure, like the
        // card and event calls.
        string response = GetDataFromController(query);

        if (JsonConvert.DeserializeObject<ConvertorPayload>(response).Response.Error > 0)
            throw new HardwareErrorException(new ErrorState(StringDecoder.GetString(442652688), HardwareErrorSeverity.Error), null);
    }

    string GetDataFromController(object query)
    {
        // The JSON is turned into bytes with defaultEnc, while the reply below is read by a
        // StreamReader with its default encoding. Each call opens a fresh request to httpAddr.
        byte[] result = defaultEnc.GetBytes(JsonConvert.SerializeObject(query));

        var httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(httpAddr));
        httpWebRequest.Accept = StringDecoder.GetString(442631781);
        httpWebRequest.ContentType = StringDecoder.GetString(442631781);
        httpWebRequest.Method = StringDecoder.GetString(442635203);

        using (var requestStream = httpWebRequest.GetRequestStream())
        {
            requestStream.Write(result, 0, result.Length);
            requestStream.Close();
        }

        // Connection failures and error statuses surface as WebException from GetResponse and
        // propagate to the caller unchanged.
        using (var response = httpWebRequest.GetResponse())
        using (var stream = response.GetResponseStream())
        using (var sr = new StreamReader(stream))
            return sr.ReadToEnd();
    }

    /// <summary>
    /// Keeps the characters at odd indices, so 0A0B yields AB. A trailing unpaired character is
    /// dropped, and empty input gives an empty string.
    /// </summary>
    static string DecodeResponse(string instr)
    {
        var sb = new StringBuilder();
        for (int i = 1; i < instr.Length; i += 2)
            sb.Append(instr[i]);
        return sb.ToString();
    }

    /// <summary>
    /// Inverse of DecodeResponse: each character gets a leading '0', so 12 becomes 0102 and
    /// DecodeResponse(EncodeData(s)) returns s.
    /// </summary>
    static string EncodeData(string instr)
    {
        var sb = new StringBuilder();
        foreach (var ch in instr)
        {
            sb.Append('0');
            sb.Append(ch);
        }
        return sb.ToString();
    }
}
