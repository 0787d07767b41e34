/*
 * Holds the account settings for the waybill service in one record that CustomConfig stores under
 * a fixed category and profile, and keeps a static copy of it until Reset or CommitChanges
 * replaces that copy. Each property setter turns a null string into an empty one and marks the
 * record dirty. List and map settings are kept as text with one key=value line per entry:
 * JoinPairs writes these lines and ParsePairs reads them back. Recent vehicles are stored as lines
 * of pipe-separated triples. The password is stored encrypted as base64 and decrypted on demand
 * for credential checks and client creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.RsGe
{
	public class RsGeConfig : XmlEntityBase<RsGeConfig>
	{
		/// <summary>
		/// Category and profile are the keys under which CustomConfig loads and saves the single
		/// settings record.
		/// </summary>
		private const string Category = "rsge";
		private const string Profile = "settings";

		// waybill types offered by the service
		public const int TypeInternal = 1; // transportation within the company's seats
		public const int TypeWithoutTransport = 3; // no transport involved – the fiscal one for the goods we sell
											// 2 – with transportation

		// the service has no unit of measure for packages or boxes – those go as "other"
		public const int UnitOther = 99;

		/// <summary>
		/// Shared instance. While it is null, the next read of Current loads the record again.
		/// </summary>
		private static RsGeConfig current;

		private string serviceUser = string.Empty;
		private string servicePassword = string.Empty;
		private long sellerUnId;
		private bool autoSales = true;
		private bool autoTransfers = true;
		private int saleWaybillType = TypeWithoutTransport;
		private int transferWaybillType = TypeInternal;
		private int transportTypeId;
		private bool closeWithoutTransport = true;
		private string carNumber = string.Empty;
		private string driverTin = string.Empty;
		private string locationAddresses = string.Empty;
		private string unitMap = string.Empty;
		private string serviceUnits = string.Empty;
		private string waybillTypes = string.Empty;
		private string transportTypes = string.Empty;
		private string recentVehicles = string.Empty;

		/// <summary>
		/// Reading this throws NotSupportedException, as does reading FileLock; loading and saving
		/// go through CustomConfig in Current and CommitChanges.
		/// </summary>
		protected override string EntitiesFile => throw new NotSupportedException();

		protected override RsGeConfig[] EntityCache { get; set; }

		protected override System.Threading.Mutex FileLock => throw new NotSupportedException();

		public static RsGeConfig Current
		{
			get
			{
				if (current != null)
				{
					return current;
				}

				// The first record found is used. If loading throws, or no record exists, a
				// default instance is cached instead, so Current never returns null and makes no
				// new attempt until Reset.
				try
				{
					current = CustomConfig.Get<RsGeConfig>(Category, Profile, string.Empty, null).FirstOrDefault();
				}
				catch (Exception e)
				{
					ErrorHandling.LogException(e, ErrorSeverity.Error);
				}

				return current ?? (current = new RsGeConfig());
			}
		}

		public static void Reset()
		{
			// The next read of Current reloads the settings from storage.
			current = null;
		}

		public override RsGeConfig CommitChanges()
		{
			// Saves this instance as the only record and makes it the shared one, so later Current
			// reads return it without reloading.
			CustomConfig.CommitChanges(new[] { this }, Category, Profile, string.Empty, null);
			current = this;
			return this;
		}

		public bool HasCredentials()
		{
			// The password is decrypted for this check, so a stored value that fails to decrypt
			// counts as no password.
			return !string.IsNullOrWhiteSpace(ServiceUser) && !string.IsNullOrEmpty(GetPassword());
		}

		/// <summary>
		/// A client configured with these credentials.
		/// </summary>
		public RsGeClient CreateClient()
		{
			return new RsGeClient(ServiceUser, GetPassword());
		}

		public string GetPassword()
		{
			// An empty stored value returns empty without decryption. A decryption failure is
			// logged and also returns empty, so callers cannot tell it apart from an unset
			// password.
			if (string.IsNullOrEmpty(servicePassword))
			{
				return string.Empty;
			}

			try
			{
				return Encryption.DecryptFromBase64(servicePassword);
			}
			catch (Exception e)
			{
				ErrorHandling.LogException(e, ErrorSeverity.Error);
				return string.Empty;
			}
		}

		public void SetPassword(string value)
		{
			// ServicePassword only ever holds the base64 ciphertext. A null or empty value clears
			// it, and assigning ServicePassword directly skips encryption.
			ServicePassword = string.IsNullOrEmpty(value) ? string.Empty : Encryption.EncryptToBase64(value);
		}

		/// <summary>
		/// Like every setter below, this one marks the record dirty even when the value does not
		/// change.
		/// </summary>
		[DbColumn("ServiceUser")]
		public string ServiceUser
		{
			get => serviceUser;
			set
			{
				serviceUser = value ?? string.Empty;
				isDirty = true;
			}
		}

		[DbColumn("ServicePassword")]
		public string ServicePassword
		{
			get => servicePassword;
			set
			{
				servicePassword = value ?? string.Empty;
				isDirty = true;
			}
		}

		[DbColumn("SellerUnId")]
		public long SellerUnId
		{
			get => sellerUnId;
			set
			{
				sellerUnId = value;
				isDirty = true;
			}
		}

		[DbColumn("AutoSales")]
		public bool AutoSales
		{
			get => autoSales;
			set
			{
				autoSales = value;
				isDirty = true;
			}
		}

		[DbColumn("AutoTransfers")]
		public bool AutoTransfers
		{
			get => autoTransfers;
			set
			{
				autoTransfers = value;
				isDirty = true;
			}
		}

		[DbColumn("SaleWaybillType")]
		public int SaleWaybillType
		{
			get => saleWaybillType;
			set
			{
				saleWaybillType = value;
				isDirty = true;
			}
		}

		[DbColumn("TransferWaybillType")]
		public int TransferWaybillType
		{
			get => transferWaybillType;
			set
			{
				transferWaybillType = value;
				isDirty = true;
			}
		}

		[DbColumn("CloseWithoutTransport")]
		public bool CloseWithoutTransport
		{
			get => closeWithoutTransport;
			set
			{
				closeWithoutTransport = value;
				isDirty = true;
			}
		}

		[DbColumn("TransportTypeId")]
		public int TransportTypeId
		{
			get => transportTypeId;
			set
			{
				transportTypeId = value;
				isDirty = true;
			}
		}

		[DbColumn("CarNumber")]
		public string CarNumber
		{
			get => carNumber;
			set
			{
				carNumber = value ?? string.Empty;
				isDirty = true;
			}
		}

		[DbColumn("DriverTin")]
		public string DriverTin
		{
			get => driverTin;
			set
			{
				driverTin = value ?? string.Empty;
				isDirty = true;
			}
		}

		[DbColumn("LocationAddresses")]
		public string LocationAddresses
		{
			get => locationAddresses;
			set
			{
				locationAddresses = value ?? string.Empty;
				isDirty = true;
			}
		}

		[DbColumn("UnitMap")]
		public string UnitMap
		{
			get => unitMap;
			set
			{
				unitMap = value ?? string.Empty;
				isDirty = true;
			}
		}

		[DbColumn("ServiceUnits")]
		public string ServiceUnits
		{
			get => serviceUnits;
			set
			{
				serviceUnits = value ?? string.Empty;
				isDirty = true;
			}
		}

		[DbColumn("WaybillTypes")]
		public string WaybillTypes
		{
			get => waybillTypes;
			set
			{
				waybillTypes = value ?? string.Empty;
				isDirty = true;
			}
		}

		[DbColumn("TransportTypes")]
		public string TransportTypes
		{
			get => transportTypes;
			set
			{
				transportTypes = value ?? string.Empty;
				isDirty = true;
			}
		}

		[DbColumn("RecentVehicles")]
		public string RecentVehicles
		{
			get => recentVehicles;
			set
			{
				recentVehicles = value ?? string.Empty;
				isDirty = true;
			}
		}

		/// <summary>
		/// The waybill types the account may issue.
		/// </summary>
		public List<KeyValuePair<int, string>> GetWaybillTypes()
		{
			// When no types are stored, or none have a numeric key, the three service types are
			// offered. Type 2 has no constant of its own.
			var types = ParseIdList(waybillTypes);
			if (types.Count > 0)
			{
				return types;
			}

			return new List<KeyValuePair<int, string>>
			{
				new KeyValuePair<int, string>(TypeInternal, Translator.GetString("Internal transportation")),
				new KeyValuePair<int, string>(2, Translator.GetString("With transportation")),
				new KeyValuePair<int, string>(TypeWithoutTransport, Translator.GetString("Without transportation"))
			};
		}

		public void SetWaybillTypes(IEnumerable<KeyValuePair<int, string>> types)
		{
			// Keys are written as integer text so ParseIdList can read them back.
			WaybillTypes = JoinPairs(types.Select(p => new KeyValuePair<string, string>(p.Key.ToString(), p.Value)));
		}

		/// <summary>
		/// The transportation ways the service offers.
		/// </summary>
		public List<KeyValuePair<int, string>> GetTransportTypes()
		{
			// Unlike waybill types, there is no fallback, so an empty list comes back until types
			// are stored.
			return ParseIdList(transportTypes);
		}

		public void SetTransportTypes(IEnumerable<KeyValuePair<int, string>> types)
		{
			TransportTypes = JoinPairs(types.Select(p => new KeyValuePair<string, string>(p.Key.ToString(), p.Value)));
		}

		/// <summary>
		/// Vehicles and drivers the company has transported with before.
		/// </summary>
		public List<(string Car, string DriverTin, string DriverName)> GetRecentVehicles()
		{
			// Each line holds "car|tin|name". Lines with fewer than three fields, or with both car
			// and TIN blank, are dropped, and any fields after the third are ignored.
			return (recentVehicles ?? string.Empty).Split('\n')
				.Select(l => l.Split('|'))
				.Where(p => p.Length >= 3 && (p[0].Trim().Length > 0 || p[1].Trim().Length > 0))
				.Select(p => (p[0].Trim(), p[1].Trim(), p[2].Trim()))
				.ToList();
		}

		public void RememberVehicle(string car, string driverTin, string driverName)
		{
			// Pipes and line breaks are removed so that no value can split a field or a line.
			car = Clean(car).Replace("|", " ");
			driverTin = Clean(driverTin).Replace("|", " ");
			driverName = Clean(driverName).Replace("|", " ");
			// An entry with neither a car nor a TIN is not remembered.
			if (car.Length == 0 && driverTin.Length == 0)
			{
				return;
			}

			// An entry matching both car and TIN is removed and then inserted again at the front.
			// The list stays ordered most recent first and keeps at most 15 entries, so
			// remembering a known pair moves it to the top and updates its driver name.
			var recent = GetRecentVehicles()
				.Where(v => v.Car != car || v.DriverTin != driverTin)
				.ToList();
			recent.Insert(0, (car, driverTin, driverName));
			RecentVehicles = string.Join("\n", recent.Take(15).Select(v => v.Car + "|" + v.DriverTin + "|" + v.DriverName));
		}

		private static List<KeyValuePair<int, string>> ParseIdList(string text)
		{
			// Pairs whose key is not an integer are dropped silently.
			return ParsePairs(text)
				.Where(p => int.TryParse(p.Key, out _))
				.Select(p => new KeyValuePair<int, string>(int.Parse(p.Key), p.Value))
				.ToList();
		}

		/// <summary>
		/// The addresses of this account's own locations.
		/// </summary>
		public Dictionary<long, string> GetLocationAddresses()
		{
			// Keys whose text parses to the same id would collide in ToDictionary.
			// SetLocationAddresses writes from a dictionary, so its keys are distinct.
			return ParsePairs(locationAddresses)
				.Where(p => long.TryParse(p.Key, out _))
				.ToDictionary(p => long.Parse(p.Key), p => p.Value);
		}

		public void SetLocationAddresses(Dictionary<long, string> addresses)
		{
			// Blank addresses are not stored, so GetLocationAddress returns empty for them, just
			// as for unknown ids.
			LocationAddresses = JoinPairs(addresses
				.Where(p => !string.IsNullOrWhiteSpace(p.Value))
				.Select(p => new KeyValuePair<string, string>(p.Key.ToString(), p.Value)));
		}

		public string GetLocationAddress(long locationId)
		{
			return GetLocationAddresses().TryGetValue(locationId, out var address) ? address : string.Empty;
		}

		/// <summary>
		/// The service unit for a name of the local unit of measure.
		/// </summary>
		public Dictionary<string, int> GetUnitMap()
		{
			// Names match case-insensitively in the current culture. A later line overwrites an
			// earlier one with the same name, and ids that are not numeric or not positive are
			// skipped.
			var result = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
			foreach (var pair in ParsePairs(unitMap))
			{
				if (int.TryParse(pair.Value, out var id) && id > 0)
				{
					result[pair.Key] = id;
				}
			}

			return result;
		}

		public void SetUnitMap(Dictionary<string, int> map)
		{
			// Non-positive ids are not stored, matching the read side.
			UnitMap = JoinPairs(map.Where(p => p.Value > 0)
				.Select(p => new KeyValuePair<string, string>(p.Key, p.Value.ToString())));
		}

		/// <summary>
		/// The service's unit dictionary, as downloaded.
		/// </summary>
		public List<KeyValuePair<int, string>> GetServiceUnits()
		{
			return ParsePairs(serviceUnits)
				.Where(p => int.TryParse(p.Key, out _))
				.Select(p => new KeyValuePair<int, string>(int.Parse(p.Key), p.Value))
				.ToList();
		}

		public void SetServiceUnits(IEnumerable<KeyValuePair<int, string>> units)
		{
			ServiceUnits = JoinPairs(units.Select(p => new KeyValuePair<string, string>(p.Key.ToString(), p.Value)));
		}

		/// <summary>
		/// The service unit to report for an item – its name mapped explicitly, otherwise
		/// directly, otherwise "other".
		/// </summary>
		public int ResolveUnit(string unitName)
		{
			// All trailing dots are removed. For example, "kg." becomes "kg", so it can match a
			// map key "Kg." in the second loop or a service unit named "kg" in the third. The
			// order of checks is: exact map lookup, map keys with their dots trimmed, downloaded
			// service unit names, and finally UnitOther.
			unitName = (unitName ?? string.Empty).Trim().TrimEnd('.');
			if (unitName.Length == 0)
			{
				return UnitOther;
			}

			var map = GetUnitMap();
			if (map.TryGetValue(unitName, out var id))
			{
				return id;
			}

			foreach (var mapped in map)
			{
				if (string.Equals(mapped.Key.Trim().TrimEnd('.'), unitName, StringComparison.CurrentCultureIgnoreCase))
				{
					return mapped.Value;
				}
			}

			foreach (var unit in GetServiceUnits())
			{
				if (string.Equals(unit.Value.Trim().TrimEnd('.'), unitName, StringComparison.CurrentCultureIgnoreCase))
				{
					return unit.Key;
				}
			}

			return UnitOther;
		}

		private static IEnumerable<KeyValuePair<string, string>> ParsePairs(string text)
		{
			foreach (var line in (text ?? string.Empty).Split('\n'))
			{
				// Lines with no '=', or with '=' as the first character, are skipped. Only the
				// first '=' splits a line, so values may contain '=' but keys cannot.
				var separator = line.IndexOf('=');
				if (separator <= 0)
				{
					continue;
				}

				var key = line.Substring(0, separator).Trim();
				if (key.Length > 0)
				{
					yield return new KeyValuePair<string, string>(key, line.Substring(separator + 1).Trim());
				}
			}
		}

		private static string JoinPairs(IEnumerable<KeyValuePair<string, string>> pairs)
		{
			// Clean keeps each pair on one line, and '=' in keys becomes a space so the first '='
			// still separates key from value on reading.
			return string.Join("\n", pairs.Select(p => Clean(p.Key).Replace("=", " ") + "=" + Clean(p.Value)));
		}

		private static string Clean(string value)
		{
			// Line breaks become spaces because the stored formats use '\n' to separate entries.
			return (value ?? string.Empty).Replace("\r", " ").Replace("\n", " ").Trim();
		}
	}
}
